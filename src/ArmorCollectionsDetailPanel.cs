/*
 * Shows one armor set in 3D on the armor collections screen. On enable it takes the set selected
 * on the parent screen and adds disabled placeholder items for set parts the player lacks. It then
 * starts a coroutine that waits for the stage manager to be free before asking for a player model
 * in that set. When the model is ready, the callback activates it, loops the idle animation,
 * attaches it to the collection roots and greys each material whose item is disabled. Disabling
 * the panel hides the model, restores the camera and background, and stops any pending generation.
 */
using UnityEngine;
using System.Collections;

//
// Script for ArmorCollectionsScreen
//
public class ArmorCollectionsDetailPanel : NBUIMenuPanel
{
	public ArmorCollectionsDetail m_detail;

	private ArmorCollectionsScreen m_screen;
	private ArmorSet m_armorSet;

	/// <summary>
	/// parentScreen is cast once here; Init later reads the selected set through m_screen, so the
	/// panel has to sit under an ArmorCollectionsScreen.
	/// </summary>
	void Awake()
	{
		if (null != parentScreen)
		{
			m_screen = parentScreen as ArmorCollectionsScreen;
		}
	}

	// Use this for initialization
	void OnEnable ()
	{
		Init();
		// Attaches whatever template the stage manager holds at this point; OnPlayerCreated calls
		// this again once the newly generated model is ready.
		SetCharacterPosition();
	}

	void OnDisable ()
	{
		// Stopping by name works because Init starts the coroutine with the string overload.
		StopCoroutine("GenerateCharacter");

		// hide player template
		GameObject playerTemplate = SingletonComponent<StageManager>.Instance.PlayerTemplate;
		if (null != playerTemplate)
		{
			playerTemplate.SetActiveRecursively(false);
		}

		// Reverses the one-material-per-part mode that GenerateCharacter turns on before building
		// the model.
		CharacterGenerator.SetOneMaterialPerPart(false);
		SingletonComponent<StageManager>.Instance.StopCharacterGeneration();

		MenuBackground3D.Instance.ShowBackground(Element.Type.Earth, false);

		CharacterSetting3D characterSetting = FindObjectOfType(typeof(CharacterSetting3D)) as CharacterSetting3D;
		if (null != characterSetting)
		{
			characterSetting.AttachCamera("MainMenuCameraRoot");
		}
	}

	private void Init()
	{
		m_armorSet = m_screen.selectedArmorSet;
		if (m_armorSet != null)
		{
			// fill in missing items in armor set
			ItemManager itemManager = SingletonComponent<ItemManager>.Instance;
			if (null != itemManager)
			{
				NBBinaryFormat csvArmor = itemManager.GetArmorCollectionsCsv();
				if (csvArmor != null)
				{
					string items = csvArmor.GetData(m_armorSet.id, "SET_ITEMS");
					// Each comma-separated entry of the set's SET_ITEMS value is parsed as an
					// equipment part below.
					string[] parts = items.Split(new char[] { ',' });
					foreach (string part in parts)
					{
						Equipment.Part p = Equipment.FromString(part);
						// A part the player lacks gets a placeholder item at the set's tier,
						// marked disabled, so every listed part has an item that
						// ShowOnlyCollectedParts can grey out.
						if (m_armorSet.GetItem(p) == null)
						{
							// no item for this part, try to create it
							// create item
							ItemDetails item = itemManager.CreateItemDetails(part, m_armorSet.tier);
							item.isEnabled = false;
							m_armorSet.AddItem(item);
						}
					}
				}
			}

			PlayerData playerData = null;
			if (null != m_detail && null != m_screen)
			{
				m_detail.SetArmor(m_armorSet);
				playerData = m_detail.GetPlayerData();
			}
			
			// Started by name so OnDisable can stop it; a null playerData, as when m_detail is
			// missing, makes the coroutine end at once.
			StartCoroutine("GenerateCharacter", playerData);

			// setup 3d background
			MenuBackground3D.Instance.ShowBackground(m_armorSet.elementType, false);
		}
	}
	
	// generates the character off-screen and enables it when generation has been completed
	private IEnumerator GenerateCharacter(PlayerData p_playerData)
	{
		if (p_playerData == null)
		{
			yield break;
		}

		// wait until any pending character generation has finished
		while (SingletonComponent<StageManager>.Instance.IsGenerating)
		{
			yield return null;
		}

		// Gives each body part its own material, which ShowOnlyCollectedParts relies on when it
		// expects exactly five materials.
		CharacterGenerator.SetOneMaterialPerPart(true);

		SingletonComponent<StageManager>.Instance.NeedUpdatePlayerTemp = true;
		SingletonComponent<StageManager>.Instance.CreatePlayerMainMenuTemplate(new StageManager.PlayerTemplateCB(OnPlayerCreated), p_playerData, false);
	}

