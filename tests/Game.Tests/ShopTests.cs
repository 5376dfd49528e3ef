/*
 * Drives the shop and diamond purchases through the game's own buttons and popups, then checks two
 * things: the server's account record (account.Character) and the client's cached player data.
 * Every test boots through MenuScaffold.Boot with a callback that edits the server account before
 * the game loads, clicks, and answers popups by name. It then steps the engine with
 * GameStart.RunUntil until the expected popup or value appears. The diamond-pack tests deliver
 * store records through ValladorPlatformBinding. Its RequestedPurchases and ConfirmedPurchases
 * lists show what the game asked of the store and what it consumed.
 */
using StandInServer;
using UnityEngine;
using Xunit;
using PopupName = UIPopupController.PopupName;

public class ShopTests : GameTest
{
    /// <summary>
    /// The client's own copy of the player, so assertions on it check that the game applied the
    /// server's answer, not only that the server changed.
    /// </summary>
    static PlayerData Player { get { return SingletonComponent<PlayerDataManager>.Instance.GetPlayerData(); } }

    static ShopPanel OpenShop()
    {
        // Navigation must succeed, and the cast below throws if the current panel is anything but
        // the shop panel.
        Assert.True(MenuScaffold.Open(MainMenu.Menu.Shop));
        return (ShopPanel)MainMenu.Instance.currScreen.currentPanel;
    }

    [Fact]
    public void ShopBuysStaminaBattlePointsAndBagSlotsWithDiamonds()
    {
        // Stamina and shields start at zero so neither purchase is refused as already full; the
        // account keeps its default 50 diamonds.
        Account account = MenuScaffold.Boot(m_folder, a => { a.Character.Stamina = 0; a.Character.Shields = 0; });
        ShopPanel shop = OpenShop();
        // Both prices are pinned at 3 so the diamond arithmetic asserted further down holds.
        Assert.Equal(3, SingletonComponent<StoreManager>.Instance.StaminaPrice);
        Assert.Equal(3, SingletonComponent<StoreManager>.Instance.BattlePointPrice);

        MenuScaffold.Click(shop.m_buyStaminaButton);
        // The confirmation reads its label text rather than a key, so the price shown in the
        // sentence is checked too.
        Assert.Equal("Refill your stamina for 3 diamonds?", MenuScaffold.Shown(PopupName.SHOP_STAMINA_POPUP).transform.FindChild("DESC_TXT").GetComponent<UILabel>().text);
        Assert.True(MenuScaffold.Answer(PopupName.SHOP_STAMINA_POPUP, "BTN_YES"));
        // Each purchase ends in a picture OK popup, which is answered before the next button is
        // clicked.
        Assert.True(MenuScaffold.Answer(PopupName.OK_PICTURE_POPUP, "BTN_OK"));
        MenuScaffold.Click(shop.m_buyBattlePointsButton);
        Assert.True(MenuScaffold.Answer(PopupName.SHOP_BATTLEPOINT_POPUP, "BTN_YES"));
        Assert.True(MenuScaffold.Answer(PopupName.OK_PICTURE_POPUP, "BTN_OK"));
        MenuScaffold.Click(shop.m_buyBagSlotsButton);
        Assert.True(MenuScaffold.Answer(PopupName.SHOP_BAGSLOTS_POPUP, "BTN_YES"));
        // The bag-slot grant reaches the client frames later, so the test waits up to 100 steps
        // for the inventory's MaxSpace to reach 35.
        Assert.True(GameStart.RunUntil(() => SingletonComponent<InventoryManager>.Instance.MaxSpace == 35, 100));

        // Worked: 50 diamonds minus 3 for stamina, 3 for battle points and 5 for bag slots leaves
        // 39. Stamina is refilled to 10, battle points are stored as Shields (3), and slots reach
        // 35.
        Assert.Equal(new int[] { 50 - 3 - 3 - 5, 10, 3, 35 }, new int[] { account.Character.Premium, account.Character.Stamina, account.Character.Shields, account.Character.MaxInventorySlots });
        Assert.Equal(new int[] { 39, 10, 3 }, new int[] { Player.m_userData.premiumCurrency, Player.m_userData.stamina, Player.m_userData.shield });
        // The top bar's diamond label updates after the data, so it is polled rather than read
        // once.
        Assert.True(GameStart.RunUntil(() => MainMenu.Instance.topBar.labelPC.text == "39", 100));
        Assert.Equal("10/10", MainMenu.Instance.topBar.labelStamina.text);
    }

