/*
 * Covers the home screen's announcements, the daily bonus and promotion popups shown at start, and
 * promo codes entered from the options screen. Each test starts from MenuScaffold.Boot, whose
 * optional callback edits the server's Account before the game comes up; the tests that expect
 * popups at start pass true as the third argument. Clicks go straight through UICamera.Notify with
 * "OnClick" on the widget's GameObject. Results are checked both on the Account and on the
 * client's user data reached through Data.
 */
using System;
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;

public class DailyTests : GameTest
{
    /// <summary>
    /// UTC date in yyyy-MM-dd, the form in which the tests set and compare DailyClaimDate.
    /// </summary>
    static string Today { get { return DateTime.UtcNow.ToString("yyyy-MM-dd"); } }

    static PlayerData Data { get { return SingletonComponent<PlayerDataManager>.Instance.GetPlayerData(); } }

    #region Announcements
    // The home panel's announcement button (its badge counts the unread ones).
    static AnnouncementGrid OpenAnnouncements(int p_unread)
    {
        // Casts the current panel to HomePanel, so it must be called while Home is shown, and
        // checks the unread badge before clicking.
        UIButton button = ((HomePanel)MainMenu.Instance.currScreen.currentPanel).m_announcementButton;
        Assert.Equal(p_unread.ToString(), button.GetComponentInChildren<UIBadge>().m_label.text);
        UICamera.Notify(button.gameObject, "OnClick", null);
        AnnouncementGrid grid = MainMenu.Instance.m_AnnouncementPanel.grid;
        // Waits up to 30 frames for the grid's cells without asserting it, so an empty grid only
        // fails in the caller's checks.
        GameStart.RunUntil(() => grid.cells.Count > 0, 30);
        return grid;
    }

    static void View(AnnouncementCell p_cell)
    {
        // Clicks the cell's private view-or-claim button and waits through Shown for the
        // announcement popup.
        UICamera.Notify(GameStart.Get<UIButtonMessage>(p_cell, "m_viewOrClaimBtnMsg").gameObject, "OnClick", null);
        MenuScaffold.Shown(UIPopupController.PopupName.ANNOUNCEMENT_ITEM_POPUP);
    }

