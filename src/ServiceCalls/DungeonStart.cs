/*
 * Asks the server to start a dungeon with an optional list of monster ids and parses the reply
 * into ServerBattleDetails. The checksum string grows in step with the form: fixed fields first,
 * then each monster, then the request id, then ts. After the query, connection failures retry or
 * fail. The parse result decides between PerformFail and PerformSuccess.
 */
using Models;
using System.Collections;
using System.Collections.Generic;

namespace ServiceCalls
{
	public class DungeonStart : Services.ServiceHandle
	{
		public string valladorId = string.Empty;
		public string deviceId = string.Empty;
		public string dungeonId = string.Empty;
		public string dungeonType = string.Empty;
		public List<string> monsterIds;
		public string sessionRequestID = string.Empty;

		public DungeonStart () {}

		public override IEnumerator Execute ()
		{
			string cmd = GLOBAL.SRVCMD_DUNGEON_START;
			UnityEngine.WWWForm form = new UnityEngine.WWWForm ();

			long ts = TimeUtil.GetUnixEpochTime ();
			// Checksum order is valladorId, deviceId, dungeonId, dungeonType, each monster id in
			// list order, then the request id. Each value is followed by '|', and ts comes last.
			string dataForChecksum = valladorId + "|" + deviceId + "|" + dungeonId + "|" + dungeonType + "|";
			form.AddField ("vallador_id", valladorId);
			form.AddField ("device_id", deviceId);
			form.AddField ("dungeon_id", dungeonId);
			form.AddField ("dungeon_type", dungeonType);

			// A null monsterIds adds no monster fields and nothing to the checksum. Fields are
			// numbered from zero, so ["a","b"] posts monster_id0=a and monster_id1=b and adds
			// "a|b|" to the checksum.
			if (monsterIds != null) {
				for (int i = 0; i < monsterIds.Count; i++) {
					dataForChecksum += monsterIds [i] + "|";
					form.AddField ("monster_id" + i, monsterIds [i]);
				}
			}
			form.AddField ("request_id", sessionRequestID);
			// The request id is appended after the monsters so that it is the last value before
			// ts.
			dataForChecksum += sessionRequestID + "|";

			form.AddField("ts", ts.ToString());
			string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);
			form.AddField ("checksum", checksum);

			result = Services.ConnectionResults.Busy;			
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine (WaitForQuery (cmd, form));
			JSONObject jsonObj = null;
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

			Dbg.Log("DungeonStart : payload ----> " +  payload, Dbg.NBLogType.SERVICES);

			ServerBattleDetails battleDetail = new ServerBattleDetails ();

			// The same parser as the event start fills battleDetail, and only a WrongPayload
			// result fails the call.
			result = ServiceCallUtils.GetStartDungeonFromPayload (payload, ref battleDetail);
			returnValue = battleDetail;

			if (result == Services.ConnectionResults.WrongPayload) {
				PerformFail ("Could not parse the payload");
			} else {
				PerformSuccess ();
			}

		} // run		
	}
}
