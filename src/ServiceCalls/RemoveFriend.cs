using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    /// <summary>
    /// Removes friendId from the friend list. Success returns null.
    /// </summary>
    public class RemoveFriend : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        public string friendId = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_REMOVE_FRIEND;

            long ts = TimeUtil.GetUnixEpochTime();
            // The checksum input is "valladorId|deviceId|friendId|" followed by ts, for example
            // "a|d|f|1000".
            string dataForChecksum = valladorId + "|" + deviceId + "|" + friendId + "|";
            string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);

            var form = new WWWForm();
            form.AddField("vallador_id", valladorId);
            form.AddField("device_id", deviceId);
            form.AddField("to_vallador_id", friendId);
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
                        // The retry rebuilds the checksum with a new timestamp.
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
    } // RemoveFriend
}// namespace ServiceCalls
