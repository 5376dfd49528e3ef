/*
 * Requests one page of inventory. The path carries the account ids and the offset, and the payload
 * becomes a ServerInventoryItem list stored as returnValue.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Models;

namespace ServiceCalls {
	public class GetInventory : Services.ServiceHandle {
		public GetInventory() {}
		public int offset;
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		
		public override bool IsAnalyticsActivity() {
			return false;
		}
		
		public override IEnumerator Execute() {
			// For example, offset 0 with ids v and d appends v/d/0 to the command.
			string cmd = GLOBAL.SRVCMD_GET_INVENTORY + valladorId + "/" + deviceId + "/" + offset;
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
			List<ServerInventoryItem> items = new List<ServerInventoryItem>();
			ServiceCallUtils.GetInventoryFromPayload(payload, ref items);
			
			// This is set before PerformSuccess because success handlers read returnValue from the
			// handle, as Metaps.OnClaimSuccess does.
			returnValue = items;
			PerformSuccess();
		}
	}
}
