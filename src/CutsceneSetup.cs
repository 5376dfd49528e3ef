using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The cutscene setup class. This class handles the cutscene scenario script, particle system (visual effect) and the cinematic background
/// </summary>
public class CutsceneSetup : MonoBehaviour 
{
	/// <summary>
	/// Cutscene FX data container class
	/// </summary>
	private class FxData
	{
		public string		path;
		public GameObject	gameObject;
	}
		
	// Caches
	private Vector3											m_enemyDefaultScale = Vector3.one;
	private Dictionary<string, List<CutsceneAnimSq>>		m_cachedScripts = new Dictionary<string, List<CutsceneAnimSq>>();
	private Dictionary<string, List<FxData>>				m_playerEffects = new Dictionary<string, List<FxData>>();
	private Dictionary<string, List<FxData>>				m_enemyEffects = new Dictionary<string, List<FxData>>();
	private Dictionary<string, List<FxData>>				m_friendEffects = new Dictionary<string, List<FxData>>();
	private List<Transform>									m_lookAtTargets = new List<Transform>();
	private Camera[]										m_cutsceneCameras;
	
	/// <summary>
	/// Reference of the player and enemy game object
	/// </summary>
	public GameObject										m_playerObject;
	public GameObject										m_enemyObject;
	public GameObject										m_friendObject;

	// Awake is called when the script instance is being loaded
	void Awake () 
	{
		// Disable this component by default
		enabled = false;
		
		// Prepare required objects to prevent lags
		if (m_playerObject != null || m_enemyObject != null || m_friendObject != null)
		{
			// Runs at load when any character is assigned, moving effects and attaching look-at
			// targets before the first cutscene instead of during it.
			PrepareCutsceneData();
		}
		
	 	// Call the OnCutsceneStartPlaying and OnCutsceneFinishPlaying callbacks when CutscenePlayer.Play() is invoked
		Messenger.AddListener(CutsceneMessage.CUTSCENE_PLAYER_BEGIN, OnCutsceneStartPlaying);
		Messenger.AddListener(CutsceneMessage.CUTSCENE_PLAYER_FINISH, OnCutsceneFinishPlaying);
		
		// Call the OnCutsceneEnabled and OnCutsceneDisabled callbacks when the cutscene flows are enabled and disabled in cutscene timeline
		Messenger<GameObject>.AddListener(CutsceneMessage.CUTSCENE_EVENT_ENABLED, OnCutsceneEnabled);
		Messenger<GameObject>.AddListener(CutsceneMessage.CUTSCENE_EVENT_DISABLED, OnCutsceneDisabled);
	}
	
	// OnDestroy is called when the object is destroyed
	void OnDestroy()
	{
		// Removes callbacks added in Awake ()
		Messenger.RemoveListener(CutsceneMessage.CUTSCENE_PLAYER_BEGIN, OnCutsceneStartPlaying);
		Messenger.RemoveListener(CutsceneMessage.CUTSCENE_PLAYER_FINISH, OnCutsceneFinishPlaying);
		
		Messenger<GameObject>.RemoveListener(CutsceneMessage.CUTSCENE_EVENT_ENABLED, OnCutsceneEnabled);
		Messenger<GameObject>.RemoveListener(CutsceneMessage.CUTSCENE_EVENT_DISABLED, OnCutsceneDisabled);
	}

	/// <summary>
	/// Reset the object if the cutscene playback has begin
	/// </summary>
	private void OnCutsceneStartPlaying()
	{
		if (m_playerObject != null)
		{
			// The battle characters are hidden at start and only shown again when a cutscene group
			// activates and attaches them.
			m_playerObject.active = false;
			ShowCharacter(m_playerObject, false);
		}
		
		if (m_enemyObject != null)
		{
			// The enemy's scale is saved here and restored at finish, since being parented into
			// the cutscene can change it.
			m_enemyDefaultScale = m_enemyObject.transform.localScale;
			m_enemyObject.active = false;
			ShowCharacter(m_enemyObject, false);
		}
		
		if (m_friendObject != null)
		{
			m_friendObject.active = false;
			ShowCharacter(m_friendObject, false);
		}
	}