	private void OnPlayerCreated()
	{
		// A model that arrives while this component is switched off is left inactive.
		if (!this.enabled)
		{
			return;
		}
		GameObject playerTemplate = SingletonComponent<StageManager>.Instance.PlayerTemplate;
		if (null != playerTemplate)
		{
			// turn on the object
			playerTemplate.SetActiveRecursively(true);
			playerTemplate.animation.CrossFade(CharacterInfoPanel.s_idleAnimation, 0f);
			// A zero-length crossfade switches to idle immediately, and looping keeps it playing
			// while the panel is open.
			playerTemplate.animation[CharacterInfoPanel.s_idleAnimation].wrapMode = WrapMode.Loop;
			SetCharacterPosition();
		}
	}

	// consolidate where the character is placed
	private void SetCharacterPosition()
	{
		CharacterSetting3D characterSetting = FindObjectOfType(typeof(CharacterSetting3D)) as CharacterSetting3D;
		GameObject playerTemplate = SingletonComponent<StageManager>.Instance.PlayerTemplate;
		if (null != characterSetting)
		{
			characterSetting.AttachObject(playerTemplate, "ArmorCollectionPlayerRoot");

			// send grey colors to be displayed on parts that we don't have
			characterSetting.AttachCamera("ArmorCollectionCameraRoot");							
			// The three disable colors replace the main, flash and ambient colors on the materials
			// of missing parts.
			Color mainDisableColor = characterSetting.GetMainDisableColor();
			Color flashDisablecolor = characterSetting.GetFlashDisableColor();
			Color ambientDisablecolor = characterSetting.GetAmbientDisableColor();
			Color ambientColor = characterSetting.AmbientLight;

			ShowOnlyCollectedParts(mainDisableColor, flashDisablecolor, ambientDisablecolor, ambientColor);
		}
	}

	// shows color on missing parts
	private void ShowOnlyCollectedParts(Color p_mainDisablecolor, Color p_flashDisablecolor, Color p_ambientDisablecolor, Color p_ambientEnable)
	{
		if (m_armorSet == null)
		{
			return;
		}

		// This order matches the material order on the skinned mesh, so index k of this array
		// colors materials[k].
		Equipment.Part[] parts = new Equipment.Part[] { 
			Equipment.Part.Pants, 
			Equipment.Part.Shoulder, 
			Equipment.Part.Weapon, 
			Equipment.Part.Chest, 
			Equipment.Part.Helm
		};

		GameObject playerTemplate = SingletonComponent<StageManager>.Instance.PlayerTemplate;
		if (null != playerTemplate)
		{
			SkinnedMeshRenderer skins = playerTemplate.GetComponent<SkinnedMeshRenderer>();
			Material[] materials = skins.materials;
			int count = parts.Length;
			// A model built with a different material count would put colors on the wrong parts,
			// so nothing is greyed in that case.
			if (materials.Length != count)
			{
				Dbg.LogWarn("Not the same number of materials", Dbg.NBLogType.COMMON_WARNING);
				return;
			}

			ItemDetails item = m_armorSet.GetItem(Equipment.Part.Pants);
			if (!item.isEnabled)
			{
				materials[0].SetColor("_Color", p_mainDisablecolor);
				materials[0].SetColor("_FlashColor", p_flashDisablecolor);
				materials[0].SetColor("_AmbientColor", p_ambientDisablecolor);
			}

			int partsLength = parts.Length;
			// With five parts, partsLength drops to 4, so i runs 0 to 3 and parts[1..4] (Shoulder,
			// Weapon, Chest, Helm) map to materials[1..4].
			int offset = 1;	// skip underwear, pants first
			--partsLength;
			for (int i = 0; i < partsLength; i++)
			{
				item = m_armorSet.GetItem(parts[offset + i]);
				if (!item.isEnabled)
				{
					materials[i+1].SetColor("_Color", p_mainDisablecolor);
					materials[i+1].SetColor("_FlashColor", p_flashDisablecolor);
					materials[i+1].SetColor("_AmbientColor", p_ambientDisablecolor);
				}
			}
		}
	}
}
