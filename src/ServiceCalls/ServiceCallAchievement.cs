/*
 * Four achievement calls share one pattern: optionally hash the request fields with the current
 * Unix time, send them through JobManager, and on failure either restart Execute on Services or
 * report a failure. GetAchievements sends no form and passes its ids in the path. The other three
 * post a form whose checksum is built from pipe-joined fields plus the timestamp. On success each
 * call stores its parsed result in returnValue, if it has one, before calling PerformSuccess. The
 * results are an achievement dictionary, a list of newly unlocked ids, nothing, or a rewards
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ServiceCalls
{
    /// <summary>
    /// ServiceCall - Get Achievements
    /// Will be calling: /achievements/get/[vallador_id]/[device_id]/
    /// </summary>
    public class GetAchievements : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;

        #region "Execute"

        /// <summary>
        /// No form is posted and no checksum is computed; the ids travel only as path segments, in
        /// the order vallador then device.
        /// </summary>
        public override IEnumerator Execute()
        {
            //Forming the command to be posted to the server
            string cmd = GLOBAL.SRVCMD_GET_ACHIEVEMENTS + "/" + valladorId + "/" + deviceId;
            
            //Client Device Operations----------------------------------------------------------
            result = Services.ConnectionResults.Busy;
            //Execute
            yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));

            //-----------------------------------------------------------------------------------
            //Server Device Operation(s)-------------------------------------------------------
            //Check Checksum...
            JSONObject jsonObj = null;
            // When this returns true the request failed. A connection problem restarts the whole
            // coroutine while ShouldRetry allows it; any other failure is reported with the result
            // name.
            if (AnalyzeResultsAndBreak(out jsonObj))
            {
                if (IsNoInternet())
                {
                    if (ShouldRetry())
                    {
                        Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
                                    Dbg.NBLogType.COMMON_WARNING);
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

            var payload = jsonObj["payload"];
            Dictionary<int, AchievementManager.AchievementItem> itemList = new Dictionary<int, AchievementManager.AchievementItem>();
            // The dictionary is filled by ServiceCallUtils from the payload and returned as is, so
            // an empty payload yields an empty dictionary rather than null.
            ServiceCallUtils.GetAchievements(payload, ref itemList);
            
            returnValue = itemList;
            PerformSuccess();
            //------------------------------------------------------------------------------------
        }

        #endregion
    }

    /// <summary>
    /// ServiceCall - Update Achievement Progress
    /// Will be calling: /achievements/updateProgress
    /// </summary>
    public class UpdateAchievementProgress : Services.ServiceHandle
    {
        public string         valladorId = string.Empty;
        public string         deviceId = string.Empty;
        /// <summary>
        /// Each key is an achievement id and each value is its progress; every pair becomes one
        /// numbered form field pair and one checksum segment.
        /// </summary>
        public Dictionary<string, int> achieveIdProgressMap = new Dictionary<string, int>();
		
		public override IEnumerator Execute()
		{
			Dbg.Log("[Info] UpdateAchievementProgress", Dbg.NBLogType.COMMON_LOG);
			
			//Forming the command to be posted to the server
			string cmd = GLOBAL.SRVCMD_UPDATE_PROGRESS;
			
			long ts = TimeUtil.GetUnixEpochTime();
			
			//Client Device Operations----------------------------------------------------------
			string dataForChecksum = valladorId + "|" + deviceId + "|";
			// Both loops enumerate the same unchanged dictionary, so checksum segments and form
			// indexes line up. For example, {a:3, b:5} hashes v|d|a|3|b|5|ts and posts
			// achievement_id0=a, progress0=3, achievement_id1=b, progress1=5.
			foreach (string tempKey in achieveIdProgressMap.Keys)
			{
				dataForChecksum += tempKey + "|" + achieveIdProgressMap[tempKey] + "|";
			}
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);
			
			//Forming the header and setting the values that will be sent to server
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			int i = 0;
			foreach (string tempKey in achieveIdProgressMap.Keys)
			{
				form.AddField("achievement_id" + i, tempKey);
				form.AddField("progress" + i, achieveIdProgressMap[tempKey]);
				++i;
			}
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;
			
			//Execute
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			//-----------------------------------------------------------------------------------

			//Server Device Operation(s)-------------------------------------------------------
			//Check Checksum...
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				if (IsNoInternet())
				{
					if (ShouldRetry())
					{
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
						            Dbg.NBLogType.COMMON_WARNING);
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
						
			var payload = jsonObj.GetField("payload");
			List<string> achievedIdList = new List<string>();
			
			achievedIdList.Clear();
			// A null, JSON null or empty payload skips parsing, and an empty list is still
			// returned as a success.
			if (payload != null && payload.type != JSONObject.Type.NULL && !payload.IsEmptyArray() && payload.Count > 0)
			{
				foreach (JSONObject tempObj in payload.list)
				{
					// An entry counts only when is_unlocked is exactly the string "1" and an
					// achievement_id is present; entries that are merely in progress are ignored.
					if (tempObj.HasField("is_unlocked") && tempObj.GetField("is_unlocked").str == "1" &&
					    tempObj.HasField("achievement_id"))
					{
						string tempId = tempObj["achievement_id"].str;
						achievedIdList.Add(tempId);
						Dbg.Log("Achievement: " + tempId + " unlocked", Dbg.NBLogType.COMMON_LOG);
					}
				}
			}

			// Callers receive only the ids that the server reports as unlocked by this update.
			returnValue = achievedIdList;
			PerformSuccess();
			//------------------------------------------------------------------------------------
        }

       
    }

    /// <summary>
    /// ServiceCall - Mark Achievement
    /// Will be calling: /achievements/mark
    /// </summary>
    public class MarkAchievements : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        /// <summary>
        /// Must be set before Execute runs, because both the checksum loop and the form loop
        /// enumerate it.
        /// </summary>
        public List<string> ids;
		
		public override IEnumerator Execute()
		{
			//Forming the command to be posted to the server
			string cmd = GLOBAL.SRVCMD_MARK_ACHIEVEMENTS;
			
			long ts = TimeUtil.GetUnixEpochTime();
			
			//Client Device Operations----------------------------------------------------------
			string dataForChecksum = valladorId + "|" + deviceId + "|";
			// Ids are hashed in list order, matching the achievement_id0..n-1 form fields; ids x
			// and y give v|d|x|y|ts.
			foreach (string id in ids)
			{
				dataForChecksum += id + "|";
			}
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);
			
			//Forming the header and setting the values that will be sent to server
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			for (int i = 0; i < ids.Count; i++)
			{
				form.AddField("achievement_id" + i, ids[i]);
			}
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;
			
			//Execute
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			//-----------------------------------------------------------------------------------

			//Server Device Operation(s)-------------------------------------------------------
			//Check Checksum...
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				if (IsNoInternet())
				{
					if (ShouldRetry())
					{
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
						            Dbg.NBLogType.COMMON_WARNING);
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
            
			// Marking returns no data, so returnValue is left untouched and only success is
			// signalled.
			PerformSuccess();
			//------------------------------------------------------------------------------------
		}

       
    }

	/// <summary>
	/// ServiceCall - Claim Achievement
	/// Will be calling: /achievements/claim
	/// </summary>
	public class ClaimAchievement : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string achievement_id = string.Empty;
		
		public override IEnumerator Execute()
		{
			//Forming the command to be posted to the server
			string cmd = GLOBAL.SRVCMD_CLAIM_ACHIEVEMENTS;
			
			long ts = TimeUtil.GetUnixEpochTime();
			
			//Client Device Operations----------------------------------------------------------
			string dataForChecksum = valladorId + "|" + deviceId + "|" + achievement_id + "|";
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);
			
			//Forming the header and setting the values that will be sent to server
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("achievement_id", achievement_id);
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;
			
			//Execute
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			//-----------------------------------------------------------------------------------

			//Server Device Operation(s)-------------------------------------------------------
			//Check Checksum...
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				if (IsNoInternet())
				{
					if (ShouldRetry())
					{
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
						            Dbg.NBLogType.COMMON_WARNING);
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
			
			// Without a payload, returnValue is not assigned but PerformSuccess still runs.
			if (jsonObj.HasField("payload"))
			{
				var payload = jsonObj["payload"];
				AchievementManager.AchievementRewards tempRewards = new AchievementManager.AchievementRewards();
				
				if (payload.HasField("rewards"))
				{
					var rewardPayload = payload["rewards"];
					
					// The achievement id is copied into the rewards only when a rewards block
					// exists.
					tempRewards.achievementId = achievement_id;
					
					if (rewardPayload.HasField("reward_xp"))
					{
						tempRewards.rewardXP = int.Parse(rewardPayload["reward_xp"].str);
					}
					
					if (rewardPayload.HasField("reward_igc"))
					{
						tempRewards.rewardIgc = int.Parse(rewardPayload["reward_igc"].str);
					}
					
					if (rewardPayload.HasField("item_id"))
					{
						string tempItemStr = rewardPayload["item_id"].str;
						// A comma-separated value is split into separate ids, so "3,7" adds "3"
						// and "7". A single non-empty value adds one id, and an empty string adds
						// none.
						if (tempItemStr.Contains(","))
						{
							string[] tempItemStrs = tempItemStr.Split(',');
							foreach (string temp in tempItemStrs)
							{
								tempRewards.rewardItemIds.Add(temp);
							}
						}
						else if (!string.IsNullOrEmpty(tempItemStr))
						{
							tempRewards.rewardItemIds.Add(tempItemStr);
						}
					}
					
					if (rewardPayload.HasField("pet_id"))
					{
						string tempPetStr = rewardPayload["pet_id"].str;
						// Pet ids follow the same rule as item ids: split on commas, otherwise add
						// the single value if it is not empty.
						if (tempPetStr.Contains(","))
						{
							string[] tempPetStrs = tempPetStr.Split(',');
							foreach (string temp in tempPetStrs)
							{
								tempRewards.rewardPetIds.Add(temp);
							}
						}
						else if (!string.IsNullOrEmpty(tempPetStr))
						{
							tempRewards.rewardPetIds.Add(tempPetStr);
						}
					}
					
					if (rewardPayload.HasField("diamond"))
					{
						tempRewards.rewardPrem = int.Parse(rewardPayload["diamond"].str);
					}
				}
				
				if (payload.HasField("character"))
				{
					JSONObject jsonChar = payload["character"];
					if (jsonChar != null)
					{
						// Level and exp are copied out separately before the full character record
						// is filled into characterData.
						tempRewards.currentPlayerLevel = ServiceCallUtils.GetField<int>(jsonChar, "level");
						tempRewards.currentPlayerXP = ServiceCallUtils.GetField<int>(jsonChar, "exp");
						
						ServiceCallUtils.SetCharacterFromPayload(jsonChar, ref tempRewards.characterData);
					}
				}
				
				if (payload.HasField("currencies"))
				{
					JSONObject jsonCurrencies = payload["currencies"];
					if (jsonCurrencies != null)
					{
						// Currencies are applied after the character data, into the same
						// characterData object.
						ServiceCallUtils.SetCurrenciesFromPayload(jsonCurrencies, ref tempRewards.characterData.currencies);
					}
				}
				
				Dbg.Log("[Info] The Achievement reward: "+tempRewards.ToString(), Dbg.NBLogType.COMMON_LOG);
				returnValue = tempRewards;
			}
			PerformSuccess();
			//------------------------------------------------------------------------------------
		}
	}
}
