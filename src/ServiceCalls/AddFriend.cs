/*
 * Sends a signed form post that asks to add the account friendId as a friend of the given account.
 * The checksum covers the caller's two ids, the target id and the timestamp. The same timestamp
 * value goes into the form's "ts" field, so the signed and sent values agree. After the JobManager
 * coroutine finishes, a failed query either restarts Execute, fails as no-internet, or fails with
 * the result text. A successful query ends with no return value.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class AddFriend : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        public string friendId = string.Empty;
        public string isStranger = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_ADD_FRIEND;

            long ts = TimeUtil.GetUnixEpochTime();
            // The trailing pipe comes before ts, for example "a|d|f|1000". The target id is sent
            // as "to_vallador_id".
            string dataForChecksum = valladorId + "|" + deviceId + "|" + friendId + "|";
            string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);

            var form = new WWWForm();
            form.AddField("vallador_id", valladorId);
            form.AddField("device_id", deviceId);
            form.AddField("to_vallador_id", friendId);
            form.AddField("ts", ts.ToString());
            form.AddField("checksum", checksum);

            // result is set to Busy before the query starts. On a failure that is not a connection
            // problem, result's text is the message passed to PerformFail.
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
                        // A new Execute run is started on the Services singleton, so it takes a
                        // new timestamp and checksum. The current run then stops at the yield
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

            returnValue = null;

            PerformSuccess();
        } // Execute()
    } // AddFriend
} // namespace ServiceCalls
