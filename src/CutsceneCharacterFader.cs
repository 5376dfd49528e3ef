/*
 * Fades a character's skinned meshes by alpha, in the editor as well as in play. Start gathers
 * every SkinnedMeshRenderer under the object and switches all of their shared materials to
 * m_shader. Update then copies m_alpha into the alpha of each shared material's color every frame.
 * Because shared materials are edited, every other object using the same material changes too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CutsceneCharacterFader : MonoBehaviour
{
	public Shader m_shader;

	public float m_alpha = 1f;

	private SkinnedMeshRenderer[] m_renderers;

	private void Start()
	{
		this.m_renderers = base.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		if (this.m_renderers == null)
		{
			Dbg.LogWarnEx("CutsceneCharacterFader.Start(): There's no renderable game-object inside this hierarchy - {0}", Dbg.NBLogType.COMMON_WARNING, new string[]
			{
				base.gameObject.name
			});
			base.enabled = false;
			return;
		}
		if (this.m_shader == null)
		{
			Dbg.LogWarn("CutsceneCharacterFader.Start(): No shader has been given.", Dbg.NBLogType.COMMON_WARNING);
			// Disabling here and returning leaves the materials' shaders untouched.
			base.enabled = false;
			return;
		}
		for (int i = 0; i < this.m_renderers.Length; i++)
		{
			// A destroyed renderer compares equal to null through Unity's overloaded operator, so
			// it is skipped with a warning instead of throwing.
			if (this.m_renderers[i] == null)
			{
				Dbg.LogWarn("CutsceneCharacterFader.Start(): An instance of SkinnedMeshRenderer component has been destroyed.", Dbg.NBLogType.COMMON_WARNING);
			}
			else
			{
				for (int j = 0; j < this.m_renderers[i].sharedMaterials.Length; j++)
				{
					if (null == this.m_renderers[i].sharedMaterials[j])
					{
						Dbg.LogWarn("CutsceneCharacterFader.Start(): Missing material.", Dbg.NBLogType.COMMON_WARNING);
					}
					else
					{
						this.m_renderers[i].sharedMaterials[j].shader = this.m_shader;
					}
				}
			}
		}
	}

	private void Update()
	{
		if (this.m_renderers == null)
		{
			Dbg.LogWarn("CutsceneCharacterFader.Update(): Instances of SkinnedMeshRenderer component have been destroyed.", Dbg.NBLogType.COMMON_WARNING);
			base.enabled = false;
			return;
		}
		for (int i = 0; i < this.m_renderers.Length; i++)
		{
			if (this.m_renderers[i] == null)
			{
				Dbg.LogWarn("CutsceneCharacterFader.Update(): An instance of SkinnedMeshRenderer component has been destroyed.", Dbg.NBLogType.COMMON_WARNING);
			}
			else
			{
				for (int j = 0; j < this.m_renderers[i].sharedMaterials.Length; j++)
				{
					if (null == this.m_renderers[i].sharedMaterials[j])
					{
						Dbg.LogWarn("CutsceneCharacterFader.Update(): Missing material.", Dbg.NBLogType.COMMON_WARNING);
					}
					else
					{
						// Color is a struct, so the alpha is set on a copy that is then assigned
						// back to the material.
						Color color = this.m_renderers[i].sharedMaterials[j].color;
						color.a = this.m_alpha;
						this.m_renderers[i].sharedMaterials[j].color = color;
					}
				}
			}
		}
	}
}
