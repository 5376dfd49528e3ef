/*
 * Shows a scrollable popup of equipment sets, with one grid cell per set and an empty dummy cell
 * at each end. SetData loads the weapon atlas or the sets atlas according to the gacha id and
 * takes the set lists from MakeFakeGachaInfo. It wraps each list in a CollectionData, which
 * resolves the chest entries into ItemDetails through ItemManager. For every cell it adds the data
 * to the grid, then creates the cell and fills it, and at the end it springs the scroll view to a
 * fixed x offset. Start binds the close button anchor to the popup camera, and OnDestroy drops the
 * atlas that SetData loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectionViewerPopup : MonoBehaviour
{
    // Template gameobjects
    [SerializeField]
    private UIAnchor m_closeBtnUiAnchor;
    [SerializeField]
    private UISprite m_pageDotTemplate;
    [SerializeField]
    private float dotGap = 50f;
    [SerializeField]
    private float dotTop = -280f;

    // Loaded resources
    private UIAtlas m_setAtlas;

    // pages dot
    List<UISprite> pageDots = new List<UISprite>();

    /// <summary>
    /// Assigned in the inspector; SetData appends all cells to m_grid and then scrolls
    /// m_scrollView.
    /// </summary>
    public CollectionViewerGrid m_grid;
    public UIDraggablePanel m_scrollView;

    /// <summary>
    /// Unity Start function
    /// </summary>
    void Start()
    {
        // Uses the popup camera, so the close button's anchor is computed in the same camera view
        // as the popup.
        m_closeBtnUiAnchor.uiCamera = UIPopupController.Instance.GetPopupCamera();
    }
    /// <summary>
    /// Unity OnDestroy function
    /// </summary>
    private void OnDestroy()
    {
        // Releases the atlas loaded through Resources.Load in SetData and forces a garbage
        // collection pass.
        m_setAtlas = null;
        System.GC.Collect();
    }

    /// <summary>
    /// Init the data with grid
    /// </summary>
    /// <param name="p_gachaId">The gacha Id.</param>
    public void SetData(GachaManager.GachaID p_gachaId)
    {
        // Nothing is built when GachaManager has no instance, and the grid is left empty.
        if (SingletonComponent<GachaManager>.Instance != null)
        {
            // PremiumSingle selects the weapon atlas and, further down, single mode for every
            // cell; any other id uses the sets atlas and set mode.
            if (p_gachaId == GachaManager.GachaID.PremiumSingle)
            {
                m_setAtlas = (UIAtlas)Resources.Load("UI/Atlas/UI_ATLAS_MM_TREASURE_WEAPON", typeof(UIAtlas));
            }
            else
            {
                m_setAtlas = (UIAtlas)Resources.Load("UI/Atlas/UI_ATLAS_MM_TREASURE_SETS", typeof(UIAtlas));
            }


            // Holds five sets of five entries each, so the grid ends up with seven cells: a dummy,
            // the five sets, and another dummy.
            var gachaInfo = MakeFakeGachaInfo();

            // First cell dummy
            var firstData = new CollectionData();
            // An empty list gives a CollectionData with no items; the matching cell is only ever
            // shown with ShowDummy.
            firstData.Add(new List<Models.ChestDetails>());
            m_grid.AddData(firstData);

            // Add cell using cell prefab in Grid
            var firstCell = m_grid.AddCell(0, 0f);
            firstCell.ShowDummy();

            // Each set list starts with its weapon, so in single mode the cell shows that weapon's
            // stats and name, and in set mode it sums all five pieces.
            foreach (List<Models.ChestDetails> set in gachaInfo.sets)
            {
                var data = new CollectionData();
                data.Add(set);
                m_grid.AddData(data);

                // Add cell using cell prefab in Grid
                var listObject = m_grid.AddCell(0, 0f);
                // The second argument is true only for PremiumSingle, which matches the atlas
                // chosen above.
                listObject.ShowItemsInfo(m_setAtlas, p_gachaId == GachaManager.GachaID.PremiumSingle);
            }

            // Last cell dummy
            var lastData = new CollectionData();
            lastData.Add(new List<Models.ChestDetails>());
            m_grid.AddData(lastData);

            // Add cell using cell prefab in Grid
            var lastCell = m_grid.AddCell(0, 0f);
            lastCell.ShowDummy();

            UIPanel panel = m_scrollView.GetComponent<UIPanel>();
            var tempClipRange = panel.clipRange;
            panel.clipRange = tempClipRange;

            // Stops any spring already moving the panel, then starts a new one toward local x -297
            // with strength 20, keeping the current y and z.
            m_scrollView.DisableSpring();
            Vector3 position = m_scrollView.transform.localPosition;
            position.x = -297f;
            SpringPanel.Begin(m_scrollView.gameObject, position, 20);
        }
    }

    /// <summary>
    /// Unity Update function
    /// </summary>
    private void Update()
    {
    }

    /// <summary>
    /// Make the fake gacha info for page module.
    /// </summary>
    /// <returns>The GachaEventsInfo.</returns>
    private Models.GachaEventsInfo MakeFakeGachaInfo()
    {
        // Every entry below gets this item level and tier 5.
        int none = 81;
        var item = new Models.GachaEventsInfo();
        var set1 = new List<Models.ChestDetails>();
        var set2 = new List<Models.ChestDetails>();
        var set3 = new List<Models.ChestDetails>();
        var set4 = new List<Models.ChestDetails>();
        var set5 = new List<Models.ChestDetails>();

        // Set 1 data
        var s1weapon = new Models.ChestDetails();
        s1weapon.item_id = "WEAPON_GUARDIAN_T5_ROGUE";
        s1weapon.item_level = none;
        s1weapon.item_tier = 5;
        var s1hat = new Models.ChestDetails();
        s1hat.item_id = "ARMOUR_HELM_GUARDIAN_T5_SOLDIER";
        s1hat.item_level = none;
        s1hat.item_tier = 5;
        var s1shoulderpad = new Models.ChestDetails();
        s1shoulderpad.item_id = "ARMOUR_SHOULDERS_GUARDIAN_T5_ROGUE";
        s1shoulderpad.item_level = none;
        s1shoulderpad.item_tier = 5;
        var s1armor = new Models.ChestDetails();
        s1armor.item_id = "ARMOUR_CHEST_GUARDIAN_T5_SOLDIER";
        s1armor.item_level = none;
        s1armor.item_tier = 5;
        var s1pant = new Models.ChestDetails();
        s1pant.item_id = "ARMOUR_LEGGINGS_GUARDIAN_T5_HILL";
        s1pant.item_level = none;
        s1pant.item_tier = 5;

        // The order within a set is weapon, helm, shoulders, chest, leggings; the weapon has to
        // stay first because single mode reads only the first item.
        set1.Add(s1weapon);
        set1.Add(s1hat);
        set1.Add(s1shoulderpad);
        set1.Add(s1armor);
        set1.Add(s1pant);
        item.sets.Add(set1);

        // Set 2 data
        var s2weapon = new Models.ChestDetails();
        s2weapon.item_id = "WEAPON_BERSERKER_T5_HILL";
        s2weapon.item_level = none;
        s2weapon.item_tier = 5;
        var s2hat = new Models.ChestDetails();
        s2hat.item_id = "ARMOUR_HELM_BERSERKER_T5_ROGUE";
        s2hat.item_level = none;
        s2hat.item_tier = 5;
        var s2shoulderpad = new Models.ChestDetails();
        s2shoulderpad.item_id = "ARMOUR_SHOULDERS_BERSERKER_T5_SOLDIER";
        s2shoulderpad.item_level = none;
        s2shoulderpad.item_tier = 5;
        var s2armor = new Models.ChestDetails();
        s2armor.item_id = "ARMOUR_CHEST_BERSERKER_T5_BRUTE";
        s2armor.item_level = none;
        s2armor.item_tier = 5;
        var s2pant = new Models.ChestDetails();
        s2pant.item_id = "ARMOUR_LEGGINGS_BERSERKER_T5_SOLDIER";
        s2pant.item_level = none;
        s2pant.item_tier = 5;

        set2.Add(s2weapon);
        set2.Add(s2hat);
        set2.Add(s2shoulderpad);
        set2.Add(s2armor);
        set2.Add(s2pant);
        item.sets.Add(set2);

        // Set 3 data
        var s3weapon = new Models.ChestDetails();
        s3weapon.item_id = "WEAPON_DRAGON_T5_BRUTE";
        s3weapon.item_level = none;
        s3weapon.item_tier = 5;
        var s3hat = new Models.ChestDetails();
        s3hat.item_id = "ARMOUR_HELM_DRAGON_T5_HILL";
        s3hat.item_level = none;
        s3hat.item_tier = 5;
        var s3shoulderpad = new Models.ChestDetails();
        s3shoulderpad.item_id = "ARMOUR_SHOULDERS_DRAGON_T5_SOLDIER";
        s3shoulderpad.item_level = none;
        s3shoulderpad.item_tier = 5;
        var s3armor = new Models.ChestDetails();
        s3armor.item_id = "ARMOUR_CHEST_DRAGON_T5_SOLDIER";
        s3armor.item_level = none;
        s3armor.item_tier = 5;
        var s3pant = new Models.ChestDetails();
        s3pant.item_id = "ARMOUR_LEGGINGS_DRAGON_T5_ROGUE";
        s3pant.item_level = none;
        s3pant.item_tier = 5;

        set3.Add(s3weapon);
        set3.Add(s3hat);
        set3.Add(s3shoulderpad);
        set3.Add(s3armor);
        set3.Add(s3pant);
        item.sets.Add(set3);

        // Set 4 data
        var s4weapon = new Models.ChestDetails();
        s4weapon.item_id = "WEAPON_DEMON_T5_BRUTE";
        s4weapon.item_level = none;
        s4weapon.item_tier = 5;
        var s4hat = new Models.ChestDetails();
        s4hat.item_id = "ARMOUR_HELM_DEMON_T5_ROGUE";
        s4hat.item_level = none;
        s4hat.item_tier = 5;
        var s4shoulderpad = new Models.ChestDetails();
        s4shoulderpad.item_id = "ARMOUR_SHOULDERS_DEMON_T5_HILL";
        s4shoulderpad.item_level = none;
        s4shoulderpad.item_tier = 5;
        var s4armor = new Models.ChestDetails();
        s4armor.item_id = "ARMOUR_CHEST_DEMON_T5_ROGUE";
        s4armor.item_level = none;
        s4armor.item_tier = 5;
        var s4pant = new Models.ChestDetails();
        s4pant.item_id = "ARMOUR_LEGGINGS_DEMON_T5_SOLDIER";
        s4pant.item_level = none;
        s4pant.item_tier = 5;

        set4.Add(s4weapon);
        set4.Add(s4hat);
        set4.Add(s4shoulderpad);
        set4.Add(s4armor);
        set4.Add(s4pant);
        item.sets.Add(set4);

        // Set 5 data
        var s5weapon = new Models.ChestDetails();
        s5weapon.item_id = "WEAPON_COLOSSUS_T5_BRUTE";
        s5weapon.item_level = none;
        s5weapon.item_tier = 5;
        var s5hat = new Models.ChestDetails();
        s5hat.item_id = "ARMOUR_HELM_COLOSSUS_T5_HILL";
        s5hat.item_level = none;
        s5hat.item_tier = 5;
        var s5shoulderpad = new Models.ChestDetails();
        s5shoulderpad.item_id = "ARMOUR_SHOULDERS_COLOSSUS_T5_ROGUE";
        s5shoulderpad.item_level = none;
        s5shoulderpad.item_tier = 5;
        var s5armor = new Models.ChestDetails();
        s5armor.item_id = "ARMOUR_CHEST_COLOSSUS_T5_SOLDIER";
        s5armor.item_level = none;
        s5armor.item_tier = 5;
        var s5pant = new Models.ChestDetails();
        s5pant.item_id = "ARMOUR_LEGGINGS_COLOSSUS_T5_HILL";
        s5pant.item_level = none;
        s5pant.item_tier = 5;

        set5.Add(s5weapon);
        set5.Add(s5hat);
        set5.Add(s5shoulderpad);
        set5.Add(s5armor);
        set5.Add(s5pant);
        item.sets.Add(set5);

        // The same five sets are built on every call, whatever the gacha id is.
        return item;
    }
}


/// <summary>
/// Holds the resolved items for one grid cell, and CollectionViewerCell reads Items in list order.
/// </summary>
public class CollectionData
{
    public List<ItemDetails> Items = new List<ItemDetails>();
    public string SetNameKey = string.Empty;

    public CollectionData()
    {
    }

    public void Add(Models.ChestDetails p_chestDetails)
    {
        // Entries with a null or empty item_id are skipped silently, as is any entry while
        // ItemManager has no instance, so Items can be shorter than the chest list.
        if (!string.IsNullOrEmpty(p_chestDetails.item_id) && null != SingletonComponent<ItemManager>.Instance)
        {
            ItemDetails l_item = SingletonComponent<ItemManager>.Instance.CreateItemDetails(p_chestDetails.item_id, p_chestDetails.item_tier, p_chestDetails.item_level);
            Items.Add(l_item);
        }
    }

    /// <summary>
    /// Adds the entries in list order, which keeps a set's weapon at Items[0].
    /// </summary>
    public void Add(List<Models.ChestDetails> p_chestDetails)
    {
        if (null != SingletonComponent<ItemManager>.Instance)
        {
            foreach (var chest in p_chestDetails)
            {
                Add(chest);
            }
        }
    }
}
