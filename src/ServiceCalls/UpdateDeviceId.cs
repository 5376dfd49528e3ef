/*
 * Moves an account to a new device id. It posts the account id, the new device id and the literal
 * type update, together with ts and a checksum signed with a fixed device-id key.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ServiceCalls {
	public class UpdateDeviceId : Services.ServiceHandle {
		public UpdateDeviceId() {}
		
		public string valladorId = string.Empty;
		public string newDeviceId = string.Empty;
		public override bool IsAnalyticsActivity() {
			return false;
		}
		public override bool IsKeyRequired() {
			return false;
		}
		public override IEnumerator Execute() {
			long ts = TimeUtil.GetUnixEpochTime();
			// The literal update sits inside the signed string, for example v|n|update|100, and
			// must match the type field sent below.
			string checksum = Services.GenerateChecksum(valladorId + "|" + newDeviceId + "|update|" + ts, GLOBAL.SERVER_FIXED_KEY_ACCOUNT_UPDATE_DEVICE_ID);
			
			string cmd = GLOBAL.SRVCMD_UPDATE_DEVICE_ID;
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("new_device_id", newDeviceId);
			form.AddField("type", "update");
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
			
			// No payload is read, so success only means the call returned without error.
			PerformSuccess();
		}
	}
}
