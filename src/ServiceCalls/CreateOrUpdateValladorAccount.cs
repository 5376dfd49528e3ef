/*
 * Registers or updates an account on the server. Execute signs the account fields with a fixed
 * registration key, posts them as a form, and reports success, failure or a no-internet state once
 * the request finishes. After a connection failure it may restart Execute as a new coroutine while
 * the current one ends.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ServiceCalls {
	public class CreateOrUpdateValladorAccount : Services.ServiceHandle {
		public bool isTutorial;
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string name = string.Empty;
		public string lang = string.Empty;
		public string fbid = string.Empty;
		public string fbtoken = string.Empty;
		public string weiboId = string.Empty;
		
		public CreateOrUpdateValladorAccount() {}

		/// <summary>
		/// Returns false, and Execute signs with a fixed GLOBAL key instead of Services.Key.
		/// </summary>
		public override bool IsKeyRequired() {
			return false;
		}
		
		public override bool IsAnalyticsActivity() {
			return false;
		}
		
		// execute the service
		public override IEnumerator Execute() {
			long ts = TimeUtil.GetUnixEpochTime();
			// The fields are joined by "|" with the tutorial flag and ts last. For example, v, d,
			// n, en, three empty ids, tutorial and ts 100 give v|d|n|en||||1|100.
			string stringForChecksum = valladorId + "|" + 
				deviceId + "|" + 
				name + "|" + 
				lang + "|" + 
				fbid + "|" + 
				fbtoken + "|" + weiboId + (isTutorial ? "|1|" : "|0|") + ts;
			string serviceKey = GLOBAL.SERVER_FIXED_KEY_ACCOUNT_REGISTER;
			string checksum = Services.GenerateChecksum(stringForChecksum, serviceKey);
			
			string cmd = GLOBAL.SRVCMD_REGISTER_UPDATE_VALLADOR_ACCOUNT;
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("name", name);
			form.AddField("lang", lang);
			form.AddField("facebook_id", fbid);
			form.AddField("facebook_token", fbtoken);
			form.AddField("weibo_id", weiboId);
			form.AddField("is_tutorial", isTutorial ? "1" : "0");
			// The ts sent here is the value signed above, so both must come from the same
			// variable.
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
			
			// Execute assigns no returnValue here.
			PerformSuccess();
		}
		
	}
}
