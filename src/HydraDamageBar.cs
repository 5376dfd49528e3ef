/*
 * Shows a hydra's health on two bars. The background bar tracks body health, and the foreground
 * bar shows body health scaled by the combined head health.
 */
using UnityEngine;

public class HydraDamageBar : DamageBarBehavior
{
	#region Instance Members
	private Hydra m_hydra;
	#endregion

	#region MonoBehaviour Implementation
	protected override void Awake()
	{
		base.Awake();
		Messenger.AddListener("battle_ready", OnBattleReady);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		Messenger.RemoveListener("battle_ready", OnBattleReady);
	}
	#endregion

	#region Instance Methods
	private void OnBattleReady()
	{
		// Enemies without a Hydra component leave this null, and LateUpdate then does nothing.
		m_hydra = SingletonComponent<StageManager>.Instance.EnemyObject.GetComponent<Hydra>();
	}
	
	protected override void LateUpdate()
	{
		if (null == m_hydra)
		{
			return;
		}

		if (null == m_watchingData || null == m_foregroundSlider || null == m_backgroundSlider)
		{
			return;
		}
		
		float hp = m_watchingData.HpPercent;
		// For example, a body at 0.8 and heads at 0.5 give a foreground value of 0.4.
		float allHeadHp = m_hydra.GetAllHeadHpPercent() * hp;

		m_foregroundSlider.TimeDelayToMove = 0f;
		m_foregroundSlider.ExpandAccel = 0f;

		float foregroundSliderValue = m_foregroundSlider.TargetSliderValue;
		// Targets are written only when they change, so the sliders are not reassigned every
		// frame.
		if (!foregroundSliderValue.Equals(allHeadHp))
		{
			m_foregroundSlider.TargetSliderValue = allHeadHp;
		}

		float backgroundSliderValue = m_backgroundSlider.TargetSliderValue;
		if (!backgroundSliderValue.Equals(hp))
		{
			// The background jumps to the new value at once instead of animating.
			m_backgroundSlider.SliderValue = m_backgroundSlider.TargetSliderValue = hp;
		}
	}
	#endregion
}
