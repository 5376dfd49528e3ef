/*
 * Sends an evolve request for one inventory item and returns the updated item parsed from the
 * payload. The form carries the ids, a timestamp and a checksum, and connection failures retry or
 * fail like the other calls.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class Evolve : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string baseItem = string.Empty;

		public Evolve () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_EVOLVE;
			UnityEngine.WWWForm form = new UnityEngine.WWWForm ();
			form.AddField ("vallador_id", valladorId);
			form.AddField ("device_id", deviceId);
			form.AddField ("base_item_db_id", baseItem);

			long ts = TimeUtil.GetUnixEpochTime ();
			// The checksum covers valladorId, deviceId and baseItem, each followed by '|', then ts.
			string dataForChecksum = valladorId + "|" + deviceId + "|" + baseItem + "|";
			// The checksum is computed before the ts field is added; only the string content, not
			// the form order, affects it.
			string checksum = Services.GenerateChecksum (dataForChecksum + ts, Services.Key);
			form.AddField ("ts", ts.ToString ());
			form.AddField ("checksum", checksum);

			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine (WaitForQuery (cmd, form));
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
			// returnValue is reset first, so a missing or JSON-null payload still ends in success
			// with null.
			returnValue = null;

			if (payload != null && payload.type != JSONObject.Type.NULL) {
				ServerInventoryItem item = null;
				// The payload itself is the item JSON, not a wrapper field.
				ServiceCallUtils.SetItemFromPayload (payload, ref item);
				returnValue = item;
			}
			PerformSuccess ();
		} // run

	}
}
