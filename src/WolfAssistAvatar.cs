/*
 * Three private handlers with empty bodies; calling any of them does nothing.
 */
using UnityEngine;

public class WolfAssistAvatar : MonoBehaviour
{
	public WolfAssistAvatar()
	{
	}

	private void EnableParticle(string p_particle)
	{
	}

	private void ShakeCamera(string p_shakeDataName)
	{
	}

	private void OnRage()
	{
	}
}
