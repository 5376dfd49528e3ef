/*
 * Copies its inspector values for fog, ambient light, halo, flare and skybox into Unity's global
 * RenderSettings once, when Start runs.
 */
using UnityEngine;

public class RenderSettingsInfo : MonoBehaviour {
	public bool m_fogEnabled;
	public Color m_fogColor = new Color(0, 0, 0, 255);
	public FogMode m_fogMode = FogMode.Linear;
	public float m_fogDensity = 0.01f;
	public float m_fogLinearStart = 1.0f;
	public float m_fogLinearEnd = 1.0f;
	public Color m_ambientColor = new Color(0, 0, 0, 255);
	public Material m_skybox;
	public float m_haloStrength = 0.5f;
	public float m_flareStrength = 0.2f;
	
	private void Start ()
	{
		this.enabled = true;
		RenderSettings.fog = m_fogEnabled;
		RenderSettings.fogColor = m_fogColor;
		RenderSettings.fogMode = m_fogMode;
		RenderSettings.fogDensity = m_fogDensity;
		RenderSettings.fogStartDistance = m_fogLinearStart;
		RenderSettings.fogEndDistance = m_fogLinearEnd;
		RenderSettings.ambientLight = m_ambientColor;
		RenderSettings.haloStrength = m_haloStrength;
		RenderSettings.flareStrength = m_flareStrength;
		RenderSettings.skybox = m_skybox;
		// The copied settings stay applied after the component disables itself, and nothing here
		// runs per frame.
		this.enabled = false;
	}
}
