/*
 * Saves a list of inventory entries. Each entry becomes a numbered form field and is added in
 * order to the signed string, followed by the tutorial flag and ts, all signed with Services.Key.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Models;

namespace ServiceCalls {
	public class UpdateInventory : Services.ServiceHandle {
		public UpdateInventory() {}
		public List<string> items;
		public bool isTutorial;
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		
		public override IEnumerator Execute() {
			string cmd = GLOBAL.SRVCMD_UPDATE_INVENTORY;
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			
			long ts = TimeUtil.GetUnixEpochTime();
			string dataForChecksum = valladorId + "|" + deviceId + "|";
			
			// items must not be null. An empty list sends no item fields and, outside the
			// tutorial, signs v|d|0|100.
			for (int it=0; it < items.Count; it++) {
				// Fields are numbered from 1, so ["a","b"] become item1=a and item2=b and add a|b|
				// to the signed string.
				form.AddField("item" + (it + 1), items[it]);
				dataForChecksum += items[it] + "|";
			}
			
			form.AddField("is_tutorial", isTutorial ? "1" : "0");
			dataForChecksum += (isTutorial ? "1" : "0") + "|";
			// For example, ids v and d, items a and b, tutorial on and ts 100 sign v|d|a|b|1|100.
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);
			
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
			
			returnValue = null;
			PerformSuccess();
		}
		
	}
}
