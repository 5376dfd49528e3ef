/*
 * Sends a gift of a given amount to another player and returns the player's currencies parsed from
 * the reply. The form carries both ids, the amount, a timestamp and a checksum over those values,
 * and connection failures retry or fail like the other calls.
 */
using Models;
using System.Collections;

namespace ServiceCalls
{
	public class SendGift : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string friendId = string.Empty;
		/// <summary>
		/// amount is a string posted and checksummed verbatim, with no numeric check here.
		/// </summary>
		public string amount = string.Empty;

		public SendGift () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_SEND_GACHA_GIFT;

			long ts = TimeUtil.GetUnixEpochTime ();

			string dataForChecksum = valladorId + "|" + deviceId + "|" + friendId + "|" + amount + "|";
			string checksum = Services.GenerateChecksum (dataForChecksum + ts, Services.Key);

			UnityEngine.WWWForm form = new UnityEngine.WWWForm ();


			form.AddField ("vallador_id", valladorId);
			form.AddField ("device_id", deviceId);
			form.AddField ("to_vallador_id", friendId);
			form.AddField ("amount", amount);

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

			CurrencyDetails currency = new CurrencyDetails ();

			JSONObject payload = jsonObj ["payload"];

			// The currencies are filled into a new CurrencyDetails, which becomes returnValue
			// whatever the payload holds.
			ServiceCallUtils.SetCurrenciesFromPayload (payload, ref currency);

			returnValue = currency;
			PerformSuccess ();
		} // run
	}
}
