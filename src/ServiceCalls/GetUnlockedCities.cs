/*
 * Fetches the player's unlocked cities through a path-only query and returns their ids as strings.
 * A missing, null or empty payload gives an empty list.
 */
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class GetUnlockedCities : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public GetUnlockedCities () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_GET_UNLOCKED_CITIES + "/" + valladorId + "/" + deviceId;
			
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
			JSONObject payload = jsonObj ["payload"];
			List<string> dungeonIds = new List<string> ();

			if (payload != null && payload.type != JSONObject.Type.NULL && payload.Count > 0 && !payload.IsEmptyArray ()) {
				foreach (JSONObject city in payload.list) {
					// Only city_id is kept from each city object; the other fields are dropped.
					dungeonIds.Add (city ["city_id"].str);
				}
			}

			returnValue = dungeonIds;
			
			PerformSuccess ();
		} // run
	}
}
