/*
 * Drives the Character menu of a returning player through simulated clicks and checks both the
 * server's Account and the client's managers afterwards: selling, equipping, fusion, evolution,
 * pets, equipment sets and armour collections. Each test adds items with GameStart.Server.AddItem
 * before calling OpenPanel, so they are in place when the menu is reached. OpenPanel, Cell, Pick
 * and Fuse build on the statically imported MenuScaffold helpers Home, Open, Click, Press, Shown
 * and PopupText. Calls of RunUntil with a condition that is always false just step that many
 * frames so that pending replies and refreshes can land before the asserts.
 */
using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;
using static MenuScaffold;

public class CharacterTests : GameTest
{
    /// <summary>
    /// Each property reads its singleton again on every access, so the values stay current across
    /// scene and screen changes.
    /// </summary>
    static MainMenu Menu { get { return MainMenu.Instance; } }
    static InventoryPanel Bag { get { return MainMenu.Instance.inventory; } }
    static PlayerData Player { get { return SingletonComponent<PlayerDataManager>.Instance.GetPlayerData(); } }

    // The Character screen's own panel for the menu button.
    static void OpenPanel(CharacterMenuScreen.Menu p_button)
    {
        Assert.True(Home());
        Assert.True(Open(MainMenu.Menu.Character));
        // Goes to Home first, so every test starts from the same screen; the Character screen's
        // first panel holds buttons named after the enum values, which is how the button is found.
        Click(((StandardMenuPanel)Menu.currScreen.menuPanels[0]).buttons.First(b => b.name == p_button.ToString()));
    }

    static InventoryCell Cell(Item p_item)
    {
        // Matches on the database id, so two copies of the same item id stay apart; First throws
        // and fails the test if the grid has no cell for the item.
        return Bag.grid.cells.First(c => c.data.DB_ID == p_item.DbId);
    }

