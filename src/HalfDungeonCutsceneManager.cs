/*
 * Singleton that starts a boss cutscene scene. PlayHaflDungeonCutscene keeps an inactive copy of
 * the stage's player template across the scene load, then loads the scene named by
 * GetCurrentDungeonBossCutscene. The cutscene scene clones that copy and calls CleanUp when
 * destroyed. Awake disables the component.
 */
using System;
using UnityEngine;

public class HalfDungeonCutsceneManager : SingletonComponent<HalfDungeonCutsceneManager>
{
	public int currentDungeon;

	public GameObject playerTemplate;

	public string landDragonCutscene = "Cutscene_5thDungeon_LandDragon";

	public HalfDungeonCutsceneManager()
	{
	}

	private void Awake()
	{
		base.enabled = false;
	}

	/// <summary>
	/// Both branches return landDragonCutscene.
	/// </summary>
	public string GetCurrentDungeonBossCutscene()
	{
		DungeonManager dungeonManager = SingletonComponent<DungeonManager>.Instance;
		if (dungeonManager == null)
		{
			return this.landDragonCutscene;
		}
		return this.landDragonCutscene;
	}

	public void PlayHaflDungeonCutscene()
	{
		string currentDungeonBossCutscene = this.GetCurrentDungeonBossCutscene();
		GameManager gameManager = SingletonComponent<GameManager>.Instance;
		StageManager stageManager = SingletonComponent<StageManager>.Instance;
		if (stageManager != null && stageManager.PlayerTemplate != null)
		{
			this.playerTemplate = (GameObject)UnityEngine.Object.Instantiate(stageManager.PlayerTemplate);
			// The copy is kept inactive so it does not show or run. DontDestroyOnLoad keeps it
			// alive through the scene change.
			this.playerTemplate.SetActiveRecursively(false);
			UnityEngine.Object.DontDestroyOnLoad(this.playerTemplate);
		}
		if (gameManager != null)
		{
			gameManager.LoadScene(currentDungeonBossCutscene, true, false);
		}
		else
		{
			gameManager.LoadScene("MainMenuInit", true, false);
		}
	}

	public void CleanUp()
	{
		if (this.playerTemplate != null)
		{
			UnityEngine.Object.Destroy(this.playerTemplate);
			// Nulling the field is how HalfDungeonCutscene.Awake sees that no template is left.
			this.playerTemplate = null;
		}
	}
}
