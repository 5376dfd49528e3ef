/*
 * Fetches a character by putting valladorId and deviceId into the request path. The response
 * payload becomes CharacterAccountDetails, which is stored as returnValue before success is
 * reported.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Models;

namespace ServiceCalls {
	public class GetCharacter : Services.ServiceHandle {
		public GetCharacter() {}
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override bool IsAnalyticsActivity() {
			return false;
		}
		
		public override IEnumerator Execute() {
			// For example, ids v and d give the command followed by v/d, and no form is sent.
			string cmd = GLOBAL.SRVCMD_GET_CHARACTER + valladorId + "/" + deviceId;
			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));
			
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj)) {
				if (IsNoInternet()) {
					if (ShouldRetry()) {
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						// Starts a fresh Execute as a new coroutine, and the yield break below
						// ends this one.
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
			CharacterAccountDetails details = new CharacterAccountDetails();
		
			ServiceCallUtils.SetCharacterFromPayload(payload, ref details);
			
			returnValue = details;
			PerformSuccess();
		}
	}
}
