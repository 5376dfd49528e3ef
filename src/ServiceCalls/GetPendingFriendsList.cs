/*
 * Fetches one page of pending friend entries through a path-only query and returns them as
 * FriendAccountDetails. Unlike the friends list, it reads no cooldown and no pet data.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class GetPendingFriendsList : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public int offset;

		public override bool IsAnalyticsActivity()
		{
			return false;
		}

		public GetPendingFriendsList () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_GET_FRIENDS_PENDING_LIST + "/" + valladorId + "/" + deviceId + "/" + offset;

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
			List <FriendAccountDetails> pendingList = new List <FriendAccountDetails> ();

			// The extra Count check means a payload with no elements yields an empty list without
			// entering the loop.
			if (!payload.IsEmptyArray () && payload.Count > 0) {
				foreach (JSONObject friend in payload.list) {
					FriendAccountDetails details = new FriendAccountDetails ();

					details.valladorId = friend ["vallador_id"].str;
					details.deviceId = friend ["device_id"].str;
					details.name = friend ["name"].str;

					JSONObject character = friend ["character"];

					ServiceCallUtils.SetCharacterFromPayload (character, ref details.character);

					pendingList.Add (details);
				}
			}

			returnValue = pendingList;
			PerformSuccess ();

			yield break;
		} // run
	}
}
