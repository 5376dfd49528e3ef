/*
 * Fetches, claims and deletes server announcements, each through a coroutine that waits on
 * JobManager and then handles failures. GetAnnouncements sends a path-only request and collects
 * announcements keyed by database id. The claim and delete calls post the announcement id with a
 * checksum over vallador, device and id plus the timestamp. A claim returns the user's currencies
 * from the response. Delete handles failures differently from the other two: it retries only on
 * connection failure or no results and otherwise reports nothing.
 */
using System.Collections;
using Models;
using UnityEngine;

namespace ServiceCalls
{
	/// <summary>
	/// ServiceCall - Get Announcements
	/// Will be calling: /notifications/get/[vallador_id]/[device_id]/
	/// </summary>
	public class GetAnnouncements : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		#region "Execute"

		public override IEnumerator Execute()
		{
			//Forming the command to be posted to the server
			string cmd = GLOBAL.SRVCMD_GET_ANNOUNCEMENTS + "/" + valladorId + "/" + deviceId;
			
			//Client Device Operations----------------------------------------------------------
			result = Services.ConnectionResults.Busy;
			//Execute
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));

			//-----------------------------------------------------------------------------------
			//Server Device Operation(s)-------------------------------------------------------
			//Check Checksum...
			JSONObject jsonObj = null;
			// On a connection problem the coroutine restarts itself while ShouldRetry allows it;
			// other failures are reported through PerformFail with the result name.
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
			AnnounceAndFriendNotifyData tempAnnData = null;
			// returnValue stays null when there is no AnnouncementManager, no payload, no
			// announcements field, or a null or empty array, yet PerformSuccess is still called.
			if (SingletonComponent<AnnouncementManager>.Instance != null)
			{
				if (payload != null)
				{
					if (payload.HasField("announcements"))
					{
						var annPayload = payload["announcements"];
						if (annPayload != null && annPayload.type != JSONObject.Type.NULL && !annPayload.IsEmptyArray())
						{
							tempAnnData = new AnnounceAndFriendNotifyData();
							
							foreach (JSONObject tempAnnPayload in annPayload.list)
							{
								AnnouncementData tempData = ServiceCallUtils.ParseAnnouncementData(tempAnnPayload);
								// When two entries share a DbId, the later entry replaces the
								// earlier one instead of Add throwing on a duplicate key.
								if (tempAnnData.Annoucements.ContainsKey(tempData.DbId))
								{
									tempAnnData.Annoucements.Remove(tempData.DbId);
								}
								tempAnnData.Annoucements.Add(tempData.DbId, tempData);
							}
						}
					}	
				}
			}
			
			returnValue = tempAnnData;
			PerformSuccess();
			//------------------------------------------------------------------------------------
		}

		#endregion
	}

	/// <summary>
	/// ServiceCall - Claim Announcement
	/// Will be calling: /notifications/claim
	/// </summary>
	public class ClaimAnnouncement : Services.ServiceHandle
	{
		public int announcementDbId;
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override IEnumerator Execute()
		{
			//Forming the command to be posted to the server
			string cmd = GLOBAL.SRVCMD_CLAIM_ANNOUNCEMENT;

			long ts = TimeUtil.GetUnixEpochTime();

			//Client Device Operations----------------------------------------------------------
			string dataForChecksum = valladorId + "|" + deviceId + "|" + announcementDbId + "|";
			// With v, d, announcement 42 and ts 500, the hashed string is v|d|42|500; the id is
			// sent as text in announcement_id.
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);

			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("announcement_id", announcementDbId.ToString());
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;

			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));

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


            var payload = jsonObj["payload"];
			CurrencyDetails reward = new CurrencyDetails();
			// The payload must be present here because HasField is called on it directly. Without
			// user_currencies, the CurrencyDetails is returned exactly as constructed.
			if (payload.HasField("user_currencies"))
			{
				JSONObject currencies = payload["user_currencies"];
				
				if (currencies != null && currencies.type != JSONObject.Type.NULL)
				{
					// Each of the seven currency fields is parsed through NBGeneric.TryParse from
					// its string value into the matching CurrencyDetails member.
					NBGeneric.TryParse(currencies["social"].str, out reward.social);
					NBGeneric.TryParse(currencies["premium"].str, out reward.premium);
					NBGeneric.TryParse(currencies["in_game"].str, out reward.ingame);
					NBGeneric.TryParse(currencies["premium_gacha_ticket"].str, out reward.freeGacha);
					NBGeneric.TryParse(currencies["premium_gacha_gift_ticket"].str, out reward.giftGacha);
					NBGeneric.TryParse(currencies["social_gacha_ticket"].str, out reward.freeSocialGacha);
					NBGeneric.TryParse(currencies["medal"].str, out reward.medal);
				}
			}
			
			returnValue = reward;
			PerformSuccess();
			//------------------------------------------------------------------------------------
		}
	}

	/// <summary>
	/// ServiceCall - Delete Announcement
	/// Will be calling: /notifications/delete
	/// </summary>
	public class DeleteAnnouncementMessage : Services.ServiceHandle
	{
		public int announcementDbId;
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override IEnumerator Execute()
		{
			//Forming the command to be posted to the server
			string cmd = GLOBAL.SRVCMD_DELETE_ANNOUNCEMENT;

			long ts = TimeUtil.GetUnixEpochTime();

			//Client Device Operations----------------------------------------------------------
			string dataForChecksum = valladorId + "|" + deviceId + "|" + announcementDbId + "|";
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);

			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("announcement_id", announcementDbId.ToString());
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;

			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));

			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				// Only ConnectionFailure and NoResults lead to a retry. If retries are used up, or
				// the failure has another cause, the coroutine ends without calling any fail
				// method.
				if (result == Services.ConnectionResults.ConnectionFailure || result == Services.ConnectionResults.NoResults)
				{
					if (ShouldRetry())
					{
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
						            Dbg.NBLogType.COMMON_WARNING);
						SingletonComponent<Services>.Instance.StartCoroutine(Execute());
					}
				}

				yield break;
			}

			// Deletion returns no data; returnValue is not assigned.
			PerformSuccess();
			//------------------------------------------------------------------------------------
		}
	}
}
