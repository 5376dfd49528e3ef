/*
 * Plays one gacha pull and returns a GachaResult with the character details and the won items.
 * SetTicket must be called before Execute to choose ticket use, since Execute reads that flag. The
 * request is signed with a checksum over the same values in posting order. A missing payload fails
 * instead of returning an empty result.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class PlayGacha : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string gachaId = string.Empty;
		public bool m_isTutorial;
		public string requestId = string.Empty;

		/// <summary>
		/// useTicket stays empty until SetTicket runs, and it is then posted and checksummed as
		/// empty.
		/// </summary>
		private string useTicket = string.Empty;

		public PlayGacha () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_PLAY_GACHA;
			
			long ts = TimeUtil.GetUnixEpochTime ();
			// The fixed "|1|" matches the show_char "1" posted below.
			string dataForChecksum = valladorId + "|" + deviceId + "|" + gachaId + "|" + useTicket + "|1|" + (m_isTutorial ? "1" : "0") + "|" + requestId + "|";
			string checksum = Services.GenerateChecksum (dataForChecksum + ts, Services.Key);
			
			UnityEngine.WWWForm form = new UnityEngine.WWWForm ();
			
			form.AddField ("vallador_id", valladorId);
			form.AddField ("device_id", deviceId);
			form.AddField ("gacha_id", gachaId);
			form.AddField ("is_use_ticket", useTicket);
			form.AddField ("show_char", "1");
			form.AddField ("is_tutorial", m_isTutorial ? "1" : "0");
			form.AddField ("request_id", requestId);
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
			
			JSONObject payload = jsonObj.GetField ("payload");
			// Without a payload the call fails with a client error, unlike the other calls that
			// succeed with null.
			if (payload == null) {
				PerformFailClientError (-8, "Invalid response");
				yield break;
			}
			Models.GachaResult gachaResult = new Models.GachaResult ();

			JSONObject jsonCharacter = payload.GetField ("character");
			if (jsonCharacter != null) {
				gachaResult.characterDetails = new CharacterAccountDetails ();
				ServiceCallUtils.SetCharacterFromPayload (jsonCharacter, ref gachaResult.characterDetails);
			}

			JSONObject items = payload ["items"];
			
			// Items are parsed in payload order into gachaResult.items.
			if (items != null && items.type != JSONObject.Type.NULL && items.Count > 0 && !items.IsEmptyArray ()) {
				foreach (JSONObject details in items.list) {
					ServerInventoryItem item = null;
					ServiceCallUtils.SetItemFromPayload (details, ref item);
					gachaResult.items.Add(item);
				}
			}
			
			returnValue = gachaResult;
			PerformSuccess ();
		} // run
		
		/// <summary>
		/// Maps true to "1" and false to "0". Call it before Execute so that the form and checksum
		/// both use the choice.
		/// </summary>
		public void SetTicket(bool _useTicket)
		{
			if (_useTicket)
				useTicket = "1";
			else
				useTicket = "0";
		}
	}
}
