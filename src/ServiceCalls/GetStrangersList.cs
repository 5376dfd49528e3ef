/*
 * Fetches a list of other players through a path-only query, with no paging offset. Each entry
 * becomes a FriendAccountDetails marked as not a friend.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class GetStrangersList : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override bool IsAnalyticsActivity()
		{
			return false;
		}

		public GetStrangersList () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_GET_STRANGERS_LIST + "/" + valladorId + "/" + deviceId;
				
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
			List <FriendAccountDetails> strangersList = new List <FriendAccountDetails> ();

			if (!payload.IsEmptyArray ()) {
				foreach (JSONObject friend in payload.list) {
					FriendAccountDetails details = new FriendAccountDetails ();

					details.valladorId = friend ["vallador_id"].str;
					details.deviceId = friend ["device_id"].str;
					details.name = friend ["name"].str;
					// isFriend is set explicitly so the entries can be told apart from
					// friends-list entries.
					details.isFriend = false;

					JSONObject character = friend ["character"];

					ServiceCallUtils.SetCharacterFromPayload (character, ref details.character);

					strangersList.Add (details);
				}
			}

			returnValue = strangersList;
			PerformSuccess ();

			yield break;
		} // run
	}
}
