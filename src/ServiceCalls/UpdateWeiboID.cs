/*
 * Links a Weibo id to the given account through a signed form post. The form carries the two ids,
 * the Weibo id and the timestamp. The checksum is built from the same values in pipe-separated
 * order. After the JobManager coroutine, a connection failure may be retried, and other failures
 * report the result text. A success returns nothing.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class UpdateWeiboID : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        public string weiboId = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_UPDATE_WEIBO_ID;

            long ts = TimeUtil.GetUnixEpochTime();
            // Unlike the friend requests, there is no pipe after the last id. The timestamp is
            // appended directly, so "a|d|w" with ts 1000 is signed as "a|d|w1000".
            string szDataForChecksum = valladorId + "|" + deviceId + "|" + weiboId;

            var form = new WWWForm();
            form.AddField("vallador_id", valladorId);
            form.AddField("device_id", deviceId);
            form.AddField("weibo_id", weiboId);
            form.AddField("ts", ts.ToString());

            string checksum = Services.GenerateChecksum(szDataForChecksum + ts, Services.Key);

            form.AddField("checksum", checksum);

            Dbg.Log("checksum : " + szDataForChecksum + ts, Dbg.NBLogType.COMMON_LOG);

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
                        // A new Execute run takes a new timestamp and checksum. The current
                        // coroutine ends at the yield break.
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

            returnValue = null;

            PerformSuccess();
        } // Execute()
    } // UpdateWeiboID
} // namespace ServiceCalls
