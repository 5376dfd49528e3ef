/*
 * Adds wolf-specific effects on top of MonsterSpecialFx: sound cues chosen from each starting
 * animation's name, and swapping every renderer's diffuse texture between variant 0 and variant 1,
 * which WolfAI applies on rage.
 */
using System;
using UnityEngine;

public class WolfSpecialFx : MonsterSpecialFx
{
	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
		// Both variants are loaded once at start and the results thrown away; a path that fails to
		// load is reported by the error log in GetTexture.
		this.GetTexture(0);
		this.GetTexture(1);
	}

	private void OnAnimBegin(string p_anim)
	{
		// Any idle clip except Idle_Exhaust plays the idle sound, and attack clips play two cues.
		if (p_anim.Contains("Idle") && p_anim != "Idle_Exhaust")
		{
			this.PlaySoundFx("wolf_idle");
		}
		else if (p_anim.Contains("Attack"))
		{
			this.PlaySoundFx("wolf_pre_attack");
			this.PlaySoundFx("monsterAttackClaw1");
		}
	}

	private Texture GetTexture(int p_index)
	{
		NBBinaryFormat monsterSetup = SingletonComponent<ParameterManager>.Instance.GetParametersFor("MonsterSetup");
		if (monsterSetup == null)
		{
			return null;
		}
		string diffuseMapPath = monsterSetup.GetData(base.gameObject.name, "DIFFUSE_MAP");
		// For variant 1 the path is cut at its last _T01 and _T02 is appended, dropping anything
		// after it, so Wolf_T01 becomes Wolf_T02; the configured path must contain _T01.
		if (p_index == 1)
		{
			diffuseMapPath = diffuseMapPath.Remove(diffuseMapPath.LastIndexOf("_T01"));
			diffuseMapPath += "_T02";
		}
		Texture texture = Resources.Load(diffuseMapPath) as Texture;
		if (texture == null)
		{
			Debug.LogError("Invalid texture path: " + diffuseMapPath);
		}
		return texture;
	}

	public void SwapTexture(int p_index)
	{
		Texture texture = this.GetTexture(p_index);
		if (texture == null)
		{
			return;
		}
		SkinnedMeshRenderer[] renderers = this.m_renderers;
		for (int i = 0; i < renderers.Length; i++)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = renderers[i];
			// Renderer.material gives each renderer its own material instance, so the swap leaves
			// the shared material asset unchanged.
			skinnedMeshRenderer.material.SetTexture("_MainTex", texture);
		}
	}
}
