/*
 * Steps the time scale through a list. When elapsed time passes m_sequenceTime[i], m_timeScale[i]
 * goes to the CutsceneController singleton's globalTimeScale, or to Time.timeScale when there is
 * no controller. At most one entry applies per frame; after the last one the component resets and
 * disables itself.
 */
using UnityEngine;

public class CutsceneTimeScaleSq : MonoBehaviour
{
	protected float m_time;

	public float[] m_sequenceTime;

	public float[] m_timeScale;

	protected int m_index;

	public CutsceneTimeScaleSq()
	{
	}

	public virtual void Awake()
	{
		this.m_time = 0f;
		this.m_index = 0;
		base.enabled = true;
	}

	public virtual void Update()
	{
		if (this.m_timeScale == null)
		{
			base.enabled = false;
			Dbg.LogWarn("m_timeScale is null.", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		if (this.m_index >= this.m_sequenceTime.Length)
		{
			base.enabled = false;
			return;
		}
		// Time.deltaTime is scaled by Time.timeScale, so lowering Time.timeScale also slows this
		// clock.
		this.m_time += Time.deltaTime;
		if (this.m_time > this.m_sequenceTime[this.m_index])
		{
			// m_timeScale is indexed in step with m_sequenceTime, so it needs at least as many
			// entries.
			float timeScale = this.m_timeScale[this.m_index];
			CutsceneController cutsceneController = SingletonComponent<CutsceneController>.Instance;
			if (cutsceneController != null)
			{
				if (this.m_index < this.m_sequenceTime.Length)
				{
					cutsceneController.globalTimeScale = timeScale;
				}
			}
			else if (this.m_index < this.m_sequenceTime.Length)
			{
				Time.timeScale = timeScale;
			}
			int previousIndex = this.m_index;
			this.m_index = previousIndex + 1;
			if (this.m_index >= this.m_sequenceTime.Length)
			{
				base.enabled = false;
				// Resetting lets a later enable replay the list from the start.
				this.m_index = 0;
				this.m_time = 0f;
			}
		}
	}
}