    // The top bar's add buttons: the stamina one sells stamina for diamonds, the diamond one opens the diamond shop, which
    // says diamonds are not available (billing unpaid).
    [Fact]
    public void TopBarAddButtonsOpenTheStaminaAndDiamondShops()
    {
        Account account = MenuScaffold.Boot(m_folder, a => a.Character.Stamina = 0);
        TopBar top = MainMenu.Instance.topBar;

        MenuScaffold.Click(top.buttonAddStamina);
        Assert.True(MenuScaffold.Answer(PopupName.SHOP_STAMINA_POPUP, "BTN_YES"));
        Assert.True(MenuScaffold.Answer(PopupName.OK_PICTURE_POPUP, "BTN_OK"));
        MenuScaffold.Click(top.buttonAddPC);

        Assert.True(GameStart.RunUntil(() => ShopScaffold.Popups().Contains(ShopScaffold.Shown(PopupName.OK_POPUP, "shop_diamonds_not_available")), 30));
        // 47 is 50 minus the 3 spent on stamina; the diamond button spent nothing.
        Assert.Equal(new int[] { 10, 47 }, new int[] { account.Character.Stamina, account.Character.Premium });
        Assert.Equal("10/10", top.labelStamina.text);
    }

    // Not enough diamonds, or the diamond button: the game opens its diamond shop, which says diamonds are not available
    // (billing unpaid) and asks the store for nothing; a full value or bag: the game's own message. Nothing is spent on
    // the server either way.
    [Theory]
    [InlineData("m_buyStaminaButton", PopupName.SHOP_STAMINA_POPUP, 0, false, PopupName.OK_POPUP, "shop_diamonds_not_available")]
    [InlineData("m_buyBattlePointsButton", PopupName.SHOP_BATTLEPOINT_POPUP, 0, false, PopupName.OK_POPUP, "shop_diamonds_not_available")]
    [InlineData("m_buyBagSlotsButton", PopupName.SHOP_BAGSLOTS_POPUP, 0, false, PopupName.OK_POPUP, "shop_diamonds_not_available")]
    [InlineData("m_buyDiamondsButton", PopupName.MAX, 50, false, PopupName.OK_POPUP, "shop_diamonds_not_available")]
    [InlineData("m_buyStaminaButton", PopupName.SHOP_STAMINA_POPUP, 50, true, PopupName.OK_PICTURE_POPUP, "shop_max_stamina")]
    [InlineData("m_buyBattlePointsButton", PopupName.SHOP_BATTLEPOINT_POPUP, 50, true, PopupName.OK_PICTURE_POPUP, "shop_max_battlepoint")]
    [InlineData("m_buyBagSlotsButton", PopupName.MAX, 50, true, PopupName.OK_POPUP, "reach_slot_limitation")]
    public void PurchaseRefusedForLackOfDiamondsOrAFullValueSpendsNothing(string p_button, PopupName p_confirm, int p_diamonds, bool p_full, PopupName p_popup, string p_key)
    {
        // p_full sets stamina and shields to their maximums and the bag to 200 slots, which the
        // game treats as full. Otherwise all three start low (bag 30), so only the diamond count
        // can refuse the purchase.
        Account account = MenuScaffold.Boot(m_folder, a =>
        {
            a.Character.Premium = p_diamonds;
            a.Character.Stamina = p_full ? a.Character.MaxStamina : 0;
            a.Character.Shields = p_full ? a.Character.MaxShields : 0;
            a.Character.MaxInventorySlots = p_full ? 200 : 30;
        });
        ShopPanel shop = OpenShop();

        // The button field is looked up by name through reflection, so every InlineData name must
        // be a public field of ShopPanel.
        MenuScaffold.Click((UIButton)typeof(ShopPanel).GetField(p_button).GetValue(shop));
        // PopupName.MAX marks cases with no confirmation to answer: the diamond button and the
        // full bag are refused at once.
        if (p_confirm != PopupName.MAX)
        {
            Assert.True(MenuScaffold.Answer(p_confirm, "BTN_YES"));
        }

        // With no error code, ShopScaffold.Shown formats the expected entry as kind, space, key,
        // matching what Popups() lists.
        Assert.True(GameStart.RunUntil(() => ShopScaffold.Popups().Contains(ShopScaffold.Shown(p_popup, p_key)), 100));
        Assert.Equal(p_diamonds, account.Character.Premium);
        Assert.Equal(new int[] { p_full ? account.Character.MaxStamina : 0, p_full ? account.Character.MaxShields : 0, p_full ? 200 : 30 },
            new int[] { account.Character.Stamina, account.Character.Shields, account.Character.MaxInventorySlots });
        Assert.Equal(p_diamonds, Player.m_userData.premiumCurrency);
        // Not even the diamond button reaches the store while billing is unsupported.
        Assert.Empty(ValladorPlatformBinding.RequestedPurchases);
    }

    // The billing record of a diamond pack as the store signs it.
    static GooglePaymentTransaction Order(string p_signature, string p_orderId, int p_state)
    {
        // Only the order id, purchase state and signature vary; the product is the 10-diamond
        // pack. An empty order id gives a record the server cannot match, and state 1 a cancelled
        // order.
        return new GooglePaymentTransaction
        {
            signedData = "{\"orderId\":\"" + p_orderId + "\",\"packageName\":\"game\",\"productId\":\"diamond_10\",\"purchaseTime\":1700000000000,\"purchaseState\":" + p_state + ",\"purchaseToken\":\"token\"}",
            signature = p_signature,
        };
    }

