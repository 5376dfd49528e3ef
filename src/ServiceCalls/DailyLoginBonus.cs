/*
 * Fetches the list of daily login bonuses for the given account. The ids are put in the request
 * path, and no form and no checksum are sent. After the JobManager coroutine, a transport failure
 * takes the retry or fail path. Otherwise the server's "message" decides success. On "OK", each
 * payload element becomes one DailyBonusData in a returned list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class DailyLoginBonus : Services.ServiceHandle
    {
        public string m_valladorId = string.Empty;
        public string m_deviceId = string.Empty;

        public override IEnumerator Execute()
        {
            // The ids go in the path: command/valladorId/deviceId.
            string cmdStr = GLOBAL.SRVCMD_DAILY_BONUS + "/" + m_valladorId + "/" + m_deviceId;
            result = Services.ConnectionResults.Busy;
            // The form is null here. The request carries only the command path built above.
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
                        // A retry rebuilds the same path and runs Execute again. This run ends.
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

            // Success and a list are produced only for an "OK" message. Otherwise the message is
            // reported through PerformFail.
            if ("OK" == jsonObj["message"].str)
            {
                JSONObject payload = jsonObj["payload"];
                // The list is created before the payload check. A response without "payload"
                // therefore returns an empty list instead of null.
                var tempDataList = new List<Models.DailyBonusData>();

                if (null != payload)
                {
                    // List order follows payload.list: the first element becomes index 0, and so
                    // on.
                    foreach (JSONObject tempObj in payload.list)
                    {
                        var tempData = new Models.DailyBonusData();
                        ServiceCallUtils.SetDailyBonusDataFromPayload(tempObj, ref tempData);
                        tempDataList.Add(tempData);
                    }
                }
	            returnValue = tempDataList; 
                PerformSuccess();
            }
            else
            {
                PerformFail(jsonObj["message"].str);
            }
        } // Execute()
    } // DailyLoginBonus
} // namespace ServiceCalls
