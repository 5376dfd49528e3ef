/*
 * Fetches unlocked dungeons for one city through a path-only query. It returns the payload JSON as
 * it is, for the caller to parse.
 */
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class GetUnlockedDungeons : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string cityId = string.Empty;

		public GetUnlockedDungeons () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_GET_UNLOCKED_DUNGEONS + "/" + valladorId + "/" + deviceId + "/" + cityId;

			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine (WaitForQuery (cmd, null));
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak (out jsonObj)) {
				if (IsNoInternet ()) {
					if (ShouldRetry()) {
						Dbg.LogWarn ("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						SingletonComponent<Services>.Instance.StartCoroutine (Execute ());
					} else
						PerformFailNoInternet();
				} else {
					PerformFail (result.ToString ());
				}
					
				yield break;
			}
			JSONObject payload = jsonObj["payload"];
			// The payload is not checked, so returnValue may be null or JSON null on success.
			returnValue =  payload;

			PerformSuccess ();
		} // run
	}
}
