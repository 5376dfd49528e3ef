/*
 * Sends a signed form post that adds one or more Weibo friend ids to the given account. It works
 * like the Facebook variant, with weibo_friend_id fields and its own server command. Each id is
 * sent as a numbered field and is also appended, in the same order, to the pipe-separated checksum
 * input. After the JobManager coroutine, a failed query is retried, reported as no-internet, or
 * reported with the result text. Otherwise the call succeeds with no return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class AddWeiboFriend : Services.ServiceHandle
    {
        public List<string> wbids;
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_ADD_FWEIBO_FRIEND;
            // The list must hold at least one id. Null or empty fails with client error -10, and
            // no request is made.
            if (null == wbids || wbids.Count <= 0)
            {
                Dbg.LogError("empty wbids", Dbg.NBLogType.COMMON_ERROR);
                PerformFailClientError(-10, "Invalid Parameter");
                yield break;
            }
            long ts = TimeUtil.GetUnixEpochTime();
            string szDataForChecksum = valladorId + "|" + deviceId + "|";

            var form = new WWWForm();
            form.AddField("vallador_id", valladorId);
            form.AddField("device_id", deviceId);
            {
                int i = 0;
                // The field index and the checksum order come from the same loop. For ["p","q"],
                // the fields are weibo_friend_id0=p and weibo_friend_id1=q, and the checksum input
                // becomes "v|d|p|q|" before ts is appended.
                while (wbids.Count > i)
                {
                    form.AddField("weibo_friend_id" + i, wbids[i]);
                    szDataForChecksum = szDataForChecksum + wbids[i] + "|";
                    ++i;
                }
            }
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
                        // A new Execute run recomputes ts and the checksum. This run then leaves
                        // through the yield break.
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
    } // AddWeiboFriend
} // namespace ServiceCalls
