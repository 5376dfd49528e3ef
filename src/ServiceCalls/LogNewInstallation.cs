/*
 * Sends a one-time installation record to the server as a signed form post and reports the outcome
 * through the ServiceHandle callbacks. Execute signs the id with a Unix timestamp, waits on the
 * query coroutine, and then branches. Connection failures restart Execute on the Services
 * singleton until ShouldRetry declines, and any other failure reports the result code.
 */
namespace ServiceCalls {
	using UnityEngine;
	using System.Collections;


	public class LogNewInstallation : Services.ServiceHandle {

		public string valladorId = string.Empty;

		public LogNewInstallation ()
		{
			
		}

		public override bool IsKeyRequired() {
			return false;
		}

		public override bool IsAnalyticsActivity() {
			return false;
		}

		public override IEnumerator Execute()
		{
			// The same ts is both sent and signed, joined to the id with a bar, so an id of abc
			// and ts 100 sign the string abc|100.
			long ts = TimeUtil.GetUnixEpochTime ();
			string checksum = Services.GenerateChecksum (valladorId + "|" + ts, GLOBAL.SERVER_FIXED_KEY_NEW_INSTALLATION);

			string cmd = GLOBAL.SRVCMD_ANALYTICS_NEW_INSTALLATION;


			WWWForm form = new WWWForm();
			form.AddField("vallador_id", valladorId);
			form.AddField ("ts", ts.ToString());
			form.AddField ("checksum", checksum);

			result = Services.ConnectionResults.Busy;

			yield return SingletonComponent<JobManager>.Instance.StartCoroutine( WaitForQuery(cmd, form) );

			JSONObject jsonObj = null;


			if ( AnalyzeResultsAndBreak(out jsonObj) ) {
				if (IsNoInternet()) {
					if (ShouldRetry()) {
						Dbg.LogWarn("There was a connection-related problem. Auto-retrying...", Dbg.NBLogType.COMMON_WARNING);
						SingletonComponent<Services>.Instance.StartCoroutine(this.Execute());
					} else {
						PerformFailNoInternet();
					}
				} else {
					PerformFail(result.ToString());
				}
				yield break;
			} else {
				PerformSuccess();
			}


		}
	}


}
