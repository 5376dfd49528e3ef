/*
 * Polls the server-check endpoint with no ids, form or checksum. It returns a ServerCheck holding
 * the minimum version and a maintenance flag.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Models;

namespace ServiceCalls {
	public class StartupCheck : Services.ServiceHandle {
		public StartupCheck() {}

		public bool IsValladorAccountRequired() {
			return false;
		}

		/// <summary>
		/// Both overrides return false, and the request carries no checksum.
		/// </summary>
		public override bool IsKeyRequired() {
			return false;
		}
		
		public override bool IsAnalyticsActivity() {
			return false;
		}
		
		public override IEnumerator Execute() {
			string cmd = GLOBAL.SERVER_CHECK;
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
			
			Models.ServerCheck sc = new Models.ServerCheck();
			// These fields are read from the top-level object, not from a payload key as in the
			// other calls.
			sc.minimum_version = ServiceCallUtils.GetStringField(jsonObj, "minimum_version", string.Empty);
			// Any maintenance value above 0 counts as maintenance, so 1 or 2 give true and 0 gives
			// false.
			sc.maintenance = ServiceCallUtils.GetField<int>(jsonObj, "maintenance") > 0;
			returnValue = sc;
			
			PerformSuccess();
		}
	}
}
