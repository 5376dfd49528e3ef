/*
 * Displays one entry of the collection viewer grid: a single item, a whole equipment set, or
 * nothing at all when used as a padding cell. ShowItemsInfo walks the cell's CollectionData items
 * and sums their health, armour, critical and, for weapons, damage. It also sums the same stats of
 * whatever the player has equipped in each item's part. It then picks the foreground and element
 * sprites from the element of the last item read, and writes the totals into the labels through
 * SetBaseAbilityValue and SetAttackValue. ShowDummy instead hides every widget.
 */
using UnityEngine;


/// <summary>
/// A grid cell for one single collection view item or an item.
/// </summary>
public class CollectionViewerCell : NBUIGridCell<CollectionData>
{
    [SerializeField]
    private UISprite Background;
    [SerializeField]
    private UISprite Foreground;
    [SerializeField]
    private UISprite ElementIcon;
    [SerializeField]
    private UILabel HealthLabel;
    [SerializeField]
    private UILabel ArmorLabel;
    [SerializeField]
    private UILabel AttackLabel;
    [SerializeField]
    private UILabel CriticalLabel;
    [SerializeField]
    private NBUILocalize SetName;

    // Just in case that there are other components in Awake/Start function
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        // Runs the ValidateHelper not-null checks over the serialized widgets once the base grid
        // cell has started.
        ValidateHelper.Begin()
            .NotNull(Background)
            .NotNull(HealthLabel)
            .NotNull(ArmorLabel)
            .NotNull(AttackLabel)
            .NotNull(CriticalLabel)
            .NotNull(SetName);
    }

    void Update()
	{
	}

    /// <summary>
    /// The first and last cell is dummy to make sure all contents are inside center.
    /// </summary>
    public void ShowDummy()
    {
        // Only rendering is switched off, so the cell still takes its slot in the grid while
        // showing nothing; CollectionViewerPopup places one such cell before the real entries and
        // one after them.
        Background.enabled = false;
        HealthLabel.enabled = false;
        ElementIcon.enabled = false;
        Foreground.enabled = false;
        ArmorLabel.enabled = false;
        AttackLabel.enabled = false;
        CriticalLabel.enabled = false;
        SetName.enabled = false;
    }

    /// <summary>
    /// Show weapon set or item information.
    /// </summary>
    /// <param name="p_atlas">The atlas UI of the collection.</param>
    /// <param name="p_isSingle">Indicate whether it's weapon or set.</param>
    public void ShowItemsInfo(UIAtlas p_atlas, bool p_isSingle = true)
    {
        PlayerData l_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        float l_accumItemHp = 0;
        float l_accumItemArmor = 0;
        float l_accumItemCritical = 0;
        float l_accumMinDmg = 0;
        float l_accumMaxDmg = 0;

        float l_accumCurItemHp = 0;
        float l_accumCurItemArmor = 0;
        float l_accumCurItemCritical = 0;
        float l_accumCurMinDmg = 0;
        float l_accumCurMaxDmg = 0;
        // Fire is the element used for the sprites when the item list is empty; otherwise the
        // variable ends as the last visited item's element.
        Element.Type l_element = Element.Type.Fire;
        ItemDetails l_singleItem = null;

        // In single mode the loop stops after the first item, so only that item's stats are
        // summed; in set mode every item is summed and l_singleItem ends as the last one.
        foreach (var item in data.Items)
        {
            // Looks up the player's equipped item for the same equipment part, so the equipped
            // totals line up slot for slot with the candidate totals.
            ItemDetails l_curEquipItem = l_playerData.GetEquipmentData(item.equipment.part).itemDetails;
            l_singleItem = item;
            l_element = item.Element;

            l_accumItemHp += item.itemTypeWithSkill.hp;
            l_accumItemArmor += item.itemTypeWithSkill.armour;
            l_accumItemCritical += item.itemTypeWithSkill.critical;

            l_accumCurItemHp += l_curEquipItem.itemTypeWithSkill.hp;
            l_accumCurItemArmor += l_curEquipItem.itemTypeWithSkill.armour;
            l_accumCurItemCritical += l_curEquipItem.itemTypeWithSkill.critical;

            // Damage is summed only for weapons, so a set's attack range comes from its weapon
            // alone.
            if (item.IsWeapon)
            {
                l_accumMinDmg += item.itemTypeWithSkill.minDamage;
                l_accumMaxDmg += item.itemTypeWithSkill.maxDamage;

                l_accumCurMinDmg += l_curEquipItem.itemTypeWithSkill.minDamage;
                l_accumCurMaxDmg += l_curEquipItem.itemTypeWithSkill.maxDamage;
            }

            if (p_isSingle)
            {
                break;
            }
        }

        Dbg.Log(string.Format("Set item info: accumItemHp:{0}, accumItemArmor:{1}, accumItemCritical:{2}, accumMinDmg:{3}, accumMaxDmg:{4}", l_accumItemHp, l_accumItemArmor, l_accumItemCritical, l_accumMinDmg, l_accumMaxDmg), Dbg.NBLogType.COMMON_LOG);
        Dbg.Log(string.Format("Equipped item info: curAccumItemHp:{0}, curAccumItemArmor:{1}, curAccumItemCritical:{2}, curAccumMinDmg:{3}, curAccumMaxDmg:{4}", l_accumCurItemHp, l_accumCurItemArmor, l_accumCurItemCritical, l_accumCurMinDmg, l_accumCurMaxDmg), Dbg.NBLogType.COMMON_LOG);

        // Enlarges the whole cell by 10 percent on x and y, while the z scale stays at 1.
        transform.localScale = new Vector3(1.1f, 1.1f, 1f);

        // Foreground center pic indicate weapon or set, base on its element
        Foreground.atlas = p_atlas;
        if (p_isSingle)
        {
            Foreground.transform.localScale = new Vector3(279, 446, 1);
        }
        else
        {
            Foreground.transform.localScale = new Vector3(334, 368, 1);
        }

        // Sprite names are built from the lower-cased element, with earth renamed to nature: an
        // Earth set gives View_nature_set and nature_icon, and a Fire weapon gives
        // View_fire_weapon and fire_icon.
        string l_itemElement = l_element.ToString().ToLower();
        if (l_itemElement == "earth")
        {
            l_itemElement = "nature";
        }

        string l_showSprite = "View_" + l_itemElement + (p_isSingle ? "_weapon" : "_set");
        Dbg.Log("Show Sprite : " + l_showSprite, Dbg.NBLogType.COMMON_LOG);
        Foreground.spriteName = l_showSprite;

        ElementIcon.spriteName = l_itemElement + "_icon";

        if (p_isSingle)
        {
            SetName.Key = l_singleItem.Name;
        }
        else
        {
            // Cleared first, so the key stays empty when ItemManager has no instance or when the
            // last item's set id has no armor set.
            SetName.Key = string.Empty;

            if (null != SingletonComponent<ItemManager>.Instance)
            {
                var l_set = SingletonComponent<ItemManager>.Instance.GetArmorSet(l_singleItem.equipment.setID, false);
                if (l_set != null)
                {
                    SetName.Key = l_set.name;
                }
            }
        }

        // Set the icon contents
        SetBaseAbilityValue(ref HealthLabel, l_accumItemHp, l_accumCurItemHp);
        SetBaseAbilityValue(ref ArmorLabel, l_accumItemArmor, l_accumCurItemArmor);
        SetBaseAbilityValue(ref CriticalLabel, l_accumItemCritical, l_accumCurItemCritical, true);
        SetAttackValue(ref AttackLabel, l_accumMinDmg, l_accumCurMinDmg, l_accumMaxDmg);
    }

    /// <summary>
    /// Resets the label to white and writes the candidate total; critical values get two decimals
    /// and a percent sign, so 12.5 shows as 12.50%, while the other stats use the float's default
    /// text.
    /// </summary>
    void SetBaseAbilityValue(ref UILabel p_label, float p_itemValue, float p_equippedItemValue, bool p_isCritical = false)
    {
        p_label.color = Color.white;

        if (p_isCritical)
        {
            p_label.text = string.Format("{0:0.00}%", p_itemValue);
        }
        else
        {
            p_label.text = p_itemValue.ToString();
        }
    }

    /// <summary>
    /// Shows the rounded min and max damage, so 12.4 and 18.6 give 12 - 19; when the min total is
    /// zero or below, the label reads 0 - 0 whatever the max is.
    /// </summary>
    void SetAttackValue(ref UILabel p_label, float p_itemMinAtk, float p_equipMinAtk, float p_itemMaxAtk)
    {
        if (p_itemMinAtk > 0)
        {
            p_label.color = Color.white;
            p_label.text = Mathf.RoundToInt(p_itemMinAtk) + " - " + Mathf.RoundToInt(p_itemMaxAtk);
        }
        else
        {
            p_label.color = Color.white;
            p_label.text = "0 - 0";
        }
    }
}