    // With billing on, the store's own answer to a tapped pack is "unavailable"; only the purchase the test delivers
    // reaches the server's receipt check, and the order is confirmed to the store after the server granted it.
    [Fact]
    public void DeliveredPurchaseIsCheckedByTheServerThenConfirmedAndGranted()
    {
        Account account = MenuScaffold.Boot(m_folder);
        // Set after boot but before the diamond button, so the shop shows its pack list instead of
        // the not-available message.
        ValladorPlatformBinding.PaymentSupportedForTest = true;
        ShopPanel shop = OpenShop();
        MenuScaffold.Click(shop.m_buyDiamondsButton);
        Assert.True(GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null && UIPopupController.Instance.currentPopup.m_popupName == PopupName.SHOP_LIST_POPUP, 30));
        ShopGrid list = UIPopupController.Instance.currentPopup.m_popupObj.GetComponentInChildren<ShopGrid>();
        string total = SingletonComponent<NBLocalization>.Instance.Get("diamond_total_label");
        Assert.Equal(new string[] { total + " 10[D]", total + " 60[D]" }, list.cells.ConvertAll(c => c.m_labelDiamonds.text).ToArray());

        // Tapping the first pack does ask the store for diamond_10, but the store answers with
        // failure and no diamonds are granted.
        MenuScaffold.Click(list.cells[0]);
        Assert.True(GameStart.RunUntil(() => ShopScaffold.Popups().Contains(ShopScaffold.Shown(PopupName.OK_POPUP, "shop_purchase_failed")), 30));
        Assert.Equal(new string[] { "diamond_10" }, ValladorPlatformBinding.RequestedPurchases.ToArray());
        Assert.Equal(50, account.Character.Premium);

        // State 0 is a completed purchase; the test plays the store's side and hands it to the
        // game, which sends it to the server for the receipt check.
        ValladorPlatformBinding.DeliverPurchaseForTest(Order("signature", "order-1", 0));
        Assert.True(GameStart.RunUntil(() => ValladorPlatformBinding.ConfirmedPurchases.Count == 1, 100));
        // 60 is the starting 50 plus the pack's 10.
        Assert.Equal(60, account.Character.Premium);
        Assert.Contains("order-1", ValladorPlatformBinding.ConfirmedPurchases[0]);
        Assert.Equal(60, Player.m_userData.premiumCurrency);
        // For a diamond popup, Popups() lists the NumOfDiamond label's text, so the count and the
        // localized quantifier appear together.
        Assert.Contains("DIAMOND_OK_POPUP 10 " + SingletonComponent<NBLocalization>.Instance.Get("earn_diamond_diamond_quantifier"), ShopScaffold.Popups());
    }

    // A missing signature, a record the server cannot match, a receipt used before and a cancelled order each take their
    // branch; only the cancelled order is confirmed (consumed) by the game, and it bars the player from buying diamonds.
    [Theory]
    [InlineData("", "order-1", 0, 1, PopupName.OK_POPUP, "receipt_hash_invalid", 0, 0, 50)]
    [InlineData("signature", "", 0, 1, PopupName.INFO_POPUP, "receipt_verify_failed_retry", 0, 0, 50)]
    [InlineData("signature", "order-1", 0, 2, PopupName.INFO_POPUP, "server_generic_error", 704, 1, 60)]
    [InlineData("signature", "order-1", 1, 1, PopupName.OK_POPUP, "cancelled_purchase", 706, 1, 50)]
    public void RejectedReceiptTakesItsBranch(string p_signature, string p_orderId, int p_state, int p_deliveries, PopupName p_popup, string p_key, int p_error, int p_confirmed, int p_diamonds)
    {
        Account account = MenuScaffold.Boot(m_folder);

        // The used-before case delivers the same receipt twice: the first is granted (60 diamonds,
        // one confirmation), and the second is refused with error 704.
        for (int i = 0; i < p_deliveries; i++)
        {
            ValladorPlatformBinding.DeliverPurchaseForTest(Order(p_signature, p_orderId, p_state));
            // One step after delivery the loading overlay is up, proving the receipt is being
            // processed. The loop then waits for it to clear so a second delivery starts only
            // after the first is answered.
            EngineLoop.Step();
            Assert.True(UIPopupController.Instance.isLoading);
            Assert.True(GameStart.RunUntil(() => !UIPopupController.Instance.isLoading, 100));
        }

        // With a nonzero code, Shown expects "[Error:704] " or "[Error:706] " followed by the
        // key's localized text instead of the bare key.
        Assert.True(GameStart.RunUntil(() => ShopScaffold.Popups().Contains(ShopScaffold.Shown(p_popup, p_key, p_error)), 100));
        Assert.Equal(p_confirmed, ValladorPlatformBinding.ConfirmedPurchases.Count);
        Assert.Equal(p_diamonds, account.Character.Premium);
        Assert.Equal(p_diamonds, Player.m_userData.premiumCurrency);
        // Only the cancelled purchase (state 1) sets the client's in-app-purchase ban flag.
        Assert.Equal(p_state == 1, Player.m_userData.isBanFromIAP);
    }
}
