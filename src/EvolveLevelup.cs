/*
 * Plays the evolve result effect. When enabled after the evt setter supplied a result item, it
 * spawns the FusionFX prefab for the material count, moves its paths onto this object and fills
 * the base and material sprites. It then waits for the animation, scales in the success mark and
 * fades in the result's item info. m_playing stops a second enable from restarting the effect
 * mid-play, and disabling clears the flag and hides the mark and the info.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvolveLevelup : MonoBehaviour
{
	public UISprite m_spriteSuccess;
	private ItemDetails m_baseItem = ItemManager.s_NULL_DATA;
	private List<ItemDetails> m_otherItems;
	public ItemInfo m_itemInfo;
	private ItemDetails m_resultItem;
	
	private bool m_playing = false;

	private FusionFX m_fx;
	public FusionFX[] m_fxPrefabs = new FusionFX[6];
	
	/// <summary>
	/// Copies the base, material and result details; otherDetails must be non-null because its
	/// Count is logged.
	/// </summary>
	public EvolveEvent evt
	{
		set
		{
			m_baseItem = value.itemDetails;
			Dbg.LogWarn("assign evt = " + value.otherDetails.Count,Dbg.NBLogType.COMMON_WARNING);
			m_otherItems = value.otherDetails;
			Dbg.LogWarn("other items = " + m_otherItems.Count,Dbg.NBLogType.COMMON_WARNING);
			m_resultItem = value.resultItem;
		}
	}
	
	
	void OnEnable()
	{
		Init();
	}
	
	
	void OnDisable()
	{
		m_playing = false;
		Reset();
	}
	
	
	private void Reset()
	{
		m_spriteSuccess.enabled = false;
		
		m_itemInfo.ShowItem(ItemManager.s_NULL_DATA, true, true, false);
		m_itemInfo.alpha = 0f;
	}
	
	private void Init()
	{
		Reset();
		if (!m_playing && m_resultItem != null)
		{
			StartCoroutine(PlayFX());
		}
	}
	
	private IEnumerator PlayFX()
	{
		m_playing = true;
		// There is one prefab per material count, so n materials use element n-1: two materials
		// use m_fxPrefabs[1]. Counts above the array length end without any effect.
		int count = m_otherItems.Count;
		if (count > m_fxPrefabs.Length)
		{
			m_playing = false;
			yield break;
		}
		m_fx = Instantiate(m_fxPrefabs[count - 1], Vector3.up * 1000.0f, Quaternion.identity) as FusionFX;
		
		yield return null;
		
		foreach (FusionMaterialItem fmi in m_fx.items)
		{
			iTweenPath path = fmi.gameObject.GetComponent<iTweenPath>();
			
			int pathCount = path.nodes.Count;
			for (int j = 0; j < pathCount; ++j)
			{
				// Scales each node, then offsets it. A node at (10,0,0) with scale factor 0.5 and
				// position (1,2,0) becomes (6,2,0).
				path.nodes[j] *= GLOBAL.UI_SCALE_FACTOR;
				path.nodes[j] += transform.position;
			}
		}
		
		m_fx.transform.parent = this.transform;
		m_fx.transform.localPosition = Vector3.zero;
		
		m_fx.baseSprite.atlas = m_baseItem.BGAtlas;
		m_fx.baseSprite.spriteName = m_baseItem.BGSpriteName;
		m_fx.baseFrame.spriteName = m_baseItem.ElementSprite;
		// Material sprites are filled for every material.
		if (count > 0)
		{
			for (int i = 0; i < count; ++i)
			{
				m_fx.otherSprites[i].atlas = m_otherItems[i].BGAtlas;
				m_fx.otherSprites[i].spriteName = m_otherItems[i].BGSpriteName;
				m_fx.otherFrames[i].spriteName = m_otherItems[i].ElementSpriteSmall;
			}
		}
		
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_evolution_activation");
		
		// The success mark waits for the effect's whole animation clip.
		yield return new WaitForSeconds(m_fx.animation.clip.length);
		
		// after animation finish, show the item detail box and success
		
		// show success mark
		m_spriteSuccess.enabled = true;
		// Keeps the designed scale, collapses the mark to zero and tweens it back over 0.25 s.
		Vector3 endScale = m_spriteSuccess.transform.localScale;
		m_spriteSuccess.transform.localScale = Vector3.zero;
		
		iTween.ScaleTo(m_spriteSuccess.gameObject, iTween.Hash("scale", endScale, "time", 0.25f, "easetype", iTween.EaseType.easeOutBack));
		
		yield return new WaitForSeconds(0.5f);
		
		// summary screen
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_evolution_complete");
		m_itemInfo.ShowItem(m_resultItem, true, true, false);
		StartCoroutine(FadeInItemInfo(0.5f));
		
		m_playing = false;
	}
	
	/// <summary>
	/// Advances fadeTime by Time.fixedDeltaTime each rendered frame. With a 0.02 step and a 0.5
	/// duration, alpha reaches 1 after about 26 frames and is then set to exactly 1.
	/// </summary>
	IEnumerator FadeInItemInfo(float duration)
	{
		float fadeTime = 0f;
		while (fadeTime <= duration)
		{
			yield return null;
			m_itemInfo.alpha = Mathf.Lerp(0f, 1f, fadeTime / duration);
			fadeTime += Time.fixedDeltaTime;
		}
		m_itemInfo.alpha = 1f;
	}
	
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
}
