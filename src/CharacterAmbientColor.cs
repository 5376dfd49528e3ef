/*
 * At Start, copies the LevelSetting singleton's ambient light into _AmbientColor of each skinned
 * mesh renderer's shared material under this object. Nothing happens when there is no
 * LevelSetting.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CharacterAmbientColor : MonoBehaviour
{
	private SkinnedMeshRenderer[] m_renderers;

	public CharacterAmbientColor()
	{
	}

	private void Start()
	{
		if (SingletonComponent<LevelSetting>.Instance != null)
		{
			this.m_renderers = base.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			for (int i = 0; i < this.m_renderers.Length; i++)
			{
				SkinnedMeshRenderer skinnedMeshRenderer = this.m_renderers[i];
				// A shared material is edited, so other objects using it change too.
				skinnedMeshRenderer.sharedMaterial.SetColor("_AmbientColor", SingletonComponent<LevelSetting>.Instance.ambientLight);
			}
		}
	}
}
