/*
 * Sends a signed request to exchange a holy shop entry and turns the server reply into a
 * CommonRewards result. Execute posts the fields, a Unix timestamp and a checksum through
 * WaitForQuery. On a connection failure it either schedules itself again or reports no internet,
 * and other failures report the result code. On success it fills in currencies, one item and pet
 * data before PerformSuccess.
 */
using Models;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace ServiceCalls
{
	public class ExchangeHolyDiamonds : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string holyShopId = string.Empty;
		public string requestId = string.Empty;
		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_EXCHANGE_HOLY_DIAMONDS;
			long ts = TimeUtil.GetUnixEpochTime();
			// The checksum covers the four ids and then ts, joined by "|" in this order, and the
			// same ts is posted below.
			string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + holyShopId + "|" + requestId + "|" + ts, Services.Key);
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("holy_shop_id", holyShopId);
			form.AddField("request_id", requestId);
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
						// The retry is a fresh coroutine on the Services singleton, and this run
						// simply ends after scheduling it.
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
				CommonRewards returnReward = new CommonRewards();
				JSONObject payload = jsonObj.GetField("payload");
				if (payload != null)
				{
					JSONObject currenciesPayload = payload.GetField("currencies");
					ServiceCallUtils.SetCurrenciesFromPayload(currenciesPayload, ref returnReward.currencies);
					JSONObject itemPayload = payload.GetField("items");
					// Only the first entry of items is read, so a null, empty or empty-array field
					// leaves returnReward.item at its default.
					if (itemPayload != null && itemPayload.Count > 0 && itemPayload[0] != null && !itemPayload.IsEmptyArray())
					{
						ServiceCallUtils.SetItemFromPayload(itemPayload[0], ref returnReward.item);
					}
					JSONObject petPayload = payload.GetField("pets");
					ServiceCallUtils.SetPetDataFromPayload(petPayload, out returnReward.pet);
				}
				// A reply without a payload still succeeds, with an empty CommonRewards.
				returnValue = returnReward;
				PerformSuccess();
			}
		}
	}
}
