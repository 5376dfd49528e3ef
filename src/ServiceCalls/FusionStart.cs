/*
 * Starts a fusion of a base item with a list of items and returns a FusionResult with the new base
 * item and character details. The checksum input follows the posted values in order: ids, each
 * fuse item, the fixed auto_evolve and show_char values, the tutorial flag, then the request id
 * and ts. After the query it fills the result from whichever payload fields are present.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class FusionStart : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string baseItem = string.Empty;
		/// <summary>
		/// Execute reads fuseItems.Count, so the list must not be set to null; an empty list sends
		/// no item fields.
		/// </summary>
		public List<string> fuseItems = new List<string>();
		public bool IsTutorial;
		public string requestId = string.Empty;

		public FusionStart () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_FUSION_START;
			UnityEngine.WWWForm form = new UnityEngine.WWWForm ();
			form.AddField ("vallador_id", valladorId);
			form.AddField ("device_id", deviceId);
			form.AddField ("base_item_db_id", baseItem);
			
			long ts = TimeUtil.GetUnixEpochTime ();
			string dataForChecksum = valladorId + "|" + deviceId + "|" + baseItem + "|";
			// Fuse items are numbered from 1, so ["x","y"] posts item_db_id1=x and item_db_id2=y
			// and adds "x|y|" to the checksum.
			for (int i = 0; i < fuseItems.Count; i++) {
				form.AddField ("item_db_id" + (i + 1), fuseItems [i]);
				dataForChecksum += fuseItems [i] + "|";
			}
			// "0|1|" mirrors the auto_evolve "0" and show_char "1" posted below, in that order;
			// changing either field means changing this string too.
			dataForChecksum += "0|1|";
			dataForChecksum += (IsTutorial ? "1" : "0") + "|" + requestId + "|";
			form.AddField ("auto_evolve", "0");
			form.AddField ("show_char", "1");
			form.AddField ("is_tutorial", IsTutorial ? "1" : "0");
			form.AddField ("request_id", requestId);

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

			// A FusionResult is always returned on success. Its item stays null when the payload
			// or new_base_item is missing.
			FusionResult fusionResult = new FusionResult ();

			JSONObject payload = jsonObj.GetField ("payload");
			returnValue = null;
			if (payload != null && payload.type != JSONObject.Type.NULL)
			{
				Dbg.Log("FusionStart payload -->\n" +  payload, Dbg.NBLogType.SERVICES);
				ServerInventoryItem item = null;
				if (payload.HasField ("new_base_item")) {
					JSONObject jsonNewBaseItem = payload ["new_base_item"];
					ServiceCallUtils.SetItemFromPayload (jsonNewBaseItem, ref item);
				}
				fusionResult.item = item; 
			}

			// Character details are filled only when the payload has a character field.
			JSONObject jsonChar = (payload != null) ? payload.GetField("character") : null;
			if(jsonChar != null) {
				fusionResult.characterDetails = new CharacterAccountDetails();
				ServiceCallUtils.SetCharacterFromPayload(jsonChar, ref fusionResult.characterDetails);
			}

			returnValue = fusionResult;
			PerformSuccess ();
		} // run
	}
}
