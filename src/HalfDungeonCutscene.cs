/*
 * Base for the boss cutscene scenes. Awake clones the manager's stored player template, enables
 * this object's CutscenePlayer and listens for "cutscene_enabled", where subclasses attach the
 * clone. With no template or no CutscenePlayer, MainMenuInit is loaded instead. Update returns to
 * MainMenuInit once the CutscenePlayer is missing or disabled, and OnDestroy has the manager
 * destroy its template.
 */
using System;
using UnityEngine;

public class HalfDungeonCutscene : MonoBehaviour
{
	protected GameObject m_playerGameObject;

	protected CutscenePlayer m_playingCutscene;

	protected GameManager m_gameMgr;

	public HalfDungeonCutscene()
	{
	}

	protected virtual void Awake()
	{
		HalfDungeonCutsceneManager cutsceneManager = SingletonComponent<HalfDungeonCutsceneManager>.Instance;
		if (cutsceneManager != null)
		{
			// A null template leaves no player copy to show. The scene goes back to the main menu
			// and returns before the listener is added.
			if (cutsceneManager.playerTemplate == null)
			{
				Dbg.LogWarn("Player template game-object has been destroyed!", Dbg.NBLogType.COMMON_WARNING);
				this.m_gameMgr = SingletonComponent<GameManager>.Instance;
				if (this.m_gameMgr != null)
				{
					this.m_gameMgr.LoadScene("MainMenuInit", true, false);
				}
				return;
			}
			// The clone is a separate object; the manager's inactive template is destroyed through
			// CleanUp in OnDestroy.
			this.m_playerGameObject = (GameObject)UnityEngine.Object.Instantiate(cutsceneManager.playerTemplate);
		}
		this.m_gameMgr = SingletonComponent<GameManager>.Instance;
		this.m_playingCutscene = base.gameObject.GetComponent<CutscenePlayer>();
		if (this.m_playingCutscene != null)
		{
			this.m_playingCutscene.enabled = true;
		}
		else if (this.m_gameMgr != null)
		{
			this.m_gameMgr.LoadScene("MainMenuInit", true, false);
		}
		Messenger<object>.AddListener("cutscene_enabled", new Callback<object>(this.OnCutsceneEnabled));
	}

	protected virtual void OnDestroy()
	{
		HalfDungeonCutsceneManager cutsceneManager = SingletonComponent<HalfDungeonCutsceneManager>.Instance;
		if (cutsceneManager != null)
		{
			cutsceneManager.CleanUp();
		}
		Messenger<object>.RemoveListener("cutscene_enabled", new Callback<object>(this.OnCutsceneEnabled));
	}

	protected virtual void OnCutsceneEnabled(object p_objectName)
	{
	}

	protected virtual void Update()
	{
		// While this holds, LoadScene is called every frame until the scene unloads.
		if (this.m_playingCutscene == null || !this.m_playingCutscene.enabled)
		{
			if (this.m_gameMgr != null)
			{
				this.m_gameMgr.LoadScene("MainMenuInit", true, false);
			}
		}
	}
}
