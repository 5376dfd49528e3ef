/*
 * Claims the daily bonus for the given account through a signed form post and returns the bonus
 * data the server sends back. The checksum covers the two ids and the timestamp. After the
 * JobManager coroutine, failures follow the usual retry or fail path. On success, a DailyBonusData
 * filled from "payload" is returned.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class DailyBonusClaim : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_DAILY_CLAIM;

            long ts = TimeUtil.GetUnixEpochTime();
            // The checksum input is "valladorId|deviceId|ts". The form's "ts" field must hold this
            // same ts value.
            string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + ts, Services.Key);

            var form = new WWWForm();
            form.AddField("vallador_id", valladorId);
            form.AddField("device_id", deviceId);
            form.AddField("ts", ts.ToString());
            form.AddField("checksum", checksum);

            result = Services.ConnectionResults.Busy;

            yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));

            JSONObject jsonObj;
            if (AnalyzeResultsAndBreak(out jsonObj))
            {
                if (IsNoInternet())
                {
                    if (ShouldRetry())
                    {
                        Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
                                    Dbg.NBLogType.COMMON_WARNING);
                        // A new Execute run re-signs the request with a new timestamp. This run
                        // then ends.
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

            // ret is created before the payload check. A response without "payload" therefore
            // still succeeds and returns this unfilled DailyBonusData.
            var ret = new Models.DailyBonusData();

            JSONObject payload = jsonObj.GetField("payload");
            if (null != payload)
            {
                // SetDailyBonusDataFromPayload fills ret in place through the ref argument.
                ServiceCallUtils.SetDailyBonusDataFromPayload(payload, ref ret);
            }

            returnValue = ret;

            PerformSuccess();
        } // Execute()
    } // DailyBonusClaim
} // namespace ServiceCalls
