/*
 * Sends a set of server requests. Each is a ServiceHandle subclass whose Execute coroutine builds
 * the request, waits for WaitForQuery on the JobManager singleton, turns the JSON reply into a
 * model stored in returnValue, and then calls PerformSuccess. Most requests join their fields with
 * "|", append the current Unix time and hash that with Services.Key through GenerateChecksum,
 * posting both ts and checksum in a WWWForm. When AnalyzeResultsAndBreak reports an error, a
 * no-internet failure restarts Execute while ShouldRetry allows it; any other failure goes to
 * PerformFail with the result name. GameInitialization parses its large reply on a worker thread
 * and yields between sections so the work is spread over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

namespace ServiceCalls
{
	#region Multi Gacha

	/// <summary>
	/// Requests a gacha draw and returns a Models.GachaResult that holds the character, if the
	/// reply has one, and the items listed in the reply.
	/// </summary>
	public class PlayMultiGacha: Services.ServiceHandle
	{
		/// <summary>
		/// All four fields feed both the checksum and the form, so they must be set before Execute
		/// starts.
		/// </summary>
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string gachaId = string.Empty;
		public string requestId = string.Empty;
		
		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_PLAY_MULTIGACHA;
			long ts = TimeUtil.GetUnixEpochTime();
			// The hashed text puts a literal "1" between gachaId and requestId, mirroring the
			// show_char value posted below, so the two must change together. For example, ids "a",
			// "b", "c" and request "r" give "a|b|c|1|r|".
			string dataForChecksum = valladorId + "|" + deviceId + "|" + gachaId + "|1|" + requestId + "|";
			// ts is appended after the trailing separator, so with ts 1000 the hashed text ends
			// "...|r|1000".
			string checksum = Services.GenerateChecksum(dataForChecksum + ts.ToString(), Services.Key);
			
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("gacha_id", gachaId);
			form.AddField("show_char", "1");
			form.AddField("request_id", requestId);
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			
			// result is marked Busy before the query starts; the failure branches below read it
			// back through result.ToString().
			result = Services.ConnectionResults.Busy;
			// Runs the query on the JobManager singleton and suspends this coroutine until it
			// finishes.
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			JSONObject jsonObj = null;
			// True means the request failed; on false, jsonObj holds the parsed reply used below.
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				if(IsNoInternet())
				{
					if(ShouldRetry())
					{
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						// The retry starts a fresh Execute on the Services singleton instead of
						// looping here, so this run ends at the yield break while the new run
						// reuses the same fields and builds a new ts and checksum.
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

			JSONObject payload = jsonObj.GetField("payload");
			
			// A reply without a payload is reported as client error -8, not as a server failure.
			if (payload == null)
			{
				Dbg.LogError("payload not found", Dbg.NBLogType.SERVICES);
				PerformFailClientError(-8, "Invalid response");
				yield break;
			}
			
			Models.GachaResult gachaResult = new Models.GachaResult();
			
			JSONObject jsonCharacter = payload.GetField("character");
			
			if (jsonCharacter != null)
			{
				gachaResult.characterDetails = new Models.CharacterAccountDetails();
				// The helper fills the newly created details by ref; without a character field,
				// characterDetails keeps its default.
				ServiceCallUtils.SetCharacterFromPayload(jsonCharacter, ref gachaResult.characterDetails);
			}
			
			JSONObject items = payload.GetField("items");

			// An absent, JSON null or zero-count items field fails the whole call with -8, even
			// when a character was already parsed.
			if (items == null || items.type == JSONObject.Type.NULL || items.Count <= 0)
			{
				Dbg.LogError("items payload not found", Dbg.NBLogType.SERVICES);
				PerformFailClientError(-8, "Invalid response");
				yield break;
			}

			if (!items.IsEmptyArray())
			{
				foreach (JSONObject details in items.list)
				{
					Models.ServerInventoryItem item = null;
					// item starts null and is filled by ref, and whatever the helper produced is
					// added to the result.
					ServiceCallUtils.SetItemFromPayload(details, ref item);
					gachaResult.items.Add(item);
				}
			}
			
			// returnValue is set before PerformSuccess so that success handling can read the
			// result.
			this.returnValue = gachaResult;
			PerformSuccess();
		}
	}
	
	#endregion
	
	#region GetAllGachaEvents

	/// <summary>
	/// Fetches the list of gacha events with no form or checksum, and returns a List of
	/// Models.GachaEventsInfo.
	/// </summary>
	public class GetAllGachaEvents: Services.ServiceHandle
	{
		/// <summary>
		/// These three overrides all return false, marking the request as not needing a vallador
		/// account or a key and as not an analytics activity.
		/// </summary>
		public override bool IsValladorAccountRequired ()
		{
			return false;
		}
		
		public override bool IsKeyRequired ()
		{
			return false;
		}
		
		public override bool IsAnalyticsActivity ()
		{
			return false;
		}
		
		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_GET_ALL_GACHA_EVENTS;

			result = Services.ConnectionResults.Busy;
			// A null form sends the query with no body.
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));
			
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				if(IsNoInternet())
				{
					if(ShouldRetry())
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
			
			// The payload goes straight to GetGachaEvents, which fills the new list by ref.
			JSONObject payload = jsonObj["payload"];
			List<Models.GachaEventsInfo> listGachaEvents = new List<Models.GachaEventsInfo>();
			ServiceCallUtils.GetGachaEvents(payload, ref listGachaEvents);
			
			this.returnValue = listGachaEvents;
			PerformSuccess();
		}
	}
	
	#endregion

	#region GetAllDungeonEvents

	/// <summary>
	/// Fetches the eligible events for one account and device, and returns the raw payload without
	/// parsing it.
	/// </summary>
	public class GetAllDungeonEvents: Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		
		public override bool IsAnalyticsActivity ()
		{
			return false;
		}
		
		public override IEnumerator Execute()
		{
			// The ids are appended as path segments. For example, "a" and "b" give
			// SRVCMD_ALL_ELIGIBLE_EVENTS + "/a/b". No checksum is sent.
			string cmd = GLOBAL.SRVCMD_ALL_ELIGIBLE_EVENTS + "/" + valladorId + "/" + deviceId;
			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, null));
			
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak(out jsonObj))
			{
				if(IsNoInternet())
				{
					if(ShouldRetry())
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
			
			// The caller receives the payload JSONObject itself and must parse it.
			this.returnValue = payload;
			PerformSuccess();
		}
	}

	#endregion

	#region SendDeviceTokenToServer
	
	/// <summary>
	/// Registers a device token for the account. It checks the reply itself instead of calling
	/// AnalyzeResultsAndBreak, and it never auto-retries.
	/// </summary>
	public class SendDeviceTokenToServer: Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string token = string.Empty;
		public string language = string.Empty;
		
		public override bool IsKeyRequired ()
		{
			return false;
		}
		
		public override bool IsAnalyticsActivity ()
		{
			return false;
		}
		
		public override IEnumerator Execute()
		{
			// Every platform other than Android sends device type "1"; Android sends "2".
			string deviceType = "1";

			if (Application.platform == RuntimePlatform.Android) 
			{
				deviceType = "2";
			}

			string cmd = GLOBAL.SRVCMD_SEND_DEVICE_TOKEN;
			
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_type_id", deviceType);
			form.AddField("game_id", GLOBAL.SERVER_NOTIFICATION_GAME_ID);
			form.AddField("token", token);
			form.AddField("lang", language);
			
			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			
			// A missing connection counts as a timeout, and the negated numeric value of result
			// becomes the client error code.
			if (UrlConnection == null)
			{
				PerformFailClientError(-(int)result, "timeout");
				yield break;
			}
			
			// A transport error string fails the call as CommandFailure, with the error text after
			// SERVER_ERROR_TAG.
			if (UrlConnection.error != null)
			{
				result = Services.ConnectionResults.CommandFailure;
				PerformFail(GLOBAL.SERVER_ERROR_TAG + UrlConnection.error);
				yield break;
			}
			
			// A null or empty body fails the call as NoResults.
			if (UrlConnection.text == null || UrlConnection.text == string.Empty)
			{
				result = Services.ConnectionResults.NoResults;
				PerformFail(GLOBAL.SERVER_ERROR_TAG + UrlConnection.error);
				yield break;
			}
			
			JSONObject jsonObj = new JSONObject(UrlConnection.text);

			// The reply must be a non-empty JSON array; only its first element is read for code
			// and message.
			if (jsonObj != null && jsonObj.list != null && jsonObj.Count > 0)
			{
				jsonObj = (JSONObject)jsonObj.list[0];

				int code = (int)jsonObj["code"].n;
				
				// Any code other than 200 fails the call, and the code is kept in returnValue so
				// the caller can inspect it together with the server message. Code 200 falls
				// through to success.
				if (code != 200)
				{
					result = Services.ConnectionResults.CommandFailure;
					this.returnValue = code;
					PerformFail(GLOBAL.SERVER_ERROR_TAG + jsonObj["message"].str);
					yield break;
				}
			}
			else
			{
				Dbg.LogError("The returned jsonObj is null, or jsonObj.list is null, or jsonObj.list has no data, possible reason: the payload from server or HTTP is incorrect JSON string", Dbg.NBLogType.COMMON_ERROR);
				result = Services.ConnectionResults.CommandFailure;
				PerformFail(GLOBAL.SERVER_ERROR_TAG + "Invalid JSON string : " + UrlConnection.text);
				yield break;
			}
			
			// A successful registration carries no value.
			this.returnValue = null;
			PerformSuccess();
		}
	}
	
	#endregion
	
	#region Game Initialization

	/// <summary>
	/// Startup request that posts device and account details and assembles a Models.GameInit from
	/// many payload sections. Along the way it also updates TutorialManager and LeaderboardManager.
	/// </summary>
	public class GameInitialization: Services.ServiceHandle
	{
		/// <summary>
		/// These three fields are shared between the coroutine and the worker thread: _jsonString
		/// is the thread's input, _jsonObj its output, and _analyzeResult is the error flag read by
		/// Execute.
		/// </summary>
		private string _jsonString;
		private JSONObject _jsonObj;
		private bool       _analyzeResult;
		
		/// <summary>
		/// Runs on the worker thread and only builds the JSONObject from the stored text.
		/// </summary>
		private void ThreadFunc()
		{
			_jsonObj = new JSONObject(_jsonString);
		}
		
		private IEnumerator AnalyzeResultsAndBreakAsync()
		{
			// True from CheckError means failure; parsing is skipped and _jsonObj stays null.
			_analyzeResult = CheckError();
			
			if (_analyzeResult)
			{
				yield break;
			}
			
			// The response text is copied on the main thread before the thread starts, so the
			// thread only reads _jsonString.
			_jsonString     = UrlConnection.text;
			Thread thread   = new Thread(ThreadFunc);
			thread.Start();
			
			// Polls once per frame until the thread ends, so the main thread keeps running during
			// parsing; _jsonObj is read only after IsAlive turns false.
			while (thread.IsAlive)
			{
				yield return null;
			}
			
			// CheckJSON validates the parsed object; as above, true means failure.
			_analyzeResult = CheckJSON(_jsonObj);
		}
		
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string platform = string.Empty;
		public string version = string.Empty;
		public string filter = string.Empty;
		public string language = string.Empty;
		/// <summary>
		/// deviceTypeId defaults to "1", while every other field defaults to empty.
		/// </summary>
		public string deviceTypeId = "1";
		public string gender = string.Empty;
		public string market = string.Empty;
		public string osVersion = string.Empty;
		public string deviceName = string.Empty;

		public override IEnumerator Execute ()
		{
			NBProfiler.BeginTask("STARTUP_SEQUENCE_1");
			string cmd = GLOBAL.SRVCMD_GAME_INITIALIZE;
			long ts = TimeUtil.GetUnixEpochTime();
			// The checksum covers all eleven fields in the order they are posted, followed by ts.
			// Empty fields still add their "|" separator, so the shape of the hashed text never
			// changes.
			string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + platform + "|" + version + "|" + filter + "|" + language + "|" + deviceTypeId + "|" + gender + "|" + market + "|" + osVersion + "|" + deviceName + "|" + ts, Services.Key);
			
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("platform", platform);
			form.AddField("version", version);
			form.AddField("filter", filter);
			form.AddField("lang", language);
			form.AddField("device_type_id", deviceTypeId);
			form.AddField("gender", gender);
			form.AddField("market", market);
			form.AddField("os_version", osVersion);
			form.AddField("device_name", deviceName);
			form.AddField("ts", ts.ToString());
			form.AddField("checksum", checksum);
			
			result = Services.ConnectionResults.Busy;
			
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));
			// This step must follow the query because it reads UrlConnection. Afterwards _jsonObj
			// is moved into a local and cleared, so a retry starts from null.
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(AnalyzeResultsAndBreakAsync());
			JSONObject jsonObj = _jsonObj;
			_jsonObj = null;
			
			
			// start is the reference time for the frame-budget checks that follow.
			float start = Time.realtimeSinceStartup;
			if (_analyzeResult)
			{
				if(IsNoInternet())
				{
					if(ShouldRetry())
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
			NBProfiler.EndTask("STARTUP_SEQUENCE_1");
			float t = Time.realtimeSinceStartup;

			// Frame budget: when more than 0.016 s has passed since start, the coroutine yields
			// one frame and resets start. For example, start 10.000 and t 10.020 yields, while t
			// 10.010 carries on in the same frame. This check repeats between the sections below.
			if (start + 0.016f < t)
			{
				start   = t;
				yield return null;
			}
			NBProfiler.BeginTask("STARTUP_SEQUENCE_2");
			Models.GameInit gameInit = new Models.GameInit();
			
			// gets the payload
			JSONObject payload = jsonObj.GetField("payload");
			
			// An absent or JSON null payload skips every section; the GameInit is still returned
			// with its defaults and success is reported.
			if (payload != null && payload.type != JSONObject.Type.NULL)
			{
				NBProfiler.BeginTask("STARTUP_SEQUENCE_GAME_SETTINGS");
				// Each section follows the same pattern: if the field is present it is parsed into
				// gameInit by ref, otherwise an error is logged and that member keeps its default.
				// A missing section never fails the call.
				if (payload.HasField("game_settings"))
				{
					JSONObject settingsPayload = payload["game_settings"];
					ServiceCallUtils.GameSettingsFromPayload(settingsPayload, ref gameInit.gameSettings);
				}
				else
				{
					Dbg.LogError("No Game Settings found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_GAME_SETTINGS");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_PATCHINFO");
				if (payload.HasField("patch_info"))
				{
					JSONObject patchInfoPayload = payload["patch_info"];
					ServiceCallUtils.PatchInfoFromPayload(patchInfoPayload, ref gameInit.patchInfo);
				}
				else
				{
					Dbg.LogError("No Patch Info found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_PATCHINFO");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_STORE_ITEMS");
				if (payload.HasField("store_items"))
				{
					JSONObject storeItemsPayload = payload["store_items"];
					ServiceCallUtils.ServerStoreFromPayload(storeItemsPayload, ref gameInit.serverStoreItems);
				}
				else
				{
					Dbg.LogError("No Store Item found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_STORE_ITEMS");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_PETS");
				// Pet data is read from the whole payload rather than from a subfield, into
				// characterAccountDetails. The character section and armor_collection later write
				// into the same object, in that order.
				ServiceCallUtils.GetUnlockedPetDataFromPayload(payload, ref gameInit.characterAccountDetails);
				NBProfiler.EndTask("STARTUP_SEQUENCE_PETS");
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_DUNGEON");
				if(payload.HasField("unlocked_dungeons"))
				{
					// unlocked_dungeons and events are kept as raw JSONObjects for later parsing.
					gameInit.unlockedCitiesJson = payload["unlocked_dungeons"];
				}
				else
				{
					Dbg.LogError("No Unlocked dungeon found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_DUNGEON");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_EVENT");
				if(payload.HasField("events"))
				{
					gameInit.dungeonEvents = payload["events"];
				} 
				else
				{
					Dbg.LogError("No Event found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_EVENT");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_MAIN_EVENT");
				if (payload.HasField("main_event"))
				{
					JSONObject mainEvent = payload["main_event"];
					// The main event is reduced to its event_id string, which is empty when the
					// field is absent.
					gameInit.mainEventID = ServiceCallUtils.GetStringField(mainEvent, "event_id", string.Empty);
				}
				else
				{
					Dbg.LogError("No Main Event found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_MAIN_EVENT");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_CHARACTER");
				if(payload.HasField("character"))
				{
					JSONObject characterPayload = payload["character"];
					ServiceCallUtils.SetCharacterFromPayload(characterPayload, ref gameInit.characterAccountDetails);
				}
				else
				{
					Dbg.LogError("No Character found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_CHARACTER");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_INVENTORY");
				if(payload.HasField("inventory"))
				{
					JSONObject inventoryPayload = payload["inventory"];
					ServiceCallUtils.GetInventoryFromPayload(inventoryPayload, ref gameInit.inventoryItems);
				}
				else
				{
					Dbg.LogError("No Inventory found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_INVENTORY");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_GACHA");
				if(payload.HasField("gacha"))
				{
					JSONObject gachaPayload = payload["gacha"];
					ServiceCallUtils.GetGachaEvents(gachaPayload, ref gameInit.gachaEvents);
				}
				else
				{
					Dbg.LogError("No Gacha found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_GACHA");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_ACHIEVEMENTS");
				if(payload.HasField("achievements"))
				{
					JSONObject achievementPayload = payload["achievements"];
					ServiceCallUtils.GetAchievements(achievementPayload, ref gameInit.achievements);
				}
				else
				{
					Dbg.LogError("No Achievements found in the initialization payload.", Dbg.NBLogType.SERVICES);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_ACHIEVEMENTS");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_TUTORIAL");
				// Records whether finished_tutorials held data, so the next section does not wipe
				// progress that has just been applied.
				bool combatProgressApplied = false;
				if(payload.HasField("finished_tutorials"))
				{
					JSONObject finishedTutorial = payload.GetField("finished_tutorials");
					
					if (finishedTutorial != null && !finishedTutorial.IsEmptyArray())
					{
						ServiceCallUtils.UpdateCombatTutorialProgress(finishedTutorial);
						combatProgressApplied = true;
					}
					else
					{				
						// An empty finished_tutorials clears and saves TutorialManager progress; a
						// missing field only logs a warning.
						SingletonComponent<TutorialManager>.Instance.ClearProgress();
						SingletonComponent<TutorialManager>.Instance.SaveProgress();
						Dbg.LogWarn("Unable to get field \"finished_tutorials\" or it's an empty array", Dbg.NBLogType.COMMON_WARNING);
					}
				}
				else
				{
					Dbg.LogWarn("Unable to get field \"finished_tutorials\" ", Dbg.NBLogType.COMMON_WARNING);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_TUTORIAL");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				NBProfiler.BeginTask("STARTUP_SEQUENCE_UNLOCK_TUTORIAL_PROG");
				if(payload.HasField("other_tutorial_progression"))
				{
					JSONObject otherTutorialProg = payload.GetField("other_tutorial_progression");
					if (otherTutorialProg != null && !otherTutorialProg.IsEmptyArray())
					{
						ServiceCallUtils.UpdateOtherTutorialProgress(otherTutorialProg);
					}
					else
					{				
						// Progress is cleared here only if no combat progress was applied. For
						// example, a non-empty finished_tutorials with an empty
						// other_tutorial_progression keeps the combat progress.
						if (!combatProgressApplied)
						{
							SingletonComponent<TutorialManager>.Instance.ClearProgress();
							SingletonComponent<TutorialManager>.Instance.SaveProgress();
						}
						Dbg.LogWarn("Unable to get field \"finished_tutorials\" or it's an empty array", Dbg.NBLogType.COMMON_WARNING);
					}
				}
				else
				{
					Dbg.LogWarn("Unable to get field \"other_tutorial_progression\"", Dbg.NBLogType.COMMON_WARNING);
				}
				NBProfiler.EndTask("STARTUP_SEQUENCE_UNLOCK_TUTORIAL_PROG");
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				if(payload.HasField("previous_leaderboard"))
				{
					ServiceCallUtils.ParseLastLdbResult(payload["previous_leaderboard"]);
					
					// ParseLastLdbResult fills LeaderboardManager first. The result screen is
					// flagged only when there are at least three top players and the player's rank
					// is positive, so three players with rank 0 gives false.
					if(SingletonComponent<LeaderboardManager>.Instance.m_lastTop3Players.Count < 3 || SingletonComponent<LeaderboardManager>.Instance.m_lastPlayer.Rank <= 0)
					{
						SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult = false;
					}
					else
					{
						SingletonComponent<LeaderboardManager>.Instance.m_NeedToShowResult = true;
					}
				}
				else
				{
					Dbg.LogWarn("No previous_leaderboard field", Dbg.NBLogType.COMMON_WARNING);
				}
				
				JSONObject jsonGiftSenders = payload.GetField("gift_senders");
				
				// gift_senders is stored as is, which can be null when the field is absent; no
				// warning is logged for it.
				gameInit.giftSenders = jsonGiftSenders;
				t = Time.realtimeSinceStartup;

				if (start + 0.016f < t)
				{
					start   = t;
					yield return null;
				}
				if(payload.HasField("battle_helped"))
				{
					JSONObject tempBattleHelp = payload["battle_helped"];
					string tempStr = ServiceCallUtils.GetStringField(tempBattleHelp, "user_num", string.Empty);
					// user_num and social_reward arrive as strings, defaulting to empty, and are
					// parsed into ints in m_BattleHelpData.
					NBGeneric.TryParse<int>(tempStr, out gameInit.m_BattleHelpData.UserNum);
					tempStr = ServiceCallUtils.GetStringField(tempBattleHelp, "social_reward", string.Empty);
					NBGeneric.TryParse<int>(tempStr, out gameInit.m_BattleHelpData.SocialPointsGained);
				}
				else
				{
					Dbg.LogWarn("There's no battle_helped field", Dbg.NBLogType.COMMON_WARNING);
				}
				
				
				
				// battle_helped, promotion_codes and armor_collection run in the same slice, with
				// no budget check between them.
				if(payload.HasField("promotion_codes"))
				{
					JSONObject promotionCodePayload = payload.GetField("promotion_codes");
					ServiceCallUtils.GetPromoCodes(promotionCodePayload, ref gameInit.m_promoCodeDatas);
				}
				else
				{
					Dbg.LogWarn("No PromoCode from payload.", Dbg.NBLogType.COMMON_WARNING);
				}

				if(payload.HasField("armor_collection"))
				{
					JSONObject armorCollectionPayload = payload.GetField("armor_collection");
					ServiceCallUtils.GetArmorCollection(armorCollectionPayload, ref gameInit.characterAccountDetails);
				}
				else
				{
					Dbg.LogWarn("No armor_collection from payload.", Dbg.NBLogType.COMMON_WARNING);
				}
			}
				
			// returnValue is set whether or not the payload was present.
			this.returnValue = gameInit;

			NBProfiler.EndTask("STARTUP_SEQUENCE_2");
			PerformSuccess();
		}
	}
	
	#endregion

	#region PromoCode
	/// <summary>
	/// Redeems a promo code and returns a Models.CommonRewards holding currencies and, at most, the
	/// first item.
	/// </summary>
	public class SendPromoCode : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string promoId = string.Empty;
		public string promoCode = string.Empty;

		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_PROMO_CODE;
			long ts = TimeUtil.GetUnixEpochTime();
			// Hashes the four fields in posting order, followed by ts.
			string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + promoId + "|" + promoCode + "|" + ts, Services.Key);

			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("promotion_code_id", promoId);
			form.AddField("promotion_code", promoCode);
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

			Models.CommonRewards promoCodeReturn = new Models.CommonRewards();

			JSONObject payload = jsonObj.GetField("payload");
			
			// Without a payload, an empty CommonRewards is still reported as success.
			if (payload != null)
			{
				JSONObject currenciesPayload = payload.GetField("currencies");
				ServiceCallUtils.SetCurrenciesFromPayload(currenciesPayload, ref promoCodeReturn.currencies);

				JSONObject itemPayload = payload.GetField("items");
				// Only the first element of items is used; any further items are not read.
				if(itemPayload != null && itemPayload.Count > 0 && itemPayload[0] != null && !itemPayload.IsEmptyArray())
				{
					ServiceCallUtils.SetItemFromPayload(itemPayload[0], ref promoCodeReturn.item);
				}
			}

			this.returnValue = promoCodeReturn;
			this.PerformSuccess();
		}
	}
	#endregion

	#region DP Shop
	/// <summary>
	/// Fetches the DP shop listing and returns a Models.DragonShop built from the shop entries and
	/// their expiry.
	/// </summary>
	public class GetDragonShop : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_GET_DRAGON_SHOP;
			long ts = TimeUtil.GetUnixEpochTime();
			string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + ts, Services.Key);

			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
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

			List<Models.ShopData> shopData = new List<Models.ShopData>();

			JSONObject payload = jsonObj.GetField("payload");
			// expiry stays 0 and the list stays empty when the reply has no payload.
			long expiry = 0;
			if (payload != null)
			{
				JSONObject shopPayload = payload.GetField("shops");

				// Entries come from the payload's shops field and are tagged with CurrencyEnum.DP.
				ServiceCallUtils.ShopItemsFromPayload(shopPayload, ref shopData, Models.CurrencyEnum.DP);
				expiry = ServiceCallUtils.GetField<long>(payload, "expiry");
			}

			Models.DragonShop dragonShop = new Models.DragonShop(shopData, expiry);
			this.returnValue = dragonShop;
			this.PerformSuccess();
		}
	}

	/// <summary>
	/// Exchanges points for the shop entry in dragonShopId and returns the granted currencies, the
	/// first item and pet data.
	/// </summary>
	public class ExchangeDragonPoints : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string dragonShopId = string.Empty;
		public string requestId = string.Empty;

		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_EXCHANGE_DRAGON_POINTS;
			long ts = TimeUtil.GetUnixEpochTime();
			// requestId is part of the checksum as well as the form.
			string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + dragonShopId + "|" + requestId + "|" + ts, Services.Key);

			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
			form.AddField("dragon_shop_id", dragonShopId);
			form.AddField("request_id", requestId);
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

			Models.CommonRewards returnReward = new Models.CommonRewards();

			JSONObject payload = jsonObj.GetField("payload");
			if (payload != null)
			{
				JSONObject currenciesPayload = payload.GetField("currencies");
				ServiceCallUtils.SetCurrenciesFromPayload(currenciesPayload, ref returnReward.currencies);

				JSONObject itemPayload = payload.GetField("items");
				if (itemPayload != null && itemPayload.Count > 0 && itemPayload[0] != null && !itemPayload.IsEmptyArray())
				{
					ServiceCallUtils.SetItemFromPayload(itemPayload[0], ref returnReward.item);
				}

				JSONObject petPayload = payload.GetField("pets");
				// pet is an out argument, so the helper assigns it even when the pets field is
				// absent.
				ServiceCallUtils.SetPetDataFromPayload(petPayload, out returnReward.pet);
			}

			this.returnValue = returnReward;
			this.PerformSuccess();
		}
	}
	#endregion

	#region HD Shop
	/// <summary>
	/// Fetches the HD shop listing. Unlike GetDragonShop, the payload itself is the shop list, the
	/// result is a plain List of Models.ShopData, and no expiry is read.
	/// </summary>
	public class GetHolyShop : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;

		public override IEnumerator Execute()
		{
			string cmd = GLOBAL.SRVCMD_GET_HOLY_SHOP;
			long ts = TimeUtil.GetUnixEpochTime();
			string checksum = Services.GenerateChecksum(valladorId + "|" + deviceId + "|" + ts, Services.Key);

			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField("device_id", deviceId);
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

			List<Models.ShopData> shopData = new List<Models.ShopData>();

			JSONObject payload = jsonObj.GetField("payload");
			// The payload goes straight to the helper, tagged with CurrencyEnum.HD, with no null
			// check first.
			ServiceCallUtils.ShopItemsFromPayload(payload, ref shopData, Models.CurrencyEnum.HD);

			this.returnValue = shopData;
			this.PerformSuccess();
		}
	}
	#endregion
}
