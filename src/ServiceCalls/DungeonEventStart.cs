/*
 * Asks the server to start a dungeon event at a given difficulty and parses the reply into
 * ServerBattleDetails. Execute posts the fields with a timestamp and checksum, and waits for the
 * query. Connection failures retry or fail the same way as the other service calls. Success or
 * failure then depends on what the shared dungeon-start parser returns.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class DungeonEventStart : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string dungeonEventId = string.Empty;
		public int difficulty;
		public int battleCount;
		public bool isTutorial;
		public string sessionRequestID = string.Empty;

		public DungeonEventStart () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_DUNGEON_EVENT_START;
			UnityEngine.WWWForm form = new UnityEngine.WWWForm ();

			long ts = TimeUtil.GetUnixEpochTime ();
			string is_tutorial = isTutorial ? "1" : "0";
			// Checksum order is valladorId, deviceId, event id, difficulty, tutorial flag, request
			// id, each followed by '|', then ts.
			string dataForChecksum = valladorId + "|" + deviceId + "|" + dungeonEventId + "|" + difficulty + "|" + is_tutorial + "|" + sessionRequestID + "|";

			form.AddField ("vallador_id", valladorId);
			form.AddField ("device_id", deviceId);
			form.AddField ("event_id", dungeonEventId);
			// difficulty is posted through the int overload of AddField, and enters the checksum
			// as its decimal text.
			form.AddField ("difficulty", difficulty);
			form.AddField ("is_tutorial", is_tutorial);
			form.AddField ("request_id", sessionRequestID);

			form.AddField ("ts", ts.ToString ());
			string checksum = Services.GenerateChecksum (dataForChecksum + ts, Services.Key);
			form.AddField ("checksum", checksum);

			result = Services.ConnectionResults.Busy;
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine (WaitForQuery (cmd, form));
			JSONObject jsonObj = null;
			if (AnalyzeResultsAndBreak (out jsonObj))
			{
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
			JSONObject payload = jsonObj.GetField("payload");

			ServerBattleDetails battleDetail = new ServerBattleDetails ();

			// result is overwritten by the parser, and only WrongPayload turns the call into a
			// failure. returnValue holds battleDetail even then.
			result = ServiceCallUtils.GetStartDungeonFromPayload (payload, ref battleDetail);
			returnValue = battleDetail;

			if (result == Services.ConnectionResults.WrongPayload) {
				PerformFail ("Could not parse the payload");
			} else {
				PerformSuccess ();
			}
		}
	}
}
