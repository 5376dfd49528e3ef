/*
 * Asks the server to retry a battle against a monster in a dungeon and returns the updated
 * character state. The form and the checksum carry the same six values, followed by the timestamp.
 * After the JobManager coroutine, failures take the usual retry or fail path. A response without
 * "payload" fails with client error -9. Otherwise a CharacterAccountDetails is filled from the
 * payload and returned.
 */
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class RetryBattle : Services.ServiceHandle
    {
        public int monsterIndex;
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        public string dungeonKey = string.Empty;
        public int sns_reward;
        public string requestId = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_RETRY_BATTLE;

            var form = new WWWForm();
            form.AddField("vallador_id", valladorId);
            form.AddField("device_id", deviceId);
            form.AddField("dungeon_key", dungeonKey);
            // monster_index and sns_reward are added as ints. The checksum uses their decimal text
            // in the same positions, so the value 3 appears as "3" in both.
            form.AddField("monster_index", monsterIndex);
            form.AddField("request_id", requestId);
            form.AddField("sns_reward", sns_reward);
            long ts = TimeUtil.GetUnixEpochTime();
            form.AddField("ts", ts.ToString());

            // The checksum order is valladorId, deviceId, dungeonKey, monsterIndex, requestId,
            // sns_reward, ts. The form carries the same values. For example, "a|d|k|3|r|0|1000".
            string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + dungeonKey
                                               + "|" + monsterIndex + "|" + requestId + "|" + sns_reward + "|" + ts, Services.Key);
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
                        // A new Execute run sends the same values with a new ts and checksum. This
                        // run then stops.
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

            // Only the presence of payload is checked here. Its contents are read by
            // SetCharacterFromPayload.
            JSONObject jsonPayload = jsonObj.GetField("payload");
            if (null == jsonPayload)
            {
                PerformFailClientError(-9, "Invalid server response");
                yield break;
            }

            var charDetails = new CharacterAccountDetails();
            // The payload itself is the character object, read directly without looking for a
            // nested "character" field.
            ServiceCallUtils.SetCharacterFromPayload(jsonPayload, ref charDetails);

            returnValue = charDetails;

            PerformSuccess();
        } // Execute()
    } // RetryBattle
} // namespace ServiceCalls
