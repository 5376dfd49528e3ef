/*
 * Runs the results screen shown after a battle is won. It works as a state machine that steps from
 * an intro with clear text, through an optional treasure screen, to a main screen. On the main
 * screen the counters tick up toward targets stored earlier by SetEndBattleData, SetScore,
 * SetTreasure, SetRank and SetPerformanceData. The private Animate* methods are played as
 * animation events: each one names a counter in m_animSequence and freezes the object's Animation.
 * Update then counts that value up, and it resumes the animation when the value reaches its target
 * or the player taps. Callers store targets, call PrepareContent, then call EnableContent(true) so
 * that Update starts working.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Chest = ItemEnum.Chest;

public class BattleCompleteScreen : MonoBehaviour
{
	public string[] m_historyRanks;

	/// <summary>
	/// Progress bar value made up by earlier battles' medals, computed in SetRank. The progress
	/// counter in Update moves only the part gained above it.
	/// </summary>
	private float progressPrior;

	/// <summary>
	/// Selects which counter Update is ticking while the animation is paused. IDLE (-1) means no
	/// counter is running and the animation plays freely. Update does nothing for MEDAL.
	/// </summary>
	private enum BattleClearAnimState
	{
		IDLE = -1,
		GOLD,
		EXP,
		TREASURE,
		DATA,
		MEDAL,
		MYSTERY_PROGRESS,
	}
	
	/// <summary>
	/// Screen phase. The usual order is SHOW_CLEAR_TEXT, then SHOW_TREASURE_GOT (only when a chest
	/// was won), then SHOW_MAIN_SCREEN. SHOW_ALL follows a full skip, SHOW_CONFIRM is set while the
	/// give-up popup is up, and SHOW_FINAL_LOOT is set once the mystery chest screen is shown.
	/// </summary>
	private enum BattleClearState
	{
		SHOW_CLEAR_TEXT,
		SHOW_TREASURE_GOT,
		SHOW_MAIN_SCREEN,
		SHOW_ALL,
		SHOW_CONFIRM,
		SHOW_FINAL_LOOT
	}	

	// m, control layers
	[SerializeField] private GameObject m_clearScreen;
	[SerializeField] private GameObject m_treasureScreen;
	[SerializeField] private GameObject m_mainScreen;
	
	// m, common animator
	[SerializeField] private Animation m_titleAnim;
	
	// m, label
	[SerializeField] private UISprite m_rank;
	[SerializeField] private UILabel m_scoreValue;
	/// <summary>
	/// Never negative, because SetScore clamps it to 0.
	/// </summary>
	private int m_targetScoreValue;

	[SerializeField] private UILabel m_goldValue;
	private int m_targetGoldValue;
	
	[SerializeField] private UILabel m_expValue;
	private int m_targetExpValue;

	/// <summary>
	/// SetTreasure only ever sets 0 or 1. A value above zero routes the intro through the treasure
	/// screen and enables the first step of the skip to treasure.
	/// </summary>
	private int m_targetTreasureValue;
	private int m_targetDamageDealt;
	private int m_targetDamageRecieved;
	private int m_targetTimeTaken;
	private int m_targetSpecialMoveScore;
	private float m_targetProgress;
	/// <summary>
	/// Set by SetEndBattleData. SetRank(int[]) divides by it and compares the medal list length
	/// against it, so SetEndBattleData must run first.
	/// </summary>
	private int m_totalBattles;

	[SerializeField] private UILabel m_treasureValue;
	[SerializeField] private UILabel m_damageOnMonsterValue;
	[SerializeField] private UILabel m_damageOnPlayerValue;
	[SerializeField] private UILabel m_timeTakenValue;
	[SerializeField] private UILabel m_specialMoveValue;
	[SerializeField] private UILabel m_finalScoreValue;
	[SerializeField] private UISlider m_finalScoreProgres;
	
    [SerializeField]
	public GameObject m_continueBtn;

    [SerializeField]
	public GameObject m_leaveBtn;

	// m, = stuffs that has to be w/ script on run time
    [SerializeField]
	private UISlider m_itemProgressBar;
	[SerializeField]
	private UISprite m_battleNum;
	[SerializeField]
	private UISprite[] m_battleNum1st;
	[SerializeField]
	private UISprite m_medalIcon;

	// m, control given to media by script
	[SerializeField]
	private GameObject m_medalGroup;
	
	[SerializeField]
	private BattleRankChestIcons m_battleRankChestIconTemp;

	[SerializeField]
	private GameObject m_treasure;
	// m, header, when battle is cleared
	[SerializeField]
	private GameObject m_clear_header;
	[SerializeField]
	private GameObject m_titleBattle;
	[SerializeField]
	private GameObject m_titleClear;
	[SerializeField]
	private GameObject m_group;
	[SerializeField]
	private ParticleSystem[] m_particles;
	
	// m, shows that mystery treasure
	private bool m_gotMysteryTreasure = false;
	/// <summary>
	/// Its integer value picks the chest art. SetChestSprite adds one to it, so 0 gives
	/// "Chest_Lv1", and Phase2Intro uses it as an index into m_chestSprites.
	/// </summary>
	private Chest m_treasureGot;

	[SerializeField] private UILabel m_labelExtra;
	[SerializeField] private UILabel m_labelChestWarning;
	[SerializeField] private UISprite m_mysteryTreasureChest;
	[SerializeField] private GameObject m_tapToSkip;
	
	[SerializeField]
	private GameObject m_confirmExitPopup;
	public GameObject m_confirmExitPopupGO;
	
	/// <summary>
	/// Update does nothing until EnableContent sets this to true.
	/// </summary>
	private bool canUpdate = false;
	private BattleClearState m_curState;
	/// <summary>
	/// Cleared by SetRank when the current battle's medal is NONE. It hides the medal group and
	/// mutes the medal sound.
	/// </summary>
	private bool m_showMedal;
	/// <summary>
	/// Medal value for each battle so far. The last entry is the battle just finished.
	/// </summary>
	private int[] m_medalList;
	
	/// <summary>
	/// Displayed counter values kept as floats, so small per-frame steps build up instead of being
	/// lost to truncation.
	/// </summary>
	private float tempGoldValue;
	private float tempScoreValue;
	private float tempExpValue;
	/// <summary>
	/// Unlike the other counters, this one steps by exactly one per frame rather than by elapsed
	/// time.
	/// </summary>
	private float treasureCount;
	private float tempDamageDealt;
	private float tempDamageReceived;
	private float tempTimeTaken;
	private float tempSpecialMove;
	private float tempProgress;
	
	public float m_clearBattleDelay;
	public float m_treasureBattleDelay;

	// BFO-7890
	private string[] m_chestSprites =
	{
		"Chest_Lv1",
		"Chest_Lv2",
		"Chest_Lv3",
		"Chest_Lv4",
		"Chest_Lv5"
	};

	// BFO-7902
	private BattleClearAnimState m_animSequence = BattleClearAnimState.IDLE;
	
	/// <summary>
	/// Each timed counter gains target / magicNumber per second, so it reaches its target in about
	/// 1.5 seconds. For example, 300 gold climbs at 200 per second.
	/// </summary>
	private float magicNumber = 1.5f;
	
	/// <summary>
	/// True from the first frame of a press until release. Update uses it both to finish the
	/// current counter at once and to ignore frames while the press is held.
	/// </summary>
	private bool m_touchDown = false;
	private bool isAnimateBattleClearIntroAnimating = false;
	private List<GameObject> m_treasureList;

	//Fields begin with 'treasure' or 'Treasure' user for mystery treasure in Battle Complete Screen

	//This variable indicates time delay before resume battle complete animation after fade in chest at the first 
	//Set the exact same time value in dungeon_complete .anim
	public float treasureShowTimeFrameInAnimation = 2.8f;

	//Waiting time frame before resume battle complete animation after fade in chest at the first
	//You want to modify this variable if battle complete animation jumps fast to treasure shake
	public float waitTreasureTime = 1f;
	/// <summary>
	/// Adds up time spent in SHOW_TREASURE_GOT. Once it passes waitTreasureTime, Update resumes the
	/// animation on every frame.
	/// </summary>
	private float timerForWaitTreasureAnim = 0f;

	/// <summary>
	/// Together with treasureShown, makes SkipAllAnimationShowAll work in two steps: the first tap
	/// jumps to the treasure frame and the next tap resumes from there.
	/// </summary>
	private bool clickedToTreasureShow = false;
	private bool treasureShown = false;

	                    //Msytery treasure items field end

	private void OnEnable()
	{
		Dbg.Log("BattleCompleteScreen, OnEnable, time : " + DateTime.Now.ToString("HH:mm:ss.ffffff"), Dbg.NBLogType.COMMON_LOG);
		
		// Reports any missing inspector reference as soon as the screen becomes active.
		Dbg.Assert(m_clearScreen, "Missing reference.");
		Dbg.Assert(m_treasureScreen, "Missing reference.");
		Dbg.Assert(m_mainScreen, "Missing reference.");
		
		Dbg.Assert(m_titleAnim, "Missing reference.");
		Dbg.Assert(m_rank, "Missing reference.");
		
		Dbg.Assert(m_scoreValue, "Missing reference.");
		Dbg.Assert(m_goldValue, "Missing reference.");
		Dbg.Assert(m_expValue, "Missing reference.");
		Dbg.Assert(m_treasureValue, "Missing reference.");
		Dbg.Assert(m_damageOnMonsterValue, "Missing reference.");
		Dbg.Assert(m_damageOnPlayerValue, "Missing reference.");
		Dbg.Assert(m_timeTakenValue, "Missing reference.");
		Dbg.Assert(m_specialMoveValue, "Missing reference.");
		Dbg.Assert(m_finalScoreValue, "Missing reference.");
		Dbg.Assert(m_finalScoreProgres, "Missing reference.");
		Dbg.Assert(m_continueBtn, "Missing reference.");
		Dbg.Assert(m_leaveBtn, "Missing reference.");
		
		Dbg.Assert(m_itemProgressBar, "Missing reference.");
		Dbg.Assert(m_battleNum, "Missing reference.");
		foreach (UISprite num in m_battleNum1st)
		{
			Dbg.Assert(num, "Missing reference.");
		}
		Dbg.Assert(m_medalIcon, "Missing reference.");
		Dbg.Assert(m_medalGroup, "Missing reference.");
		
		Dbg.Assert(m_battleRankChestIconTemp, "Missing reference.");
		
		Dbg.Assert(m_clear_header, "Missing reference.");
		Dbg.Assert(m_treasure, "Missing reference.");
		Dbg.Assert(m_titleClear, "Missing reference.");
		Dbg.Assert(m_group, "Missing reference.");
		
		foreach (ParticleSystem particle in m_particles)
		{
			Dbg.Assert(particle, "Missing reference.");
		}
		
		Dbg.Assert(m_labelExtra, "Missing reference.");

		// While any tutorial is unfinished, the mystery chest sprite is hidden and the reward flag
		// is cleared. Update and SetRank repeat the same check, so it holds no matter which of
		// them ran last.
		if (TutorialManager.Instance != null && !TutorialManager.Instance.IsCompleted(Tutorial.State.All))
		{
			if(m_mysteryTreasureChest != null)
			{
				m_mysteryTreasureChest.enabled = false;
				m_mysteryTreasureChest.gameObject.SetActiveRecursively(false);	
			}

			m_gotMysteryTreasure = false;
		}
	}

	private void OnDestroy()
	{
		// Sets the popup controller's flag back to true when this screen is destroyed.
		UIPopupController.Instance.m_SetActiveRecursively = true;
	}
	
	public void EnableBackground(bool p_enable)
	{
	}

	public void ShowBackground()
	{
	}

	private void Start()
	{		
	}

	// NOTE: BCS. start animate intro. 
	private void AnimateBattleClearIntro()
	{
		Dbg.Log("AnimateBattleClearIntro, time : " + DateTime.Now.ToString("HH:mm:ss.ffffff"), Dbg.NBLogType.COMMON_LOG);
		// The flag stops Update from starting the intro again on every frame while the state is
		// still SHOW_CLEAR_TEXT.
		m_clearScreen.gameObject.SetActiveRecursively(true);
		isAnimateBattleClearIntroAnimating = true;
	}
	
	// m, particles being actived sequentially
	private void Play1stParticle()
	{
		// Fires only during the main screen. The length check means a shorter particle array skips
		// the effect instead of throwing.
		if (m_curState == BattleClearState.SHOW_MAIN_SCREEN && m_particles.Length > 0)
		{
			m_particles[0].Play();
		}
	}

	private void Play2ndParticle()
	{
		if (m_curState == BattleClearState.SHOW_MAIN_SCREEN && m_particles.Length > 1)
		{
			m_particles[1].Play();
		}
	}

	private void Play3rdParticle() 
	{
		if (m_curState == BattleClearState.SHOW_MAIN_SCREEN && m_particles.Length > 2)
		{
			m_particles[2].Play();
		}
	}
	
	// NOTE: BCS. After intro, Intro. Chest other things.
	private void DisableFirstScreen()
	{
		// Guard, so a second call after the state has already moved on does nothing.
		if (m_curState != BattleClearState.SHOW_CLEAR_TEXT)
		{
			return;
		}
		
		m_clearScreen.gameObject.SetActiveRecursively(false);
		isAnimateBattleClearIntroAnimating = false;
		// Restarts the shared animation so the next screen plays from its first frame.
		ResetAnimation();
		
		// A won chest sends the flow to the treasure screen first. Without one, it goes straight
		// to the main results.
		if (m_targetTreasureValue > 0)
		{
			m_curState = BattleClearState.SHOW_TREASURE_GOT;
			SetChestSprite();
			m_treasureScreen.gameObject.SetActiveRecursively(true);
			m_labelExtra.gameObject.SetActiveRecursively(false);
		}
		else
		{
			m_curState = BattleClearState.SHOW_MAIN_SCREEN;
			ShowMainSequence();
		}
	}
	
	// NOTE: BCS. After intro. Medal and Animation.
	private void DisableSecondScreen()
	{  
		// Handles both treasure screens. Leaving the first one opens the main results, while
		// leaving the mystery chest screen (SHOW_FINAL_LOOT) continues to the next battle.
		if (m_curState == BattleClearState.SHOW_TREASURE_GOT)
		{
			m_treasureScreen.gameObject.SetActiveRecursively(false);
			ResetAnimation();
			m_curState = BattleClearState.SHOW_MAIN_SCREEN;
			ShowMainSequence();
		}
		else if (m_curState == BattleClearState.SHOW_FINAL_LOOT)
		{
            DoContinueLogic();
		}
	}

	// NOTE: BCS. Chest animation. Animation change
	// NOTE: BCS. Bonus chest change animation
	private void FadeOutMainScreen(bool p_showMysteryChest=false)
	{
		// Turns off the alpha changers under the main screen before the fade-outs start.
		ChangeNGUIAlpha[] changeNGUIAlphaList = m_mainScreen.GetComponentsInChildren<ChangeNGUIAlpha>();
		foreach (ChangeNGUIAlpha tc in changeNGUIAlphaList)
		{
			tc.enabled = false;
		}

		TweenFade[] tfList = m_mainScreen.GetComponentsInChildren<TweenFade>();
		foreach (TweenFade tf in tfList)
		{
			// The exit callback chooses what comes next: the mystery chest screen after Continue,
			// or the give-up popup after Leave.
			if(p_showMysteryChest)
			{
				tf.OnExit(StartShowMysteryChest);
			}
			else
			{
				tf.OnExit(OnFadeoutMainScreen);
			}
		}

		// The buttons stay unpressable from here until OnFadeInMainScreen turns their colliders
		// back on.
		if (m_continueBtn != null && m_continueBtn.collider != null)
		{
			m_continueBtn.collider.enabled = false;
		}
		
		if (m_leaveBtn != null && m_leaveBtn.collider != null)
		{
			m_leaveBtn.collider.enabled = false;
		}
	}
	
	// We need this a tad more than the fade out, since we have some cheap tricks for the opposite direction as well
	private void FadeInMainScreen()
	{
		// Passing true includes inactive children, so tweens on objects hidden at this point still
		// get their enter callback.
		TweenFade[] tfList = m_mainScreen.GetComponentsInChildren<TweenFade>(true);
		
		foreach (TweenFade tf in tfList)
		{
			tf.OnEnter(OnFadeInMainScreen);
		}
	}
	
	// Callback for enabling continue & leave btns again
	public void OnFadeInMainScreen()
	{
		// Undoes the collider disabling done in FadeOutMainScreen.
		if (m_continueBtn != null && m_continueBtn.collider != null)
		{
			m_continueBtn.collider.enabled = true;
		}
		
		if (m_leaveBtn != null && m_leaveBtn.collider != null)
		{
			m_leaveBtn.collider.enabled = true;
		}
	}
	
	// m, callback of leave dungeon booton.
	public void OnFadeoutMainScreen()
	{
		m_mainScreen.gameObject.SetActiveRecursively(false);
		m_medalGroup.gameObject.SetActiveRecursively(false);
		m_tapToSkip.gameObject.SetActiveRecursively(false);
		
		// If a confirm popup is already showing, the screens are hidden but no second popup is
		// created.
		if (m_confirmExitPopupGO != null && m_confirmExitPopupGO.active)
		{
			return;
		}
		// Builds the give-up popup at run time from the prefab, parents it under this screen, and
		// localizes its text. It then points both buttons back at this object by method name.
		GameObject popup = Instantiate(m_confirmExitPopup, Vector3.zero, Quaternion.identity) as GameObject;
		if (popup == null)
		{
			Dbg.LogError("ERRAWR: failed to instantiate the Confirm on Exit Popup, check if this was set on inspector", Dbg.NBLogType.COMMON_ERROR);
			return;
		}

		popup.transform.parent = gameObject.transform;
		popup.transform.localPosition = Vector3.zero;
				
		Transform item_transform = popup.transform.FindChild("DESC_TXT");
		if (item_transform != null)
		{
			NBUILocalize localize_script = item_transform.GetComponent<NBUILocalize>();
			if (localize_script != null)
			{
				localize_script.Key = "dungeon_give_up_popup_body";
			}
		}
		
		item_transform = popup.transform.FindChild("BTN_YES");
		if (item_transform != null)
		{
			NBUILocalize localize_script = item_transform.GetComponentInChildren<NBUILocalize>();
			
			if (localize_script != null)
			{
				localize_script.Key = "dungeon_give_up_popup_continue";
			}
			
			UIButtonMessage button_message_script = item_transform.GetComponent<UIButtonMessage>();
			if (button_message_script != null)
			{
				button_message_script.target = this.gameObject;
				// The Yes button uses the "continue" text and calls OnYesBtnPressed, which returns
				// to the results.
				button_message_script.functionName = "OnYesBtnPressed";
			}
		}
		
		item_transform = popup.transform.FindChild("BTN_NO");
		if (item_transform != null)
		{
			NBUILocalize localize_script = item_transform.GetComponentInChildren<NBUILocalize>();
			
			if (localize_script != null)
			{
				localize_script.Key = "dungeon_give_up_popup_give_up";
			}

			UIButtonMessage button_message_script = item_transform.GetComponent<UIButtonMessage>();
			if (button_message_script != null)
			{
				button_message_script.target = this.gameObject;
				// The No button uses the "give up" text and calls OnNoBtnPressed, which aborts the
				// dungeon.
				button_message_script.functionName = "OnNoBtnPressed";
			}
		}
		
		// Adds a fade tween to the popup and plays its enter fade. OnYesBtnPressed later looks for
		// this same tween to fade the popup out.
		TweenFade tf = popup.AddComponent<TweenFade>();
		if (tf != null)
		{
			tf.OnEnter(null);			
		}
		
		m_confirmExitPopupGO = popup;
		
		// Outside SHOW_MAIN_SCREEN, the animation events and particle calls do nothing while the
		// popup is up.
		m_curState = BattleClearState.SHOW_CONFIRM; 
	}
	
	// Call this to get into the mystery treasure
	public void StartShowMysteryChest()
	{
		Dbg.Log("StartShowMysteryChest, time : " + DateTime.Now.ToString("HH:mm:ss.ffffff"), Dbg.NBLogType.COMMON_LOG);
		// Sets the shared treasure sprite to the mystery chest art before the treasure screen is
		// reused.
		m_treasure.GetComponent<UISprite>().spriteName = "chest";
		
		// With this state set, DisableSecondScreen continues to the next battle instead of opening
		// the main screen.
		m_curState = BattleClearState.SHOW_FINAL_LOOT;
		
		m_mainScreen.gameObject.SetActiveRecursively(false);
		m_medalGroup.gameObject.SetActiveRecursively(false);
		ResetAnimation();
		m_treasureScreen.SetActiveRecursively(true);
	}

	//BFO-8412
	private void Phase2Intro()
	{
		//Declare Treasures Delta
		float treasureDelta = 10.0f;

		//Get Width of Treasure Icon	
		float treasureWidth = m_treasure.transform.localScale.x;

		//Initialize x origin
		float xOrigin = (treasureWidth * m_targetTreasureValue + (m_targetTreasureValue - 1) * treasureDelta) / -2.0f + treasureWidth / 2.0f;

		//Set first Treasure Icon place
		m_treasure.transform.localPosition = new Vector3(xOrigin, m_treasure.transform.localPosition.y, m_treasure.transform.localPosition.z);

		//Initialize Treasure List
		if (m_treasureList != null)
		{
			// Builds one chest icon per won treasure, lined up centred around the original icon's
			// parent.
			m_treasureList.Clear();
		}
		m_treasureList = new List<GameObject>();

		//Set Proper Sprite for treasures
		string iconName = m_chestSprites[0];
		// An out-of-range chest value falls back to the first sprite and logs a warning.
		if ((int)m_treasureGot >= 0 && (int)m_treasureGot < m_chestSprites.Length)
		{
			iconName = m_chestSprites[(int)m_treasureGot];
		}
		else
		{
			Dbg.LogWarn("Invalid treasure enum " +  m_treasureGot, Dbg.NBLogType.COMMON_WARNING);
		}

		m_treasure.GetComponent<UISprite>().spriteName = iconName;	
		m_treasureList.Add (m_treasure);
		
		//Setting Animation speeds
		float animationDurationUnit = 0.4f;
		float animationDelayUnit = animationDurationUnit + 0.1f; 
		float animationDurationSum = animationDurationUnit;

		if (m_targetTreasureValue > 1)
		{
			for (int i = 1; i < m_targetTreasureValue; ++i)
			{
				GameObject treasure = UnityEngine.Object.Instantiate(m_treasure) as GameObject;
				treasure.transform.parent = m_treasureScreen.transform;
				// xOrigin centres the row. For n icons of width w with a gap of 10, the row spans
				// n*w + (n-1)*10, so xOrigin is minus half of that plus half a width. With n = 3
				// and w = 100 this is -160 + 50 = -110, which puts the icons at -110, 0 and 110.
				treasure.transform.localPosition = new Vector3(xOrigin + treasureDelta * i + treasureWidth * i, treasure.transform.localPosition.y, treasure.transform.localPosition.z);
				m_treasureList.Add (treasure);
			}
		}

		//Set ITween animation for fade in
		foreach (GameObject treasure in m_treasureList)
		{
			// Each icon scales in over 0.4 s, and each one starts 0.5 s after the one before: 0.4
			// s, 0.9 s, 1.4 s.
			iTween.ScaleFrom( treasure.gameObject, iTween.Hash( "x", 1f, "y", 1f, "time", animationDurationUnit, "delay", animationDurationSum) );
			animationDurationSum += animationDelayUnit;
		}
	}
		
	private void SetChestSprite()
	{
		string chestSprite = string.Empty;
		// The chest value is zero-based and the sprite names start at 1. For example, value 2
		// gives "Chest_Lv3".
		chestSprite = "Chest_Lv" + ((int)m_treasureGot + 1);
		m_treasure.GetComponent<UISprite>().spriteName = chestSprite;
	}

	private void ResetAnimation()
	{
		// Uses the Animation on this GameObject. With none attached, nothing is reset.
		if (!animation)
		{
			return;
		}
		
		// Rewind, play, sample and stop snap every animated object to its first-frame pose. The
		// final Play then starts the clip from the beginning.
		animation.Rewind();
		animation.Play();
		animation.Sample();
		animation.Stop();
		animation.Play();
	}

	private void OnTreasureShow()
	{
		// Plays the loot sound only while a treasure screen is active.
		if (m_curState == BattleClearState.SHOW_TREASURE_GOT || m_curState == BattleClearState.SHOW_FINAL_LOOT)
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_loot_received", 0.5f);
		}
	}
	
	// NOTE: Bcs. Animate gold. Played as animation event
	private void AnimateGoldFound()
	{
		// Animation events that arrive after a skip, or while the popup is up, leave the counters
		// and playback alone.
		if (m_curState != BattleClearState.SHOW_MAIN_SCREEN)
		{
			return;
		}
		
		m_animSequence = BattleClearAnimState.GOLD;
		// Freezes playback until Update finishes the gold counter and calls ResumeAnimation.
		PauseAnimation();
	}
	
	// NOTE: Bcs. animation EXP.
	private void AnimateXPGained()
	{
		if (m_curState != BattleClearState.SHOW_MAIN_SCREEN)
		{
			return;
		}
		
		m_animSequence = BattleClearAnimState.EXP;
		PauseAnimation();
	}

	// NOTE: Bcs. animation treasure.
	private void AnimateTreasureFound()
	{
		if (m_curState != BattleClearState.SHOW_MAIN_SCREEN)
		{
			return;
		}
		
		m_animSequence = BattleClearAnimState.TREASURE;
		PauseAnimation();
	}
	
	// NOTE: Bcs. animation fight.
	private void AnimateFightData()
	{
		if (m_curState != BattleClearState.SHOW_MAIN_SCREEN)
		{
			return;
		}
		
		m_animSequence = BattleClearAnimState.DATA;
		PauseAnimation();
	}
	
	private void AnimateMysteryTreasure()
	{
		if (m_curState != BattleClearState.SHOW_MAIN_SCREEN)
		{
			return;
		}
		
		m_animSequence = BattleClearAnimState.MYSTERY_PROGRESS;
		PauseAnimation();
	}

	// NOTE: Bcs. animation medal.
	private void AnimateMedal()
	{
		if (m_curState != BattleClearState.SHOW_MAIN_SCREEN)
		{
			return;
		}
		
		// Plays only the sound. Unlike the other events it does not pause, and no counter in
		// Update is tied to it.
		if (m_showMedal)
		{
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_notification", 0.5f);
		}
	}
	
	// NOTE: Bcs. pause
	private void PauseAnimation()
	{
		// Setting speed to zero freezes every clip where it stands, and resuming sets the speed
		// back to 1. Medal particles pause along with it only on the main screen.
		foreach (AnimationState anim in animation)
		{
			anim.speed = 0f;
		}
		
		if (m_curState == BattleClearState.SHOW_MAIN_SCREEN)
		{
			ParticleSystem[] particles = m_medalGroup.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem par in particles)
			{
				par.Pause();
			}
		}
	}
	
	private void ResumeAnimation()
	{
		// Also called every frame once the treasure wait has run out, so it must be safe to
		// repeat.
		foreach (AnimationState anim in animation)
		{
			anim.speed = 1f;
		}
		
		if (m_curState == BattleClearState.SHOW_MAIN_SCREEN)
		{
			ParticleSystem[] particles = m_medalGroup.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem par in particles)
			{
				par.Play();
			}
		}
	}
	
	// activate the main sequence
	// NOTE: BCS. Medal. Main screen
	private void ShowMainSequence()
	{
		// Shows the main results only in the main or show-all phase. The medal group appears only
		// when a medal exists.
		if (m_curState == BattleClearState.SHOW_ALL || m_curState == BattleClearState.SHOW_MAIN_SCREEN)
		{
			if (m_showMedal)
			{
				m_medalGroup.gameObject.SetActiveRecursively(true);
			}
			m_mainScreen.gameObject.SetActiveRecursively(true);
		}
	}
	
	private void Update()
	{
		if (canUpdate)
		{
			// On the first frame of a press, m_touchDown becomes true and the counters below jump
			// to their targets. On the following frames of a held press, Update returns early, so
			// nothing else happens until the press is released.
			if (Input.anyKey || Input.anyKeyDown)
			{
				if (!m_touchDown)
				{
					m_touchDown = true;
				}
				else
				{
					return;		
				}

				if (TutorialManager.Instance != null && !TutorialManager.Instance.IsCompleted(Tutorial.State.All))
				{
					if(m_mysteryTreasureChest != null)
					{
						m_mysteryTreasureChest.enabled = false;
						m_mysteryTreasureChest.gameObject.SetActiveRecursively(false);	
					}
					
					m_gotMysteryTreasure = false;
				}
			}
			else
			{
				m_touchDown = false;
			}
			
			switch (m_curState)
			{
				case BattleClearState.SHOW_CLEAR_TEXT:
				{
					
					// A tap during the intro moves on to the next screen. Otherwise the intro is
					// started once.
					if (m_touchDown)
					{
						m_touchDown = false;
						DisableFirstScreen();
					}
					else if(!isAnimateBattleClearIntroAnimating)
					{
						AnimateBattleClearIntro();
					}

					// Returns so that no counter runs while the intro is showing.
					return;
				}
				
				case BattleClearState.SHOW_TREASURE_GOT:
				{					
					// BFO-8421
					m_labelExtra.gameObject.SetActiveRecursively(false);

					//Waiting
					timerForWaitTreasureAnim += Time.deltaTime;
					if (timerForWaitTreasureAnim > waitTreasureTime) 
					{
						ResumeAnimation();
					}

					break;
				}

				default:
				{
					break;
				}
			}
			
			switch (m_animSequence)
			{
				case BattleClearAnimState.GOLD:
				{	
					// Counts gold up until it reaches the target or a tap arrives. It then writes
					// the exact value, clears the sequence and resumes the animation. With a
					// target of 300 at 60 fps, each frame adds about 3.3.
					if (tempGoldValue < m_targetGoldValue && !m_touchDown)
					{
						tempGoldValue += (m_targetGoldValue / magicNumber) * Time.deltaTime;
						m_goldValue.text = ((int)tempGoldValue).ToString();
						// The counting sound is requested on every frame the counter moves.
						SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", 0.5f);
					}
					else
					{
						m_goldValue.text = m_targetGoldValue.ToString();
						m_animSequence = BattleClearAnimState.IDLE;
						ResumeAnimation();
					}

					break;
				}
				
				case BattleClearAnimState.EXP:
				{
					if (tempExpValue < m_targetExpValue && !m_touchDown)
					{
						tempExpValue += (m_targetExpValue / magicNumber) * Time.deltaTime;
						m_expValue.text = ((int)tempExpValue).ToString();
						SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", 0.5f);
					}
					else
					{
						m_expValue.text = m_targetExpValue.ToString();
						m_animSequence = BattleClearAnimState.IDLE;
						ResumeAnimation();
					}

					break;
				}
				
				case BattleClearAnimState.TREASURE:
				{	
					if (treasureCount < m_targetTreasureValue && !m_touchDown)
					{
						++treasureCount;
						m_treasureValue.text = ((int)treasureCount).ToString();
						SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", 0.5f);
					}
					else
					{
						m_treasureValue.text = m_targetTreasureValue.ToString();
						m_animSequence = BattleClearAnimState.IDLE;
						ResumeAnimation();
					}
					
					break;
				}
				
				case BattleClearAnimState.DATA:
				{	
					// All four combat stats count together, each one clamped at its own target.
					// The loop keeps going until every one of them has arrived.
					if ((tempDamageDealt < m_targetDamageDealt || tempDamageReceived < m_targetDamageRecieved || tempTimeTaken < m_targetTimeTaken || tempSpecialMove < m_targetSpecialMoveScore) && !m_touchDown)
					{
						tempDamageDealt += (m_targetDamageDealt / magicNumber) * Time.deltaTime;
						if (tempDamageDealt >= m_targetDamageDealt)
						{
							tempDamageDealt = m_targetDamageDealt;
						}
						m_damageOnMonsterValue.text = ((int)tempDamageDealt).ToString();

						tempDamageReceived += (m_targetDamageRecieved / magicNumber) * Time.deltaTime;
						if (tempDamageReceived >= m_targetDamageRecieved)
						{
							tempDamageReceived = m_targetDamageRecieved;
						}
						m_damageOnPlayerValue.text = ((int)tempDamageReceived).ToString();
						
						tempTimeTaken += (m_targetTimeTaken / magicNumber) * Time.deltaTime;
						if (tempTimeTaken >= m_targetTimeTaken)
						{
							tempTimeTaken = m_targetTimeTaken;
						}
						// Time is shown through FormatTime rather than as a raw number.
						m_timeTakenValue.text = FormatTime((int)tempTimeTaken);
						
						tempSpecialMove += (m_targetSpecialMoveScore / magicNumber) * Time.deltaTime;
						if (tempSpecialMove >= m_targetSpecialMoveScore)
						{
							tempSpecialMove = m_targetSpecialMoveScore;
						}
						m_specialMoveValue.text = ((int)tempSpecialMove).ToString();
						SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", 0.5f);
					}
					else
					{
						m_damageOnMonsterValue.text = m_targetDamageDealt.ToString();
						m_damageOnPlayerValue.text = m_targetDamageRecieved.ToString();
						m_timeTakenValue.text = FormatTime(m_targetTimeTaken);
						m_specialMoveValue.text = m_targetSpecialMoveScore.ToString();

						m_animSequence = BattleClearAnimState.IDLE;
						ResumeAnimation();
					}
					
					break;
				}
				
				case BattleClearAnimState.MEDAL:
				{
					break;
				}
				
				case BattleClearAnimState.MYSTERY_PROGRESS:
				{
					// Counts the score and the progress bar together, until both have reached
					// their targets or a tap arrives.
					if ((tempScoreValue < m_targetScoreValue || tempProgress < m_targetProgress) && !m_touchDown)
					{
						tempScoreValue += (m_targetScoreValue / magicNumber) * Time.deltaTime;
						if (tempScoreValue > m_targetScoreValue)
						{
							tempScoreValue = m_targetScoreValue;
						}
						
						m_scoreValue.text = ((int)tempScoreValue).ToString();
						
						// The step covers only the gain above progressPrior, so the bar also takes
						// about 1.5 s. For example, going from 0.25 to 0.375 moves about 0.083 per
						// second.
						tempProgress += ((m_targetProgress - progressPrior) / magicNumber) * Time.deltaTime;
						if (tempProgress > m_targetProgress)
						{
							tempProgress = m_targetProgress;
						}
						
						m_itemProgressBar.sliderValue = tempProgress;
						SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_score_counting", 0.5f);
					}
					else
					{
						m_animSequence = BattleClearAnimState.IDLE;
						m_scoreValue.text = m_targetScoreValue.ToString();
						m_itemProgressBar.sliderValue = m_targetProgress;
						
						// The fourth particle effect plays once the progress counter has finished.
						m_particles[3].Play();
						
						ResumeAnimation();
					}
					
					break;
				}

				default:
					break;
			}
		}
	}
	
	// BFO-8428
	public void PrepareContent()
	{
		// Resets the per-run flags and labels so the same screen can be shown again. The progress
		// bar starts from BattleManager's stored target value.
		clickedToTreasureShow = false;
		treasureShown = false;
		m_touchDown = false;
		isAnimateBattleClearIntroAnimating = false;
		m_goldValue.text = "0";
		m_expValue.text = "0";
		m_scoreValue.text = "0";
		m_itemProgressBar.sliderValue = SingletonComponent<BattleManager>.Instance.progressBarProgressTargetValue;
		// Each run starts again from the intro.
		m_curState = BattleClearState.SHOW_CLEAR_TEXT;
		isAnimateBattleClearIntroAnimating = false;
	}
	
	// BFO-8428
	// NOTE: BCS. Enable all new screen.
	public void EnableContent(bool p_enable)
	{
		// Turns Update's processing on or off. While the intro is still pending, the treasure and
		// main screens are kept hidden whatever is passed in.
		canUpdate = p_enable;

		if (m_curState == BattleClearState.SHOW_CLEAR_TEXT)
		{
			p_enable = false;
		}

		m_treasureScreen.gameObject.SetActiveRecursively(p_enable);
		m_mainScreen.gameObject.SetActiveRecursively(p_enable);
		m_medalGroup.gameObject.SetActiveRecursively(false);
		
		m_itemProgressBar.gameObject.SetActiveRecursively(p_enable);
		m_battleNum.gameObject.SetActiveRecursively(p_enable);
		
		// The Continue and Leave buttons are always hidden here, and the medal group is always
		// hidden too.
		m_continueBtn.SetActiveRecursively(false);
		m_leaveBtn.SetActiveRecursively(false);

		if(m_tapToSkip != null)
		{
			m_tapToSkip.SetActiveRecursively(true);
		}			
	}

	private void OnReplayBtnClick()
	{
        Services services = SingletonComponent<Services>.Instance;
        if (services == null)
        {
            // Without the Services singleton, the click is ignored.
            return;
        }
		
        string dungeonKey = SingletonComponent<DungeonManager>.Instance.DungeonKey;
        //Retry current battle
        int battle =  SingletonComponent<DungeonManager>.Instance.GetCurrentBattleCounter() - 1;
        if (battle  < 0)
        {
           battle = 0; 
        }
		
		// Drops the last two '|'-separated entries from the stored rankings. For example, "a|b|c|"
		// splits into a, b, c and an empty string, so a and b are kept and saved as "a|b|".
		string medalString = PlayerPrefs.GetString("Ms:Rankings", string.Empty);
		string[] historyMedalString = medalString.Split(new char[]{'|'});
		medalString = string.Empty;
		for (int i = 0; i < historyMedalString.Length - 2; i++)
		{
			medalString += historyMedalString[i] + "|";
		}
		PlayerPrefs.SetString("Ms:Rankings", medalString);

		// Shows a loading popup. The retry request reports back through BattleScreenUI's success
		// and failure callbacks.
		UIPopupController.Instance.ShowLoadingPopupNetWait(true);

        var requestID = SingletonComponent<BattleScreenUI>.Instance.GenerateNewRetryRequestID();
        services.RetryBattle(services.ValladorId, services.DeviceId, dungeonKey,
               battle, 0, requestID.ToString(),
               new Services.ServiceHandle.ServiceCompleteCallback(SingletonComponent<BattleScreenUI>.Instance.OnRetrySucceeded),
               new Services.ServiceHandle.ServiceErrorCallback(SingletonComponent<BattleScreenUI>.Instance.OnRetryFailed));

		// Resets the retry counter and closes the popup and black overlay right after sending the
		// request, without waiting for its answer.
		SingletonComponent<BattleScreenUI>.Instance.ResetRetryCounter();
		UIPopupController.Instance.RemoveCurrentPopupFromStack();
		UIPopupController.Instance.HideCurrentPopup();
		UIPopupController.Instance.FadeOutBlackOverlay();
	}
	
	private void OnLeaveDungeonBtnClick()
	{
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
		
		// Once the fade-out finishes, OnFadeoutMainScreen builds the give-up confirmation popup.
		FadeOutMainScreen();
	}
	
	private void OnYesBtnPressed()
	{
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
			
		// If a popup exists, it fades out and OnConfirmExitFadeOut destroys it. When it has no
		// fade tween, it is destroyed at once and the main screen fades back in.
		if (m_confirmExitPopupGO != null)
		{
			TweenFade tf = m_confirmExitPopupGO.GetComponent<TweenFade>();
			if (tf != null)
			{
				tf.OnExit(OnConfirmExitFadeOut);
			}
			else
			{
				Destroy(m_confirmExitPopupGO);
				m_confirmExitPopupGO = null;

				FadeInMainScreen();
			}
		}
		else
		{
			// Without a popup, the screen skips straight to the final values and fades back in.
			SkipAllAnimationShowAll();
			FadeInMainScreen();
		}
	}
	
	private void OnConfirmExitFadeOut()
	{
		if (m_confirmExitPopupGO != null)
		{
			Destroy(m_confirmExitPopupGO);
			m_confirmExitPopupGO = null;
		}

		// Jumps every counter to its final value and fades the main screen back in, which also
		// turns the button colliders back on.
		SkipAllAnimationShowAll();
		FadeInMainScreen();
	}
	
	// Abort the battle and give up on the dungeon
	private void OnNoBtnPressed()
	{
		// Stores 0 under "Ms:PlayerRetryHp" before hiding the screen and aborting the battle.
		PlayerPrefs.SetFloat("Ms:PlayerRetryHp", 0f);
		UIPopupController.Instance.HideBattleClearScreen();
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_cancel", 0.5f);
		
		SingletonComponent<BattleScreenUI>.Instance.AbortBattle();
	}
	
	// NOTE: BCS. Control animation to open next dungeon.
	private void OnContinueBtnClick()
	{
		// A mystery treasure first fades into the chest screen. Tapping past that screen then
		// reaches DoContinueLogic through DisableSecondScreen.
		if (m_gotMysteryTreasure)
		{
			FadeOutMainScreen(true);
		}
		else
		{
			DoContinueLogic();
		}

		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
	}

	void DoContinueLogic()
	{
		// Broadcasts the battle counter before it is incremented.
		Messenger<int>.Invoke("battle_continue", SingletonComponent<DungeonManager>.Instance.GetCurrentBattleCounter());
		
		PlayerPrefs.SetFloat("Ms:PlayerRetryHp", 0f);
		// On the last battle the dungeon ends. Otherwise the counter is incremented and the next
		// battle starts.
		if (SingletonComponent<DungeonManager>.Instance.IsLastBattle())
		{
			SingletonComponent<BattleManager>.Instance.EndLastBattle();
		}
		else
		{
			SingletonComponent<DungeonManager>.Instance.IncreaseBattleCounter();
			SingletonComponent<BattleManager>.Instance.StartBattle();
		}
		
		UIPopupController.Instance.HideBattleClearScreen();
	}

	public void SetEndBattleData(EndBattleData p_inData)
	{
		SetRank(p_inData.rank);
		EnableRankPic(false);
		SetGold(p_inData.igc);
		SetExp(p_inData.exp);
		// The counter is zero-based while the displayed battle number is one-based.
		SetBattleNum(SingletonComponent<DungeonManager>.Instance.GetCurrentBattleCounter() + 1);
		// SetRank(int[]) needs this value, so this method must run before it.
		m_totalBattles = p_inData.totalNumBattle;
	
		// Meeting the gold medal criterion adds a full battle's share of progress. For example,
		// with 4 battles it adds 0.25. Otherwise the share is scorePerc divided by the number of
		// battles.
		if(p_inData.scorePerc >= GLOBAL.GAME_SETTINGS.medal_criteria_gold)
		{
			AddProgress(1.0f / (float)p_inData.totalNumBattle);
		}
		else
		{
			AddProgress(p_inData.scorePerc / p_inData.totalNumBattle);
		}
		
		Dbg.Log(string.Format("PRENEXTBATTLE: Battles:{0} Player Level:{1} Monster Level:{2}", p_inData.totalNumBattle, p_inData.playerLevel, p_inData.monsterLevel), Dbg.NBLogType.COMMON_LOG);
		
		string chestWarning = string.Empty;
		NBLocalization localize = SingletonComponent<NBLocalization>.Instance;
		// Without localization, the method returns here and the warning label is left unchanged.
		if( localize == null )
		{
			Dbg.LogError("NBLocalization instance is missing", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		string unlockTreasureStr = localize.Get("prenextbattle_unlock_treasure");
		// Each localized line is added only when its text contains the expected placeholders.
		if(unlockTreasureStr.Contains("{0"))
		{
			chestWarning = string.Format(unlockTreasureStr, p_inData.totalNumBattle);
		}
		
		string levelRangeLabel = localize.Get("prenextbattle_level_range_label");
		if(levelRangeLabel.Contains("{0") && levelRangeLabel.Contains("{1"))
		{
			// The shown level range is the monster level plus or minus 5, with a floor of 1. For
			// example, monster level 3 gives 1 to 8.
			chestWarning = chestWarning + "\n" + string.Format(levelRangeLabel, (p_inData.monsterLevel - 5) < 1 ? 1 : p_inData.monsterLevel - 5, p_inData.monsterLevel + 5);
		}
		
		string currentLevelLabel = localize.Get("prenextbattle_current_level_label");
		
		PlayerDataManager playerDataManager = SingletonComponent<PlayerDataManager>.Instance;
		PlayerData playerData = null;
		if (null != playerDataManager)
		{
			playerData = playerDataManager.GetPlayerData();
		}
		
		if(currentLevelLabel.Contains("{0}"))
		{
			// A player level inside that range is shown in green and marks the player data as in
			// range. Outside the range it is shown in red and the mark is cleared.
			if(p_inData.monsterLevel - 5 <= p_inData.playerLevel && p_inData.playerLevel <= p_inData.monsterLevel + 5)
			{
				chestWarning = chestWarning + "\n" + string.Format(currentLevelLabel, "[00FF00]" + p_inData.playerLevel.ToString() + "[-]");
				if (playerData != null)
				{
					playerData.m_isInLevelRangeForCurrentDungeon = true;
				}
			}
			else
			{
				chestWarning = chestWarning + "\n" + string.Format(currentLevelLabel, "[FF0000]" + p_inData.playerLevel.ToString() + "[-]");
				if (playerData != null)
				{
					playerData.m_isInLevelRangeForCurrentDungeon = false;
				}
			}
		}
		
		if(m_labelChestWarning != null)
		{
			// During the tutorial the warning text is left empty.
			if (TutorialManager.Instance != null && !TutorialManager.Instance.IsCompleted(Tutorial.State.All))
			{
				m_labelChestWarning.text = string.Empty;
			}
			else
			{
				m_labelChestWarning.text = chestWarning;
			}
		}
	}
	
	public void SetPerformanceData(int damageDealt, int damageReceived, int timeTaken, int specialMoveScore)
	{
		m_targetDamageDealt = damageDealt;
		m_targetDamageRecieved = damageReceived;
		m_targetTimeTaken = timeTaken;
		m_targetSpecialMoveScore = specialMoveScore;
	}
	
	public void SetBattleNum(int p_num)
	{
		// Needs at least two entries in m_battleNum1st. All three sprites get the same number
		// image.
		m_battleNum.spriteName = "text_nobattle_" + p_num;
		m_battleNum1st[0].spriteName = "text_nobattle_" + p_num;
		m_battleNum1st[1].spriteName = "text_nobattle_" + p_num;
	}
	
	public void SetRank(string p_rank)
	{
	}
	
	// NOTE: Bcs. set rank for ending dungeon.
	public void SetRank(int[] medalList)
	{
		// The list must not be empty, since its last entry is the medal for this battle.
		m_medalList = medalList;
		
		m_showMedal = true;
				             
		// Picks the medal art. A value that matches no case leaves the previous sprite unchanged.
		switch ((LeaderboardManager.MEDAL_RANK)m_medalList[m_medalList.Length - 1])
		{
			case LeaderboardManager.MEDAL_RANK.WOOD:
			{
				m_medalIcon.spriteName = "medal_broken";
				break;
			}
		
			case LeaderboardManager.MEDAL_RANK.BRONZE:
			{
				m_medalIcon.spriteName = "medal_bronze";
				break;
			}
				
			case LeaderboardManager.MEDAL_RANK.SILVER:
			{
				m_medalIcon.spriteName = "medal_silver";
				break;
			}
				
			case LeaderboardManager.MEDAL_RANK.GOLD:
			{
				m_medalIcon.spriteName = "medal_gold";
				break;
			}
		
			case LeaderboardManager.MEDAL_RANK.NONE:
			{
				m_showMedal = false;
				break;
			}
		}
		
		// Each medal value is worth 0.25 / m_totalBattles of the bar, so a medal value of 4 equals
		// one full battle's share. With 4 battles and medals [4, 2], progressPrior is 0.25 and the
		// target is 0.375.
		float partialProgress = 0.25f / m_totalBattles;
		
		progressPrior = 0;
		for (int i = 0; i < m_medalList.Length - 1; ++i)
		{
			progressPrior += m_medalList[i] * partialProgress;
		}
		
		m_targetProgress = progressPrior + m_medalList[m_medalList.Length - 1] * partialProgress;

		// The bar and the progress counter both start from earlier battles' progress. Update then
		// animates only this battle's gain.
		m_itemProgressBar.sliderValue = progressPrior;
		tempProgress = progressPrior;
		
		// Checked only on the final battle, when there is one medal per battle. The mystery
		// treasure is granted only if every medal is 4.
		if(m_medalList.Length == m_totalBattles)
		{
			int succBattleCount = 0;
			m_gotMysteryTreasure = false;
			
			foreach(int medal in m_medalList)
			{
				if(medal == 4)
				{
					++succBattleCount;
				}				
			}
			
			if(succBattleCount == m_totalBattles)
			{
				m_gotMysteryTreasure = true;
			}

			if (TutorialManager.Instance != null && !TutorialManager.Instance.IsCompleted(Tutorial.State.All))
			{
				if(m_mysteryTreasureChest != null)
				{
					m_mysteryTreasureChest.enabled = false;
					m_mysteryTreasureChest.gameObject.SetActiveRecursively(false);	
				}
				
				m_gotMysteryTreasure = false;
			}
		}
	}
	
	private void EnableRankPic(bool p_enable)
	{
	}
	
	// NOTE. BCS. Set score target.
	public void SetScore(int p_score, int p_prevScore = 0)
	{
		// The score counts up from the previous score. A negative score gives a target of 0.
		tempScoreValue = p_prevScore;
		if (p_score < 0)
		{
			m_targetScoreValue = 0;
		}
		else
		{
			m_targetScoreValue = p_score;
		}
		
		m_scoreValue.text = ((int)tempScoreValue).ToString();
	}
	
	// NOTE: BCS. set gold target.
	public void SetGold(int p_gold)
	{
		m_targetGoldValue = p_gold;
	}
	
	// NOTE: BCS. set exp target.
	public void SetExp(int p_exp)
	{
		m_targetExpValue = p_exp;
	}
	
	// NOTE: BCS. set treasure target. treasure count number
	public void SetTreasure(Chest chest)
	{
		m_treasureGot = chest;
		// Any chest other than NONE counts as exactly one treasure.
		if (chest != Chest.NONE)
		{
			m_targetTreasureValue = 1;
		}
		else
		{
			m_targetTreasureValue = 0;
		}
	}
	
	// BFO-8470
	public void AddProgress(float p_add)
	{
		Dbg.Log("[Info] Add progress bar value : " + p_add, Dbg.NBLogType.COMMON_LOG);

		// Saves the old target under "Ms:ItemProgress" before adding to it.
		PlayerPrefs.SetFloat("Ms:ItemProgress", SingletonComponent<BattleManager>.Instance.progressBarProgressTargetValue);
		Dbg.Log("[Info] Save target value : " + SingletonComponent<BattleManager>.Instance.progressBarProgressTargetValue + " in local", Dbg.NBLogType.COMMON_LOG);

		SingletonComponent<BattleManager>.Instance.progressBarProgressTargetValue += p_add;
		Dbg.Log("[Info] Target value : " + SingletonComponent<BattleManager>.Instance.progressBarProgressTargetValue, Dbg.NBLogType.COMMON_LOG);
	}
	
	// m, format time.
	private string FormatTime(int timeValue)
	{
		// Hours are discarded and seconds are padded to two digits. For example, 3725 gives
		// "2m05s", 45 gives "45s" and 7 gives "07s".
		int minutes = (timeValue % 3600) / 60;
		int seconds = (timeValue % 60);
		
		string time = string.Empty;
		
		if (minutes > 0)
		{
			time += minutes + "m";
		}
		
		if (seconds > 9)
		{
			time += seconds + "s";
		}
		else
		{
			time += "0" + seconds + "s";
		}
		
		return time;
	}
	
	// Stop all animations and go straight to the fun bit
	public void SkipAnimationToTreasure()
	{

		// Freezes every clip at treasureShowTimeFrameInAnimation seconds. The clips stay at speed
		// 0 until ResumeAnimation runs.
		foreach (AnimationState anim in animation)
		{
			anim.speed = 0f;
			anim.time = treasureShowTimeFrameInAnimation;
		}
		
		m_treasureScreen.gameObject.SetActiveRecursively(true);
		m_treasure.gameObject.SetActiveRecursively(true);

		treasureShown = true;
	}

	// Skip to the final values without playing sound
	// NOTE: BCS. Animation.
	public void SkipAllAnimationShowAll()
	{
		//Toch treasure screen area, In First Screen First, Moving to chest area
		if (!clickedToTreasureShow && m_targetTreasureValue > 0 && (m_curState == BattleClearState.SHOW_CLEAR_TEXT || m_curState == BattleClearState.SHOW_TREASURE_GOT))
		{
			clickedToTreasureShow = true;
			SkipAnimationToTreasure();
			return;
		}

		//Toch treasure screen area, In First Screen After, Proceed Animation
		if (clickedToTreasureShow && treasureShown)
		{
			ResumeAnimation();
			treasureShown = false;
			return;
		}

		// Returns here when already at the final values or on the mystery chest screen.
		if (m_curState == BattleClearState.SHOW_ALL || m_curState == BattleClearState.SHOW_FINAL_LOOT)
		{
			return;
		}

		m_curState = BattleClearState.SHOW_ALL;

		foreach (AnimationState anim in animation)
		{
			// normalizedTime 1 moves each clip to its end.
			anim.normalizedTime = 1.0f;
		}

		// Writes every target value directly, without playing the counting sound.
		m_scoreValue.text = m_targetScoreValue.ToString();
		
		m_itemProgressBar.sliderValue = m_targetProgress;
		
		m_damageOnMonsterValue.text = m_targetDamageDealt.ToString();
		m_damageOnPlayerValue.text = m_targetDamageRecieved.ToString();
		m_timeTakenValue.text = FormatTime(m_targetTimeTaken);
		m_specialMoveValue.text = m_targetSpecialMoveScore.ToString();

		m_treasureValue.text = m_targetTreasureValue.ToString();
		m_goldValue.text = m_targetGoldValue.ToString();
		m_expValue.text = m_targetExpValue.ToString();
		
		// Only the main screen remains, along with the medal group when a medal exists.
		m_treasureScreen.gameObject.SetActiveRecursively(false);
		m_clearScreen.gameObject.SetActiveRecursively(false);
		
		if (m_showMedal)
		{
			m_medalGroup.gameObject.SetActiveRecursively(true);
		}
		
		m_mainScreen.gameObject.SetActiveRecursively(true);
	}
}
