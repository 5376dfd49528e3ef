/*
 * Fetches the names of players who sent gifts, using a path-only query with no form or checksum.
 * It returns a string list that is empty when the payload is missing, null or empty.
 */
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class GetGiftSenders : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override bool IsAnalyticsActivity()
		{
			return false;
		}

		public GetGiftSenders () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_GET_GIFT_SENDERS + "/" + valladorId + "/" + deviceId;
				
			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine (WaitForQuery (cmd, null));
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak (out jsonObj)) {
				if (IsNoInternet ()) {
					if (ShouldRetry ()) {
						Dbg.LogWarn ("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						SingletonComponent<Services>.Instance.StartCoroutine (Execute ());
					} else {
						PerformFailNoInternet ();
					}
				} else {
					PerformFail (result.ToString ());
				}
					
				yield break;
			}

			List <string> giftSenders = new List <string> ();

			JSONObject payload = jsonObj ["payload"];

			// Each array element is taken as a plain string, so the list keeps the payload's
			// order.
			if (payload != null && payload.type != JSONObject.Type.NULL && payload.Count > 0 && !payload.IsEmptyArray ()) {
				foreach (JSONObject name in payload.list) {
					giftSenders.Add (name.str);
				}
			}

			returnValue = giftSenders;
			PerformSuccess ();
		} // run
	}
}
