/*
 * Monster flame effect. Instead of tinting renderers, Burn sets the MonsterSpecialFx mainColor to
 * the flame colour, and OnBurnOut restores the colour saved when monster was assigned. The monster
 * setter must run before Burn for the tint to apply.
 */
using UnityEngine;

public class MonsterFlameFx : FlameFx
{
	private MonsterSpecialFx m_monsterFx;

	/// <summary>
	/// Captured from MonsterSpecialFx in the monster setter; stays white when the monster has none.
	/// </summary>
	private Color m_defaultColor = Color.white;

	public MonsterFlameFx()
	{
	}

	public Monster monster
	{
		set
		{
			this.m_monsterFx = value.GetComponent<MonsterSpecialFx>();
			if (null != this.m_monsterFx)
			{
				this.m_defaultColor = this.m_monsterFx.mainColor;
			}
		}
	}

	public override void Burn()
	{
		base.gameObject.SetActiveRecursively(true);
		for (int i = 0; i < this.m_flameParticles.Length; i++)
		{
			this.m_flameParticles[i].Play();
		}
		if (null != this.m_monsterFx)
		{
			this.m_monsterFx.mainColor = this.m_color;
		}
		base.enabled = true;
	}

	public override void OnBurnOut()
	{
		for (int i = 0; i < this.m_flameParticles.Length; i++)
		{
			this.m_flameParticles[i].Stop();
		}
		if (null != this.m_monsterFx)
		{
			this.m_monsterFx.mainColor = this.m_defaultColor;
		}
		base.enabled = false;
	}
}
