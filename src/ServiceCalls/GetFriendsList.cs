/*
 * Fetches one page of the player's friends and builds a FriendAccountDetails list. The ids and
 * offset are sent in the command path with no form or checksum. Each friend entry supplies ids,
 * name, an optional cooldown, and character data filled by two separate parsers.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
    public class GetFriendsList : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        public int offset;

        /// <summary>
        /// Returns false for this call, overriding the base ServiceHandle answer.
        /// </summary>
        public override bool IsAnalyticsActivity()
        {
            return false;
        }

        public GetFriendsList() { }

        public override IEnumerator Execute()
        {
            // The path is command/valladorId/deviceId/offset; offset 20 ends the path with "/20".
            string cmd = GLOBAL.SRVCMD_GET_FRIENDS_LIST + "/" + valladorId + "/" + deviceId + "/" + offset;

            result = Services.ConnectionResults.Busy;
            yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));
            JSONObject jsonObj = null;
            if (AnalyzeResultsAndBreak(out jsonObj))
            {
                if (IsNoInternet())
                {
                    if (ShouldRetry())
                    {
                        Dbg.LogWarn("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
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

            JSONObject payload = jsonObj["payload"];
            List<FriendAccountDetails> friends = new List<FriendAccountDetails>();

            // The payload is read as an array of friend objects, and an empty array yields an
            // empty list.
            if (!payload.IsEmptyArray())
            {
                foreach (JSONObject friend in payload.list)
                {
                    FriendAccountDetails details = new FriendAccountDetails();

                    details.valladorId = friend["vallador_id"].str;
                    details.deviceId = friend["device_id"].str;
                    details.name = friend["name"].str;

                    // coolDown takes whatever tempInt holds after NBGeneric.TryParse, starting
                    // from 0. Without the field, coolDown keeps its default.
                    if (friend.HasField("cooldown"))
                    {
                        int tempInt = 0;
                        NBGeneric.TryParse(friend["cooldown"].str, out tempInt);
                        details.coolDown = tempInt;
                    }


                    JSONObject character = friend["character"];

                    // The same character JSON is read twice: first for the character, then for its
                    // pet data.
                    ServiceCallUtils.SetCharacterFromPayload(character, ref details.character);
                    ServiceCallUtils.GetFriendPetDataFromPayload(character, ref details.character);

                    friends.Add(details);
                }
            }

            returnValue = friends;
            PerformSuccess();

            yield break;
        } // run
    }
}
