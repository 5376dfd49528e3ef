/*
 * Saves a leaderboard score through a signed form post. The checksum covers the two ids, the score
 * and the timestamp. After the JobManager coroutine, a failed query is retried, reported as
 * no-internet, or reported with the result text. Otherwise the raw response is logged when
 * available, and the server's "message" decides between success and failure. A success returns
 * nothing.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class SaveScore : Services.ServiceHandle
    {
        public int m_score;
        public string m_valladorId = string.Empty;
        public string m_deviceId = string.Empty;

        /// <summary>
        /// Empty constructor. The fields are set by the caller before Execute runs.
        /// </summary>
        public SaveScore()
        {
        }

        public override IEnumerator Execute()
        {
            string cmdStr = GLOBAL.SRVCMD_LEADERBOARD_SAVE_SCORE;

            long currentTime = TimeUtil.GetUnixEpochTime();

            // The checksum input is "valladorId|deviceId|score|ts". For example, a score of 250
            // gives "a|d|250|1000". The same score and currentTime are sent in the form.
            string checksum = Services.GenerateChecksum(m_valladorId + "|" + m_deviceId + "|" + m_score + "|" + currentTime,
                                                        Services.Key);

            Dbg.Log("generated checksum = " + checksum, Dbg.NBLogType.SERVICES);

            var form = new WWWForm();
            form.AddField("vallador_id", m_valladorId);
            form.AddField("device_id", m_deviceId);
            form.AddField("new_score", m_score);
            form.AddField("ts", currentTime.ToString());
            form.AddField("checksum", checksum);

            result = Services.ConnectionResults.Busy;

            yield return SingletonComponent<JobManager>.Instance.
                                StartCoroutine(WaitForQuery(cmdStr, form));

            JSONObject jsonObj;
            if (AnalyzeResultsAndBreak(out jsonObj))
            {
                if (IsNoInternet())
                {
                    if (ShouldRetry())
                    {
                        Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
                                    Dbg.NBLogType.COMMON_WARNING);
                        // The retry recomputes currentTime and the checksum in a new Execute run.
                        // This run then ends.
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

            // The raw response text is logged only when the connection has finished and its text
            // is not null. The log does not change the outcome.
            if (UrlConnection.isDone && null != UrlConnection.text)
            {
                Dbg.Log("[Info, Debug] SaveScore raw data: " + UrlConnection.text,
                        Dbg.NBLogType.SERVICES);
            }

            // Check the actual result
            if ("OK" == jsonObj["message"].str)
            {
                // This point is reached only when the message is "OK". Any other message is
                // reported through PerformFail.
                returnValue = null;
                PerformSuccess();
            }
            else
            {
                PerformFail(jsonObj["message"].str);
            }
        } // Execute()
    } // SaveScore
} // namespace ServiceCalls