	/// <summary>
	/// Restore the characters after the cutscene has finished
	/// </summary>
	private void OnCutsceneFinishPlaying()
	{
		// Restore the cached script (anim and movement)
		foreach (KeyValuePair<string, List<CutsceneAnimSq>> pair in m_cachedScripts)
		{
			RemovesCachedScripts(pair.Value);
		}
		m_cachedScripts.Clear();
		
		// Restore the character effects
		ClearCachedEffects(m_playerEffects);
		ClearCachedEffects(m_enemyEffects);
		ClearCachedEffects(m_friendEffects);
		
		if (m_playerObject != null)
		{
			// Unparenting before re-enabling returns each character to the scene root so
			// destroying the cutscene objects does not take them along.
			m_playerObject.transform.parent = null;
			m_playerObject.active = true;
			ShowCharacter(m_playerObject, true);

		}
		
		if (m_enemyObject != null)
		{
			m_enemyObject.transform.parent = null;
			m_enemyObject.transform.localScale = m_enemyDefaultScale;
			m_enemyObject.active = true;
			ShowCharacter(m_enemyObject, true);

		}
		
		if (m_friendObject != null)
		{
			m_friendObject.transform.parent = null;
		}
		
		foreach (Transform lookAtTarget in m_lookAtTargets)
		{
			if (lookAtTarget != null)
			{
				Destroy(lookAtTarget.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Called by OnCutsceneEnabled message
	/// </summary>
	/// <param name="p_obj">
	/// The cutscene flow object that enabled by animation (timeline) events
	/// </param>
	private void OnCutsceneEnabled(GameObject p_obj)
	{
		// Messages are global, so instances on inactive objects ignore events sent by other
		// cutscenes.
		if (!gameObject.active) { return; }
		
		Transform where = null;
		
		// Find the character as attach point, attach all character units
		if (m_playerObject != null)
		{
			where = p_obj.transform.FindInHierarchy(CompareTag, "Player");
			// Each character lands on the transform tagged for its role under the activated group;
			// a null result leaves that character unattached.
			AttachCharacter(m_playerObject, p_obj, where, m_playerEffects);
		}
		
		if (m_enemyObject != null)
		{
			where = p_obj.transform.FindInHierarchy(CompareTag, "Enemy");
			AttachCharacter(m_enemyObject, p_obj, where, m_enemyEffects);
		}
		
		if (m_friendObject != null)
		{
			where = p_obj.transform.FindInHierarchy(CompareTag, "Ally");
			AttachCharacter(m_friendObject, p_obj, where, m_friendEffects);
		
			// Assign Friend label camera.
			// Because it cannot auto check while it's disabled, you need to set it here right after everything is ready.
			
			BattleScreenUI battleScrene = BattleScreenUI.Instance;
			// The friend label is given cameras here because, per the existing note, it cannot
			// find them while disabled.
			GameObject canvas = GameObject.Find("Battle HUD Camera");
			
			if(battleScrene != null && canvas != null && canvas.camera != null
			    && battleScrene.FriendLabel != null && m_cutsceneCameras != null)
			{
				// Find the first camera that enabled and active
				battleScrene.FriendLabel.BattleCamera = Array.Find<Camera>(m_cutsceneCameras, (Camera cam) =>
				{
					return cam.enabled && cam.gameObject.active;
				});
				battleScrene.FriendLabel.UiCam = canvas.camera;
			}
		}
	}
	
	/// <summary>
	/// Called by OnCutsceneDisabled message
	/// </summary>
	/// <param name="p_obj">
	/// The cutscene flow object that enabled by animation (timeline) events
	/// </param>
	private void OnCutsceneDisabled(GameObject p_obj)
	{
		if (!gameObject.active) { return; }
		
		// Only characters that are currently under the disabled group are detached, so groups that
		// never held them are left alone.
		DetachCharacter(m_playerObject, p_obj, m_playerEffects);
		DetachCharacter(m_enemyObject, p_obj, m_enemyEffects);
		DetachCharacter(m_friendObject, p_obj, m_friendEffects);
		
		// Restore the cached script
		List<CutsceneAnimSq> scripts = null;
		// Copied animation scripts are keyed by group name, so groups sharing a name share one
		// script list.
		if (m_cachedScripts.TryGetValue(p_obj.name, out scripts))
		{
			RemovesCachedScripts(scripts);
			m_cachedScripts.Remove(p_obj.name);
		}		
	}
	
	/// <summary>
	/// Prepare cutscene data as exclusive in stand alone player. This method does the following:
	/// 1. Disable ANY unwanted component
	/// 2. Scan and store NodeFX (attachable effect in cutscene) for player and enemy
	/// </summary>
	public void PrepareCutsceneData()
	{
		// Search any game object that has camera component
		Func<Transform, object, bool> predicate = (Transform current, object type) =>
		{
			return (current.gameObject.GetComponent((Type)type) != null);
		};
		
		// Disable culling mask to prevent any half translucent layer on character model
		// The mask -257 clears layer 8 from each cutscene camera's culling mask
		Transform[] cams = transform.FindChildrenInHierarchy(predicate, typeof(Camera));
		// In two's complement -257 is all bits set except bit 8.
		int mask = -257;
		foreach (Transform cam in cams)
		{
			cam.camera.cullingMask &= mask;
		
			// Search the look at target
			LookAt lookAt = cam.gameObject.GetComponent<LookAt>();
			if (lookAt != null)
			{
				Transform target = lookAt.target;
				
				// Only attach the unwanted transform
				if (target.root.gameObject != m_playerObject &&
					target.root.gameObject != m_enemyObject &&
					target.root.gameObject != m_friendObject)
				{				
					if (lookAt.targetTagName == "Player")
					{
						if (m_playerObject != null)
						{
							AttachNode(lookAt.target, m_playerObject.transform, lookAt.targetPath);
						}
					}
					else if (lookAt.targetTagName == "Enemy")
					{
						if (m_enemyObject != null)
						{
							AttachNode(lookAt.target, m_enemyObject.transform, lookAt.targetPath);
						}
					}
					else if (lookAt.targetTagName == "Ally" && m_friendObject != null)
					{
						AttachNode(lookAt.target, m_friendObject.transform, lookAt.targetPath);
					}
				
					// Store the attached target so it can be destroyed when the cutscene finishes
					if(target.parent != null)
					{
						// Only targets that now have a parent are recorded, so they are destroyed
						// with the character at finish.
						m_lookAtTargets.Add(target);
					}
				}
			}

			// Remove audio listener, GUI layer and flare layer components
			string[] disabled_cam_comps = { "AudioListener", "GUILayer", "FlareLayer" };
			foreach (string disabled_cam_comp in disabled_cam_comps)
			{
				Component obj = cam.gameObject.GetComponent(disabled_cam_comp);
				if (obj != null) { Destroy(obj); }
			}
		}
		
		// Gathers every cutscene camera under this object, active or not, for later lookups of the
		// first active one.
		m_cutsceneCameras = GetComponentsInChildren<Camera>();		
		
		// Prepare character FX
		PrepareCharacter("Player", m_playerEffects);
		PrepareCharacter("Enemy", m_enemyEffects);
		PrepareCharacter("Ally", m_friendEffects);
	}
	
	/// <summary>
	/// Finish the character preparation for attaching after cutscene.
	/// </summary>
	/// <param name="p_tag">
	/// The tag that going to be filtered <see cref="System.String"/>
	/// </param>
	/// <param name="p_effects">
	/// The effects dictionary to record cached character effects <see cref="Dictionary<System.String,List<FxData>>"/>
	/// </param>
	private void PrepareCharacter(string p_tag, Dictionary<string, List<FxData>> p_effects)
	{
		// Placeholders tagged with the role lose their Animation and children; their effects are
		// cached first and then reattached to the real character.
		Transform[] characterTransforms = transform.FindChildrenInHierarchy(CompareTag, p_tag);
		
		foreach (Transform characterTransform in characterTransforms)
		{
			// Remove original animation component because the root is animation controller, 
			// and we have no reference to the root controller to enable/disable the animation script
			// unless we delete it
			Animation resetAnim = characterTransform.gameObject.GetComponent<Animation>();
			if (resetAnim != null)
			{
				Destroy(resetAnim);
			}
			
			// Cache and record the character effects
			PrepareEffectDict(p_effects, characterTransform);
			
			// Destroy all children effects
			for (int i = 0; i < characterTransform.childCount; ++i)
			{
				// Destroy is deferred to the end of the frame and effects were already unparented,
				// so this loop only removes what is left.
				Destroy(characterTransform.GetChild(i).gameObject);
			}			
		}
	}

	/// <summary>
	/// Attach the character.
	/// </summary>
	/// <param name="p_character">
	/// The character that going to be attached <see cref="GameObject"/>
	/// </param>
	/// <param name="p_root">
	/// The source cutscene group root <see cref="GameObject"/>
	/// </param>
	/// <param name="p_transform">
	/// The target placeholder <see cref="Transform"/>
	/// </param>
	/// <param name="p_effectDict">
	/// The effect dictionary cached for this group <see cref="Dictionary<System.String,List<FxData>>"/>
	/// </param>
	private void AttachCharacter(GameObject p_character, GameObject p_root, Transform p_transform,
								 Dictionary<string, List<FxData>> p_effectDict)
	{
		if (p_transform != null)
		{
			string rootName = p_root.gameObject.name;
			
			p_character.transform.parent = p_transform;
			p_character.transform.localPosition = Vector3.zero;
			p_character.transform.localRotation = Quaternion.identity;
			p_character.SetActiveRecursively(true);
			ShowCharacter(p_character, true);
			
			// Check previous attached scripts
			CutsceneAnimSq cutsceneScirpt = p_character.GetComponent<CutsceneAnimSq>();
			// A script from an earlier group is removed so two animation scripts never drive the
			// same character.
			if (cutsceneScirpt != null) { Destroy(cutsceneScirpt); }
			
			// Attach the cutscene animation script
			cutsceneScirpt = p_transform.gameObject.GetComponent<CutsceneAnimSq>();
			if (cutsceneScirpt != null)
			{
				// Duplicate the component
				CutsceneAnimSq copiedScript = (CutsceneAnimSq)p_character.AddComponent(cutsceneScirpt.GetType());
				copiedScript.CopyPlayList(cutsceneScirpt);
				copiedScript.Play();
				
				// Cache the animation script
				List<CutsceneAnimSq> scripts = null;
				if (m_cachedScripts.ContainsKey(rootName))
				{
					scripts = m_cachedScripts[rootName];
				}
				else
				{
					scripts = new List<CutsceneAnimSq>();
					m_cachedScripts.Add(rootName, scripts);
				}
				
				// Destroy the original script
				Destroy(cutsceneScirpt);				
				// The copy is kept under the group name so it is destroyed when that group is
				// disabled or the cutscene finishes.
				scripts.Add(copiedScript);
			}
			
			// Attach the VFX (NodeFX)
			List<FxData> effects = null;
			if(p_effectDict.TryGetValue(rootName, out effects))
			{
				AttachParticleFx(effects, p_character.transform);
			}
		}
	}
	
	/// <summary>
	/// Detach the character.
	/// </summary>
	/// <param name="p_character">
	/// The character that going to be attached <see cref="GameObject"/>
	/// </param>
	/// <param name="p_root">
	/// The source cutscene group root <see cref="GameObject"/>
	/// </param>
	/// <param name="p_effects">
	/// The effect dictionary cached for this group <see cref="Dictionary<System.String,List<FxData>>"/>
	/// </param>
	private void DetachCharacter(GameObject p_character, GameObject p_root, Dictionary<string, List<FxData>> p_effects)
	{
		List<FxData> effects = null;
		// IsChildOf also returns true when the character is the group itself.
		if (p_character != null && p_character.transform.IsChildOf(p_root.transform))
		{
			// Destroy cached cutscene effects
			if (p_effects.TryGetValue(p_root.name, out effects))
			{
				RemovesCachedEffects(effects);
				p_effects.Remove(p_root.name);
			}
			
			p_character.transform.parent = null;
			ShowCharacter(p_character, false);
		}
	}
	
	/// <summary>
	/// Removes the cached scripts.
	/// </summary>
	/// <param name="p_scripts">
	/// The script collection will be removed/destroyed <see cref="List<CutsceneAnimSq>"/>
	/// </param>
	private void RemovesCachedScripts(List<CutsceneAnimSq> p_scripts)
	{
		foreach (CutsceneAnimSq script in p_scripts)
		{
			if (script != null)
			{
				Destroy(script);
			}
		}
	}
	
	/// <summary>
	/// Clears all cached effects.
	/// </summary>
	/// <param name="p_effectDict">
	/// The cached effect collection will be removed/destroyed <see cref="Dictionary<System.String,List<FxData>>"/>
	/// </param>
	private void ClearCachedEffects(Dictionary<string, List<FxData>> p_effectDict)
	{
		foreach (KeyValuePair<string, List<FxData>> pair in p_effectDict)
		{
			RemovesCachedEffects(pair.Value);
		}
		p_effectDict.Clear();
	}
	
	/// <summary>
	/// Removes the cached effects.
	/// </summary>
	/// <param name="p_effects">
	/// The cached effect collection will be removed/destroyed <see cref="List<FxData>"/>
	/// </param>
	private void RemovesCachedEffects(List<FxData> p_effects)
	{
		foreach (FxData effect in p_effects)
		{
			if(effect != null && effect.gameObject != null)
			{
				Destroy(effect.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Prepares the effect dictionary.
	/// </summary>
	/// <param name="p_dict">
	/// The effect dictionary which the effect will bind to <see cref="Dictionary<System.String,List<FxData>>"/>
	/// </param>
	/// <param name="p_target">
	/// The original transform <see cref="Transform"/>
	/// </param>
	private void PrepareEffectDict(Dictionary<string, List<FxData>> p_dict, Transform p_target)
	{
		Transform[] effectTransforms = p_target.FindChildrenInHierarchy(CompareTag, "FX");
		
		foreach (Transform effectTransform in effectTransforms)
		{
			// Cache cutscene effects
			FxData data = new FxData();
			data.gameObject = effectTransform.gameObject;
			data.path = effectTransform.GetPathBetween(p_target);
			
			// The name as key must equals to the child of the 'root' object
			string key = effectTransform.GetPathBetween(effectTransform.root);
			// The key is the name of the top-level object above the effect, e.g. "Group1/Enemy/FX"
			// gives "Group1", matching the group name used by AttachCharacter.
			if(key != string.Empty)
			{
				int slashIndex = key.IndexOf('/');
				if(slashIndex > 0)
				{
					key = key.Remove(key.IndexOf('/'));
				}
				
				List<FxData> data_list = null;
				if (p_dict.ContainsKey(key))
				{
					data_list = p_dict[key];
				}
				else
				{
					data_list = new List<FxData>();
					p_dict.Add(key, data_list);
				}
				
				data_list.Add(data);
			}
			
			// Set to cache position and hide it
			Vector3 pos = effectTransform.localPosition;
			Quaternion rot = effectTransform.localRotation;
			// The effect is moved to the scene root with its local pose kept as world values, so
			// AttachNode can later restore the same local offset under the new parent.
			effectTransform.parent = null;
			effectTransform.localPosition = pos;
			effectTransform.localRotation = rot;
			effectTransform.gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Attaches the particle effects to the character transform in cutscene
	/// </summary>
	/// <param name="p_effects">
	/// The cached effect collection which will be attached<see cref="List<FxData>"/>
	/// </param>
	/// <param name="p_target">
	/// The target transform <see cref="Transform"/>
	/// </param>
	private void AttachParticleFx(List<FxData> p_effects, Transform p_target)
	{
		foreach (FxData effect in p_effects)
		{
			if(effect != null)
			{
				AttachNode(effect.gameObject.transform, p_target, effect.path);
				effect.gameObject.SetActiveRecursively(true);
			}
		}
	}

	/// <summary>
	/// Show or hide all meshes and particle effects under the root character game object
	/// </summary>
	/// <param name="p_character">
	/// The root game object of character <see cref="GameObject"/>
	/// </param>
	/// <param name="p_show">
	/// Flag that determines show or hide character <see cref="System.Boolean"/>
	/// </param>
	private void ShowCharacter(GameObject p_character, bool p_show)
	{
		SkinnedMeshRenderer[] meshRenders = p_character.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		foreach (SkinnedMeshRenderer mr in meshRenders)
		{
			if (mr != null)
			{
				mr.enabled = p_show;
			}
		}
		
		// Hide self shadow
		ShadowProjector selfShadow = p_character.GetComponentInChildren<ShadowProjector>();
		if (selfShadow != null)
		{
			selfShadow.enabled = p_show;
		}

		// Stop all character effects
		ParticleSystemController[] pSystems = p_character.GetComponentsInChildren<ParticleSystemController>();
		foreach (ParticleSystemController pSystem in pSystems)
		{
			pSystem.Stop(true);
		}
	}
	
	/// <summary>
	/// Attaches to node.
	/// </summary>
	/// <param name="p_node">
	/// The node that will be attached <see cref="Transform"/>
	/// </param>
	/// <param name="p_root">
	/// The root node of the node that will be attached <see cref="Transform"/>
	/// </param>
	/// <param name="p_path">
	/// The relative path from the root node <see cref="System.String"/>
	/// </param>
	private void AttachNode(Transform p_node, Transform p_root, string p_path)
	{
		if (p_root != null)
		{
			// With an empty path the node goes directly under the root; a path that cannot be
			// found makes Find return null and leaves the node at the scene root.
			Transform target = string.IsNullOrEmpty(p_path) ? p_root : p_root.Find(p_path);
		
			// Force local position and local rotation copies
			Vector3 pos = p_node.localPosition;
			Quaternion quat = p_node.localRotation;		
			// Setting parent keeps the world pose, so the local values are written back to keep
			// the offset the node had under its old parent.
			p_node.parent = target;
			p_node.localPosition = pos;
			p_node.localRotation = quat;
		}
	}
	
	/// <summary>
	/// Gets the active cutscene camera
	/// </summary>
	/// <returns>
	/// Active camera in the cutscene timeline
	/// </returns>
	private Camera GetActiveCamera()
	{
		// Find the first camera that enabled and active
		Camera activeCam = Array.Find<Camera>(m_cutsceneCameras, (Camera cam) =>
		{
			return cam.enabled && cam.gameObject.active;
		});
		return activeCam;
	}

	/// <summary>
	/// The tag comparison callback used by the hierarchy searches.
	/// </summary>
	/// <param name="p_current">
	/// The current iterated transform <see cref="Transform"/>
	/// </param>
	/// <param name="p_tag">
	/// The tag that will be tested <see cref="object"/>
	/// </param>
	/// <returns>
	/// Status of the testing condition <see cref="System.Boolean"/>
	/// </returns>
	private bool CompareTag(Transform p_current,
							object p_tag)
	{
		return p_current.tag == (string)p_tag;
	}
}
