/*
 * Loads the global and social leaderboards into the shared LeaderboardManager instead of returning
 * data. Each Execute sends a path-only request and handles failures as the other service calls do.
 * It then requires the message "OK" before clearing its board and refilling it from rankings and
 * the area around the user. Both boards are dictionaries keyed by rank, filled by each class's
 * SetDataToClientLeaderBoard. The player's own entry and the expiry string are also stored on the
 * manager. returnValue is always null on success.
 */
using System.Collections;
using Models;

namespace ServiceCalls
{
	/// <summary>
	/// ServiceCall - Get Global Leader Board
	/// Will be calling: /leaderboard/global/[offset]/[vallador_id]/[device_id]/
	/// </summary>
	public class GetGlobalLeaderboard : Services.ServiceHandle
	{
		/// <summary>
		/// Paging offset; it is the first path segment in the global request.
		/// </summary>
		public int m_offset;
		public string m_valladorId = string.Empty;
		public string m_deviceId = string.Empty;

		public override IEnumerator Execute()
		{
			Dbg.Log("[Info] GetGlobalLeaderboard() called", Dbg.NBLogType.SERVICES);

			//Forming the command to be posted to the server
			string cmdStr = GLOBAL.SRVCMD_LEADERBOARD_GLOBAL + "/" + m_offset + "/" + m_valladorId + "/" + m_deviceId;

			long currentTime = TimeUtil.GetUnixEpochTime();

			//Client Device Operations----------------------------------------------------------
			string checksum = Services.GenerateChecksum(m_offset + "|" + m_valladorId + "|" + m_deviceId + "|" + currentTime, Services.Key);
			// The checksum is only logged here; the request posts no form.
			Dbg.Log("generated checksum = " + checksum, Dbg.NBLogType.SERVICES);

			result = Services.ConnectionResults.Busy;

			//Execute
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmdStr, null));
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


