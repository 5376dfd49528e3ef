/*
 * Fetches the account's allies, split into strangers and friends, through a path-only request, and
 * returns them as one AlliesDetails. After the JobManager coroutine and the usual retry or fail
 * handling, the response is checked step by step. A missing payload, stranger or friends field, or
 * a null entry or missing character in either list, fails the whole call with client error -9.
 * Each entry is turned into a FriendAccountDetails: ids and name are read with empty-string
 * defaults, and character and pet data are filled from the nested "character" object.
 */
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class GetAlliesList : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;

        public override IEnumerator Execute()
        {
            // The ids go in the path: command/valladorId/deviceId.
            string cmd = GLOBAL.SRVCMD_GET_ALLIES_LIST +"/"+ valladorId +"/"+ deviceId;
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
                        // Execute runs again with the same path, and this run ends.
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

            // The checks go from outside in: payload, then stranger, then friends. The first one
            // missing ends the call with client error -9, before any list is read.
            JSONObject jsonPayload = jsonObj.GetField("payload");
            if (null == jsonPayload)
            {
                PerformFailClientError(-9, "Invalid server response");
                yield break;
            }
            // Both "stranger" and "friends" must be present even when they are empty. Leaving out
            // either key fails the call.
            JSONObject jsonStranger = jsonPayload.GetField("stranger");
            if (null == jsonStranger)
            {
                PerformFailClientError(-9, "Invalid server response");
                yield break;
            }
            JSONObject jsonFriends = jsonPayload.GetField("friends");
            if (null == jsonFriends)
            {
                PerformFailClientError(-9, "Invalid server response");
                yield break;
            }

            var details = new AlliesDetails();
            {
                // Empty arrays are skipped, so a response such as {"stranger":[],"friends":[]}
                // succeeds with two empty lists.
                if (!jsonStranger.IsEmptyArray())
                {
                    foreach (JSONObject jsonStrangerInfo in jsonStranger.list)
                    {
                        // Failing here drops any entries already added to details, so the caller
                        // gets an error rather than a partial list.
                        if (null == jsonStrangerInfo)
                        {
                            PerformFailClientError(-9, "Invalid server response");
                            yield break;
                        }
                        JSONObject jsonStrangerCharacter = jsonStrangerInfo.GetField("character");
                        if (null == jsonStrangerCharacter)
                        {
                            PerformFailClientError(-9, "Invalid server response");
                            yield break;
                        }
                        var stranger = new FriendAccountDetails();
                        // Missing string fields fall back to empty strings instead of failing the
                        // call.
                        stranger.valladorId = ServiceCallUtils.GetStringField(jsonStrangerInfo, "vallador_id", string.Empty);
                        stranger.deviceId = ServiceCallUtils.GetStringField(jsonStrangerInfo, "device_id", string.Empty);
                        stranger.name = ServiceCallUtils.GetStringField(jsonStrangerInfo, "name", string.Empty);
                        // Strangers are marked as not friends, and no cooldown is read for them.
                        stranger.isFriend = false;
                        ServiceCallUtils.SetCharacterFromPayload(jsonStrangerCharacter, ref stranger.character);
                        // Both calls fill the same character object from the same JSON. The
                        // character fields are set first, and the pet data is added to that object
                        // afterwards.
                        ServiceCallUtils.GetFriendPetDataFromPayload(jsonStrangerCharacter, ref stranger.character);
                        details.m_listStranger.Add(stranger);
                    }
                }
                if (!jsonFriends.IsEmptyArray())
                {
                    foreach (JSONObject jsonFriendInfo in jsonFriends.list)
                    {
                        if (null == jsonFriendInfo)
                        {
                            PerformFailClientError(-9, "Invalid server response");
                            yield break;
                        }
                        JSONObject jsonFriendCharacter = jsonFriendInfo.GetField("character");
                        if (null == jsonFriendCharacter)
                        {
                            PerformFailClientError(-9, "Invalid server response");
                            yield break;
                        }
                        // Friend entries get a cooldown read as an int from "cooldown". isFriend
                        // is not assigned here.
                        var friend = new FriendAccountDetails();
                        friend.valladorId = ServiceCallUtils.GetStringField(jsonFriendInfo, "vallador_id", string.Empty);
                        friend.deviceId = ServiceCallUtils.GetStringField(jsonFriendInfo, "device_id", string.Empty);
                        friend.name = ServiceCallUtils.GetStringField(jsonFriendInfo, "name", string.Empty);
                        friend.coolDown = ServiceCallUtils.GetField<int>(jsonFriendInfo, "cooldown");
                        ServiceCallUtils.SetCharacterFromPayload(jsonFriendCharacter, ref friend.character);
                        ServiceCallUtils.GetFriendPetDataFromPayload(jsonFriendCharacter, ref friend.character);
                        details.m_listFriends.Add(friend);
                    }
                }
            }
            // The order inside each list follows the JSON arrays, with strangers and friends kept
            // in separate lists.
            returnValue = details;
            PerformSuccess();
            yield break;
        } // Execute()
    } // GetAlliesList
} // namespace ServiceCalls
