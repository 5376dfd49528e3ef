/*
 * Fetches the store's item list with a request that has no parameters, form or checksum. It
 * returns the items parsed from "payload" as a list of ServerStoreItem. It also overrides the base
 * handle's analytics flag. Failures take the usual retry, no-internet or result-text path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class GetStoreItems : Services.ServiceHandle
    {
        /// <summary>
        /// Returns a constant false. This is the handle's answer when asked whether it is an
        /// analytics activity.
        /// </summary>
        public override bool IsAnalyticsActivity()
        {
            return false;
        }

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_SHOP_ITEMS;
            result = Services.ConnectionResults.Busy;
            yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));
            JSONObject jsonObj;
            if (AnalyzeResultsAndBreak(out jsonObj))
            {
                if (IsNoInternet())
                {
                    if (ShouldRetry())
                    {
                        Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
                                    Dbg.NBLogType.COMMON_WARNING);
                        // A retry repeats the same parameterless query, and this run ends.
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
            var details = new List<Models.ServerStoreItem>();

            // payload is not checked for null here. It is passed straight to
            // ServerStoreFromPayload, which fills details through the ref argument.
            JSONObject payload = jsonObj["payload"];

            ServiceCallUtils.ServerStoreFromPayload(payload, ref details);

            returnValue = details;

            PerformSuccess();
        } // Execute()
    } // GetStoreItems
} // namespace ServiceCalls
