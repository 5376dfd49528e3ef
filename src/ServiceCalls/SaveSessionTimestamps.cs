/*
 * Records the current time as the session timestamp on the server. It posts the time with the ids,
 * ts and a checksum signed with Services.Key, while IsKeyRequired returns false.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ServiceCalls {
	public class SaveSessionTimestamps : Services.ServiceHandle {
		public SaveSessionTimestamps() {}
		
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		
		public override bool IsKeyRequired() {
			return false;
		}
		
		public override bool IsAnalyticsActivity() {
			return false;
		}
		
		public override IEnumerator Execute() {
			string cmd = GLOBAL.SRVCMD_SAVE_SESSION_TIMESTAMP;
			long ts = TimeUtil.GetUnixEpochTime();
			// The one ts value is signed twice, once as session_timestamp and once as ts, for
			// example v|d|100|100.
			string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + ts + "|" + ts, Services.Key);
			
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			// Both fields send the same value, matching the two ts copies in the checksum.
			form.AddField("session_timestamp", ts.ToString());
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);

			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj)) {
				if (IsNoInternet()) {
					if (ShouldRetry()) {
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						SingletonComponent<Services>.Instance.StartCoroutine(Execute());
					} else {
						PerformFailNoInternet();
					}
				} else {
					PerformFail(result.ToString());
				}
				yield break;
			}
			
			// No data comes back, so callers learn only success or failure.
			returnValue = null;
			PerformSuccess();
		}
	}
}
