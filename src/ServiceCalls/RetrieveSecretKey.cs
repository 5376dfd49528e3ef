/*
 * Fetches a secret key record for an account. The ts and a checksum made with a fixed key travel
 * in the query string, and the payload's four fields become a SecretKeyInfo stored as returnValue.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Models;

namespace ServiceCalls {
	public class RetrieveSecretKey : Services.ServiceHandle {
		public RetrieveSecretKey() {}
		
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override bool IsAnalyticsActivity() {
			return false;
		}
		
		public override IEnumerator Execute() {
			long ts = TimeUtil.GetUnixEpochTime();
			// Signs valladorId, deviceId and ts joined by "|", for example "f|d|100".
			string stringForChecksum = valladorId + "|" + deviceId + "|" + ts.ToString();
			string checksum = Services.GenerateChecksum(stringForChecksum, GLOBAL.SERVER_FIXED_KEY_SECURITY_KEY);
			
			// Everything travels in the URL, so WaitForQuery gets no form. For example, ids v and
			// d give the command plus v/d?ts=100&checksum=...
			string cmd = GLOBAL.SRVCMD_RETRIEVE_SECRET_KEY + valladorId + "/" + deviceId + "?ts=" + ts.ToString() + "&checksum=" + checksum;
			
			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));
			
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
			
			JSONObject payload = jsonObj["payload"];
			SecretKeyInfo skey = new SecretKeyInfo();
			// Each field is read through str, so all four are expected as JSON strings.
			skey.secretKey = payload["secret_key"].str;
			// remaining arrives as a string and goes through Int32.Parse, which throws on
			// non-integer text, so PerformSuccess is not reached in that case.
			skey.remaining = Int32.Parse(payload["remaining"].str);
			skey.dateCreated = payload["date_created"].str;
			skey.dateExpiry = payload["date_expiry"].str;
			
			returnValue = skey;
			
			PerformSuccess();
		}
		
	}
}
