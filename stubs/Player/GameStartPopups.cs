// The start's popup prefabs (UI/Prefabs/POPUPS/<PopupName>) that hold a component of their own, the gacha reveal,
// the loading tips and the drag pad: each built as the popup root's Show method and the popup's code read it, in the
// plainest form.
using System;
using System.Collections.Generic;
using UnityEngine;
using PopupName = UIPopupController.PopupName;

public static partial class GameStart
{
    // The popups with a component of their own, by name; every other popup is a plain text popup.
    static Dictionary<PopupName, Func<GameObject>> s_ownPopups = new Dictionary<PopupName, Func<GameObject>>
    {
        { PopupName.INFO_POPUP, InfoPopupPrefab },
        { PopupName.ITEM_WARNING_POPUP, ItemWarningPopupPrefab },
        { PopupName.ITEM_INFO, ItemInfoPopupPrefab },
        { PopupName.SHOP_LIST_POPUP, ShopListPopupPrefab },
        { PopupName.SHOP_STAMINA_POPUP, () => PricePopup(PopupName.SHOP_STAMINA_POPUP, "shop_stamina_description") },
        { PopupName.SHOP_BATTLEPOINT_POPUP, () => PricePopup(PopupName.SHOP_BATTLEPOINT_POPUP, "shop_battlepoint_description") },
        { PopupName.FUSION_LEVELUP, FusionLevelupPrefab },
        { PopupName.EVOLVE_LEVELUP, EvolveLevelupPrefab },
        { PopupName.ADD_FRIEND_POPUP, AddFriendPopupPrefab },
        { PopupName.PROMOTION_POPUP, PromotionPopupPrefab },
        { PopupName.DAILY_BONUS_POPUP, DailyBonusPopupPrefab },
        { PopupName.DEATHRETRY_SNS_POPUP, DeathRetrySnsPopupPrefab },
        { PopupName.ACHIEVEMENT_CLAIM_POPUP, AchievementClaimPopupPrefab },
        { PopupName.WEAPON_CHECK_POPUP, WeaponCheckPopupPrefab },
        { PopupName.FRIEND_SELECT_POPUP, FriendSelectPopupPrefab },
        { PopupName.LEADERBOARD_RESULT_POPUP, LeaderboardResultPopupPrefab },
        { PopupName.EVENT_DIFFICULTY_POPUP, EventDifficultyPopupPrefab },
        { PopupName.ANNOUNCEMENT_ITEM_POPUP, AnnouncementItemPopupPrefab },
        { PopupName.PLAYER_PROFILE_POPUP, PlayerProfilePopupPrefab },
        { PopupName.PROMO_CODE_POPUP, PromoCodePopupPrefab },
        { PopupName.PROMO_CLAIM_POPUP, PromoClaimPopupPrefab },
        { PopupName.HOLY_DIAMOND_POPUP, HolyDiamondsPopupPrefab },
        { PopupName.COLLECTION_VIEWER_POPUP, CollectionViewerPopupPrefab },
        { PopupName.BATTLE_HELP_POPUP, BattleHelpPopupPrefab },
    };

