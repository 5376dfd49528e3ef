/*
 * Asks the server to reset an account's data. It posts the account ids with a timestamp and a
 * checksum made with Services.Key, and success returns no value.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ServiceCalls {
	public class ResetData : Services.ServiceHandle {
		public ResetData() {}
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		
		public override bool IsAnalyticsActivity() {
			return false;
		}
		
		public override IEnumerator Execute() {
			string cmd = GLOBAL.SRVCMD_RESET_DATA;
			long ts = TimeUtil.GetUnixEpochTime();
			// The signed string is the vallador id, the device id and ts, for example v|d|100,
			// with the trailing "|" joining ts.
			string dataForChecksum = valladorId + "|" + deviceId + "|";
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);
			
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			
			form.AddField("ts", ts.ToString());
			// This ts must be the same value that went into the checksum.
			form.AddField("checksum", checksum);
			
			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj)) {
				if (IsNoInternet()) {
					if (ShouldRetry()) {
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						// A retry runs Execute again from the top, so it gets a fresh ts and
						// checksum.
						SingletonComponent<Services>.Instance.StartCoroutine(Execute());
					} else {
						PerformFailNoInternet();
					}
				} else {
					PerformFail(result.ToString());
				}
				yield break;
			}
			
			returnValue = null;
			PerformSuccess();
		}
	}
}