			// A non-"OK" message is passed straight to PerformFail and leaves the leaderboard as
			// it was.
			if ("OK" == jsonObj["message"].str)
			{
				// The board is cleared before refilling, so ranks from an earlier page do not
				// remain.
				SingletonComponent<LeaderboardManager>.Instance.m_Leaderboard.Clear();
				var payload = jsonObj["payload"];
				if (payload.HasField("rankings"))
				{
					// Rankings and the user's area both merge into the same rank-keyed dictionary,
					// and area entries override rankings at equal ranks.
					SetDataToClientLeaderBoard(payload["rankings"]);
				}
				else
				{
					Dbg.LogWarn("[Warn] Unable to find \"rankings\" in return payload.", Dbg.NBLogType.SERVICES);
				}

				if (payload.HasField("user_area"))
				{
					var userAreaPayload = payload["user_area"];
					if (userAreaPayload.HasField("user"))
					{
						// The user's own row is written into m_player and is not added to the
						// global board.
						ServiceCallUtils.SetLeaderboardDataFromPayload(
							userAreaPayload["user"], ref SingletonComponent<LeaderboardManager>.Instance.m_player);

					}
					else
					{
						Dbg.LogWarn("[Warn] Unable to find \"user\" in return payload.", Dbg.NBLogType.SERVICES);
					}

					if (userAreaPayload.HasField("area"))
					{
						SetDataToClientLeaderBoard(userAreaPayload["area"]);
					}
					else
					{
						Dbg.LogWarn("[Warn] Unable to find \"area\" in return payload.", Dbg.NBLogType.SERVICES);
					}
				}
				else
				{
					Dbg.LogWarn("[Warn] Unable to find \"user_area\" in return payload.", Dbg.NBLogType.SERVICES);
				}

				if (payload.HasField("expiry"))
				{
					// Expiry is kept as the raw string from the server.
					LeaderboardManager.Instance.ExpiryTimeStr = payload["expiry"].str;
				}

				returnValue = null;
				PerformSuccess();
			}
			else
			{
				PerformFail(jsonObj["message"].str);
			}
			//------------------------------------------------------------------------------------
		}

		/// <summary>
		/// Each element's rank, returned by SetLeaderboardDataFromPayload, becomes its dictionary
		/// key after pet data is attached. An empty array only logs a warning.
		/// </summary>
		private void SetDataToClientLeaderBoard(JSONObject p_data)
		{
			if (!p_data.IsEmptyArray())
			{
				foreach (JSONObject temp in p_data.list)
				{
					LeaderPlayer tempP = new LeaderPlayer(0, string.Empty, 0);
					int tempRank = ServiceCallUtils.SetLeaderboardDataFromPayload(temp, ref tempP);
					ServiceCallUtils.GetFriendPetDataFromPayload(temp, ref tempP.CharaAccountData);
					
					// A rank already present is replaced, so the last element with a given rank
					// wins.
					if (SingletonComponent<LeaderboardManager>.Instance.m_Leaderboard.ContainsKey(tempRank))
					{
						SingletonComponent<LeaderboardManager>.Instance.m_Leaderboard.Remove(tempRank);
					}
					SingletonComponent<LeaderboardManager>.Instance.m_Leaderboard.Add(tempRank, tempP);
				}
			}
			else
			{
				Dbg.LogWarn("[Warn] The global leader board rankings is empty", Dbg.NBLogType.COMMON_WARNING);
			}
		}
    }



    /// <summary>
    /// ServiceCall - Get Local Leader Board(Social)
    /// Will be calling: /leaderboard/local/[vallador_id]/[device_id]/[offset]/
    /// </summary>
    public class GetSocialLeaderboard : Services.ServiceHandle
    {
        public int m_offset;
		public string m_valladorId = string.Empty;
		public string m_deviceId = string.Empty;

        /// <summary>
        /// The social path orders its segments vallador, device, offset, unlike the global call
        /// where offset comes first.
        /// </summary>
        public override IEnumerator Execute()
        {
            // Forming the command to be posted to the server
            string cmdStr = GLOBAL.SRVCMD_LEADERBOARD_LOCAL + "/" + m_valladorId + "/" + m_deviceId + "/" + m_offset;

            long currentTime = TimeUtil.GetUnixEpochTime();
            //Client Device Operations----------------------------------------------------------

            string checksum = Services.GenerateChecksum(m_valladorId + "|" + m_deviceId + "|" + m_offset + "|" + currentTime, Services.Key);
            Dbg.Log("generated checksum = " + checksum, Dbg.NBLogType.SERVICES);

            result = Services.ConnectionResults.Busy;
            //Execute
            yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmdStr, null));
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

			if ("OK" == jsonObj["message"].str)
			{
				// Cleared only after an "OK" message, so a failed call keeps the previous social
				// board.
				SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard.Clear();
				var payload = jsonObj["payload"];
				if (payload.HasField("rankings"))
				{
					SetDataToClientLeaderBoard(payload["rankings"]);
				}
				else
				{
					Dbg.LogWarn("[Warn] Unable to find \"rankings\" in return payload.", Dbg.NBLogType.COMMON_WARNING);
				}


				if (payload.HasField("user_area"))
				{
					var userAreaPayload = payload["user_area"];
					if (userAreaPayload.HasField("user"))
					{
						ServiceCallUtils.SetLeaderboardDataFromPayload(
							userAreaPayload["user"], ref SingletonComponent<LeaderboardManager>.Instance.m_socialPlayer);
						// The user is added under their own rank only if rankings did not already
						// fill that rank. The area entries processed next can still replace it,
						// because SetDataToClientLeaderBoard overwrites ranks that are already
						// present.
						if (!SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard.ContainsKey(
							SingletonComponent<LeaderboardManager>.Instance.m_socialPlayer.Rank))
						{
							SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard.Add(
								SingletonComponent<LeaderboardManager>.Instance.m_socialPlayer.Rank,
								SingletonComponent<LeaderboardManager>.Instance.m_socialPlayer);
						}
					}
					else
					{
						Dbg.LogWarn("[Warn] Unable to find \"user\" in return payload.", Dbg.NBLogType.COMMON_WARNING);
					}
					if (userAreaPayload.HasField("area"))
					{
						SetDataToClientLeaderBoard(userAreaPayload["area"]);
					}
					else
					{
						Dbg.LogWarn("[Warn] Unable to find \"area\" in return payload.", Dbg.NBLogType.COMMON_WARNING);
					}
				}
				else
				{
					Dbg.LogWarn("[Warn] Unable to find \"user_area\" in return payload.", Dbg.NBLogType.COMMON_WARNING);
				}
				
				if (payload.HasField("expiry"))
				{
					LeaderboardManager.Instance.ExpiryTimeStr = payload["expiry"].str;
				}

				returnValue = null;
				PerformSuccess();
			}
			else
			{
				PerformFail(jsonObj["message"].str);
			}
			//------------------------------------------------------------------------------------
		}

		/// <summary>
		/// Same merge rule as the global helper, but it writes to m_socialLeaderboard: each element
		/// is keyed by its parsed rank, and later elements replace earlier ones with an equal rank.
		/// </summary>
		private void SetDataToClientLeaderBoard(JSONObject p_data)
		{
			if (!p_data.IsEmptyArray())
			{
				foreach (JSONObject temp in p_data.list)
				{
					LeaderPlayer tempP = new LeaderPlayer(0, string.Empty, 0);
					int tempRank = ServiceCallUtils.SetLeaderboardDataFromPayload(temp, ref tempP);
					ServiceCallUtils.GetFriendPetDataFromPayload(temp, ref tempP.CharaAccountData);
					
					if (SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard.ContainsKey(tempRank))
					{
						SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard.Remove(tempRank);
					}
					SingletonComponent<LeaderboardManager>.Instance.m_socialLeaderboard.Add(tempRank, tempP);
				}
			}
			else
			{
				Dbg.LogWarn("[Warn] The social leader board rankings is empty", Dbg.NBLogType.COMMON_WARNING);
			}
		}
    }
}
