/*
 * Fetches the daily promotions for the given account through a path-only request. It stores the
 * valid ones in DailyManager.PromoDatas instead of returning them, and returnValue is always null.
 * After the JobManager coroutine, a transport failure is retried or reported. On an "OK" message,
 * the stored list is rebuilt from the payload. Any other message is reported through PerformFail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class DailyPromotion : Services.ServiceHandle
    {
        public string m_valladorId = string.Empty;
        public string m_deviceId = string.Empty;

        public override IEnumerator Execute()
        {
            // The path is command/valladorId/deviceId. Empty ids still produce the two slashes.
            string cmdStr = GLOBAL.SRVCMD_DAILY_PROMOTION + "/" + m_valladorId + "/" + m_deviceId;
            result = Services.ConnectionResults.Busy;
            yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmdStr, null));
            JSONObject jsonObj;
            if (AnalyzeResultsAndBreak(out jsonObj))
            {
                if (IsNoInternet())
                {
                    if (ShouldRetry())
                    {
                        Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
                                    Dbg.NBLogType.COMMON_WARNING);
                        // Execute runs again with the same path. This run stops at the yield
                        // break.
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

            if ("OK" == jsonObj["message"].str)
            {
                // The list is cleared only on an "OK" response. A failed call leaves the previous
                // promotions in place.
                SingletonComponent<DailyManager>.Instance.PromoDatas.Clear();
                JSONObject payload = jsonObj["payload"];
                if (null != payload)
                {
                    foreach (JSONObject tempObj in payload.list)
                    {
                        var tempPromoData = new PromotionData();
                        ServiceCallUtils.SetPromotionFromPayload(tempObj, ref tempPromoData);
                        // A promotion is kept only if it has a non-empty name and one of the four
                        // accepted types. For example, a "gacha" entry named "Spring" is stored,
                        // while a "coupon" entry or one with an empty name is skipped.
                        if (!string.IsNullOrEmpty(tempPromoData.Name) && ValidPromoType(tempPromoData.PromoType))
                        {
                            SingletonComponent<DailyManager>.Instance.PromoDatas.Add(tempPromoData);
                        }
                    }
                }
                returnValue = null;
                PerformSuccess();
            }
            else
            {
                PerformFail(jsonObj["message"].str);
            }
        } // Execute()

        /// <summary>
        /// Ordinal, case-sensitive comparison: "shop" passes but "Shop" does not, and null matches
        /// none of the four values and returns false.
        /// </summary>
        private bool ValidPromoType(string in_promoType)
        {
            return in_promoType == "shop" || in_promoType == "event" || in_promoType == "gacha" || in_promoType == "url";
        }
    } // DailyPromotion
} // namespace ServiceCalls
