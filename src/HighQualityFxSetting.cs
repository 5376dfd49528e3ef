/*
 * Each frame, deactivates listed effect objects that the quality setting excludes: high-quality
 * ones below High, and medium-quality ones too at Low. Objects are only ever deactivated here, so
 * raising quality later does not bring them back.
 */
using UnityEngine;

public class HighQualityFxSetting : MonoBehaviour
{
	public GameObject[] m_highQualityEffects;

	public GameObject[] m_mediumQualityEffects;

	public HighQualityFxSetting()
	{
	}

	private void Awake()
	{
	}

	private void DisableObjectInList(GameObject[] p_list)
	{
		if (p_list == null)
		{
			return;
		}
		for (int i = 0; i < p_list.Length; i++)
		{
			if (null != p_list[i] && p_list[i].active)
			{
				p_list[i].active = false;
			}
		}
	}

	private void Update()
	{
		if (GameManager.qualitySetting != GameManager.QualitySetting.High)
		{
			this.DisableObjectInList(this.m_highQualityEffects);
		}
		if (GameManager.qualitySetting == GameManager.QualitySetting.Low)
		{
			this.DisableObjectInList(this.m_mediumQualityEffects);
		}
	}
}
