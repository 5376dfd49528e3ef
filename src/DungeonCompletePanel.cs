/*
 * Runs the end-of-dungeon result screen as one long Start coroutine. It plays a cleared or
 * incomplete animation, spawns one chest per chest reward in up to two rows, slides the chests
 * into place and reveals each item. It then counts up gold, XP (pausing on level-up windows),
 * event dragon points and the dungeon score, and shows a medal. A tap sets userClicked, which each
 * counting loop reads to jump to its final value; m_isOnPopup is polled to wait for popups whose
 * callbacks clear it. After the sequence, "dungeon_cleared_end" is sent with EndDungeonComplete as
 * the callback, and once DoEndDungeonComplete sets m_mayContinue, the next tap leaves for the home
 * page or for a prompt prefab loaded in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using Models;
using System;
using UnityEngine;

public class DungeonCompletePanel : NBUIMenuPanel
{

	/// <summary>
	/// Letter grades ordered from best (AAA) to worst (F); within this class they are produced only
	/// by TranslateToRank, where F is the fallback for any unrecognized text.
	/// </summary>
	public enum Rank
	{
		AAA,
		AA,
		A,
		B,
		C,
		D,
		E,
		F,
	}

    /// <summary>
    /// When assigned, this object is the parent for every spawned chest (otherwise the panel itself
    /// is), and ShowPrompt hides it as a whole before adding a prompt.
    /// </summary>
    public GameObject m_battleResultsGO;
    /// <summary>
    /// Resource paths loaded with Resources.Load in Start; isEvent decides between the normal and
    /// event cleared animations.
    /// </summary>
    string animDungeonClearedPath = "UI/Prefabs/DungeonComplete/Anim_Dungeon_Cleared";
    string animDungeonIncompletePath = "UI/Prefabs/DungeonComplete/Anim_Dungeon_Incomplete";
    string animDungeonChestPath = "UI/Prefabs/DungeonComplete/DungeonCompChest";    
    string animEventClearedPath = "UI/Prefabs/DungeonComplete/Event_Dungeon_Cleared";
    /// <summary>
    /// Prompt prefabs are loaded once in Awake; ShowPrompt instantiates one of them and keeps the
    /// instance in the matching GO field.
    /// </summary>
    private GameObject m_promptCompletePrefab;
    private GameObject m_promptIncompletePrefab;
    private GameObject m_promptCompleteGO;
    private GameObject m_promptIncompleteGO;
    string promptCompletePrefabPath = "UI/Prefabs/DungeonComplete/AreaCompletePrompt";
    string promptIncompletePrefabPath = "UI/Prefabs/DungeonComplete/AreaIncompletePrompt";

    /// <summary>
    /// The five result sections start hidden (in Awake and again in OnEnable) and Start reveals
    /// them one after another with a slide-in tween.
    /// </summary>
    [SerializeField]
    GameObject m_goGold;
    [SerializeField]
    GameObject m_goExp;
    [SerializeField]
    GameObject m_goDragonPoints;
    [SerializeField]
    GameObject m_goScore;
    [SerializeField]
    GameObject m_goMedal;
    /// <summary>
    /// Optional parent for the cleared/incomplete animation; whether it is set also chooses which
    /// local position the animation is given.
    /// </summary>
    [SerializeField]
    GameObject m_completeAnchor;

    /// <summary>
    /// Chest target positions; AdjustChestPos clears and rebuilds both lists every time Start runs,
    /// so values set in the inspector are replaced.
    /// </summary>
    public List<Vector3> m_upperPositions = new List<Vector3>();
    public List<Vector3> m_lowerPositions = new List<Vector3>();	
    public UILabel m_labelTotalXPGained;
    public UILabel m_labelGoldCollected;
    public UILabel m_labelDungeonScore;

    /// <summary>
    /// Value labels that the counting loops in Start rewrite every frame.
    /// </summary>
    public UILabel m_labelTotalXPGainedValue;
    public UILabel m_labelGoldCollectedValue;
    public UILabel m_labelDragonPointsValue;
    public UILabel m_labelDungeonScoreValue;
    /// <summary>
    /// Currency balance shown in the top bar when the gold count ends: the balance before the run
    /// plus the gold gained.
    /// </summary>
    private int m_targetGold = 1;

    [SerializeField]
    UISprite m_dungeonCompRank;

    [SerializeField]
    RewardItemInfoPanel m_rewardItemInfoPanel;

    [SerializeField]
    NewRevealItem m_newRevealItemAnim;

    [SerializeField]
    UISprite m_tapToContinue;
    PlayerData m_playerData = null;
	
	/// <summary>
	/// Horizontal spacing between chest slots, used by AssignPos to lay out each row.
	/// </summary>
	[SerializeField]
	float TREASURE_CELL_WIDTH = 190f;

	/// <summary>
	/// Indexed by medalRank - 1, so medal ranks 1 to 4 map onto these four names in order; rank 0
	/// shows no medal.
	/// </summary>
	string[] medalNames = {"medal_broken", "medal_bronze", "medal_silver", "medal_gold"};

	[SerializeField]
	GameObject m_FXPremium;
	
	/// <summary>
	/// Indexed by the chest's level from GetChestLevel; any level outside 0..4 leaves the chest's
	/// sprite unchanged.
	/// </summary>
	string[] chestSprites = {"Chest_Lv1", "Chest_Lv2", "Chest_Lv3", "Chest_Lv4", "Chest_Lv5"};

	// Prevent from exiting until timer is up. (exiting when there is a popup-message-dialog is okay.)
    bool m_mayContinue = false;
    // Check if there is a popup dialog
    bool m_isOnPopup = false;

	// true when user tapped to fast forward scores/xp etc
    bool userClicked = false;

    /// <summary>
    /// Caches player data and the reward info panel, hides the tap hint, the rank sprite and every
    /// result section, and loads both prompt prefabs before Start runs.
    /// </summary>
    void Awake()
    {
        Dbg.Assert(m_tapToContinue, "Missing reference.");
        m_tapToContinue.enabled = false;
        m_dungeonCompRank.enabled = false;
        
        // m_playerData stays null without a PlayerDataManager; OnEnable reads it for the top bar.
        if (SingletonComponent<PlayerDataManager>.Instance)
        {
            m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        }

        m_mayContinue = false;
        // The main menu's reward info panel replaces the serialized one whenever a MainMenu
        // exists.
        if (MainMenu.Instance != null)
        {
            m_rewardItemInfoPanel = MainMenu.Instance.m_RewardItemInfoPanel;
        }

        Dbg.Assert(m_goGold, "Missing reference.");
        Dbg.Assert(m_goExp, "Missing reference.");
        Dbg.Assert(m_goDragonPoints, "Missing reference.");
        Dbg.Assert(m_goMedal, "Missing reference.");
        Dbg.Assert(m_goScore, "Missing reference.");
        m_goGold.SetActiveRecursively(false);
        m_goExp.SetActiveRecursively(false);
        m_goDragonPoints.SetActiveRecursively(false);
        m_goMedal.SetActiveRecursively(false);
        m_goScore.SetActiveRecursively(false);


        m_promptCompletePrefab = Resources.Load(promptCompletePrefabPath) as GameObject;
        m_promptIncompletePrefab = Resources.Load(promptIncompletePrefabPath) as GameObject;
    }

    /// <summary>
    /// Re-hides the result sections each time the panel is enabled and refreshes the top bar's
    /// premium currency and stamina from the cached player data.
    /// </summary>
    private void OnEnable() 
    {
        if (m_goGold)
        {
            m_goGold.SetActiveRecursively(false);
        }
        if (m_goExp)
        {
            m_goExp.SetActiveRecursively(false);
        }
		if (m_goDragonPoints)
		{
			m_goDragonPoints.SetActiveRecursively(false);
		}
        if (m_goMedal)
        {
            m_goMedal.SetActiveRecursively(false);
        }
        if (m_goScore)
        {
            m_goScore.SetActiveRecursively(false);
        }

        MainMenu.Instance.ShowBottomBar(false);
        MainMenu.Instance.topBar.labelPC.text = m_playerData.m_userData.premiumCurrency.ToString();
        // Stamina is shown as current over maximum, e.g. 12 of 30 gives "12/30".
        MainMenu.Instance.topBar.labelStamina.text = "" + m_playerData.m_userData.stamina + "/" + m_playerData.m_userData.maxStamina;
    }

    private void OnDisable()
    {
    }

    public void Play()
    {
    }

    /// <summary>
    /// Unity runs this coroutine across many frames; each yield hands control back until the next
    /// frame or the end of the wait, so the stages below always run in this order.
    /// </summary>
    IEnumerator Start()
    {
        // Announces the start of the result screen and, further down, locks the UI_Bar camera;
        // DoEndDungeonComplete unlocks it at the very end.
        Messenger.Invoke("dungeon_cleared_start");
        MainMenu.Instance.EnableHeader(false, string.Empty);
        m_isOnPopup = false;
        UIPopupController.LockUICamera("UI_Bar", true);

        m_rewardItemInfoPanel.Hide();

        // Waits one frame before loading the animation.
        yield return null;

        Animation animDungeonCleared = null;
        bool isEvent = false;
        if (SingletonComponent<DungeonManager>.Instance != null)
        {	
            // An event result needs an event dungeon while the tutorial manager is disabled; it
            // selects the event animation here and the dragon points section later.
            isEvent = SingletonComponent<DungeonManager>.Instance.IsPlayingEventDungeon && !SingletonComponent<TutorialManager>.Instance.enabled;

            if (SingletonComponent<DungeonManager>.Instance.HasDungeonComplete())
            {
                string animPath = isEvent ? animEventClearedPath : animDungeonClearedPath;

                Animation go = Resources.Load(animPath, typeof(Animation)) as Animation;
                
                if (go != null)
                {
                    // The cleared animation spawns at x = 1000 and the incomplete one at the
                    // origin; both are reparented and given a fixed local position below before
                    // they play.
                    animDungeonCleared = Instantiate(go, Vector3.right * 1000f, Quaternion.identity) as Animation;
                }
                else
                {
                    Dbg.LogWarn("Dungeon Complete Animation Prefab missing");
                }
            }
            else
            {
                Animation go = Resources.Load(animDungeonIncompletePath, typeof(Animation)) as Animation;
                
                if (go != null)
                {
                    animDungeonCleared = Instantiate(go, Vector3.zero, Quaternion.identity) as Animation;
                }
                else
                {
                    Dbg.LogWarn("Dungeon Incomplete Animation Prefab missing");
                }
            }
        }
        else
        {
            Dbg.Assert(false, "Problem with dungeon manager");
        }

        if (animDungeonCleared == null)
        {
            Dbg.LogWarn("Animation Missing");
        }
        else
        {
            MainMenu.Instance.ShowTopBar(true);
            if (m_completeAnchor != null)
            {
                animDungeonCleared.transform.parent = m_completeAnchor.transform;
                animDungeonCleared.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                animDungeonCleared.transform.localPosition = new Vector3(-80, -203, -190);
            }
            else
            {
                animDungeonCleared.transform.parent = transform;
                animDungeonCleared.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                animDungeonCleared.transform.localPosition = new Vector3(-80, 59, -190);
            }

            // Waits briefly before playing, then waits for the clip's full length so the chests
            // appear only after the animation.
            yield return new WaitForSeconds(0.3f);

            yield return null;

            animDungeonCleared.Play();

            yield return null;

            yield return new WaitForSeconds(animDungeonCleared.clip.length);
        }

        //Create Chests
        List<DungeonCompChest> upperChests = new List<DungeonCompChest>();
        List<DungeonCompChest> lowerChests = new List<DungeonCompChest>();

        // A null reward list becomes an empty one so the counts and index loops below work
        // unchanged.
        List<ServerInventoryItem> chestItems = SingletonComponent<DungeonManager>.Instance.ChestRewards;
        if (chestItems != null)
        {
            foreach (ServerInventoryItem temp in chestItems)
            {
                Dbg.Log("The reward item to show : " + temp.item_id);
            }
        }
        else
        {
            chestItems = new List<ServerInventoryItem>();
        }

        // Rebuilds the row targets: up to 5 rewards go in one upper row at y = 100; 6 or more put
        // 5 in the upper row at y = 124 and the rest in a lower row at y = 0.
        AdjustChestPos(ref m_upperPositions, ref m_lowerPositions, chestItems.Count);

        // if no treasures, but the player was still able to complete the dungeon
        // the chest order was not kept up to date since
        // the initialization of final drop 
        if (chestItems.Count <= 0)
        {
            // With zero rewards the upper list is left empty, so one position is added to keep
            // m_upperPositions[0] below valid.
            m_upperPositions.Add(new Vector3(310f, 25f, 0f));
        }

        // Upper chests spawn to the right of the screen at the upper row's height and MoveChests
        // later slides them to their targets.
        float posy = m_upperPositions[0].y;

        Vector3 initPos = Vector3.right * 700f + Vector3.up * posy;

        GameObject dungeonChest = Resources.Load(animDungeonChestPath) as GameObject;
        if (dungeonChest == null)
        {
            Dbg.LogError("Could not load prefab at " + animDungeonChestPath);
            yield break;
        }

        // Spawns the first min(5, count) rewards, each 155 units further right; e.g. three rewards
        // spawn at x = 855, 1010 and 1165 before parenting.
        for (int i = 0; i < 5; i++)
        {
            // we can only have 5 chests in the upper row
            if (i >= chestItems.Count)
            {
                break;
            }

            initPos.x += 155f;
            GameObject tempGo = Instantiate(dungeonChest, initPos, Quaternion.identity) as GameObject;
            if (tempGo == null)
            {
                Dbg.LogError("Dungeon animation gameobject failed to instantiatiate");
            }
            else
            {
                // Parenting happens after spawning, then scale is reset and the chest nudged 2
                // units left.
                tempGo.transform.parent = m_battleResultsGO ? m_battleResultsGO.transform : transform;
                tempGo.transform.localScale = Vector3.one;
                tempGo.transform.localPosition += new Vector3(-2, 0f, 0f);

                DungeonCompChest tempChest = tempGo.GetComponent<DungeonCompChest>();
                if (tempChest != null)
                {
                    tempChest.m_dungeonCompletePanelRef = this;
                    tempChest.StopParticleEffects();

                    upperChests.Add(tempChest);
                }
                else
                {
                    Dbg.LogWarn("DungeonCompChest component not found, beware!");
                }
            }

        }

        // Rewards from the sixth on go in the lower row, spawning to the left from x = -855 and
        // each 155 units further left.
        if (chestItems.Count > 5)
        {
            posy = m_lowerPositions[0].y;

            initPos = Vector3.right * -700f + Vector3.up * posy;

            for (int i = 5; i < chestItems.Count; i++)
            {
                initPos.x -= 155f;
                GameObject chest = Instantiate(dungeonChest, initPos, Quaternion.identity) as GameObject;
                if (chest == null)
                {
                    Dbg.LogError("Dungeon Animation/Chest failed to instantiate");
                }
                else
                {
                    chest.transform.parent = m_battleResultsGO ? m_battleResultsGO.transform : transform;
                    chest.transform.localScale = Vector3.one;
                    chest.transform.localPosition += Vector3.right * -2f;

                    DungeonCompChest tempChest = chest.GetComponent<DungeonCompChest>();
                    if (tempChest != null)
                    {
                        tempChest.m_dungeonCompletePanelRef = this;

                        lowerChests.Add(tempChest);
                    }
                    else
                    {
                        Dbg.LogWarn("Missing DungeonCompChest component");
                    }
                }
            }
        }
        // Turns off the item cell colliders on every spawned chest so the cells take no taps while
        // the sequence runs.
        foreach (DungeonCompChest chest in upperChests)
        {
            chest.m_itemCell.gameObject.collider.enabled = false;
        }

        foreach (DungeonCompChest chest in lowerChests)
        {
            chest.m_itemCell.gameObject.collider.enabled = false;
        }

        // set the chest data
        int itemCounter = 0;
        foreach (DungeonCompChest chest in upperChests)
        {
            ParticleSystem[] ps = chest.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in ps)
            {
                p.Play();
            }
            // Each chest gets the reward's db_id and whether its item_id is flagged as new by the
            // inventory manager.
            chest.SetItemData(chestItems[itemCounter].db_id, SingletonComponent<InventoryManager>.Instance.IsNewNameItem(chestItems[itemCounter].item_id));

            int idx = (int)chest.GetChestLevel();
            Transform chestType = chest.gameObject.transform.FindChild("ChestType");
            UISprite sprite = chestType != null ? chestType.gameObject.GetComponent<UISprite>() : null;

            // Final loot always uses the plain "chest" sprite whatever the chest's level; other
            // rewards use the sprite for their level.
            if (sprite != null && idx > -1 && idx < chestSprites.Length)
            {
                if (!chestItems[itemCounter].isFinalLoot)
                {
                    sprite.spriteName = chestSprites[idx];

                }
                else
                {
                    sprite.spriteName = "chest";
                }
                sprite.MakePixelPerfect();
            }

            itemCounter++;
        }

        // Lower chests were spawned right to left, so reversing puts them left to right; with 7
        // rewards the chest at -1010 gets reward 5 and moves to the leftmost lower slot, the one
        // at -855 gets reward 6.
        lowerChests.Reverse();
        foreach (DungeonCompChest chest in lowerChests)
        {
            ParticleSystem[] ps = chest.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in ps)
            {
                p.Play();
            }
            chest.SetItemData(chestItems[itemCounter].db_id, SingletonComponent<InventoryManager>.Instance.IsNewNameItem(chestItems[itemCounter].item_id));

            int idx = (int)chest.GetChestLevel();
            Transform chestType = chest.gameObject.transform.FindChild("ChestType");
            UISprite sprite = chestType != null ? chestType.gameObject.GetComponent<UISprite>() : null;

            if (sprite != null && idx > -1 && idx < chestSprites.Length)
            {
                if (!chestItems[itemCounter].isFinalLoot)
                {
                   sprite.spriteName = chestSprites[idx];

                }
                else
                {
                    sprite.spriteName = "chest";
                }
                sprite.MakePixelPerfect();
            }
            itemCounter++;
        }


        // The upper move is started without waiting and the lower one is waited on; MoveChests
        // only starts tweens and waits 0.2 s, so both rows move together.
        if (chestItems.Count > 0)
        {
            StartCoroutine(MoveChests(upperChests, m_upperPositions));
            yield return StartCoroutine(MoveChests(lowerChests, m_lowerPositions));
        }

        yield return new WaitForSeconds(0.5f);

        // Lower chests are appended to the upper list so the reveal and the final m_canClick loop
        // cover every chest in display order.
        foreach (DungeonCompChest chest in lowerChests)
        {
            upperChests.Add(chest);
        }

        // Reveals one chest every 0.9 s with the counting sound.
        foreach (DungeonCompChest chest in upperChests)
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", .5f);
            chest.ShowItem();
            yield return new WaitForSeconds(.9f);
        }

        yield return new WaitForSeconds(0.3f);

        // 
        //  Show gold gained
        // 
        Vector3 pos = m_goGold.transform.localPosition;
        pos.x -= 500f;
        float moveDuration = 0.2f;
        Hashtable args = iTween.Hash("position", pos, "time", moveDuration, "easetype", iTween.EaseType.easeInOutCubic, "islocal", true);
        iTween.MoveFrom(m_goGold, args);
        m_goGold.SetActiveRecursively(true);
        yield return new WaitForSeconds(moveDuration);
        m_labelGoldCollectedValue.enabled = true;

        // Counts gold in 2 s worth of fixed steps, advancing once per rendered frame; e.g.
        // fixedDeltaTime 0.02 and 300 gold gives 3 per frame, about 100 frames. Zero gold skips
        // the loop.
        float goldVal = 0;
        float countDuration = 2.0f;

        int ingameGained = SingletonComponent<DungeonManager>.Instance.GetInGameGained();
        // The balance before the run is the current balance minus the gold gained, clamped at zero
        // below.
        int currInGame = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.inGameCurrency - ingameGained; // In the case when the player  2 does not respond to the server and instead be connected back to server or manually restarts, the amount of coins can be duplicated.

		if (currInGame < 0) {
			currInGame = 0;
		}

        MainMenu.Instance.topBar.labelIGC.text = currInGame.ToString();

        m_targetGold = currInGame + ingameGained;

        float inc = (Time.fixedDeltaTime / countDuration) * ingameGained;

        userClicked = false;
        while (goldVal < ingameGained)
        {
            goldVal += inc;
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", .5f);
            // A tap jumps straight to the gained total; the flag is cleared so the next section
            // needs a new tap.
            if (userClicked)
            {
                goldVal = ingameGained;
                userClicked = false;
            }

            int iGoldVal = Mathf.FloorToInt(goldVal);
            m_labelGoldCollectedValue.text = iGoldVal.ToString();
            MainMenu.Instance.topBar.labelIGC.text = (currInGame + iGoldVal).ToString();
 
             yield return null;
        }

		m_labelGoldCollectedValue.text = ingameGained.ToString();

        MainMenu.Instance.topBar.labelIGC.text = m_targetGold.ToString();
        
        yield return new WaitForSeconds(0.7f);

        // Compares premium currency before and after the run; on a gain, shows a popup with the
        // difference and waits until its callback clears m_isOnPopup.
        PlayerData oldData = SingletonComponent<DungeonManager>.Instance.GetOriginalStats();
        PlayerData newData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        
        if (newData != null && oldData != null 
            && newData.m_userData.premiumCurrency > oldData.m_userData.premiumCurrency)
        {
            m_isOnPopup = true;
            UIPopupController.Instance.ShowDiamondGot(newData.m_userData.premiumCurrency - oldData.m_userData.premiumCurrency, OnExitPremiumCurrencyReceivedPopup);
            while (m_isOnPopup == true)
            {
                yield return null;
            }
        }

        // 
        //  Show exp gained
        // 
        pos = m_goExp.transform.localPosition;
        pos.x -= 500f;
        moveDuration = 0.2f;
        args = iTween.Hash("position", pos, "time", moveDuration, "easetype", iTween.EaseType.easeInOutCubic, "islocal", true);
        iTween.MoveFrom(m_goExp.gameObject, args);
        m_goExp.SetActiveRecursively(true);
        yield return new WaitForSeconds(moveDuration);

        
        // XP is animated only when both player snapshots exist and the old target XP is positive;
        // otherwise only the final total is written below.
        int totalXpGained  = SingletonComponent<DungeonManager>.Instance.GetGainedXP();
        
        if (newData != null && oldData != null && oldData.m_targetXp > 0)
        {
            int levelGained = newData.Level - oldData.Level;
            int xpGained = 0;

            int currentXp = oldData.Xp;
			PlayerData levelingData = null;
			
            int levelUpDone = 0;
			int cumulativeXp = 0;
            // With a level-up, the first counting speed is based on the XP left to the next level,
            // since that is all the bar can fill before it resets; otherwise it is based on the
            // whole gain.
            if (levelGained > 0)
            {
				// won won't be able to carry all exp if we level up at once, so we'll count the level up
                xpGained = oldData.m_targetXp - oldData.Xp;
                levelingData = new PlayerData(oldData);
            }
            else
            {
				// no level-up, we can carry all the xp we gained
				xpGained = totalXpGained;
            }
            countDuration = 2.0f;
            // CeilToInt keeps the step at least 1 for any positive gain; e.g. 0.02 / 2 * 250 = 2.5
            // rounds up to 3 per frame.
            int xpDelta = Mathf.CeilToInt((Time.fixedDeltaTime / countDuration) * xpGained);
            float xpRatio = currentXp / oldData.TargetXp;
            float xpTargetToLevelUp = oldData.TargetXp;

            // cumulativeXp is the gained XP shown on the label, currentXp is progress inside the
            // level being animated, and xpTargetToLevelUp is that level's target.
            while (cumulativeXp < totalXpGained)
            {
                SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", .5f);

                // A tap while level-ups remain jumps currentXp to the level target, adding the
                // difference to cumulativeXp, so the level-up branch fires this frame; after the
                // last level-up it jumps to the final values.
                if (userClicked)
                {
                    // skip the player to level up
                    if (levelUpDone < levelGained)
                    {
						cumulativeXp += (int)xpTargetToLevelUp - currentXp;
                        currentXp = (int)xpTargetToLevelUp;
                    }
                    else
                    {
						// skip the player to the last value after leveling up
                        currentXp = newData.Xp;
						cumulativeXp = totalXpGained;
                    }
                    userClicked = false;
                }

				// The last step is clamped to the total; e.g. total 100, cumulative 98, step 3
				// gives 101, so currentXp gains 3 - 1 = 2 and cumulative becomes 100.
				cumulativeXp += xpDelta;
				if (cumulativeXp >= totalXpGained)
				{
					currentXp += (xpDelta - (cumulativeXp - totalXpGained));
					cumulativeXp = totalXpGained;
				}
				else
				{
					currentXp += xpDelta;
				}

                xpRatio = currentXp / (float)xpTargetToLevelUp;
                
                m_labelTotalXPGainedValue.text = cumulativeXp.ToString();

				// Reaching the target shows a level-up window; the coroutine yields each frame
				// while Show() returns true.
				if (xpRatio >= 1f)
				{
					// level up effect now
					MainMenu.Instance.topBar.SetXP(0f, 0);
					MainMenu.Instance.topBar.SetName(m_playerData.Name, levelingData.Level + 1);
					MainMenu.Instance.CreateLevelUpWindow();
                    SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_level_up_notification", .5f);

					if (MainMenu.Instance.m_levelUpWindow != null)
					{
						MainMenu.Instance.MoveLevelUpWindowToPopup();
						if ((oldData) != null && (levelingData) != null)
						{
							MainMenu.Instance.m_levelUpWindow.SetLevelUpData(oldData, newData, levelUpDone);
						}
						while (MainMenu.Instance.m_levelUpWindow.Show())
						{
							yield return null;
						}
					}

					MainMenu.Instance.m_levelUpWindow.Hide();
					MainMenu.Instance.DestroyLevelUpWindow();

					// levelingData is moved to the next level by granting exactly its remaining
					// XP; overflow carries over, e.g. currentXp 105 against a target of 100 leaves
					// 5 for the new level.
					levelUpDone++;

					if (levelingData != null)
					{
						levelingData.GainXp(levelingData.m_targetXp - levelingData.Xp);
						currentXp = levelingData.Xp = (int)(currentXp - (int)Mathf.FloorToInt(xpTargetToLevelUp));
						xpTargetToLevelUp = levelingData.m_targetXp;

						// The step is recomputed from the smaller of the XP still to count and the
						// new level's target, so the bar fills at a similar pace per level.
						float remainXp = totalXpGained - cumulativeXp;
						if (remainXp > xpTargetToLevelUp)
						{
							xpDelta = Mathf.CeilToInt((Time.fixedDeltaTime / countDuration) * xpTargetToLevelUp);
						}
						else
						{
							xpDelta = Mathf.CeilToInt((Time.fixedDeltaTime / countDuration) * remainXp);
						}
                        Dbg.Log("LEVELUP: currentXp:" + currentXp + " xpTargetToLevelup:" + xpTargetToLevelUp);
					}

					if (SingletonComponent<SaveData>.Instance != null && levelingData != null)
					{
						MainMenu.Instance.topBar.SetName(m_playerData.Name, levelingData.Level);
					}
					MainMenu.Instance.topBar.SetXP(0f, 0);
					MainMenu.Instance.topBar.labelXPPercentage.text = "0%";
				}
				else
				{
					// Below the target, the bar just shows the current ratio.
					MainMenu.Instance.topBar.SetXP(xpRatio, levelingData == null ? 0 : levelingData.Level);
				}
				
                yield return null;

            }
        }

        // The label always ends on the exact total, whether or not the animation ran.
        m_labelTotalXPGainedValue.text = totalXpGained.ToString();



		// Dragon points gained are the new total minus the old one (zero when there is no old
		// snapshot), counted the same way as gold.
		if (isEvent)
		{
            //
			// Dragon Points (if in event)
            //

			float oldPoints = 0;
			if (oldData != null)
			{
				oldPoints = oldData.details.currencies.dragonPoints;
			}

			float dragonPoints = newData.details.currencies.dragonPoints - oldPoints;

			pos = m_goDragonPoints.transform.localPosition;
			pos.x -= 500f;
			moveDuration = 0.2f;
			args = iTween.Hash("position", pos, "time", moveDuration, "easetype", iTween.EaseType.easeOutCubic, "islocal", true);
			iTween.MoveFrom(m_goDragonPoints.gameObject, args);
			m_goDragonPoints.SetActiveRecursively(true);
			yield return new WaitForSeconds(moveDuration);
			m_labelDragonPointsValue.enabled = true;

			m_labelDragonPointsValue.text = "0";

			float points = 0;
            countDuration = 2f;
            float increment = (Time.fixedDeltaTime / countDuration) * dragonPoints;
            userClicked = false;
			while (points < dragonPoints)
			{
                SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", .5f);
				points += increment;
                if (userClicked)
                {
                    points = dragonPoints; // skip the score
                    userClicked = false;
                }

				m_labelDragonPointsValue.text = "" + (int)points;
				yield return null;
			}
			
			m_labelDragonPointsValue.text = "" + (int)dragonPoints;
		}

        //
        // Final score screen here
        //

        pos = m_goScore.transform.localPosition;
        pos.x -= 500f;
        moveDuration = 0.2f;
        args = iTween.Hash("position", pos, "time", moveDuration, "easetype", iTween.EaseType.easeOutCubic, "islocal", true);
        iTween.MoveFrom(m_goScore.gameObject, args);
        m_goScore.SetActiveRecursively(true);
        yield return new WaitForSeconds(moveDuration);
        m_labelDungeonScoreValue.enabled = true;

        m_labelDungeonScoreValue.text = "0";

        float score = 0;
        countDuration = 2f;
        float increasement = (Time.fixedDeltaTime / countDuration) * SingletonComponent<DungeonManager>.Instance.m_dungeonCompScore;
        userClicked = false;
        while (score < SingletonComponent<DungeonManager>.Instance.m_dungeonCompScore)
        {
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", .5f);
            score += increasement;
            if (userClicked)
            {
                score = SingletonComponent<DungeonManager>.Instance.m_dungeonCompScore; // skip the score
                userClicked = false;
            }
            m_labelDungeonScoreValue.text = "" + (int)score;
            yield return null;
        }

        m_labelDungeonScoreValue.text = "" + SingletonComponent<DungeonManager>.Instance.m_dungeonCompScore;

        //
        // Rank of achievement here
        //
        int medalRank = SingletonComponent<LeaderboardManager>.Instance.GetLowestMedalFromDungeon();
        userClicked = false;
        if (medalRank != 0)
        {
            moveDuration = 0.5f;
            m_goMedal.SetActiveRecursively(true);

            TweenFade[] tfs = m_goMedal.GetComponentsInChildren<TweenFade>(true);
            foreach (TweenFade tf in tfs)
            {
                tf.enterDuration = moveDuration;
                tf.Init();
                tf.OnEnter(null);
            }


            yield return new WaitForSeconds(moveDuration);

            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_notification", .5f);
            m_dungeonCompRank.spriteName = medalNames[medalRank - 1];
            m_dungeonCompRank.enabled = true;

            moveDuration = 0.6f;
            iTween.ScaleFrom(m_dungeonCompRank.gameObject, iTween.Hash( "x", m_dungeonCompRank.transform.localScale.x * 3,
                                                                        "y", m_dungeonCompRank.transform.localScale.y * 3,
                                                                        "time", moveDuration));
            yield return new WaitForSeconds(moveDuration);
        }

        yield return new WaitForSeconds(0.7f);

        // Chests become clickable only after every count and the medal are done.
        foreach (DungeonCompChest chest in upperChests)
        {
            chest.m_canClick = true;
        }

        // check if the tutorial banner should show
        if (SingletonComponent<TutorialManager>.Instance != null)
        {
            if (SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.All)
                && null != SingletonComponent<DungeonManager>.Instance)
            {
                // add the monster kill count
                SaveData.MsData data = SingletonComponent<SaveData>.Instance.GameData;
                data.MonsterKillCount = SingletonComponent<DungeonManager>.Instance.NumOfMonsterDefeated;
                data.SaveAchievementData();
            }

            if (SingletonComponent<TutorialManager>.Instance.DelayShowOchaSaviorAchievement
                && !SingletonComponent<SaveData>.Instance.GameData.SaveOcha)
            {
                SingletonComponent<SaveData>.Instance.GameData.SaveOcha = true;
                SingletonComponent<SaveData>.Instance.GameData.SaveAchievementData();
            }
        }

        // A listener of this message is handed EndDungeonComplete to call when it is done; if
        // GetListener returns null, it is called directly so the screen can still finish.
        Messenger<System.Action>.Invoke("dungeon_cleared_end", this.EndDungeonComplete);

        System.Delegate d = Messenger<System.Action>.GetListener("dungeon_cleared_end");
        if (d == null)
        {
            EndDungeonComplete();
        }
    }

    void EndDungeonComplete()
    {
        StartCoroutine(DoEndDungeonComplete());
    }

    /// <summary>
    /// When CheckExcessItem reports excess items, the promotion is skipped; otherwise an event
    /// dungeon outside the tutorial shows the promotion if any promo has type "gacha". Then the UI
    /// bar unlocks and, after 1 s, the tap hint appears and leaving is allowed.
    /// </summary>
    IEnumerator DoEndDungeonComplete()
    {
		bool isExcess = MainMenu.Instance.CheckExcessItem(null, null);
		if (isExcess == true)
		{
			yield return null;
		}
		else
		{
			if (SingletonComponent<DungeonManager>.Instance != null && SingletonComponent<DungeonManager>.Instance.IsPlayingEventDungeon && !SingletonComponent<TutorialManager>.Instance.enabled)
			{
				Dbg.Log("Player lose, show promotion banner for players to play gacha");
				bool hasGachaPromo = false;
				foreach (PromotionData tempData in SingletonComponent<DailyManager>.Instance.PromoDatas)
				{
					if (tempData.PromoType == "gacha")
					{
						hasGachaPromo = true;
						break;
					}
				}
				if (hasGachaPromo == true)
				{
					UIPopupController.Instance.ShowPromotion(true);
				}
			}

		}
		
        UIPopupController.LockUICamera("UI_Bar", false);

        yield return new WaitForSeconds(1f);

        Dbg.Assert(m_tapToContinue, "Missing reference.");
        m_tapToContinue.enabled = true;
        m_mayContinue = true;

        // Tells DungeonManager the result screen is no longer to be shown.
        SingletonComponent<DungeonManager>.Instance.SetShowDungeonResultScreen(false);
    }

    void Update() { }

    /// <summary>
    /// Every tap sets userClicked, which fast-forwards the current counting loop; only once
    /// m_mayContinue is set does a tap leave, and clearing it makes later taps do nothing.
    /// </summary>
    private void TapToContinue()
    {
        userClicked = true;
        if (userClicked && m_mayContinue)
        {	
            Messenger.Invoke("dungeon_cleared_end");
            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_mm_button_tap", .5f);
            m_mayContinue = false;

            // go to dashboard if you had more than X items (or if you dont finish the tutorial)
            // and not continue to the prompt panels
            SingletonComponent<InventoryManager>.Instance.ClearNewNameItems();

            int excess = MainMenu.Instance.inventory.HowManyExcessItems();
            // With the tutorial manager enabled or any excess inventory items, the player goes
            // straight to the home page; otherwise a complete or incomplete prompt is shown.
            if (null != SingletonComponent<TutorialManager>.Instance && SingletonComponent<TutorialManager>.Instance.enabled || excess > 0)
            {
                MainMenu.Instance.StartHomePage();
            }
            else
            {
                ShowPrompt();
            }

            SingletonComponent<DungeonManager>.Instance.ResetDungeonCompleteFlag();
        }
    }

    /// <summary>
    /// Hides the battle results and adds the complete or incomplete prompt under this panel, giving
    /// it the panel's layer so the same camera renders it; without a DungeonManager it goes home
    /// instead.
    /// </summary>
    void ShowPrompt()
    {
        if (null != m_battleResultsGO)
        {
            m_battleResultsGO.SetActiveRecursively(false);
        }

        DungeonManager dungeonMgr = SingletonComponent<DungeonManager>.Instance;
        if (null != dungeonMgr)
        {
            if (dungeonMgr.HasDungeonComplete())
            {
                m_promptCompleteGO = Instantiate(m_promptCompletePrefab) as GameObject;
                m_promptCompleteGO.transform.parent = transform;
                m_promptCompleteGO.transform.localScale = Vector3.one;
                m_promptCompleteGO.transform.SetLayerRecursively(gameObject.layer);
            }
            else
            {
                m_promptIncompleteGO = Instantiate(m_promptIncompletePrefab) as GameObject;
                m_promptIncompleteGO.transform.parent = transform;
                m_promptIncompleteGO.transform.localScale = Vector3.one;
                m_promptIncompleteGO.transform.SetLayerRecursively(gameObject.layer);
            }
        }
        else
        {
            MainMenu.Instance.StartHomePage();
        }

    }

    public override void PostShowPanel()
    {
        base.PostShowPanel();
    }

    public override void PreHidePanel()
    {
        base.PreHidePanel();
    }

    /// <summary>
    /// Starts a 0.5 s move tween per chest to targets[k % 5], so a row uses at most five targets
    /// and a chest whose index has no target stays put; it waits only 0.2 s, not for the tweens to
    /// finish.
    /// </summary>
    IEnumerator MoveChests(List<DungeonCompChest> chests, List<Vector3> targets)
    {
        int k = 0;
        foreach (DungeonCompChest chest in chests)
        {
            float moveDuration = 0.5f;
            int index = k % 5;
            chest.StopParticleEffects();
            
            if (index < targets.Count)
            {
                iTween.MoveTo(chest.gameObject, iTween.Hash("position", targets[index], "time", moveDuration, "easetype", iTween.EaseType.easeOutCubic, "islocal", true));
            }

            k++;
        }

        yield return new WaitForSeconds(0.2f);
    }

    /// <summary>
    /// Fills a GachaResult view from the item: element, frame sprite, background atlas and sprite,
    /// 3D model and info block.
    /// </summary>
    void ShowItemStats(GachaResult p_resultAnim, ItemDetails item)
    {
        p_resultAnim.elementType = item.Element;
        p_resultAnim.m_spriteFrame.spriteName = item.ElementSprite;
        p_resultAnim.m_spriteItem.atlas = item.BGAtlas;
        p_resultAnim.m_spriteItem.spriteName = item.BGSpriteName;
        p_resultAnim.Show3DModel(item);
        p_resultAnim.m_itemInfo.ShowItem(item, false, true);
    }


    /// <summary>
    /// Forwards to the reward info panel chosen in Awake.
    /// </summary>
    public void ShowItemInfo(ItemDetails p_itemData)
    {
        m_rewardItemInfoPanel.ShowItemInfo(p_itemData);
    }

    void OnClose()
    {
    }

    void OnGoToCharacterScreen()
    {
        MainMenu.Instance.LockdownPlayerToCharacterMenuOnly();
    }

    /// <summary>
    /// Popup callbacks clear m_isOnPopup; Yes also locks the player to the character menu once
    /// inventory space has reached the slot limit setting.
    /// </summary>
    void OnPurchaseSlotsYes()
    {
        m_isOnPopup = false;
        if(SingletonComponent<InventoryManager>.Instance.MaxSpace >= GLOBAL.GAME_SETTINGS.slot_limitation)
        {
            MainMenu.Instance.LockdownPlayerToCharacterMenuOnly();
        }
    }

    void OnPurchaseSlotsNo()
    {
        m_isOnPopup = false;
    }

    void OnExitPremiumCurrencyReceivedPopup()
    {
        m_isOnPopup = false;
    }
   
	/// <summary>
	/// Rebuilds both target lists for p_num chests; e.g. 7 chests give 5 upper targets at y = 124
	/// and 2 lower at y = 0, while 4 chests give 4 upper targets at y = 100 and no lower ones.
	/// </summary>
	void AdjustChestPos(ref List<Vector3> p_upperPos, ref List<Vector3> p_lowerPos, int p_num)
    {
        p_upperPos.Clear();
        p_lowerPos.Clear();

        if (p_num < 6)
        {
            AssignPos(ref p_upperPos, p_num, 100f);
        }
        else
        {
            AssignPos(ref p_upperPos, 5, 124f);
            AssignPos(ref p_lowerPos, p_num - 5, 0f);
        }
    }

    /// <summary>
    /// Centers p_num slots around x = 0; with width 190 and three slots, x = 95 + a * 190 - 285
    /// gives -190, 0 and 190.
    /// </summary>
    void AssignPos(ref List<Vector3> p_pos, int p_num, float p_posY, float p_posZ = 0f)
    {
        for (int a = 0; a < p_num; ++a)
        {
			p_pos.Add(new Vector3(TREASURE_CELL_WIDTH / 2f + (float)a * TREASURE_CELL_WIDTH - TREASURE_CELL_WIDTH*p_num/2f, p_posY, p_posZ));
        }
    }

	/// <summary>
	/// Exact, case-sensitive matches on the letter text; any other string, including null, returns
	/// F.
	/// </summary>
	Rank TranslateToRank(string p_rankText)
	{
		if (p_rankText == "AAA")
		{
			return Rank.AAA;
		}
		else if (p_rankText == "AA")
		{
			return Rank.AA;
		}
		else if (p_rankText == "A")
		{
			return Rank.A;
		}
		else if (p_rankText == "B")
		{
			return Rank.B;
		}
		else if (p_rankText == "C")
		{
			return Rank.C;
		}
		else if (p_rankText == "D")
		{
			return Rank.D;
		}
		else if (p_rankText == "E")
		{
			return Rank.E;
		}
		
		return Rank.F;
	}

}
