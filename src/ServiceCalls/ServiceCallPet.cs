using System.Collections;
using UnityEngine;

namespace ServiceCalls
{
	#region -- Server Responses and Messages --

	//{"message":"OK"}
	
	#endregion

	/// <summary>
	/// ServiceCall - Unlock Pet
	/// Will be calling: /pet/unlock
	/// </summary>
	public class UnlockPet : Services.ServiceHandle
	{
		public string m_valladorId = string.Empty;
		public string m_deviceId = string.Empty;
		public string m_petId = string.Empty;

		/// <summary>
		/// Unlocks a pet and also makes it active, since is_make_active is always sent as "1".
		/// </summary>
		public override IEnumerator Execute()
		{
			Dbg.Log("[Info] UnlockPet::Execute()", Dbg.NBLogType.COMMON_LOG);
			
			//Forming the command to be posted to the server
			string cmdStr = GLOBAL.SRVCMD_UNLOCK_PET;
			
			long currentTime = TimeUtil.GetUnixEpochTime();
			
			//Client Device Operations----------------------------------------------------------
			string checksum = Services.GenerateChecksum(m_valladorId + "|" + m_deviceId + "|" + m_petId + "|1|" + currentTime, Services.Key);
			
			//Forming the header and setting the values that will be sent to server
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", m_valladorId);
			form.AddField("device_id", m_deviceId);
			form.AddField("pet_id", m_petId);
			form.AddField("is_make_active", "1");
			form.AddField("ts", currentTime.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;
			
			//Execute
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmdStr, form));
			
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
			
			// Success is only reported when message is exactly "OK"; any other message is reported
			// through PerformFail.
			if ("OK" == jsonObj["message"].str)
			{
				returnValue = null;
				PerformSuccess();
			}
			else
			{
				PerformFail(jsonObj["message"].str);
			}
			//------------------------------------------------------------------------------------
		}
	}

	/// <summary>
	/// ServiceCall - Switch Active Pet
	/// Will be calling: /pet/switch
	/// </summary>
	public class SwitchActivePet : Services.ServiceHandle
	{
		public string	m_valladorId = string.Empty;
		public string	m_deviceId = string.Empty;
		public string	m_petId = string.Empty;
		
		/// <summary>
		/// Switches the active pet and returns the pet_id the server sends back, or an empty string
		/// if it is absent.
		/// </summary>
		public override IEnumerator Execute()
		{
			//Forming the command to be posted to the server
			string cmdStr = GLOBAL.SRVCMD_SWITCH_ACTIVE_PET;
			
			long currentTime = TimeUtil.GetUnixEpochTime();
			
			//Client Device Operations----------------------------------------------------------
			string checksum = Services.GenerateChecksum(m_valladorId + "|" + m_deviceId + "|" + m_petId + "|" + currentTime, Services.Key);
			
			//Forming the header and setting the values that will be sent to server
			WWWForm form = new WWWForm();
			form.AddField("vallador_id", m_valladorId);
			form.AddField("device_id", m_deviceId);
			form.AddField("pet_id", m_petId);
			form.AddField("ts", currentTime.ToString());
			form.AddField("checksum", checksum);
			result = Services.ConnectionResults.Busy;
			
			//Execute
			yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmdStr, form));
			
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
			
			// As with UnlockPet, a message other than "OK" is reported through PerformFail.
			if ("OK" == jsonObj["message"].str)
			{
				var payload = jsonObj["payload"];
				var petID = payload.GetField("pet_id");

				if (petID != null)
				{
					returnValue = petID.str;
				}
				else
				{
					returnValue = string.Empty;
				}
				
				PerformSuccess();
			}
			else
			{
				PerformFail(jsonObj["message"].str);
			}
			//------------------------------------------------------------------------------------
		}
		
	}
}
