/*
 * Sends a signed form post that adds one or more Facebook friend ids to the given account. Each id
 * becomes its own numbered form field. The same ids, in the same order, are appended to the
 * pipe-separated string that is signed with the timestamp. The coroutine waits for the query
 * started on JobManager. A failed query then restarts Execute, fails as no-internet, or fails with
 * the result text. A successful one ends with no return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class AddFacebookFriend : Services.ServiceHandle
    {
        public List<string> fbids;
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_ADD_FACEBOOK_FRIEND;
            // A null or empty list fails at once with client error -10, before any form is built,
            // so no query is sent.
            if (null == fbids || fbids.Count <= 0)
            {
                Dbg.LogError("empty fbids", Dbg.NBLogType.COMMON_ERROR);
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
                // Ids are numbered from zero. With ["x","y"], the form gets facebook_friend_id0=x
                // and facebook_friend_id1=y, and the checksum input grows from "v|d|" to
                // "v|d|x|y|". The timestamp is then appended, giving "v|d|x|y|1000".
                while (fbids.Count > i)
                {
                    form.AddField("facebook_friend_id"+i, fbids[i]);
                    szDataForChecksum = szDataForChecksum + fbids[i] + "|";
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
                        // The retry is a new Execute run on the Services singleton, so ts and the
                        // checksum are computed again. This run ends at the yield break below.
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
    } // AddFacebookFriend
} // namespace ServiceCalls