    // The yes/no question popup: InfoPopup shows its close button (OK) only when the question has a close answer.
    static GameObject InfoPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.INFO_POPUP, typeof(InfoPopup));
        Set(go.GetComponent<InfoPopup>(), "m_closeButton", go.transform.FindChild("BTN_OK").GetComponent<UIButton>());
        Set(go.GetComponent<InfoPopup>(), "m_yesButton", go.transform.FindChild("BTN_YES").GetComponent<UIButton>());
        Set(go.GetComponent<InfoPopup>(), "m_noButton", go.transform.FindChild("BTN_NO").GetComponent<UIButton>());
        return go;
    }

    // The warning before rare or equipped items are used: the header and footer texts, yes and no, and one message
    // per ItemWarningPopup.MessageType (the rare ones with the item's tier stars).
    static GameObject ItemWarningPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.ITEM_WARNING_POPUP, typeof(ItemWarningPopup));
        ItemWarningPopup popup = go.GetComponent<ItemWarningPopup>();
        popup.m_labelHeader = go.transform.FindChild("HEADER_TXT").GetComponent<NBUILocalize>();
        popup.m_labelFooter = go.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>();
        popup.m_buttonYes = go.transform.FindChild("BTN_YES").GetComponent<UIButton>();
        popup.m_buttonNo = go.transform.FindChild("BTN_NO").GetComponent<UIButton>();
        string[] keys = { "item_warning_equipped", "item_warning_tier3up", "item_warning_both" };
        for (int i = 0; i < popup.m_messages.Length; i++)
        {
            popup.m_messages[i] = Child(go, ((ItemWarningPopup.MessageType)i).ToString());
            Child(popup.m_messages[i], "Label", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>().key = keys[i];
            if (i != (int)ItemWarningPopup.MessageType.Equipped)
            {
                GameObject tiers = Child(popup.m_messages[i], "Tiers", typeof(TiersStars));
                tiers.GetComponent<TiersStars>().m_stars = Stars(tiers);
            }
        }
        return go;
    }

    // An item's stats: the info box on the popup's root and its close button.
    static GameObject ItemInfoPopupPrefab()
    {
        GameObject go = Prefab(PopupName.ITEM_INFO.ToString(), typeof(ItemInfo));
        ItemInfoOn(go);
        Message(Child(go, "BTN_OK", typeof(UIButton), typeof(BoxCollider)).transform, null, "OnClose");
        return go;
    }

    // The diamond shop: a text popup (no closes it) with a draggable row of shop cells, each telling the popup root of its tap.
    static GameObject ShopListPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.SHOP_LIST_POPUP, typeof(ShopListPopup));
        GameObject scroll = Child(go, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel));
        go.GetComponent<ShopListPopup>().m_scrollPanel = scroll.GetComponent<UIDraggablePanel>();
        ShopGrid grid = Child(scroll, "Grid", typeof(ShopGrid)).GetComponent<ShopGrid>();
        grid.maxRow = 1;
        GameObject cell = Prefab("ShopCell", typeof(ShopCell), typeof(UIButtonMessage), typeof(BoxCollider));
        Fields(cell.GetComponent<ShopCell>(), "m_label", "m_labelPrice", "m_labelDiamonds", "m_uiSprite");
        grid.cellPrefab = Asset<ShopCell>(cell);
        return go;
    }

    // A shop question whose text (the prefab's DESC_TXT key) takes the price as {0}.
    static GameObject PricePopup(PopupName p_name, string p_key)
    {
        GameObject go = TextPopup(p_name);
        go.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().key = p_key;
        return go;
    }

    // The fusion result: the effect (for the six materials a fusion takes at most), the success mark, the item's info box (tapped once shown), its xp bar, and the
    // close button.
    static GameObject FusionLevelupPrefab()
    {
        GameObject go = Prefab(PopupName.FUSION_LEVELUP.ToString(), typeof(FusionLevelup));
        FusionLevelup levelup = go.GetComponent<FusionLevelup>();
        levelup.m_fxPrefab = FusionFx(6);
        levelup.m_itemInfo = ItemInfoOn(Child(go, "ItemInfo", typeof(BoxCollider), typeof(ItemInfo)));
        Fields(levelup, "m_spriteSuccess", "m_labelXp", "m_sliderXp", "m_labelXpPercent", "m_groupXp", "m_spriteXpFlash");
        Message(Child(go, "BTN_OK", typeof(UIButton), typeof(BoxCollider)).transform, null, "OnClose");
        return go;
    }

    // The evolve result: the success mark, the item's info box, the close button, and one effect per material count.
    static GameObject EvolveLevelupPrefab()
    {
        GameObject go = Prefab(PopupName.EVOLVE_LEVELUP.ToString(), typeof(EvolveLevelup));
        EvolveLevelup levelup = go.GetComponent<EvolveLevelup>();
        Fields(levelup, "m_spriteSuccess");
        levelup.m_itemInfo = ItemInfoOn(Child(go, "ItemInfo", typeof(ItemInfo)));
        Message(Child(go, "BTN_OK", typeof(UIButton), typeof(BoxCollider)).transform, null, "OnClose");
        for (int i = 0; i < levelup.m_fxPrefabs.Length; i++)
        {
            levelup.m_fxPrefabs[i] = FusionFx(i + 1);
        }
        return go;
    }

    // The fusion effect for p_materials materials: its clip, the base item's sprite, frame and stars, and each
    // material's sprite, frame and item (its stars and the path it flies along).
    static FusionFX FusionFx(int p_materials)
    {
        GameObject go = Prefab("FusionFX" + p_materials, typeof(FusionFX), typeof(Animation));
        AnimationClip clip = new AnimationClip();
        go.GetComponent<Animation>().AddClip(clip, "Anim_Fusion");
        go.GetComponent<Animation>().clip = clip;
        FusionFX effect = go.GetComponent<FusionFX>();
        Fields(effect, "baseSprite", "baseFrame", "baseItem");
        effect.baseItem.tierStars = Stars(effect.baseItem.gameObject);
        effect.items = new FusionMaterialItem[p_materials];
        for (int i = 0; i < p_materials; i++)
        {
            effect.otherSprites[i] = Child(go, "Material" + i, typeof(UISprite)).GetComponent<UISprite>();
            effect.otherFrames[i] = Child(go, "Frame" + i, typeof(UISprite)).GetComponent<UISprite>();
            effect.items[i] = Child(go, "Item" + i, typeof(iTweenPath), typeof(FusionMaterialItem)).GetComponent<FusionMaterialItem>();
            effect.items[i].tierStars = Stars(effect.items[i].gameObject);
        }
        return Asset<FusionFX>(go);
    }

    // The add-friend popup: the player's own id, the id field (typed into its input), the answer, and the add and back
    // buttons, which the panel answers itself.
    static GameObject AddFriendPopupPrefab()
    {
        GameObject go = Prefab(PopupName.ADD_FRIEND_POPUP.ToString(), typeof(AddFriendPanel));
        AddFriendPanel panel = go.GetComponent<AddFriendPanel>();
        Fields(panel, "m_headerLabel", "m_inputID", "m_infoLabel");
        panel.m_inputID.gameObject.AddComponent<UIInput>().label = panel.m_inputID;
        Button(go, "BTN_ADD", go, "OnAddFriend");
        Button(go, "BTN_BACK", go, "OnBack");
        return go;
    }

    // The promotion banners: a draggable row of banners (background, set icon, title, text and action button), the page
    // dot template, and the close button (OK) with its anchor.
    static GameObject PromotionPopupPrefab()
    {
        GameObject go = Prefab(PopupName.PROMOTION_POPUP.ToString(), typeof(PromotionPopup));
        PromotionPopup popup = go.GetComponent<PromotionPopup>();
        popup.m_grid = Pages<PromotionPopupGrid>(go, popup);
        popup.m_grid.maxRow = 1;
        GameObject cell = Prefab("PromotionWindow", typeof(PromotionWindow), typeof(BoxCollider));
        PromotionWindow window = cell.GetComponent<PromotionWindow>();
        Fields(window, "Background", "ItemSetIcon", "ItemSetTitle", "ItemSetDesc", "ActionBtn");
        Fields(window.ActionBtn.gameObject.AddComponent<PromotionActionBtn>(), "m_btnBackground", "m_btnIcon", "m_btnTextLabel");
        popup.m_grid.cellPrefab = Asset<PromotionWindow>(cell);
        return go;
    }

    // The daily bonus: five days (reward icon, amount, stamp, day, frame) and the close button, which the popup answers
    // itself by claiming the day's bonus.
    static GameObject DailyBonusPopupPrefab()
    {
        GameObject go = Prefab(PopupName.DAILY_BONUS_POPUP.ToString(), typeof(DailyBonusPopupNew));
        DailyBonusPopupNew popup = go.GetComponent<DailyBonusPopupNew>();
        UISprite[] rewards = new UISprite[5], stamps = new UISprite[5], frames = new UISprite[5];
        NBUILocalize[] amounts = new NBUILocalize[5];
        UILabel[] days = new UILabel[5];
        for (int i = 0; i < rewards.Length; i++)
        {
            rewards[i] = Child(go, "Reward" + i, typeof(UISprite)).GetComponent<UISprite>();
            amounts[i] = Child(go, "Amount" + i, typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>();
            stamps[i] = Child(go, "Stamp" + i, typeof(UISprite)).GetComponent<UISprite>();
            days[i] = Label(go, "Day" + i);
            frames[i] = Child(go, "Frame" + i, typeof(UISprite)).GetComponent<UISprite>();
        }
        Set(popup, "m_rewardSprites", rewards);
        Set(popup, "m_rewardAmountTexts", amounts);
        Set(popup, "m_stampSprites", stamps);
        Set(popup, "m_dayTexts", days);
        Set(popup, "m_backgroundFrames", frames);
        Message(Child(go, "BTN_CLOSE", typeof(UIButton), typeof(BoxCollider)).transform, go, "OnClose");
        return go;
    }

    // The free retry through a friend invite: its text, the Facebook button (yes: invite) and the back button (back to
    // the retry popup); the other networks' buttons, which DeathRetrySNSPopup hides.
    static GameObject DeathRetrySnsPopupPrefab()
    {
        GameObject go = Prefab(PopupName.DEATHRETRY_SNS_POPUP.ToString(), typeof(DeathRetrySNSPopup));
        DeathRetrySNSPopup popup = go.GetComponent<DeathRetrySNSPopup>();
        Child(go, "DESC_TXT", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>().key = "death_retry_sns_desc";
        popup.fbButton = Button(go, "BTN_FACEBOOK", null, "OnYes");
        Child(popup.fbButton, "Label", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>().key = "death_retry_sns_facebook";
        Child(Button(go, "BTN_BACK", null, "OnGoBack"), "Label", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>().key = "common_back";
        popup.weiboButton = Child(go, "BTN_WEIBO");
        popup.renrenButton = Child(go, "BTN_RENREN");
        popup.twitterButton = Child(go, "BTN_TWITTER");
        return go;
    }

    // The achievement reward: two reward slots (item cell and amount), the currency icons and their places, and the
    // close button.
    static GameObject AchievementClaimPopupPrefab()
    {
        GameObject go = Prefab(PopupName.ACHIEVEMENT_CLAIM_POPUP.ToString(), typeof(AchievementClaimPopup));
        AchievementClaimPopup popup = go.GetComponent<AchievementClaimPopup>();
        Fields(popup, "igcIcon", "pgcIcon", "xpIcon", "IconPos_1", "IconPos_2");
        Set(popup, "invCells", new InventoryCell[] { CellParts(Child(go, "Cell0", typeof(BoxCollider), typeof(InventoryCell))),
            CellParts(Child(go, "Cell1", typeof(BoxCollider), typeof(InventoryCell))) });
        Set(popup, "amountTexts", new UILabel[] { Label(go, "Amount0"), Label(go, "Amount1") });
        Message(Child(go, "BTN_OK", typeof(UIButton), typeof(BoxCollider)).transform, null, "OnClose");
        return go;
    }

    // The weapon check before a dungeon: the dungeon's and the weapon's name, element and level, the weapon's cell and
    // stars; yes enhances the weapon first, no goes to the treasure, OK goes on to the dungeon.
    static GameObject WeaponCheckPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.WEAPON_CHECK_POPUP, typeof(WeaponCheckPopup));
        WeaponCheckPopup popup = go.GetComponent<WeaponCheckPopup>();
        Fields(popup, "m_weaponCell", "m_dungeonName", "m_dungeonElement", "m_dungeonLevel", "m_weaponName", "m_weaponElement", "m_weaponLevel", "m_tiersStars");
        CellParts(Get<InventoryCell>(popup, "m_weaponCell").gameObject);
        Get<TiersStars>(popup, "m_tiersStars").m_stars = Stars(Get<TiersStars>(popup, "m_tiersStars").gameObject);
        go.transform.FindChild("DESC_TXT").GetComponent<NBUILocalize>().key = "weaponcheck_desc";
        go.transform.FindChild("BTN_YES/Label").GetComponent<NBUILocalize>().key = "weaponcheck_enhance";
        go.transform.FindChild("BTN_NO/Label").GetComponent<NBUILocalize>().key = "weaponcheck_gacha";
        go.transform.FindChild("BTN_OK/Label").GetComponent<NBUILocalize>().key = "weaponcheck_continue";
        return go;
    }

    // The ally's confirmation before a dungeon: the ally's name and picture, its weapon's cell, name and assist skill;
    // yes enters the dungeon with it, no picks again.
    static GameObject FriendSelectPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.FRIEND_SELECT_POPUP, typeof(FriendSelectPopup));
        FriendSelectPopup popup = go.GetComponent<FriendSelectPopup>();
        Fields(popup, "m_weaponCell", "m_weaponName", "m_weaponSkillSprite", "m_weaponSkillName", "m_weaponSkillDesc", "m_popupDescription", "m_friendPic",
            "m_friendName", "m_noSkillLabel");
        CellParts(Get<InventoryCell>(popup, "m_weaponCell").gameObject);
        return go;
    }

    // Last week's leaderboard: its title, the first three players' and the player's rank, name, title and score, and the reward.
    static GameObject LeaderboardResultPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.LEADERBOARD_RESULT_POPUP, typeof(LeaderboardResultPopup));
        go.transform.FindChild("HEADER_TXT").GetComponent<NBUILocalize>().key = "leaderboard_result_header";
        LeaderboardResultPopup popup = go.GetComponent<LeaderboardResultPopup>();
        LeaderboardResultSinglePlayer[] top = new LeaderboardResultSinglePlayer[3];
        for (int i = 0; i < top.Length; i++)
        {
            top[i] = Child(go, "Top" + (i + 1), typeof(LeaderboardResultSinglePlayer)).GetComponent<LeaderboardResultSinglePlayer>();
            Fill(top[i], 0);
        }
        Set(popup, "m_top3Players", top);
        Fill(popup, 1);
        return go;
    }

    // The event difficulty: the text popup with its easy, normal and hard buttons (answered by the popup) and their texts.
    static GameObject EventDifficultyPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.EVENT_DIFFICULTY_POPUP, typeof(EventDifficultySelectionPopup));
        EventDifficultySelectionPopup popup = go.GetComponent<EventDifficultySelectionPopup>();
        Set(popup, "m_buttonMessages", new UIButtonMessage[] { Button(go, "BTN_EASY", null, "OnEasyClick").GetComponent<UIButtonMessage>(),
            Button(go, "BTN_NORMAL", null, "OnNormalClick").GetComponent<UIButtonMessage>(), Button(go, "BTN_HARD", null, "OnHardClick").GetComponent<UIButtonMessage>() });
        Set(popup, "m_easy_btn_desc", Label(go, "EASY_TXT"));
        Set(popup, "m_normal_btn_desc", Label(go, "NORMAL_TXT"));
        Set(popup, "m_hard_btn_desc", Label(go, "HARD_TXT"));
        return go;
    }

    // An announcement: title, picture, text panels, the claim (or hunt) button with its text and sprite, and the close
    // button; the popup sets both buttons' messages.
    static GameObject AnnouncementItemPopupPrefab()
    {
        GameObject go = Prefab(PopupName.ANNOUNCEMENT_ITEM_POPUP.ToString(), typeof(AnnouncementItemPopup));
        AnnouncementItemPopup popup = go.GetComponent<AnnouncementItemPopup>();
        Fields(popup, "m_title", "m_itemIcon", "m_buttonText", "m_huntOrClaimBtn", "m_huntOrClaimSprite", "m_closeBtnMsg", "_DescPanelTex", "_descTex",
            "_DescPanelPic", "_descPic", "_backGndTitle");
        Set(popup, "m_huntOrClaimBtnMsg", Get<UIButton>(popup, "m_huntOrClaimBtn").gameObject.AddComponent<UIButtonMessage>());
        Get<UIButtonMessage>(popup, "m_closeBtnMsg").gameObject.AddComponent<BoxCollider>();
        return go;
    }

    // The player's profile: the close button, the picture, status and loading mark, and the Facebook group (signed in:
    // the player's name; not signed in: the connect button); the Weibo group, which the popup hides.
    static GameObject PlayerProfilePopupPrefab()
    {
        GameObject go = Prefab(PopupName.PLAYER_PROFILE_POPUP.ToString(), typeof(PlayerProfilePopup));
        PlayerProfilePopup popup = go.GetComponent<PlayerProfilePopup>();
        Fields(popup, "m_closeButton", "m_profilePictureTexture", "m_statusLabel", "m_loading");
        Message(popup.m_closeButton, go);
        Child(go, "Player_Weibo");
        GameObject facebook = Child(go, "Player_Facebook");
        Label(Child(facebook, "Connected"), "Label (player_name)");
        Message(Child(Child(facebook, "Not Connected"), "Connect", typeof(UIButton), typeof(BoxCollider)).transform, go);
        return go;
    }

    // The promo codes: the close button and a list of code cells (name, reward item's cell and name, dates, text, code
    // field and send button).
    static GameObject PromoCodePopupPrefab()
    {
        GameObject go = Prefab(PopupName.PROMO_CODE_POPUP.ToString(), typeof(PromoCodePopup));
        PromoCodePopup popup = go.GetComponent<PromoCodePopup>();
        Fields(popup, "m_closeButton");
        Message(Get<UIButton>(popup, "m_closeButton"), go);
        PromoCodeGrid grid = Child(Child(go, "ScrollView", typeof(UIPanel), typeof(UIDraggablePanel)), "Grid", typeof(PromoCodeGrid)).GetComponent<PromoCodeGrid>();
        grid.maxCol = 1;
        Set(popup, "m_grid", grid);
        GameObject cell = Prefab("PromoCodeCell", typeof(PromoCodeCell));
        PromoCodeCell code = cell.GetComponent<PromoCodeCell>();
        Fields(code, "m_headerLabel", "m_itemNameLabel", "m_validDateLabel", "m_infoLabel", "m_codeInput", "m_sendButton", "m_inventoryCellSlot");
        code.m_inventoryCellPrefab = InventoryCellPrefab();
        code.m_codeInput.label = Label(code.m_codeInput.gameObject, "Label");
        Message(code.m_sendButton, cell);
        grid.cellPrefab = Asset<PromoCodeCell>(cell);
        return go;
    }

    // A reward claimed: the item's cell (made at its place), its name, the pet's sprites, and the OK (yes) button.
    static GameObject PromoClaimPopupPrefab()
    {
        GameObject go = Prefab(PopupName.PROMO_CLAIM_POPUP.ToString(), typeof(PromoClaimPopup));
        PromoClaimPopup popup = go.GetComponent<PromoClaimPopup>();
        Fields(popup, "m_itemTransform", "m_rewardSprite", "m_backgroundRewardSprite", "m_blackSprite");
        popup.m_inventoryCellPrefab = InventoryCellPrefab();
        popup.m_itemName = Child(go, "ItemName", typeof(UILabel), typeof(NBUILocalize)).GetComponent<UILabel>();
        Child(Button(go, "BTN_YES", null, "OnYes"), "Label", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>().key = "common_ok";
        return go;
    }

    // The holy diamonds' reward or warning: header, text, amount and balance; OK (a reward's), back and the treasure
    // button (a warning's), which the popup answers itself.
    static GameObject HolyDiamondsPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.HOLY_DIAMOND_POPUP, typeof(HolyDiamondsPopup));
        HolyDiamondsPopup popup = go.GetComponent<HolyDiamondsPopup>();
        Set(popup, "m_headerLabel", go.transform.FindChild("HEADER_TXT").GetComponent<NBUILocalize>());
        Set(popup, "m_infoLabel", go.transform.FindChild("DESC_TXT").GetComponent<UILabel>());
        Fields(popup, "m_diamondsLabel", "m_currentDiamondsLabel");
        string[] buttons = { "m_okButton", "BTN_OK", "m_backButton", "BTN_NO", "m_treasureButton", "BTN_YES" };
        for (int i = 0; i < buttons.Length; i += 2)
        {
            UIButton button = go.transform.FindChild(buttons[i + 1]).GetComponent<UIButton>();
            Message(button, go);
            Set(popup, buttons[i], button);
        }
        return go;
    }

    // The friends' hunts with the player as their ally since the last start: the social points gained and the number
    // of friends, and OK.
    static GameObject BattleHelpPopupPrefab()
    {
        GameObject go = TextPopup(PopupName.BATTLE_HELP_POPUP, typeof(BattleHelpPopup));
        Fields(go.GetComponent<BattleHelpPopup>(), "m_socialPointsDesc", "m_userNumDesc");
        return go;
    }

    // The premium chest's collection: a draggable row of collection cells (picture, element, stats and name), the page
    // dot template, and the close button (OK) with its anchor.
    static GameObject CollectionViewerPopupPrefab()
    {
        GameObject go = Prefab(PopupName.COLLECTION_VIEWER_POPUP.ToString(), typeof(CollectionViewerPopup));
        CollectionViewerPopup popup = go.GetComponent<CollectionViewerPopup>();
        popup.m_grid = Pages<CollectionViewerGrid>(go, popup);
        popup.m_grid.maxRow = 1;
        GameObject cell = Prefab("CollectionViewerCell", typeof(CollectionViewerCell));
        Fields(cell.GetComponent<CollectionViewerCell>(), "Background", "Foreground", "ElementIcon", "HealthLabel", "ArmorLabel", "AttackLabel", "CriticalLabel");
        Set(cell.GetComponent<CollectionViewerCell>(), "SetName", Child(cell, "SetName", typeof(UILabel), typeof(NBUILocalize)).GetComponent<NBUILocalize>());
        popup.m_grid.cellPrefab = Asset<CollectionViewerCell>(cell);
        return go;
    }

    // A popup's row of pages: the draggable row and its grid, the page dot template, and the close button (OK) with its
    // anchor.
    static T Pages<T>(GameObject p_popup, Component p_component) where T : Component
    {
        Fields(p_component, "m_scrollView", "m_pageDotTemplate");
        GameObject scrollView = Get<UIDraggablePanel>(p_component, "m_scrollView").gameObject;
        scrollView.AddComponent<UIPanel>();
        GameObject close = Child(p_popup, "BTN_OK", typeof(UIAnchor), typeof(UIButton), typeof(BoxCollider));
        Message(close.transform, null, "OnClose");
        Set(p_component, "m_closeBtnUiAnchor", close.GetComponent<UIAnchor>());
        return Child(scrollView, "Grid", typeof(T)).GetComponent<T>();
    }

    // Completes an inventory cell a popup holds: its sprites, labels, tier stars and checkbox.
    static InventoryCell CellParts(GameObject p_cell)
    {
        InventoryCell cell = p_cell.GetComponent<InventoryCell>();
        Fill(cell, 0);
        cell.m_tiersStars = Stars(p_cell);
        Set(cell.m_checkbox, "m_checked", false);
        return cell;
    }

    // The loading tips (UI/Prefabs/POPUPS/LOADING/<PREFAB_NAME of the Tips table>): the header and text labels the tip's keys
    // go to; and the drag pad the lists put under their panels, which drags the panel's scroll view.
    static void AddLoadingTipAndDragPadPrefabs()
    {
        foreach (string name in new string[] { "LoadingTip_Generic", "LoadingTip_Gacha", "LoadingTip_Monster" })
        {
            GameObject tip = Prefab(name);
            Child(tip, "LabelTipsHeader", typeof(UILabel), typeof(NBUILocalize));
            Child(tip, "LabelTipsDescription", typeof(UILabel), typeof(NBUILocalize));
            EngineLoop.AddPrefab("UI/Prefabs/POPUPS/LOADING/" + name, tip);
        }
        EngineLoop.AddPrefab("UI/Prefabs/Generic/DragPad", Prefab("DragPad", typeof(BoxCollider), typeof(UIDragPanelContents)));
    }

    // The gacha reveal (GLOBAL.GACHA_RESULT_ANIM_PATH): GachaResult's sprites and scrolling background, the places the
    // item's model turns at (one per part), the item's info box (a tap on it goes on; the chest panel takes its
    // message), the build-up and burst particles, one effect per element, and the reveal clip, which shows the
    // element's effect.
    static void AddGachaResultPrefab()
    {
        GameObject go = Prefab("Gacha_Result_Anim_premium", typeof(Animation), typeof(GachaResult));
        GachaResult result = go.GetComponent<GachaResult>();
        result.m_itemInfo = ItemInfoOn(Child(go, "ItemInfo", typeof(BoxCollider), typeof(UIButtonMessage), typeof(ItemInfo)));
        result.m_itemInfo.GetComponent<UIButtonMessage>().functionName = "OnClose";
        result.m_3DModelRotationCenter = Child(go, "RotationCenter").transform;
        for (Equipment.Part part = 0; part < Equipment.Part.Max; part++)
        {
            Child(result.m_3DModelRotationCenter.gameObject, part.ToString());
        }
        result.m_uvAnimBackground = Child(go, "UvAnimBackground", typeof(MeshRenderer), typeof(AnimatedUVs)).GetComponent<AnimatedUVs>();
        result.m_uvAnimBackground.renderer.sharedMaterial = new Material((Shader)null);
        result.m_particles = new GameObject[] { Child(go, "BuildUp"), Child(go, "Burst") };
        for (int i = 0; i < result.m_elements.Length; i++)
        {
            result.m_elements[i] = Child(go, ((Element.Type)i).ToString());
        }
        Fill(result, 0);
        AnimationClip clip = new AnimationClip();
        clip.AddEvent(new AnimationEvent { functionName = "OnShowParticles", time = 1f });
        go.GetComponent<Animation>().AddClip(clip, "Anim_Reveal");
        go.GetComponent<Animation>().clip = clip;
        EngineLoop.AddPrefab(GLOBAL.GACHA_RESULT_ANIM_PATH, go);
    }
}
