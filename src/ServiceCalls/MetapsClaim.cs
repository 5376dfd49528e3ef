/*
 * Reports a diamond reward claim to the server, signed with a checksum, and returns the currency
 * details from the reply. Execute posts the form through WaitForQuery and then follows the same
 * failure path as the other service calls: it retries itself on connection problems while
 * ShouldRetry allows, and otherwise reports the failure.
 */
using Models;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace ServiceCalls
{
	public class MetapsClaim : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string requestId = string.Empty;
		public string diamondsToAdd = string.Empty;
		public string packageName = string.Empty;
		public string campaignId = string.Empty;
		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_METAPS_CLAIM;
			long ts = TimeUtil.GetUnixEpochTime();
			// The checksum order is not the form order, because packageName and campaignId come
			// before diamondsToAdd, with ts last.
			string checksumStr = valladorId + "|" + deviceId + "|" + requestId + "|" + packageName + "|" + campaignId + "|" + diamondsToAdd + "|" + ts;
			string checksum = Services.GenerateChecksum(checksumStr, Services.Key);
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("request_id", requestId);
			form.AddField("packageName", packageName);
			form.AddField("campaignId", campaignId);
			// diamondsToAdd is sent under the key rewardForUser.
			form.AddField("rewardForUser", diamondsToAdd);
			form.AddField("ts", ts + string.Empty);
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
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						// The retry runs as a new coroutine, and this one ends without calling
						// PerformSuccess or PerformFail.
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
			}
			else
			{
				// If the reply has no payload, an empty CurrencyDetails is still returned as a
				// success.
				CurrencyDetails currencies = new CurrencyDetails();
				JSONObject payload = jsonObj.GetField("payload");
				if (payload != null)
				{
					JSONObject currencyPayload = payload.GetField("currencies");
					ServiceCallUtils.SetCurrenciesFromPayload(currencyPayload, ref currencies);
				}
				returnValue = currencies;
				PerformSuccess();
			}
		}
	}
}
