/*
 * Reports the end of a dungeon run to the server and turns the reply into a
 * ServerBattleEndDetails. Execute posts the run's fields with a timestamp and a checksum over the
 * same values, and waits for the query through the JobManager coroutine. On a connection failure
 * it either restarts itself or reports failure. On success it reads rewarded items, gained XP,
 * unlocked dungeons, the previous leaderboard, eligible events and gift senders from the payload.
 * The leaderboard step also writes into LeaderboardManager.Instance, so the call changes state
 * beyond returnValue.
 */
using Models;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class DungeonEnd : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string dungeonKey = string.Empty;
		public string endStatus = string.Empty;
		public int monstersDefeated;
		public bool isKingBossDefeated;
		/// <summary>
		/// Both scores are strings sent as they are, and each defaults to "0" when the caller never
		/// sets it.
		/// </summary>
		public string lowestScore = "0";
		public string overallScore = "0";
		public string assistFriendId = string.Empty;
		public int dodoboCurrency;
		public string sessionRequestID = string.Empty;

		public DungeonEnd () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_DUNGEON_END;
			UnityEngine.WWWForm form = new UnityEngine.WWWForm ();
			// The checksum is built only from this string, so its order matters and the form's
			// field order does not. Here overallScore comes before lowestScore, while the form
			// adds them the other way round. With 5 monsters and the king boss defeated, the
			// string contains "...|5|1|...".
			string dataForChecksum = valladorId + "|" + deviceId + "|" + dungeonKey + "|" + endStatus + "|" + monstersDefeated + "|" +
				(isKingBossDefeated ? "1" : "0") + "|" + overallScore + "|" + lowestScore + "|" + assistFriendId + "|" + dodoboCurrency + "|" + sessionRequestID + "|";
			form.AddField ("vallador_id", valladorId);
			form.AddField ("device_id", deviceId);
			form.AddField ("dungeon_key", dungeonKey);
			form.AddField ("end_status", endStatus);
			form.AddField ("monsters_defeated", monstersDefeated.ToString ());
			form.AddField ("is_king_boss_defeated", isKingBossDefeated ? "1" : "0");
			form.AddField ("overall_score", overallScore);
			// lowestScore is posted under the key "lowest_rating".
			form.AddField ("lowest_rating", lowestScore);
			form.AddField ("assists_friend_id0", assistFriendId);
			form.AddField ("dodobo_currency", dodoboCurrency.ToString ());
			form.AddField ("request_id", sessionRequestID);

			// ts is appended straight after the trailing '|' with no separator. For example
			// "...|r9|" with ts 12345 gives "...|r9|12345" as the checksum input.
			long ts = TimeUtil.GetUnixEpochTime ();
			form.AddField ("ts", ts.ToString ());
			string checksum = Services.GenerateChecksum (dataForChecksum + ts, Services.Key);
			form.AddField ("checksum", checksum);

			// result stays Busy while WaitForQuery runs. After the query, PerformFail reports
			// whatever result holds at that point.
			result = Services.ConnectionResults.Busy;
			Dbg.Log(cmd, Dbg.NBLogType.SERVICES);
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine (WaitForQuery (cmd, form));
			JSONObject jsonObj = null;

			// When AnalyzeResultsAndBreak returns true, this run stops. A retry starts a fresh
			// Execute on the Services singleton, which builds a new ts and checksum. With no retry
			// left it calls PerformFailNoInternet, and any other failure passes the name of result
			// to PerformFail.
			if (AnalyzeResultsAndBreak (out jsonObj)) {
				if (IsNoInternet ()) {
					if (ShouldRetry()) {
						Dbg.LogWarn ("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						SingletonComponent<Services>.Instance.StartCoroutine (Execute ());
					} else
						PerformFailNoInternet();
				} else {
					PerformFail (result.ToString ());
				}
					
				yield break;
			}

			JSONObject payload = jsonObj ["payload"];
			Dbg.LogWarn (" --> DungeonEnd Server Payload <--\n" + (payload != null ? payload.ToString() : "null"), Dbg.NBLogType.SERVICES);

			if (payload != null && payload.type != JSONObject.Type.NULL) {
				ServerBattleEndDetails details = new ServerBattleEndDetails ();

				// Only the exact status "completed" counts as a win; any other string, including
				// empty, is a loss.
				details.win = (endStatus == "completed");
				ServiceCallUtils.SetCharacterFromPayload (payload, ref details.character);

				JSONObject jsonRewarded = payload ["rewarded_items"];

				if (jsonRewarded != null && jsonRewarded.type != JSONObject.Type.NULL && !jsonRewarded.IsEmptyArray ()) {
					// Each key of rewarded_items becomes a dictionary key, and an existing entry
					// is removed first so Add never meets a duplicate. Items that
					// SetItemFromPayload leaves null are skipped. A key containing "final_loot"
					// anywhere, such as "final_loot_2", marks the item as final loot.
					foreach (string key in jsonRewarded.keys) {
						if (details.rewarded_items.ContainsKey (key)) {
							details.rewarded_items.Remove (key);
						}
						JSONObject rewardObj = jsonRewarded [key];
						ServerInventoryItem reward = null;
						ServiceCallUtils.SetItemFromPayload (rewardObj, ref reward);

						if(reward != null) {
							if(key.Contains("final_loot")) {
								reward.isFinalLoot = true;
							}
							details.rewarded_items.Add (key, reward);
						}
					} // foreach
				} // if RI != null

				// gained_xp is read as a string field. Text that does not parse as an int gives 0,
				// and an absent field leaves GainedXp at its default.
				if (payload.HasField ("gained_xp")) {
					string tempGainedXpStr = payload ["gained_xp"].str;
					int tempInt = 0;
					if (int.TryParse (tempGainedXpStr, out tempInt)) {
						details.GainedXp = tempInt;
					} else {
						details.GainedXp = 0;
					}
				}

				// The unlocked dungeons are kept as raw JSON in unlockedCitiesJson and are not
				// parsed here.
				if (payload.HasField ("unlocked_dungeons")) {
					JSONObject dungeonPayload = payload ["unlocked_dungeons"];
					details.unlockedCitiesJson = dungeonPayload;
				} else {
					Dbg.LogWarn("The \"unlocked_dungeons\" payload might be null or empty array", Dbg.NBLogType.COMMON_WARNING);
				}

				if(payload.HasField("previous_leaderboard"))
				{
					ServiceCallUtils.ParseLastLdbResult(payload["previous_leaderboard"]);
					
					// The result is shown only with at least three top players and a positive
					// player rank. Two top players, or rank 0, gives false. When the field is
					// absent, m_NeedToShowResult keeps its previous value.
					if (LeaderboardManager.Instance.m_lastTop3Players.Count < 3 || LeaderboardManager.Instance.m_lastPlayer.Rank <= 0)
						LeaderboardManager.Instance.m_NeedToShowResult = false;
					else
						LeaderboardManager.Instance.m_NeedToShowResult = true;
				}
				else
					Dbg.LogWarn("No previous_leaderboard field", Dbg.NBLogType.COMMON_WARNING);

				/* event dungeons eligible events */
				JSONObject jsonEligibleEvents = payload.GetField("eligible_events");
				// Eligible events and gift senders are stored as raw JSON without any check.
				details.eligibleEvents = jsonEligibleEvents;

				JSONObject jsonGiftSenders = payload.GetField ("gift_senders");
				details.giftSenders = jsonGiftSenders;

				returnValue = details;
			} else {
				returnValue = null;
			}
			
			// Both branches reach PerformSuccess after returnValue is set, so an empty payload
			// still counts as success.
			PerformSuccess ();
		} // run
	}
}
