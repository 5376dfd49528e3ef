/*
 * Extends CutsceneSq so that step i also sets this renderer's material to m_materials[i]. A null
 * entry keeps the current material, and playing requires one material per step.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class CutsceneMaterialSwitchSq : CutsceneSq
{
	public Material[] m_materials;

	public override bool CanPlay()
	{
		return base.CanPlay() && m_materials != null && m_materials.Length == m_sequenceTime.Length;
	}

	protected override void PlayNextSequence(int p_index)
	{
		base.PlayNextSequence(p_index);
		if (m_materials[p_index] != null)
		{
			renderer.material = m_materials[p_index];
		}
	}
}
