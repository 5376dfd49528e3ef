using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    // Battle: the first monster DungeonStart returned comes out; keyboard slashes (PlayerController) damage
    // it by the game's damage rule until it is down, its own attacks damage the player, and the battle
    // goes on to its results.
    [Fact]
    public void SlashesDefeatTheMonsterDungeonStartReturned()
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        Assert.Equal("WOLF_1", SingletonComponent<DungeonManager>.Instance.GetCurrentBattle().monsterId);
        Assert.True(BattleScaffold.Engage());
        Player player = BattleScaffold.Player;
        PlayerData wolf = BattleScaffold.Monster.Data;
        Assert.Equal("Wolf_Fire", BattleScaffold.Monster.name);

        List<DamageData> hits = BattleScaffold.Record("monster_receive_dmg", () => BattleScaffold.SlashUntilOver(80));

        Assert.Equal(0f, wolf.Hp);
        Assert.True(hits.Sum(h => h.finalDamage) >= wolf.MaxHp);
        // The first slash is a light one: half of (attack - defence / 8) x (1 + level difference / 10), over the
        // wolf's resistance to the weapon's element; the attack rolls between the player's minimum and maximum.
        // A critical roll takes no defence off and multiplies by the player's critical multiplier.
        bool critical = hits[0].damageType == DamageType.Critical;
        float scale = 0.5f * (1f + (player.Data.Level - wolf.Level) * 0.1f) / wolf.m_monsterData.resistances[(int)player.Data.AttackElement] * (critical ? player.Data.CriticalMul : 1f);
        float defence = critical ? 0f : wolf.Def * 0.125f;
        Assert.InRange(hits[0].finalDamage, (int)((player.Data.MinAttack - defence) * scale), (int)((player.Data.MaxAttack - defence) * scale));
        Assert.True(player.Data.Hp < player.Data.MaxHp);
        Assert.True(EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.PostBattle, 300));
        Assert.True(UnityEngine.Object.FindObjectOfType(typeof(BattleCompleteScreen)) != null);
        // The results count up to the damage dealt: the monster's whole health.
        BattleCompleteScreen results = BattleScaffold.Results();
        UILabel damage = GameStart.Get<UILabel>(results, "m_damageOnMonsterValue");
        EngineLoop.RunUntil(() => damage.text == GameStart.Get<int>(results, "m_targetDamageDealt").ToString(), 300);
        Assert.Equal(((int)wolf.MaxHp).ToString(), damage.text);
    }

    // The first run's tutorial battle (TUTORIAL_1): the first combat tutorial shows its slash hints and waits, frozen,
    // for the player's slashes, then for each dodge and the block as the monster swings; it fills the super gauge, the
    // super button's slash hits the monster, the free battle is won, and after the results DungeonEnd records the
    // tutorial on the server, the tutorial is saved as done and the game goes on to MainMenuInit.
    [Fact]
    public void FirstCombatTutorialRunsThroughItsLessonsToTheMenu()
    {
        GameStart.Begin(m_folder);
        Assert.True(GameStart.RunUntil(() => DungeonTutorialScaffold.CurrentTutorial() is FirstCombatTutorial, 1500));
        BattleScreenUI ui = SingletonComponent<BattleScreenUI>.Instance;
        Assert.Equal("A monster! Let me show you how to fight.", DungeonTutorialScaffold.TapSubtitle());
        TutorialSlashHint hint = (TutorialSlashHint)UnityEngine.Object.FindObjectOfType(typeof(TutorialSlashHint));
        Assert.Equal(PlayerAttack.Direction.TopRightToBottomLeft, hint.m_direction);
        Assert.Equal(0f, Time.timeScale);
        BattleScaffold.Press(KeyCode.E, 20);
        Assert.Equal(PlayerAttack.Direction.TopLeftToBottomRight, hint.m_direction);
        BattleScaffold.Press(KeyCode.Q, 20);
        Assert.Equal("Well done! Now learn to stay safe from its attacks.", DungeonTutorialScaffold.TapSubtitle());

        foreach (UIImageButton button in new UIImageButton[] { ui.m_dodgeButtons[0], ui.m_dodgeButtons[1], ui.m_blockButton })
        {
            Assert.True(EngineLoop.RunUntil(() => !button.m_locked && Time.timeScale == 0f, 600));
            BattleScaffold.Tap(button.name);
        }
        Assert.True(EngineLoop.RunUntil(() => ui.m_superButton.gameObject.activeInHierarchy && GameStart.Get<UISlider>(ui.m_superButton, "m_slider").sliderValue == 1f, 300));
        List<DamageData> super = BattleScaffold.Record("monster_receive_dmg", () =>
        {
            UICamera.Notify(ui.m_superButton.gameObject, "OnClick", null);
            EngineLoop.Run(60);
        });
        Assert.True(Assert.Single(super).finalDamage > 0f);
        BattleScaffold.SlashUntilOver(60);
        Assert.Equal(0f, BattleScaffold.Monster.Data.Hp);
        Assert.True(EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.PostBattle, 900));
        BattleScaffold.Continue();

        Assert.Equal("You won your first battle!", DungeonTutorialScaffold.TapSubtitle());
        Assert.True(GameStart.RunUntilLevel("MainMenuInit", 300));
        Assert.Equal("1", GameStart.Server.Accounts.Values.Single().FinishedTutorials["TUTORIAL_1"]);
        Assert.True(SingletonComponent<TutorialManager>.Instance.IsCompleted(Tutorial.State.Combat1));
        Assert.NotEqual(0, SingletonComponent<SaveData>.Instance.GameData.TutorialProgress & (int)Tutorial.State.Combat1);
        Assert.False(DodgeSystem.alwaysPerfectDodge || BlockSystem.alwaysPerfectBlock);
    }

    // The monster's attack hits the player for the damage rule times the attack's multiplier; holding the
    // block button cuts it to a quarter, a dodge (the left dodge button, during the wind-up) avoids it.
    [Theory]
    [InlineData(null, 1f)]
    [InlineData("Block", 0.25f)]
    [InlineData("DodgeLeft", 0f)]
    public void BlockCutsAndDodgeAvoidsTheMonsterHit(string p_button, float p_share)
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        BattleScaffold.Engage();
        Player player = BattleScaffold.Player;
        PlayerData wolf = BattleScaffold.Monster.Data;
        wolf.MinAttack = wolf.MaxAttack = 60f;
        MonsterAttack attack = null;
        Callback<MonsterAttack> begin = p_attack => attack = attack ?? p_attack;
        Messenger<MonsterAttack>.AddListener("monster_begin_atk", begin);
        Assert.True(EngineLoop.RunUntil(() => attack != null, 600));
        Messenger<MonsterAttack>.RemoveListener("monster_begin_atk", begin);
        float multiplier = attack.multiplier;
        float hp = player.Data.Hp;

        if (p_button != null)
        {
            Input.SetMouseButton(0, true);
            UICamera.Notify(GameObject.Find(p_button), "OnPress", true);
        }
        List<DamageData> hits = BattleScaffold.Record("player_receive_dmg", () => EngineLoop.Run(30));
        Input.SetMouseButton(0, false);

        float raw, final;
        bool critical;
        BattleDamageCalculator.CalculateDamage(wolf, player.Data, true, false, out raw, out final, out critical);
        Assert.Equal((int)(final * multiplier * p_share), hp - player.Data.Hp);
        Assert.Equal(p_share > 0f ? 1 : 0, hits.Count);
    }

    // Death and retry: the player goes down, the battle offers its retry popup with the diamond cost; Yes
    // calls RetryBattle, which spends the cost on the server, and the player gets up at full health and
    // fights on.
    [Fact]
    public void DeathOffersRetryAndRetryBattleSpendsItsCost()
    {
        Account account = BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        BattleScaffold.Engage();
        int diamonds = account.Character.Premium;

        Assert.True(BattleScaffold.Die());
        Assert.Equal(BattleManager.State.PostBattle, BattleScaffold.Battle.state);
        Assert.Equal(Player.State.NoMore, BattleScaffold.Player.CurrentState);
        BattleScaffold.Click("BTN_YES");
        Assert.True(EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.Battle, 600));

        Assert.Equal(diamonds - GLOBAL.GAME_SETTINGS.death_retry_cost, account.Character.Premium);
        Assert.Equal(account.Character.Premium, SingletonComponent<PlayerDataManager>.Instance.GetPlayerData().m_userData.premiumCurrency);
        Assert.Equal(BattleScaffold.Player.Data.MaxHp, BattleScaffold.Player.Data.Hp);
    }

    // Retry branches: without the diamonds the server answers 700 and the game turns to the diamond shop, which
    // billing leaves unavailable; the retry after a friend invite (the SNS popup's Facebook button, which signs in the
    // device's Facebook user and invites its friends) is free once per war-cry cooldown, and inside the cooldown the
    // server answers 915 and the game shows its error. Only a granted retry gets the player up.
    [Theory]
    [InlineData(false, 0L, 700)]
    [InlineData(true, 0L, 200)]
    [InlineData(true, 4102444800L, 915)]
    public void RetryBranchesFollowTheServerAnswer(bool p_invite, long p_nextWarcry, int p_code)
    {
        Account account = BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        BattleScaffold.Engage();
        account.Character.Premium = 0;
        account.Character.NextWarcry = p_nextWarcry;
        BattleScaffold.Die();

        if (p_invite)
        {
            BattleScaffold.Click("BTN_SNS");
            EngineLoop.Run(2);
            Assert.Equal(UIPopupController.PopupName.DEATHRETRY_SNS_POPUP, BattleScaffold.CurrentPopup.m_popupName);
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "facebook_account.txt"), new string[] { "2000001", "Ann Lee", "", "2000002" });
            BattleScaffold.Click("BTN_FACEBOOK");
        }
        else
        {
            BattleScaffold.Click("BTN_YES");
        }
        Assert.Equal(p_code == 200, EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.Battle, 150));

        Assert.Equal(0, account.Character.Premium);
        Assert.Equal(p_code == 200, BattleScaffold.Player.Data.Hp == BattleScaffold.Player.Data.MaxHp);
        if (p_code == 200)
        {
            Assert.True(account.Character.NextWarcry > 0);
        }
        else
        {
            List<UIPopupController.Popup> popups = GameStart.Get<List<UIPopupController.Popup>>(UIPopupController.Instance, "m_popupStack");
            Assert.Equal(p_code == 700 ? "shop_diamonds_not_available" : "server_generic_error", popups.Last().m_popupObj.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().Key);
        }
    }

    // Results: the dungeon's battles are won one after another (the boss with its intro and death cut-scenes),
    // each showing its results; the last one sends DungeonEnd, and the server's answer (the experience that
    // takes the player to level 2, the gold, the medal) shows on the dungeon results screen with the level-up.
    [Fact]
    public void DungeonEndResultsShowOnTheResultsScreenWithTheLevelUp()
    {
        Account account = BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1", p_account => p_account.Character.Exp = 80);
        DungeonManager dungeons = SingletonComponent<DungeonManager>.Instance;
        for (int i = 0; i < 3; i++)
        {
            BattleScaffold.WinBattle();
            EngineLoop.RunUntil(() => BattleScaffold.Battle == null || BattleScaffold.Battle.state == BattleManager.State.Intro, 900);
        }

        Assert.True(GameStart.RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(DungeonCompletePanel)) != null, 900));
        DungeonCompletePanel panel = (DungeonCompletePanel)UnityEngine.Object.FindObjectOfType(typeof(DungeonCompletePanel));
        Assert.True(GameStart.RunUntil(() => GameStart.Get<UISprite>(panel, "m_tapToContinue").enabled, 1500));
        Assert.True(account.Dungeons["DUNGEON_1_1"].Cleared);
        Assert.Equal(2, account.Character.Level);
        Assert.True(dungeons.HasLevelUp());
        Assert.Equal("40", panel.m_labelTotalXPGainedValue.text);
        Assert.Equal(dungeons.GetInGameGained().ToString(), panel.m_labelGoldCollectedValue.text);
        Assert.Equal("medal_gold", GameStart.Get<UISprite>(panel, "m_dungeonCompRank").spriteName);
        Assert.EndsWith("(LVL 2)", MainMenu.Instance.topBar.labelPlayerName.text);
    }

    // Cut-scenes: a monster cut-scene (the wolf boss intro the battle plays for a boss) runs over frames, its shot
    // holding the monster at its point with the point's animation sequence, then ends with CUTSCENE_END and gives
    // the player and the monster back to the fight; with the player down the controller calls the fail callback
    // instead and plays nothing.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CutsceneRunsOverFramesToItsEnd(bool p_playerDown)
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        BattleScaffold.Engage();
        CutsceneController cutscenes = SingletonComponent<CutsceneController>.Instance;
        List<CutsceneController.CutsceneType> ended = new List<CutsceneController.CutsceneType>();
        List<CutsceneController.CutsceneType> failed = new List<CutsceneController.CutsceneType>();
        Callback<CutsceneController.CutsceneType> end = p_type => ended.Add(p_type);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, end);
        if (p_playerDown)
        {
            BattleScaffold.Player.Data.Hp = 0f;
        }

        BattleScaffold.Battle.StartCoroutine(cutscenes.PlayCutscene(CutsceneController.CutsceneType.INTRO_WOLF, failed.Add));
        Monster monster = BattleScaffold.Monster;
        bool shown = EngineLoop.RunUntil(() => monster.transform.parent != null && monster.GetComponent<CutsceneAnimSq>() != null, 60);
        string point = shown ? monster.transform.parent.name : null;
        int frames = Time.frameCount;
        EngineLoop.RunUntil(() => !cutscenes.Playing, 300);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, end);

        Assert.Equal(!p_playerDown, shown);
        Assert.Equal(p_playerDown ? new CutsceneController.CutsceneType[0] : new[] { CutsceneController.CutsceneType.INTRO_WOLF }, ended);
        Assert.Equal(p_playerDown ? new[] { CutsceneController.CutsceneType.INTRO_WOLF } : new CutsceneController.CutsceneType[0], failed);
        if (!p_playerDown)
        {
            Assert.Equal("EnemyPoint", point);
            Assert.InRange(Time.frameCount - frames, 60, 120);
            Assert.Null(monster.transform.parent);
            Assert.Equal(Player.State.Idle, BattleScaffold.Player.CurrentState);
            Assert.Equal(1f, Time.timeScale);
        }
    }

    // An armour-set skill: the player in the full wolf set (the weapon and the four pieces the server has equipped) has
    // the wolf set's skill; knocked down, the player gets up at once in its extreme mode (full health, attack x1.8, the
    // fight going on) instead of the retry popup. Once used, the next knock-down offers the retry.
    [Fact]
    public void WolfArmourSetRevivesTheFallenPlayerInItsExtremeMode()
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1", p_account =>
        {
            p_account.Inventory.ForEach(p_item => p_item.Equipped = false);
            foreach (string item in new string[] { "WEAPON_SWORD_WOLF", "ARMOUR_HELM_WOLF", "ARMOUR_SHOULDER_WOLF", "ARMOUR_CHEST_WOLF", "ARMOUR_PANTS_WOLF" })
            {
                GameStart.Server.AddItem(p_account, item, 1).Equipped = true;
            }
        });
        BattleScaffold.Engage();
        WolfArmorPlayerSkill skill = (WolfArmorPlayerSkill)UnityEngine.Object.FindObjectOfType(typeof(WolfArmorPlayerSkill));
        Assert.True(SingletonComponent<SkillSystem>.Instance.DoesPlayerHaveSkill(typeof(WolfArmorPlayerSkill)));
        PlayerData player = BattleScaffold.Player.Data;
        float attack = player.MaxAttack;
        float monsterAttack = BattleScaffold.Monster.Data.MaxAttack;

        BattleScaffold.Monster.Data.MinAttack = BattleScaffold.Monster.Data.MaxAttack = 100000f;
        Assert.True(EngineLoop.RunUntil(() => skill.skillTriggered, 900));
        BattleScaffold.Monster.Data.MinAttack = BattleScaffold.Monster.Data.MaxAttack = monsterAttack;
        Assert.Equal(player.MaxHp, player.Hp);
        Assert.Equal(attack * 1.8f, player.MaxAttack, 3);
        Assert.Equal(BattleManager.State.Battle, BattleScaffold.Battle.state);
        Assert.Null(BattleScaffold.CurrentPopup);

        Assert.True(BattleScaffold.Die());
    }

    // Ally assists: the ally chosen from the server's allies list comes into the battle with the assist of its weapon's
    // skill (the base weapon's plain attack, the ghoul sword's massive damage); the HUD's assist button shows it, a
    // tap plays it once: the attack hits the monster as the ally's skill hit, the massive damage deals the skill's
    // assist value as one critical hit.
    [Theory]
    [InlineData("WEAPON_BASE", typeof(FriendAssistNormalAttack), DamageType.Special)]
    [InlineData("WEAPON_SWORD_GHOUL", typeof(FriendAssistMassiveDamage), DamageType.Critical)]
    public void AllyAssistsOnceWithItsWeaponsAssist(string p_weapon, Type p_assist, DamageType p_damage)
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1", p_account =>
        {
            Account ally = GameStart.Server.AddAccount("200000002", "device-b", "Bob");
            ally.Inventory.Single(i => i.Type == "weapon").Equipped = false;
            GameStart.Server.AddItem(ally, p_weapon, 1).Equipped = true;
        });
        BattleScaffold.Engage();
        SkillSystem skills = SingletonComponent<SkillSystem>.Instance;
        FriendAssistButton button = SingletonComponent<BattleScreenUI>.Instance.m_assistButton;
        PlayerData friend = SingletonComponent<StageManager>.Instance.GetFriendData(0);
        Assert.Equal("Bob", friend.Name);
        Assert.IsType(p_assist, skills.friendSkill);
        Assert.True(button.gameObject.activeInHierarchy);
        Assert.Equal(skills.friendSkill.spriteName, button.GetComponent<UISprite>().spriteName);

        List<DamageData> hits = BattleScaffold.Record("monster_receive_dmg", () =>
        {
            UICamera.Notify(button.gameObject, "OnClick", null);
            EngineLoop.Run(60);
            UICamera.Notify(button.gameObject, "OnClick", null);
            EngineLoop.Run(60);
        });

        Assert.Equal(p_damage, Assert.Single(hits).damageType);
        if (p_damage == DamageType.Critical)
        {
            Assert.Equal(friend.FriendAssistValue, hits[0].finalDamage);
        }
        Assert.False(skills.friendSkill.enabled);
    }

    // The back key in battle (BattleScreenBackButton, as the pause button, once the screen has faded in): the fight
    // pauses under the game's pause popup, titled by BattlePausePopup; the back key again answers the popup as its
    // resume button and the fight goes on.
    [Fact]
    public void BackKeyPausesTheBattleUnderThePausePopupAndResumesIt()
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        BattleScaffold.Engage();
        Assert.True(EngineLoop.RunUntil(() => !SingletonComponent<FaderGui>.Instance.enabled, 90));

        BattleScaffold.Press(KeyCode.Escape, 30);
        Assert.Equal(UIPopupController.PopupName.BATTLE_PAUSE_POPUP, BattleScaffold.CurrentPopup.m_popupName);
        Assert.Equal(SingletonComponent<NBLocalization>.Instance.Get("pause_setting_title"), GameStart.Get<UILabel>(BattleScaffold.CurrentPopup.m_popupObj.GetComponent<BattlePausePopup>(), "m_title").text);
        Assert.Equal(0f, Time.timeScale);

        BattleScaffold.Press(KeyCode.Escape, 10);
        Assert.Null(BattleScaffold.CurrentPopup);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(BattleManager.State.Battle, BattleScaffold.Battle.state);
    }

    // The back key on a battle's results is their leave button: the give-up question comes up; the back key again is
    // its continue and the results are back; its give-up button ends the dungeon on the server and shows the menu's results.
    [Fact]
    public void BackKeyOnTheResultsAsksToGiveUpAndGivingUpEndsTheDungeon()
    {
        Account account = BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_1");
        BattleScaffold.Engage();
        BattleScaffold.Player.Data.MinAttack = BattleScaffold.Player.Data.MaxAttack = 2000f;
        BattleScaffold.SlashUntilOver(40);
        EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.PostBattle, 900);
        BattleCompleteScreen results = BattleScaffold.Results();

        BattleScaffold.Press(KeyCode.Escape, 60);
        GameObject question = results.m_confirmExitPopupGO;
        Assert.False(results.m_continueBtn.activeInHierarchy);
        Assert.Equal("If you give up now, you lose the rewards of this dungeon.", question.transform.FindChild("DESC_TXT").GetComponent<UILabel>().text);
        BattleScaffold.Press(KeyCode.Escape, 60);
        Assert.True(question == null && results.m_continueBtn.activeInHierarchy);
        BattleScaffold.Press(KeyCode.Escape, 60);
        Assert.NotNull(account.Session);
        UICamera.Notify(results.m_confirmExitPopupGO.transform.FindChild("BTN_NO").gameObject, "OnClick", null);

        Assert.True(GameStart.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.currScreen is DungeonCompleteScreen, 900));
        Assert.Null(account.Session);
    }

    // The land dragon boss (the third battle of its dungeon): below three quarters of its health it dives for its
    // underground phase, out of reach (invincible, its body off) while it rakes and snaps, comes up again after the
    // phase's time and can then be slashed down; the battle ends.
    [Fact]
    public void LandDragonDivesComesUpAndIsBeaten()
    {
        LandDragon dragon = EngageTheLandDragon();
        List<string> phases = new List<string>();
        Callback<LandDragonAI.Phase> record = p_phase => phases.Add(p_phase + (dragon.Invincible ? " invincible" : string.Empty));
        Messenger<LandDragonAI.Phase>.AddListener(LandDragonEvent.LAND_DRAGON_PHASE_CHANGE, record);
        BattleScaffold.Player.Data.MinAttack = BattleScaffold.Player.Data.MaxAttack = 600f;

        BattleScaffold.SlashUntilOver(300);
        Messenger<LandDragonAI.Phase>.RemoveListener(LandDragonEvent.LAND_DRAGON_PHASE_CHANGE, record);

        Assert.Equal(new[] { "Calm", "Underground invincible", "Aggressive invincible" }, phases);
        Assert.Equal(0f, dragon.Data.Hp);
        Assert.False(dragon.Invincible);
        Assert.True(EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.PostBattle, 900));
    }

    // The land dragon left to its phases: after its time under ground and its aggressive time it body-slams the
    // player; it is still slamming when the slam lands, and the slam knocks the player out.
    [Fact]
    public void LandDragonBodySlamsWhenItsAggressiveTimeRunsOut()
    {
        LandDragon dragon = EngageTheLandDragon();
        LandDragonAI ai = dragon.GetComponent<LandDragonAI>();
        EngineLoop.RunUntil(() => ai.phase == LandDragonAI.Phase.Calm, 600);
        BattleScaffold.Player.Data.MinAttack = BattleScaffold.Player.Data.MaxAttack = 300f;
        for (int i = 0; i < 60 && ai.phase == LandDragonAI.Phase.Calm; i++)
        {
            BattleScaffold.Press(KeyCode.W, 9);
        }
        dragon.Data.MinAttack = dragon.Data.MaxAttack = 1f;
        bool? slamming = null;
        Callback<MonsterCollisionData> hit = p_collData => { if (p_collData.attack.animationName == LandDragon.SLAM_ATK_ANIM) slamming = dragon.slamming; };
        Messenger<MonsterCollisionData>.AddListener("player_get_hit", hit);
        bool slammed = EngineLoop.RunUntil(() => slamming != null, 3000);
        Messenger<MonsterCollisionData>.RemoveListener("player_get_hit", hit);

        Assert.True(slammed);
        Assert.Equal(LandDragonAI.Phase.BodySlam, ai.phase);
        Assert.True(slamming);
        Assert.Equal(0f, BattleScaffold.Player.Data.Hp);
    }

    // The land dragon boss, the third battle of its dungeon, engaged.
    LandDragon EngageTheLandDragon()
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_3", p_account => p_account.Dungeons["DUNGEON_1_3"] = new DungeonProgress());
        for (int i = 0; i < 2; i++)
        {
            BattleScaffold.WinBattle();
            EngineLoop.RunUntil(() => BattleScaffold.Battle.state == BattleManager.State.Intro, 900);
        }
        Assert.True(BattleScaffold.Engage());
        return Assert.IsType<LandDragon>(BattleScaffold.Monster);
    }

    // The other monster kinds fight to the end through their own classes: the bull dungeon's boss (BullBoss with
    // the trash-boss AI, the bull's battle logic, its intro cut-scene playing its shot over frames before the fight)
    // and the shark dungeon (SharkBoss for every shark); the server then records the dungeon as cleared.
    [Theory]
    [InlineData("DUNGEON_1_2", typeof(BullBoss), CutsceneController.CutsceneType.INTRO_BULL)]
    [InlineData("DUNGEON_2_1", typeof(SharkBoss), CutsceneController.CutsceneType.INTRO_SHARK)]
    public void OtherMonsterKindsFightToTheEnd(string p_dungeon, Type p_boss, CutsceneController.CutsceneType p_intro)
    {
        Account account = BattleScaffold.EnterDungeon(m_folder, p_dungeon, p_account => p_account.Dungeons[p_dungeon] = new DungeonProgress());
        Dictionary<CutsceneController.CutsceneType, int> started = new Dictionary<CutsceneController.CutsceneType, int>();
        List<int> introFrames = new List<int>();
        Callback<CutsceneController.CutsceneType> start = p_type => started[p_type] = Time.frameCount;
        Callback<CutsceneController.CutsceneType> end = p_type => { if (p_type == p_intro) introFrames.Add(Time.frameCount - started[p_type]); };
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_START, start);
        Messenger<CutsceneController.CutsceneType>.AddListener(CutsceneMessage.CUTSCENE_END, end);
        Type boss = null;
        for (int i = 0; i < 3; i++)
        {
            boss = BattleScaffold.Monster.GetType();
            BattleScaffold.WinBattle();
            EngineLoop.RunUntil(() => BattleScaffold.Battle == null || BattleScaffold.Battle.state == BattleManager.State.Intro, 900);
        }
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_START, start);
        Messenger<CutsceneController.CutsceneType>.RemoveListener(CutsceneMessage.CUTSCENE_END, end);

        Assert.Equal(p_boss, boss);
        Assert.True(Assert.Single(introFrames) > 60);
        Assert.True(account.Dungeons[p_dungeon].Cleared);
    }

    // The super attack in a dungeon fight: figure-of-eight slashes fill the gauge; with the player and the monster at rest,
    // the super button's slash lands before any blow of the monster could and hurts it. The hit stuns the monster; the
    // ally's assist cut-scene holds the stun, which then runs out.
    [Fact]
    public void SuperAttackHurtsTheMonsterInADungeonFight()
    {
        BattleScaffold.EnterDungeon(m_folder, "DUNGEON_1_2", p_account =>
        {
            p_account.Dungeons["DUNGEON_1_2"] = new DungeonProgress();
            GameStart.Server.AddAccount("200000002", "device-b", "Bob");
        });
        Assert.True(BattleScaffold.Engage());
        Monster wolf = BattleScaffold.Monster;
        wolf.Data.MaxHp = 100000f;
        wolf.Data.Hp = wolf.Data.MaxHp;
        SuperAttackData gauge = SingletonComponent<SuperAttackSystem>.Instance.superAttackLogic.data;
        for (int i = 0; i < 40 && gauge.momentum < 1f; i++)
        {
            BattleScaffold.Press(i % 2 == 0 ? KeyCode.Q : KeyCode.E, 9);
        }
        Assert.Equal(1f, gauge.momentum);
        Assert.True(EngineLoop.RunUntil(() => BattleScaffold.Player.CurrentState == Player.State.Idle && wolf.CurrentState == Monster.State.Idle, 600));
        float hp = wolf.Data.Hp;

        List<DamageData> hits = BattleScaffold.Record("monster_receive_dmg", () =>
        {
            UICamera.Notify(SingletonComponent<BattleScreenUI>.Instance.m_superButton.gameObject, "OnClick", null);
            EngineLoop.Run(60);
        });

        Assert.Equal(0f, gauge.momentum);
        Assert.True(Assert.Single(hits).finalDamage > 0f);
        Assert.Equal(hp - hits[0].finalDamage, wolf.Data.Hp);

        Assert.True(StunLogic.Instance.IsMonsterStunning());
        UICamera.Notify(SingletonComponent<BattleScreenUI>.Instance.m_assistButton.gameObject, "OnClick", null);
        Assert.True(EngineLoop.RunUntil(() => CutsceneController.Instance.Playing, 60));
        Assert.True(EngineLoop.RunUntil(() => !StunLogic.Instance.IsMonsterStunning(), 600));
    }
}