    [Fact]
    public void SellingSeveralItemsSendsMultiSellAndEmptiesTheirSlots()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        Item essence = GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1);
        Item kept = GameStart.Server.AddItem(account, "ESSENCE_WATER", 1);
        OpenPanel(CharacterMenuScreen.Menu.SELL);
        Assert.True(GameStart.RunUntil(() => Bag.isReady, 300));

        Click(Cell(sword));
        Click(Cell(essence));
        // The sword and the fire essence together are worth 40 coins.
        Assert.Equal("40", Bag.labelCostValue.text);
        Click(Bag.buttonOk);
        Press("BTN_YES");
        Assert.True(GameStart.RunUntil(() => PopupText() == "You sold 2 item(s).", 100));
        // Steps ten frames after the sale popup so that the inventory refresh lands before the
        // checks.
        GameStart.RunUntil(() => false, 10);

        // Base items are left out because they stay in the inventory and cannot be sold.
        Assert.Equal(new[] { kept.DbId }, account.Inventory.Where(i => !i.IsBase).Select(i => i.DbId));
        // 1040 is the returning player's 1000 coins plus the 40 from the sale, and the top bar
        // must show the same amount.
        Assert.Equal(1040, account.Character.InGame);
        Assert.Null(SingletonComponent<InventoryManager>.Instance.GetByDBID(sword.DbId));
        Assert.Equal(new[] { kept.DbId }, Bag.grid.visibleCells.Select(c => c.data.DB_ID));
        Assert.Equal("1040", Menu.topBar.labelIGC.text);
    }

    [Fact]
    public void EquippingAWeaponSendsUpdateInventoryAndRaisesTheStatsShown()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        GameStart.Server.AddItem(account, "ARMOUR_HELM_IRON_SOLDIER", 1);
        OpenPanel(CharacterMenuScreen.Menu.CHARACTER);
        CharacterInfoPanel info = Menu.m_sharedCharacterInfoPanel;
        Assert.True(GameStart.RunUntil(() => info.m_damageValue.text != string.Empty, 100));
        string damage = info.m_damageValue.text;

        // Clicking the weapon slot among the private m_equipCells opens the bag on weapons only,
        // so the helm added above must not show.
        Click(GameStart.Get<System.Collections.Generic.Dictionary<string, InventoryCell>>(info, "m_equipCells")[Equipment.Weapon]);
        Assert.True(GameStart.RunUntil(() => Bag.isReady, 300));
        Assert.Equal(new[] { sword.DbId }, Bag.grid.visibleCells.Where(c => c.gameObject.activeSelf).Select(c => c.data.DB_ID));
        Click(Cell(sword));
        // OK equips the picked sword and Cancel closes the bag; the damage label then has to
        // change from the value read before.
        Click(Bag.buttonOk);
        Click(Bag.buttonCancel);
        Assert.True(GameStart.RunUntil(() => info.m_damageValue.text != damage, 100));

        Assert.Equal(sword.DbId, Player.Equipments[(int)Equipment.Part.Weapon].itemDetails.DB_ID);
        // The server's Equipped flag is set by a later reply, so this waits instead of reading it
        // at once, and the base weapon must have lost its flag.
        Assert.True(GameStart.RunUntil(() => sword.Equipped, 30));
        Assert.False(account.Inventory.First(i => i.ItemId == "WEAPON_BASE").Equipped);
        // The damage label is the minimum and maximum attack, each rounded up, joined by " - ".
        Assert.Equal(Mathf.CeilToInt(Player.MinAttack) + " - " + Mathf.CeilToInt(Player.MaxAttack), info.m_damageValue.text);
        Assert.False(Bag.show);
    }

    // The bag shows its size through the text of bag_slots_label ("{0}/{1}", the count cut off), not through the key.
    [Fact]
    public void BagShowsItsSizeAsText()
    {
        GameStart.BeginReturningPlayer(m_folder);
        OpenPanel(CharacterMenuScreen.Menu.BAG);
        Assert.True(GameStart.RunUntil(() => Bag.isReady, 300));

        // The label holding the maximum shows "/" followed by MaxSpaceOnDisplay.
        Assert.Equal("/" + SingletonComponent<InventoryManager>.Instance.MaxSpaceOnDisplay, Bag.m_labelSlotsMax.text);
    }

    // The player picks the items' cells in the bag and presses OK.
    static void Pick(params Item[] p_items)
    {
        Assert.True(GameStart.RunUntil(() => Bag.isReady, 300));
        foreach (Item item in p_items)
        {
            Click(Cell(item));
        }
        Click(Bag.buttonOk);
        GameStart.RunUntil(() => false, 2);
    }

    // The fusion panel with the base item and the materials picked from the bag.
    static FusionPanel Fuse(Item p_base, params Item[] p_materials)
    {
        OpenPanel(CharacterMenuScreen.Menu.FUSION);
        // The fusion panel is found by its ScreenState index, and clicks are only sent once it has
        // become the current panel.
        FusionPanel fusion = (FusionPanel)Menu.currScreen.menuPanels[(int)CharacterMenuScreen.ScreenState.FUSION];
        Assert.True(GameStart.RunUntil(() => Menu.currScreen.currentPanel == fusion, 30));
        // The base cell opens the bag for the single base item, and the first material cell opens
        // it again for all the materials at once.
        Click(fusion.baseCell);
        Pick(p_base);
        Click(fusion.itemCells[0]);
        Pick(p_materials);
        return fusion;
    }

    // The player has exactly the fusion's cost in coins.
    [Fact]
    public void FusionRaisesTheBaseItemAsTheServerAnswers()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        // The coins are set to exactly the fusion's cost: 10 per material, so 30 for three.
        account.Character.InGame = 30;
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        Item[] materials = { GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1), GameStart.Server.AddItem(account, "ESSENCE_WATER", 1), GameStart.Server.AddItem(account, "ARMOUR_HELM_IRON_SOLDIER", 1) };
        FusionPanel fusion = Fuse(sword, materials);

        Assert.Equal("30", fusion.sellValue.text);
        // The three materials give 130 XP against the 100 the next level needs, so after fusing
        // the sword is level 2 with the 30 left over, and the 30 coins leave 0.
        Assert.Equal("130/100", fusion.currentXp.text);
        Assert.True(fusion.buttonAction.isEnabled);
        Click(fusion.buttonAction);
        // The first material leaving the client's inventory shows that the server's answer has
        // been applied.
        Assert.True(GameStart.RunUntil(() => SingletonComponent<InventoryManager>.Instance.GetByDBID(materials[0].DbId) == null, 100));

        ItemDetails fused = SingletonComponent<InventoryManager>.Instance.GetByDBID(sword.DbId);
        Assert.Equal(new[] { 2, 30 }, new[] { sword.Level, sword.FusionXp });
        Assert.Equal(new[] { 2, 30 }, new[] { fused.Level, fused.XP });
        Assert.Equal(0, account.Character.InGame);
        Assert.Equal(0, Player.Igc);
        Assert.Equal(new[] { sword.DbId }, account.Inventory.Where(i => !i.IsBase).Select(i => i.DbId));

        // The level-up popup fills in over some frames, so the test waits for the success sprite
        // and the localized item name before pressing OK.
        FusionLevelup levelup = Shown(UIPopupController.PopupName.FUSION_LEVELUP).GetComponent<FusionLevelup>();
        Assert.True(GameStart.RunUntil(() => levelup.m_spriteSuccess.enabled && levelup.m_itemInfo.m_name.text == SingletonComponent<NBLocalization>.Instance.Get("item_weapon_sword_ghoul"), 300));
        Press("BTN_OK");
        Assert.True(GameStart.RunUntil(() => Shown() == null, 30));
        // Once the popup has closed, the base cell must show the raised level.
        Assert.Equal(2, fusion.baseCell.data.Level);
    }

    [Fact]
    public void EvolveRaisesTheTierAndConsumesTheCatalysts()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1);
        GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1);
        OpenPanel(CharacterMenuScreen.Menu.EVOLVE);
        EvolvePanel evolve = (EvolvePanel)Menu.currScreen.menuPanels[(int)CharacterMenuScreen.ScreenState.EVOLVE];

        Pick(sword);
        // Evolving the tier 1 sword costs 20 coins, so the player ends with 980 and the two fire
        // essences are used up.
        Assert.Equal("20", evolve.labelCostValue.text);
        Assert.True(evolve.m_evolveButton.isEnabled);
        Click(evolve.m_evolveButton);
        // Waits for the EVOLVE_LEVELUP popup; an alpha of 1 on its item info means it has finished
        // fading in.
        Assert.True(GameStart.RunUntil(() => UIPopupController.Instance.currentPopup != null && UIPopupController.Instance.currentPopup.m_popupName == UIPopupController.PopupName.EVOLVE_LEVELUP, 100));
        EvolveLevelup levelup = UIPopupController.Instance.currentPopup.m_popupObj.GetComponent<EvolveLevelup>();
        Assert.True(GameStart.RunUntil(() => levelup.m_spriteSuccess.enabled && levelup.m_itemInfo.alpha == 1f, 100));

        ItemDetails evolved = SingletonComponent<InventoryManager>.Instance.GetByDBID(sword.DbId);
        Assert.Equal(new[] { 2, 11 }, new[] { sword.Tier, sword.Level });
        Assert.Equal(2, evolved.Tier);
        Assert.Equal("Ghoul Sword", levelup.m_itemInfo.m_name.text);
        Assert.Equal(980, account.Character.InGame);
        Assert.Equal(980, Player.Igc);
        Assert.Equal(new[] { sword.DbId }, account.Inventory.Where(i => !i.IsBase).Select(i => i.DbId));
    }

    /// <summary>
    /// With one pet the switch button is hidden, so the click changes nothing and the server keeps
    /// PET_WOLF; with two it steps to PET_DODOBO.
    /// </summary>
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void HomePetButtonSwitchesTheActivePetWhichIsSavedOnLeavingHome(int p_pets)
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        if (p_pets > 1)
        {
            account.Pets.Add("PET_DODOBO");
        }
        Assert.True(Home());
        HomePanel home = (HomePanel)Menu.currScreen.menuPanels[0];
        // The server's pet list and the client's unlocked pets must match, in the same order.
        Assert.Equal(account.Pets, Player.details.unlockedPets.Keys);
        Assert.Equal("PET_WOLF", Player.details.activePet);
        Assert.Equal(p_pets > 1, home.m_switchPetButton.gameObject.activeSelf);

        Click(home.m_switchPetButton);
        // Leaving Home is what saves the choice, so only now can the server's active pet change;
        // the RunUntil result is false for one pet because nothing is sent.
        Open(MainMenu.Menu.Character);

        string active = p_pets > 1 ? "PET_DODOBO" : "PET_WOLF";
        Assert.Equal(active, Player.details.activePet);
        Assert.Equal(p_pets > 1, GameStart.RunUntil(() => account.ActivePet != "PET_WOLF", 30));
        Assert.Equal(active, account.ActivePet);
        Assert.Equal(Player.GetActivePetDetails().m_petId, active);
    }

    // The character panel's pet button steps to the next unlocked pet, which is saved on leaving the panel.
    [Fact]
    public void CharacterPanelPetButtonSwitchesTheActivePet()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        account.Pets.Add("PET_DODOBO");
        OpenPanel(CharacterMenuScreen.Menu.CHARACTER);
        // m_petButton is a private field of the shared info panel, read by name.
        PetInventoryCell pet = GameStart.Get<PetInventoryCell>(Menu.m_sharedCharacterInfoPanel, "m_petButton");
        // Waits until the button is shown and holds pet data before reading the pet id.
        Assert.True(GameStart.RunUntil(() => pet.gameObject.activeInHierarchy && pet.data != null, 100));
        Assert.Equal("PET_WOLF", pet.data.m_petId);

        Click(pet);
        Assert.Equal("PET_DODOBO", Player.details.activePet);
        Assert.Equal("PET_DODOBO", pet.data.m_petId);
        Open(MainMenu.Menu.Home);

        Assert.True(GameStart.RunUntil(() => account.ActivePet == "PET_DODOBO", 30));
    }

    // The set buttons step through the saved equipment sets: a set not saved yet wears the base items, and stepping back
    // wears the first set's sword again.
    [Fact]
    public void SetButtonsSwitchBetweenSavedEquipmentSets()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        // The server gets the sword equipped in place of the base weapon before the menu opens, so
        // set 1 is the sword.
        account.Inventory.First(i => i.ItemId == "WEAPON_BASE").Equipped = false;
        sword.Equipped = true;
        OpenPanel(CharacterMenuScreen.Menu.CHARACTER);
        CharacterInfoPanel info = Menu.m_sharedCharacterInfoPanel;
        UILabel label = GameStart.Get<UILabel>(info, "m_currentSetLabel");
        // Waits until the private equip cells exist, meaning the panel has been built, before
        // reading the set label.
        Assert.True(GameStart.RunUntil(() => GameStart.Get<System.Collections.Generic.Dictionary<string, InventoryCell>>(info, "m_equipCells") != null, 100));
        Assert.True(label.gameObject.activeInHierarchy);
        Assert.EndsWith(" 1", label.text);

        // Set 2 has not been saved, so the weapon slot falls back to the base item.
        Click(GameStart.Get<UIButton>(info, "m_rightSetButton"));
        Assert.EndsWith(" 2", label.text);
        Assert.True(Player.IsEquippingBase(Equipment.Part.Weapon));
        Click(GameStart.Get<UIButton>(info, "m_leftSetButton"));

        Assert.EndsWith(" 1", label.text);
        Assert.Equal(sword.DbId, Player.Equipments[(int)Equipment.Part.Weapon].itemDetails.DB_ID);
    }

    [Fact]
    public void ArmorCollectionsListTheOwnedSetsWithTheirNewMarks()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        GameStart.Server.AddItem(account, "ARMOUR_HELM_IRON_SOLDIER", 1);
        GameStart.Server.AddItem(account, "ARMOUR_CHEST_IRON_SOLDIER", 1);
        // These PlayerPrefs entries mark one normal collection item as new, which is what the
        // badge of the normal button must count.
        PlayerPrefs.SetInt("itemcollections.new.normal.count", 1);
        PlayerPrefs.SetString("itemcollections.new.normal.0", "ARMOUR_HELM_IRON^1");
        OpenPanel(CharacterMenuScreen.Menu.COLLECTION);
        Assert.True(GameStart.RunUntil(() => Menu.currScreen is ArmorCollectionsScreen, 300));
        GameStart.RunUntil(() => false, 5);
        ArmorCollectionsScreen screen = (ArmorCollectionsScreen)Menu.currScreen;
        ArmorCollectionsHomePanel home = (ArmorCollectionsHomePanel)screen.menuPanels[0];
        Assert.Equal("1", home.m_normalButton.GetComponentInChildren<UIBadge>().m_label.text);

        Click(home.m_normalButton);
        ArmorCollectionsListPanel list = (ArmorCollectionsListPanel)screen.menuPanels[1];
        // The two armour sets get cells once the list is built, and five more frames let their
        // flags and labels settle.
        Assert.True(GameStart.RunUntil(() => list.m_grid.cells.Count == 2, 30));
        GameStart.RunUntil(() => false, 5);
        ArmorCollectionsCell iron = list.m_grid.cells.First(c => c.data.id == "ARMOR_SET_IRON");
        ArmorCollectionsCell leather = list.m_grid.cells.First(c => c.data.id == "ARMOR_SET_LEATHER");
        Assert.Equal(new[] { true, false }, new[] { iron.m_newFlagSprite.enabled, leather.m_newFlagSprite.enabled });
        // Only the iron set is visible, and its label counts the helm and chest added above as 2
        // of 5.
        Assert.Equal(new[] { iron }, list.m_grid.visibleCells);
        Assert.Equal("2/5", iron.m_countLabel.text);

        Click(iron);
        ArmorCollectionsDetailPanel detail = (ArmorCollectionsDetailPanel)screen.menuPanels[3];
        Assert.True(GameStart.RunUntil(() => screen.currentPanel == detail, 30));
        Assert.Equal("2/5", detail.m_detail.m_collectNumLabel.text);
        // Opening the detail clears the set's new mark and brings the count of new collection
        // items down to 0.
        Assert.False(iron.data.isNew);
        Assert.Equal(0, SingletonComponent<InventoryManager>.Instance.GetNewCollectionItemsCount(false));
        // The set is shown on a character dressed in it: that is made before an item's stats are asked for.
        Assert.True(GameStart.RunUntil(() => !SingletonComponent<StageManager>.Instance.IsGenerating, 100));

        // The first non-null cell of the private item cells is the one clicked for the stats
        // popup.
        InventoryCell helm = GameStart.Get<InventoryCell[]>(detail.m_detail, "m_itemCells").First(c => c != null);
        Click(helm);
        ItemInfo stats = Shown(UIPopupController.PopupName.ITEM_INFO).GetComponent<ItemInfo>();
        Assert.Equal(SingletonComponent<NBLocalization>.Instance.Get(helm.data.Name), stats.m_name.text);
        Press("BTN_OK");
        Assert.True(GameStart.RunUntil(() => Shown() == null, 30));
    }

    // One coin short of the cost (the fusion test spends exactly the cost).
    [Fact]
    public void FusionNeedsItsCostInCoins()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        // 19 coins is one short of the 20 that two materials cost.
        account.Character.InGame = 19;
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        FusionPanel fusion = Fuse(sword, GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1), GameStart.Server.AddItem(account, "ESSENCE_WATER", 1));

        Assert.Equal("20", fusion.sellValue.text);
        Assert.False(fusion.buttonAction.isEnabled);
        // The text of the popup shown is the key itself.
        Assert.Equal("fusion_not_enough_gold_header", PopupText());
    }

    [Fact]
    public void EvolveWithoutEveryCatalystInTheBagOnlyShowsWhatIsMissing()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1);
        OpenPanel(CharacterMenuScreen.Menu.EVOLVE);
        EvolvePanel evolve = (EvolvePanel)Menu.currScreen.menuPanels[(int)CharacterMenuScreen.ScreenState.EVOLVE];
        Pick(sword);

        // The first two slots of the private evolve list both ask for fire essence, but only one
        // is in the bag, so only the first is enabled.
        InventoryCell[] slots = GameStart.Get<System.Collections.Generic.List<InventoryCell>>(evolve, "m_evolveList").Take(2).ToArray();
        Assert.Equal(new[] { "ESSENCE_FIRE", "ESSENCE_FIRE" }, slots.Select(c => c.data.ItemID));
        Assert.Equal(new[] { true, false }, slots.Select(c => c.Enable));
        Click(evolve.m_evolveButton);
        GameStart.RunUntil(() => false, 10);

        // The evolve click only shows the popup: the tier stays 1 on the server and in the client,
        // and the sword and essence remain.
        Assert.Equal("not_all_catalysts", PopupText());
        Assert.Equal(1, sword.Tier);
        Assert.Equal(2, account.Inventory.Count(i => !i.IsBase));
        Assert.Equal(1, SingletonComponent<InventoryManager>.Instance.GetByDBID(sword.DbId).Tier);
    }

    // A rare (tier 3) item picked for selling: the game warns first, and the player's yes sells it.
    [Fact]
    public void SellingARareItemWarnsFirstAndSellsOnYes()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        // The third argument gives the sword tier 3, which triggers the warning.
        Item rare = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 3);
        OpenPanel(CharacterMenuScreen.Menu.SELL);
        Assert.True(GameStart.RunUntil(() => Bag.isReady, 300));

        Click(Cell(rare));
        Click(Bag.buttonOk);
        ItemWarningPopup warning = Shown(UIPopupController.PopupName.ITEM_WARNING_POPUP).GetComponent<ItemWarningPopup>();
        Assert.Equal("item_warning_header_sell", warning.m_labelHeader.Key);
        // Of the warning's messages only the second is active for this sale.
        Assert.Equal(new[] { false, true, false }, warning.m_messages.Select(m => m.activeSelf));
        // The item is still the last one on the server until the player answers yes.
        Assert.Equal(rare.DbId, account.Inventory.Last().DbId);
        Press("BTN_YES");

        Assert.True(GameStart.RunUntil(() => PopupText() == "You sold 1 item(s).", 100));
        Assert.DoesNotContain(rare.DbId, account.Inventory.Select(i => i.DbId));
        Assert.Null(SingletonComponent<InventoryManager>.Instance.GetByDBID(rare.DbId));
    }

    [Fact]
    public void SellingCountsItemsTheServerNoLongerHasAsInvalidAndOffersNoEquippedItem()
    {
        Account account = GameStart.BeginReturningPlayer(m_folder);
        Item sword = GameStart.Server.AddItem(account, "WEAPON_SWORD_GHOUL", 1);
        Item gone = GameStart.Server.AddItem(account, "ESSENCE_FIRE", 1);
        Item equipped = GameStart.Server.AddItem(account, "WEAPON_AXE_BRUTE", 1);
        account.Inventory.First(i => i.ItemId == "WEAPON_BASE").Equipped = false;
        equipped.Equipped = true;
        OpenPanel(CharacterMenuScreen.Menu.SELL);
        Assert.True(GameStart.RunUntil(() => Bag.isReady, 300));
        // The equipped axe gets no cell, so only the sword and the essence can be offered.
        Assert.Equal(new[] { sword.DbId, gone.DbId }, Bag.grid.cells.Where(c => c.gameObject.activeSelf).Select(c => c.data.DB_ID).OrderBy(id => id));
        // Removing the essence from the server after the bag is shown makes the client offer an
        // item the server no longer has.
        account.Inventory.Remove(gone);

        Click(Cell(sword));
        Click(Cell(gone));
        Click(Bag.buttonOk);
        Press("BTN_YES");

        Assert.True(GameStart.RunUntil(() => PopupText() != null && PopupText().StartsWith("You sold"), 100));
        // The server sells only the sword and reports the essence as not sold; 1010 is 1000 plus
        // the sword's 10.
        Assert.Equal("You sold 1 item(s).\n1 item(s) could not be sold.", PopupText());
        Assert.Equal(1010, account.Character.InGame);
        Assert.Null(SingletonComponent<InventoryManager>.Instance.GetByDBID(gone.DbId));
        Assert.Null(SingletonComponent<InventoryManager>.Instance.GetByDBID(sword.DbId));
    }
}
