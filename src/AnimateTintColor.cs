/*
 * Gathers the materials under this object's mesh renderers that expose _TintColor and, in every
 * LateUpdate (in edit mode too), writes the serialized tint colour into them. Awake, or the lazy
 * materials getter, fills the cached array; SetColor writes any colour into that array. LateUpdate
 * turns the component off when the cache is null or empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class AnimateTintColor : MonoBehaviour
{
	/// <summary>
	/// Cache filled by GetMaterials. It keeps what was collected until GetMaterials runs again.
	/// </summary>
	private Material[] m_materials;

	[SerializeField]
	private bool m_useSharedMaterial = true;

	[SerializeField]
	private Color m_tintColor = Color.white;

	public AnimateTintColor()
	{
	}

	private Material[] materials
	{
		get
		{
			if (this.m_materials == null)
			{
				this.GetMaterials();
			}
			return this.m_materials;
		}
		set
		{
			this.m_materials = value;
		}
	}

	private void Awake()
	{
		this.GetMaterials();
	}

	private void GetMaterials()
	{
		MeshRenderer[] renderers = base.gameObject.GetComponentsInChildren<MeshRenderer>();
		List<Material> tintMaterials = new List<Material>();
		for (int i = 0; i < renderers.Length; i++)
		{
			if (!(null == renderers[i]) && !(null == renderers[i].sharedMaterial))
			{
				if (renderers[i].sharedMaterial.HasProperty("_TintColor"))
				{
					if (this.m_useSharedMaterial)
					{
						// Several renderers can share one material, and the IndexOf check adds it
						// only once. For example, three renderers on one material give a
						// one-element array.
						if (tintMaterials.IndexOf(renderers[i].sharedMaterial) < 0)
						{
							tintMaterials.Add(renderers[i].sharedMaterial);
						}
					}
					else
					{
						// Reading .material gives each renderer its own instance, so no duplicate
						// check is needed here.
						tintMaterials.Add(renderers[i].material);
					}
				}
			}
		}
		this.m_materials = tintMaterials.ToArray();
	}

	public void SetColor(Color p_color)
	{
		if (NBContainerUtil.IsNullOrEmpty<Material>(this.m_materials))
		{
			return;
		}
		for (int i = 0; i < this.m_materials.Length; i++)
		{
			if (null != this.m_materials[i])
			{
				this.materials[i].SetColor("_TintColor", p_color);
			}
		}
	}

	private void LateUpdate()
	{
		if (NBContainerUtil.IsNullOrEmpty<Material>(this.m_materials))
		{
			// With nothing to tint, the component stops updating instead of checking again every
			// frame.
			base.enabled = false;
			return;
		}
		this.SetColor(this.m_tintColor);
	}
}