    [Fact]
    public void AnnouncementsAreListedTheirAttachmentsClaimedAndOneRemoved()
    {
        Account player = MenuScaffold.Boot(m_folder);
        // Both currencies are read before the claim, so the check after it is relative to them.
        int coins = player.Character.InGame, diamonds = player.Character.Premium;

        AnnouncementGrid grid = OpenAnnouncements(2);
        Assert.Equal(new string[] { "Welcome", "News" }, grid.cells.Select(c => GameStart.Get<UILabel>(c, "m_title").text));
        Assert.Equal("2 messages", GameStart.Get<UILabel>(MainMenu.Instance.m_AnnouncementPanel, "m_numOfMsg").text);
        Assert.True(GameStart.Get<UISprite>(grid.cells[0], "m_new").enabled);

        View(grid.cells[0]);
        AnnouncementItemPopup popup = UIPopupController.Instance.currentPopup.m_popupObj.GetComponent<AnnouncementItemPopup>();
        // An unclaimed announcement offers the achievement_claim key, and viewing it clears the
        // cell's new mark.
        Assert.Equal("achievement_claim", GameStart.Get<NBUILocalize>(popup, "m_buttonText").Key);
        Assert.False(GameStart.Get<UISprite>(grid.cells[0], "m_new").enabled);
        UICamera.Notify(GameStart.Get<UIButton>(popup, "m_huntOrClaimBtn").gameObject, "OnClick", null);
        // Claiming announcement 1 gives 500 coins and 10 diamonds, which must appear both on the
        // server and in the client's user data.
        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == "You received:\n500 [G] \n10 [D] ", 100));
        Assert.Equal(new int[] { coins + 500, diamonds + 10 }, new int[] { player.Character.InGame, player.Character.Premium });
        Assert.Equal(new int[] { coins + 500, diamonds + 10 }, new int[] { Data.m_userData.inGameCurrency, Data.m_userData.premiumCurrency });
        Assert.Contains(1, player.AnnouncementsClaimed);
        MenuScaffold.Press("BTN_OK");

        // Deleting the second cell, News, asks for confirmation; after YES the server records id 2
        // as removed and one message is left.
        UICamera.Notify(GameStart.Get<UIButtonMessage>(grid.cells[1], "m_deleteBtnMsg").gameObject, "OnClick", null);
        MenuScaffold.Press("BTN_YES");
        GameStart.RunUntil(() => player.AnnouncementsRemoved.Count > 0, 100);
        Assert.Equal(new int[] { 2 }, player.AnnouncementsRemoved);
        Assert.Equal("Welcome", GameStart.Get<UILabel>(grid.cells.Single(), "m_title").text);
        Assert.Equal("1 messages", GameStart.Get<UILabel>(MainMenu.Instance.m_AnnouncementPanel, "m_numOfMsg").text);
    }

    [Fact]
    public void AClaimedAnnouncementStaysClaimedAndARemovedOneGoneAtTheNextStart()
    {
        // With 1 already claimed and 2 removed before boot, only Welcome is listed, its button
        // shows achievement_claimed and is disabled, and the coins stay as they were.
        Account player = MenuScaffold.Boot(m_folder, a =>
        {
            a.AnnouncementsClaimed.Add(1);
            a.AnnouncementsRemoved.Add(2);
        });
        int coins = player.Character.InGame;

        AnnouncementGrid grid = OpenAnnouncements(1);
        Assert.Equal("Welcome", GameStart.Get<UILabel>(grid.cells.Single(), "m_title").text);
        View(grid.cells[0]);
        AnnouncementItemPopup popup = UIPopupController.Instance.currentPopup.m_popupObj.GetComponent<AnnouncementItemPopup>();
        Assert.Equal("achievement_claimed", GameStart.Get<NBUILocalize>(popup, "m_buttonText").Key);
        Assert.False(GameStart.Get<UIButton>(popup, "m_huntOrClaimBtn").isEnabled);
        Assert.Equal(coins, player.Character.InGame);
    }
    #endregion

    #region Daily bonus and promotions
    static void CloseBonusPopup()
    {
        // Clicks the popup's BTN_CLOSE child; in these tests closing the bonus popup is what
        // claims the day's bonus.
        UICamera.Notify(UIPopupController.Instance.currentPopup.m_popupObj.transform.FindChild("BTN_CLOSE").gameObject, "OnClick", null);
    }

    [Fact]
    public void TheDaysBonusIsShownOnTheFirstStartOfTheDayAndClaimed()
    {
        Account player = MenuScaffold.Boot(m_folder, a =>
        {
            // A last-shown time and last login of yesterday with DailyDay 1 make this a new day:
            // the first stamp is on and the second reward, 400 coins, is the one claimed.
            PlayerPrefs.SetString("Ms:LastShowDailyBonusTime", DateTime.UtcNow.AddDays(-1).ToString());
            a.DailyDay = 1;
            a.LastLoginDate = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");
        }, true);
        int coins = player.Character.InGame;

        DailyBonusPopupNew popup = MenuScaffold.Shown(UIPopupController.PopupName.DAILY_BONUS_POPUP).GetComponent<DailyBonusPopupNew>();
        UISprite[] stamps = GameStart.Get<UISprite[]>(popup, "m_stampSprites");
        Assert.Equal(new string[] { "Bonus_gold01", "Bonus_gold01", "Bonus_feather", "Bonus_gold02", "Bonus_diamond" }, GameStart.Get<UISprite[]>(popup, "m_rewardSprites").Select(s => s.spriteName));
        Assert.Equal("[G]400", GameStart.Get<NBUILocalize[]>(popup, "m_rewardAmountTexts")[1].Key);
        Assert.Equal(new bool[] { true, false, false, false, false }, stamps.Select(s => s.enabled));

        CloseBonusPopup();
        // Closing stamps the second day, then the popup leaves and the server records today's
        // claim date with the 400 coins added.
        Assert.True(GameStart.RunUntil(() => stamps[1].enabled, 100));
        Assert.True(GameStart.RunUntil(() => UIPopupController.Instance.currentPopup == null || UIPopupController.Instance.currentPopup.m_popupName != UIPopupController.PopupName.DAILY_BONUS_POPUP, 200));
        Assert.Equal(Today, player.DailyClaimDate);
        Assert.Equal(coins + 400, player.Character.InGame);
        Assert.Equal(coins + 400, Data.m_userData.inGameCurrency);
    }

    [Fact]
    public void TheBonusIsNotShownAgainTheSameDayAndASecondClaimIsRefused()
    {
        // Having claimed today means no bonus is due, no bonuses are loaded and no popup is
        // stacked at start.
        Account player = MenuScaffold.Boot(m_folder, a => a.DailyClaimDate = Today);
        int coins = player.Character.InGame;
        Assert.False(SingletonComponent<DailyManager>.Instance.NeedToShowDailyBonus);
        Assert.Empty(SingletonComponent<DailyManager>.Instance.DailyBonuses);
        Assert.Empty(MenuScaffold.Stack());

        // Showing the popup by hand and closing it sends a claim anyway, which the server refuses
        // with error 400 and no coins change.
        UIPopupController.Instance.ShowDailyBonus();
        MenuScaffold.Shown(UIPopupController.PopupName.DAILY_BONUS_POPUP);
        CloseBonusPopup();

        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == "[Error:400] The daily bonus could not be claimed.", 100));
        Assert.Equal(coins, player.Character.InGame);
        Assert.Equal(coins, Data.m_userData.inGameCurrency);
    }

    [Fact]
    public void TheDaysPromotionIsShownAsABanner()
    {
        MenuScaffold.Boot(m_folder, null, true);

        PromotionPopup shown = MenuScaffold.Shown(UIPopupController.PopupName.PROMOTION_POPUP).GetComponent<PromotionPopup>();
        // Two frames let the promotion grid build its single banner before it is read.
        EngineLoop.Run(2);

        PromotionWindow banner = shown.m_grid.cells.Single();
        Assert.Equal("Premium week", banner.data.Name);
        Assert.Equal("OnGetItClick", banner.ActionBtn.functionName);
        Assert.Equal("promotion_get_it", GameStart.Get<NBUILocalize>(banner.ActionBtn.GetComponent<PromotionActionBtn>(), "m_btnTextLabel").Key);
        // Once the promotion has been shown, the daily manager no longer asks to show it.
        Assert.False(SingletonComponent<DailyManager>.Instance.NeedToShowPromo);
    }
    #endregion

    #region Promo codes
    // The options screen's promo code button, then the code typed into the cell of the promotion with that title.
    static void SendCode(string p_title, string p_code)
    {
        // Finds the promo code button by its GameObject name on the Options screen and picks the
        // code cell whose header matches the title; Single fails unless exactly one does.
        MenuScaffold.Open(MainMenu.Menu.Options);
        UICamera.Notify(GameObject.Find("OnPromoCodeButtonClick"), "OnClick", null);
        PromoCodePopup popup = MenuScaffold.Shown(UIPopupController.PopupName.PROMO_CODE_POPUP).GetComponent<PromoCodePopup>();
        EngineLoop.Run(2);
        PromoCodeCell cell = GameStart.Get<PromoCodeGrid>(popup, "m_grid").cells.Single(c => c.m_headerLabel.text == p_title);
        cell.m_codeInput.text = p_code;
        UICamera.Notify(cell.m_sendButton.gameObject, "OnClick", null);
    }

    [Fact]
    public void APromoCodeEnteredGivesItsReward()
    {
        Account player = MenuScaffold.Boot(m_folder);
        int items = player.Inventory.Count;

        SendCode("Sword gift", "SWORD");

        PromoClaimPopup claim = MenuScaffold.Shown(UIPopupController.PopupName.PROMO_CLAIM_POPUP).GetComponent<PromoClaimPopup>();
        // Code SWORD adds a ghoul sword at the end of the inventory and records promotion "2" as
        // used on the server.
        Assert.Equal("WEAPON_SWORD_GHOUL", player.Inventory.Last().ItemId);
        Assert.Equal(items + 1, player.Inventory.Count);
        Assert.Contains("2", player.UsedPromoCodes);
        // The claim popup's name key must equal the name of a newly created ghoul sword.
        Assert.Equal(SingletonComponent<InventoryManager>.Instance.CreateItem("WEAPON_SWORD_GHOUL").Name, claim.m_itemName.GetComponent<NBUILocalize>().Key);
        MenuScaffold.Press("BTN_YES");
        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() == null, 30));
    }

    /// <summary>
    /// An empty code is rejected by the client with its own key, and an already used one by the
    /// server with error 400; in both rows OK reopens the code popup and no item is added.
    /// </summary>
    [Theory]
    [InlineData("", "promo_claim_empty_code")]
    [InlineData("SWORD", "[Error:400] This code is not valid.")]
    public void AnEmptyOrUsedCodeShowsItsErrorAndReopensTheCodes(string p_code, string p_error)
    {
        // Marking promotion "2" as used is what makes the SWORD row fail; the empty row fails
        // before the server is reached.
        Account player = MenuScaffold.Boot(m_folder, a => a.UsedPromoCodes.Add("2"));
        int items = player.Inventory.Count;

        SendCode("Sword gift", p_code);

        Assert.True(GameStart.RunUntil(() => MenuScaffold.PopupText() == p_error, 100));
        MenuScaffold.Press("BTN_OK");
        Assert.NotNull(MenuScaffold.Shown(UIPopupController.PopupName.PROMO_CODE_POPUP));
        Assert.Equal(items, player.Inventory.Count);
    }
    #endregion
}
