/*
 * Buff effect that, while enabled, swaps every material on the player's renderer to m_tintShader
 * and sets _TintColor to m_auraTintColor. Disabling puts the saved shaders back. Both steps are
 * skipped when the tint shader or the player is missing.
 */
using UnityEngine;

public class FxAura : PlayerBuffFx
{
	public Shader m_tintShader;

	private Shader m_defaultShader;

	private Shader[] m_defaultShaders;

	public Color m_auraTintColor = Color.white;

	public FxAura()
	{
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (null == this.m_tintShader || null == this.player)
		{
			return;
		}
		// Each material's shader is saved, and OnDisable gives each material its own shader back.
		this.m_defaultShader = this.player.renderer.material.shader;
		// One saved shader per material index, filled in the same order the loop swaps them.
		this.m_defaultShaders = new Shader[this.player.renderer.materials.Length];
		for (int i = 0; i < this.player.renderer.materials.Length; i++)
		{
			Material material = this.player.renderer.materials[i];
			this.m_defaultShaders[i] = material.shader;
			material.shader = this.m_tintShader;
			if (material.HasProperty("_TintColor"))
			{
				material.SetColor("_TintColor", this.m_auraTintColor);
			}
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (null == this.m_tintShader || null == this.player)
		{
			return;
		}
		for (int i = 0; i < this.player.renderer.materials.Length; i++)
		{
			Material material = this.player.renderer.materials[i];
			// Falls back to the first material's saved shader when there is no entry for this
			// index, for example if the renderer gained materials while the aura was on.
			material.shader = (this.m_defaultShaders != null && i < this.m_defaultShaders.Length) ? this.m_defaultShaders[i] : this.m_defaultShader;
		}
	}
}
