/*
 * Sells several items in one server request and returns a MultipleSell with one return code per
 * item, plus the character state when the server sends it. Execute builds a form and a checksum
 * string from the same fields in the same order. It sends them through JobManager and then either
 * retries, reports a failure, or parses the payload into returnValue before PerformSuccess.
 */
namespace ServiceCalls
{
	using System.Collections;
	using Models;
	using UnityEngine;

	public class MultiSell : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public System.Collections.Generic.List<string> itemsId = new System.Collections.Generic.List<string>();
		public string requestId = string.Empty;

		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_SELL_ITEM_LIST;
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("show_char", "1");
			
			long ts = TimeUtil.GetUnixEpochTime();
			
			// The "1" mirrors show_char, and items and request id follow in form order; with v, d,
			// items 10 and 11, request r and ts 500, the hashed string is v|d|1|10|11|r|500.
			string dataForChecksum = valladorId + "|" + deviceId + "|1|";
			for (int iterator = 0; iterator < itemsId.Count; iterator++)
			{
				form.AddField("item_db_id" + iterator, itemsId[iterator]);
				dataForChecksum += itemsId[iterator] + "|";
			}
			form.AddField("request_id", requestId);
			dataForChecksum += requestId + "|";
			
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;
			
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				if (IsNoInternet())
				{
					if (ShouldRetry())
					{
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
						            Dbg.NBLogType.COMMON_WARNING);
						// The retry is a fresh coroutine that rebuilds ts and the checksum; this
						// run ends at the yield break without reporting.
						SingletonComponent<Services>.Instance.StartCoroutine(Execute());
					}
					else
					{
						PerformFailNoInternet();
					}
				}
				else
				{
					PerformFail(result.ToString());
				}

				yield break;
			}
			
			MultipleSell details = new MultipleSell();
			JSONObject payload = jsonObj["payload"];
			if (payload != null && payload.type != JSONObject.Type.NULL)
			{
				JSONObject sellResult = payload.GetField("sell_results");
				if (sellResult != null && sellResult.type != JSONObject.Type.NULL)
				{
					for (int iterator = 0; iterator < sellResult.Count; iterator++)
					{
						// Codes are read by position, so key item_db_id{i} answers the i-th item
						// sent, and each value must be an integer string for int.Parse.
						int returnCode = int.Parse(sellResult["item_db_id" + iterator.ToString()].str);
						details.returnCode.Add(returnCode);
					}
				}
				
				JSONObject jsonCharacter = payload.GetField("character");
				if (jsonCharacter != null)
				{
					details.characterDetails = new CharacterAccountDetails();
					ServiceCallUtils.SetCharacterFromPayload(jsonCharacter, ref details.characterDetails);
				}
			}
			
			returnValue = details;
			PerformSuccess();
		}
	}
}
