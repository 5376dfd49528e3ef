using System;
using System.Collections.Generic;
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;
using PopupName = UIPopupController.PopupName;

public class GachaTests : GameTest
{
    static PlayerData Player { get { return SingletonComponent<PlayerDataManager>.Instance.GetPlayerData(); } }

    static GachaScreen OpenTreasure()
    {
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Treasure));
        GachaScreen gacha = (GachaScreen)MainMenu.Instance.currScreen;
        Assert.True(Shown(gacha, typeof(GachaMenuPanel)));
        return gacha;
    }

    // Waits for the screen's panel to show and start (it hands out its buttons' ids and targets as it starts).
    static bool Shown(GachaScreen p_gacha, Type p_panel)
    {
        bool shown = GameStart.RunUntil(() => p_gacha.currentPanel != null && p_gacha.currentPanel.GetType() == p_panel, 100);
        EngineLoop.Step();
        return shown;
    }

    // The premium options' button of the draw (its id: 0 single, 1 multi).
    static GameObject Option(GachaScreen p_gacha, int p_option)
    {
        return ((GachaPremiumOptionsPanel)p_gacha.currentPanel).buttons.Single(b => b.GetComponent<UIButtonMessage>().id == p_option);
    }

    // A draw as the player makes it: the friendship chest from the treasure home (answering the single-or-multi
    // question when there is one), or the premium chest's single (0) or multi (1) draw from its options.
    [Theory]
    [InlineData(GachaScreen.Choice.FRIENDSHIP, -1, 100, 50, 0, 50, 1)]
    [InlineData(GachaScreen.Choice.FRIENDSHIP, 1, 1000, 50, 0, 50, 10)]
    [InlineData(GachaScreen.Choice.PREMIUM, 0, 100, 300, 100, 275, 1)]
    [InlineData(GachaScreen.Choice.PREMIUM, 1, 100, 300, 100, 50, 11)]
    public void DrawSpendsItsCurrencyAndListsTheItemsTheServerGave(GachaScreen.Choice p_chest, int p_option, int p_social, int p_diamonds, int p_socialAfter, int p_diamondsAfter, int p_items)
    {
        Account account = MenuScaffold.Boot(m_folder, a => { a.Character.Social = p_social; a.Character.Premium = p_diamonds; });
        List<string> owned = account.Inventory.Select(i => i.DbId).ToList();
        GachaScreen gacha = OpenTreasure();

        MenuScaffold.Click(((GachaMenuPanel)gacha.currentPanel).buttons[(int)p_chest]);
        if (p_chest == GachaScreen.Choice.PREMIUM)
        {
            Assert.True(Shown(gacha, typeof(GachaPremiumOptionsPanel)));
            MenuScaffold.Click(Option(gacha, p_option));
        }
        else if (p_option == 1)
        {
            Assert.True(MenuScaffold.Answer(PopupName.INFO_POPUP, "BTN_YES"));
        }
        Assert.True(GameStart.RunUntil(() => SingletonComponent<GachaManager>.Instance.GetLastGachaResult().Count == p_items, 100));
        List<string> drawn = SingletonComponent<GachaManager>.Instance.GetLastGachaResult().Select(i => i.db_id).ToList();

        Assert.Equal(account.Inventory.Select(i => i.DbId).Except(owned), drawn);
        Assert.All(drawn, id => Assert.NotNull(SingletonComponent<InventoryManager>.Instance.GetByDBID(id)));
        Assert.Equal(new int[] { p_socialAfter, p_diamondsAfter }, new int[] { account.Character.Social, account.Character.Premium });
        Assert.Equal(new int[] { p_socialAfter, p_diamondsAfter }, new int[] { Player.m_userData.socialCurrency, Player.m_userData.premiumCurrency });
        Assert.Equal(account.Character.HolyDiamond, Player.details.currencies.holyDiamonds);
        Assert.Equal(p_socialAfter.ToString(), gacha.transform.FindChild("m_socialPoint").GetComponent<UILabel>().text);
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.topBar.labelPC.text == p_diamondsAfter.ToString(), 100));
        Assert.True(Shown(gacha, p_chest == GachaScreen.Choice.PREMIUM ? typeof(GachaPremiumChestPanel) : typeof(GachaSocialChestPanel)));
    }

    // The chest's reveal after a single draw: the item's info box shows the drawn item, and a tap on it ends the draw,
    // back at the treasure home (the friendship chest) or, once the player declines another draw, at the premium options.
    [Theory]
    [InlineData(GachaScreen.Choice.FRIENDSHIP)]
    [InlineData(GachaScreen.Choice.PREMIUM)]
    public void RevealShowsTheDrawnItemAndItsTapEndsTheDraw(GachaScreen.Choice p_chest)
    {
        Account account = MenuScaffold.Boot(m_folder, a => { a.Character.Social = 100; a.Character.Premium = 300; });
        List<string> owned = account.Inventory.Select(i => i.DbId).ToList();
        GachaScreen gacha = OpenTreasure();
        MenuScaffold.Click(((GachaMenuPanel)gacha.currentPanel).buttons[(int)p_chest]);
        if (p_chest == GachaScreen.Choice.PREMIUM)
        {
            Assert.True(Shown(gacha, typeof(GachaPremiumOptionsPanel)));
            MenuScaffold.Click(Option(gacha, 0));
        }

        GachaResult reveal = null;
        Assert.True(GameStart.RunUntil(() => (reveal = (GachaResult)UnityEngine.Object.FindObjectOfType(typeof(GachaResult))) != null && reveal.m_itemInfo.collider.enabled, 900));
        ItemDetails item = SingletonComponent<InventoryManager>.Instance.GetByDBID(account.Inventory.Single(i => !owned.Contains(i.DbId)).DbId);
        Assert.Equal(SingletonComponent<NBLocalization>.Instance.Get(item.Name), reveal.m_itemInfo.m_name.text);
        Assert.Equal(1f, reveal.m_itemInfo.alpha);
        GameStart.RunUntil(() => false, 60);
        MenuScaffold.Click(reveal.m_itemInfo);
        if (p_chest == GachaScreen.Choice.PREMIUM)
        {
            Assert.True(MenuScaffold.Answer(PopupName.INFO_POPUP, "BTN_NO"));
        }

        Assert.True(Shown(gacha, p_chest == GachaScreen.Choice.PREMIUM ? typeof(GachaPremiumOptionsPanel) : typeof(GachaMenuPanel)));
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(GachaResult)));
    }

    // The premium options' view-details button shows the chest's weapons, one cell each between two blank ones, and
    // the popup's close button closes it.
    [Fact]
    public void ViewDetailsShowsTheCollectionWhichItsCloseButtonCloses()
    {
        MenuScaffold.Boot(m_folder);
        GachaScreen gacha = OpenTreasure();
        MenuScaffold.Click(((GachaMenuPanel)gacha.currentPanel).buttons[(int)GachaScreen.Choice.PREMIUM]);
        Assert.True(Shown(gacha, typeof(GachaPremiumOptionsPanel)));

        MenuScaffold.Click(gacha.currentPanel.transform.FindChild("ViewCollectionSingle"));
        GameObject popup = MenuScaffold.Shown(PopupName.COLLECTION_VIEWER_POPUP);
        List<CollectionViewerCell> cells = popup.GetComponent<CollectionViewerPopup>().m_grid.cells;
        Assert.Equal("|item_weapon_guardian_t5_rogue|item_weapon_berserker_t5_hill|item_weapon_dragon_t5_brute|item_weapon_demon_t5_brute|item_weapon_colossus_t5_brute|", string.Join("|", cells.Select(c => c.transform.FindChild("SetName").GetComponent<NBUILocalize>().Key)));
        MenuScaffold.Click(popup.transform.FindChild("BTN_OK"));

        Assert.True(GameStart.RunUntil(() => MenuScaffold.Shown() == null, 30));
    }

    // A held friendship or premium ticket (the chest shows it as free) pays for a single draw of its chest; no currency
    // is spent and the other chest's ticket is kept.
    [Theory]
    [InlineData(GachaScreen.Choice.FRIENDSHIP, 0, 1)]
    [InlineData(GachaScreen.Choice.PREMIUM, 1, 0)]
    public void HeldTicketPaysForASingleDraw(GachaScreen.Choice p_chest, int p_socialTickets, int p_premiumTickets)
    {
        Account account = MenuScaffold.Boot(m_folder, a => { a.Character.Social = 0; a.Character.Premium = 0; a.Character.SocialGachaTicket = 1; a.Character.PremiumGachaTicket = 1; });
        GachaScreen gacha = OpenTreasure();

        MenuScaffold.Click(((GachaMenuPanel)gacha.currentPanel).buttons[(int)p_chest]);
        if (p_chest == GachaScreen.Choice.PREMIUM)
        {
            Assert.True(Shown(gacha, typeof(GachaPremiumOptionsPanel)));
            MenuScaffold.Click(Option(gacha, 0));
        }

        Assert.True(GameStart.RunUntil(() => SingletonComponent<GachaManager>.Instance.GetLastGachaResult().Count == 1, 100));
        Assert.Equal(new int[] { p_socialTickets, p_premiumTickets, 0, 0 }, new int[] { account.Character.SocialGachaTicket, account.Character.PremiumGachaTicket, account.Character.Social, account.Character.Premium });
        Assert.Equal(new int[] { p_socialTickets, p_premiumTickets }, new int[] { Player.m_userData.freeSocialGacha, Player.m_userData.freePremiumGacha });
    }

    // Too little of the draw's currency: the friendship chest says so, the premium chest opens the diamond shop, which
    // says diamonds are not available (billing unpaid). Nothing is spent or given, and the draw buttons work again.
    [Theory]
    [InlineData(GachaScreen.Choice.FRIENDSHIP, -1, 50, 50, "not_enough_social_ticket")]
    [InlineData(GachaScreen.Choice.PREMIUM, 1, 100, 100, "shop_diamonds_not_available")]
    public void DrawWithTooLittleCurrencyTakesTheGamesBranch(GachaScreen.Choice p_chest, int p_option, int p_social, int p_diamonds, string p_key)
    {
        Account account = MenuScaffold.Boot(m_folder, a => { a.Character.Social = p_social; a.Character.Premium = p_diamonds; });
        int owned = account.Inventory.Count;
        GachaScreen gacha = OpenTreasure();

        GameObject button = ((GachaMenuPanel)gacha.currentPanel).buttons[(int)p_chest];
        MenuScaffold.Click(button);
        if (p_chest == GachaScreen.Choice.PREMIUM)
        {
            Assert.True(Shown(gacha, typeof(GachaPremiumOptionsPanel)));
            button = Option(gacha, p_option);
            MenuScaffold.Click(button);
        }
        Assert.True(GameStart.RunUntil(() => ShopScaffold.Popups().Contains(ShopScaffold.Shown(PopupName.OK_POPUP, p_key)), 100));
        Assert.True(MenuScaffold.Answer(PopupName.OK_POPUP, "BTN_OK"));
        EngineLoop.Step();

        Assert.Equal(new int[] { p_social, p_diamonds, owned }, new int[] { account.Character.Social, account.Character.Premium, account.Inventory.Count });
        Assert.Equal(new int[] { p_social, p_diamonds }, new int[] { Player.m_userData.socialCurrency, Player.m_userData.premiumCurrency });
        Assert.Empty(SingletonComponent<GachaManager>.Instance.GetLastGachaResult());
        Assert.True(button.GetComponent<UIButtonMessage>().enabled);
    }

    static NBUIMenuPanel OpenExchange(string p_shopButton, Type p_panel)
    {
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Shop));
        MenuScaffold.Click((UIButton)typeof(ShopPanel).GetField(p_shopButton).GetValue(MainMenu.Instance.currScreen.currentPanel));
        NBUIMenuPanel panel = null;
        Assert.True(GameStart.RunUntil(() => (panel = (NBUIMenuPanel)UnityEngine.Object.FindObjectOfType(p_panel)) != null && panel.GetComponentInChildren<DragonPointsExchangeGrid>().cells.Count > 0, 100));
        return panel;
    }

    static string Text(Component p_owner, string p_field)
    {
        return p_owner.transform.FindChild(p_field).GetComponent<UILabel>().text;
    }

    static void Exchange(NBUIMenuPanel p_panel, int p_entry)
    {
        MenuScaffold.Click(p_panel.GetComponentInChildren<DragonPointsExchangeGrid>().cells[p_entry].transform.FindChild("m_exchangeButton"));
        Assert.True(MenuScaffold.Answer(PopupName.INFO_POPUP, "BTN_YES"));
    }

    // The dragon-point and holy-diamond shops opened from the shop: the entries the server lists (the holy shop adds
    // the lucky draw after them), their prices, the player's points, and each entry exchanged in turn: the points the
    // server holds are the game's and its label's, the game's bag counts the server's items, and the claim popup names
    // the item or pet received (the dragon shop's treasure entry is an item drawn by the server).
    [Theory]
    [InlineData("m_buyDragonPointsButton", typeof(DragonPointsExchangePanel), "Sword|Phoenix|Treasure", "20|50|10")]
    [InlineData("m_buyHolyDiamondsButton", typeof(HolyDiamondsExchangePanel), "Axe|Dodobo", "15|30|10")]
    public void ExchangeListsItsShopAndTradesPointsForEachEntry(string p_shopButton, Type p_panel, string p_titles, string p_prices)
    {
        Account account = MenuScaffold.Boot(m_folder, a => { a.Character.DragonPoint = 100; a.Character.HolyDiamond = 100; });
        NBUIMenuPanel panel = OpenExchange(p_shopButton, p_panel);
        List<DragonPointsExchangeCell> cells = panel.GetComponentInChildren<DragonPointsExchangeGrid>().cells;
        string lucky = p_panel == typeof(HolyDiamondsExchangePanel) ? "|" + SingletonComponent<NBLocalization>.Instance.Get("lucky_gacha_title") : string.Empty;
        Assert.Equal(p_titles + lucky, string.Join("|", cells.Select(c => Text(c, "m_nameLabel"))));
        Assert.Equal(p_prices, string.Join("|", cells.Select(c => Text(c, "m_priceLabel"))));
        Assert.Equal("100", Text(panel, "m_currentPointsLabel"));
        bool dragon = p_panel == typeof(DragonPointsExchangePanel);

        int points = 100;
        string[] prices = p_prices.Split('|');
        for (int entry = 0; entry < prices.Length; ++entry)
        {
            List<string> owned = account.Inventory.Select(i => i.DbId).ToList();
            int pets = account.Pets.Count;
            Exchange(panel, entry);
            points -= int.Parse(prices[entry]);

            Assert.True(GameStart.RunUntil(() => Text(panel, "m_currentPointsLabel") == points.ToString() && MenuScaffold.Shown(PopupName.PROMO_CLAIM_POPUP) != null, 100));
            Assert.Equal(points, dragon ? account.Character.DragonPoint : account.Character.HolyDiamond);
            Assert.Equal(points, dragon ? Player.details.currencies.dragonPoints : Player.details.currencies.holyDiamonds);
            Assert.Equal(account.Inventory.Count, Player.m_userData.inventoryUsedSize);
            Item item = account.Inventory.SingleOrDefault(i => !owned.Contains(i.DbId));
            string name = item != null ? SingletonComponent<InventoryManager>.Instance.GetByDBID(item.DbId).Name : Player.details.unlockedPets[account.Pets.Last()].Name;
            Assert.Equal(item == null ? pets + 1 : pets, account.Pets.Count);
            NBUILocalize claim = MenuScaffold.Shown(PopupName.PROMO_CLAIM_POPUP).transform.FindChild("ItemName").GetComponent<NBUILocalize>();
            Assert.Equal(new string[] { name, SingletonComponent<NBLocalization>.Instance.Get(name) }, new string[] { claim.Key, claim.GetComponent<UILabel>().text });
            Assert.NotEqual(name, claim.GetComponent<UILabel>().text);
            Assert.True(MenuScaffold.Answer(PopupName.PROMO_CLAIM_POPUP, "BTN_YES"));
        }
    }

    // Too few points for an entry, or for the holy shop's lucky draw: each shop's own warning, nothing traded.
    [Theory]
    [InlineData("m_buyDragonPointsButton", typeof(DragonPointsExchangePanel), 0, PopupName.OK_POPUP, "dragonpoints_exchange_not_enough", 700)]
    [InlineData("m_buyHolyDiamondsButton", typeof(HolyDiamondsExchangePanel), 0, PopupName.HOLY_DIAMOND_POPUP, "holydiamonds_popup_warning_info", 0)]
    [InlineData("m_buyHolyDiamondsButton", typeof(HolyDiamondsExchangePanel), 2, PopupName.HOLY_DIAMOND_POPUP, "holydiamonds_popup_warning_info", 0)]
    public void ExchangeWithTooFewPointsTakesTheShopsBranch(string p_shopButton, Type p_panel, int p_entry, PopupName p_popup, string p_key, int p_error)
    {
        Account account = MenuScaffold.Boot(m_folder, a => { a.Character.DragonPoint = 5; a.Character.HolyDiamond = 5; });
        int owned = account.Inventory.Count;
        NBUIMenuPanel panel = OpenExchange(p_shopButton, p_panel);

        Exchange(panel, p_entry);

        Assert.True(GameStart.RunUntil(() => ShopScaffold.Popups().Contains(ShopScaffold.Shown(p_popup, p_key, p_error)), 100));
        Assert.Equal(new int[] { 5, 5, owned }, new int[] { account.Character.DragonPoint, account.Character.HolyDiamond, account.Inventory.Count });
        Assert.Equal(new int[] { 5, 5 }, new int[] { Player.details.currencies.dragonPoints, Player.details.currencies.holyDiamonds });
        Assert.Equal("5", Text(panel, "m_currentPointsLabel"));
    }
}
