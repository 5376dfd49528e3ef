/*
 * Fills an item detail panel for a promotion item looked up by id in PromoItemMap. Its stats are
 * compared against whatever the player has equipped in the same equipment part. Base stats, attack
 * range and the self and assist skills go to their labels, coloured by ItemManager's compare
 * helpers, and a missing equipped item counts as zero. The tier star widget is built from
 * TierTemplate on first use and reused afterwards. An id that is not in the map leaves the panel
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Models;

public class PromoItemInfo : MonoBehaviour
{
    public UILabel HealthLabel;
    public UILabel ArmorLabel;
    public UILabel AttackLabel;
    public UILabel CriticalLabel;
    public UILabel ItemName;
    public UILabel SkillName;
    public UILabel SkillDesc;
    public UISprite SkillIcon;

    public UILabel AssistSkillName;
    public UILabel AssistSkillDesc;
    public UISprite AssistSkillIcon;

    public GameObject TierTemplate;
    public Transform TierTemplatePos;
    /// <summary>
    /// Created lazily by InitTiers, so it stays null until ShowItemInfo first finds an item.
    /// </summary>
    TiersStars tiers;

    public UILabel ItemSetName;
    public UILabel ItemSetDesc;

    private PlayerData m_playerData;

    /// <summary>
    /// Keyed by item id. Entries must be added by other code before ShowItemInfo can show anything.
    /// </summary>
    public Dictionary<string, ItemDetails> PromoItemMap = new Dictionary<string, ItemDetails>();

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ShowItemInfo(string p_itemId)
    {
        Dbg.Log("[Info] Show promotion item : " + p_itemId, Dbg.NBLogType.COMMON_LOG);
        // check if it is promotion item
        if (PromoItemMap.ContainsKey(p_itemId))
        {
            ItemDetails item = PromoItemMap[p_itemId];

            m_playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
            // The equipped details for the same part may be null, and then every comparison below
            // uses zero.
            ItemDetails itemDetailsEquipped = m_playerData.GetEquipmentData(item.equipment.part).itemDetails;

            if (!tiers)
                InitTiers();
            tiers.SetTier(item);
            ItemName.text = SingletonComponent<NBLocalization>.Instance.Get(item.Name);
            SetBaseAbilityValue(ref HealthLabel, item.itemTypeWithSkill.hp, null != itemDetailsEquipped ? itemDetailsEquipped.itemTypeWithSkill.hp : 0f);
            SetBaseAbilityValue(ref ArmorLabel, item.itemTypeWithSkill.armour, null != itemDetailsEquipped ? itemDetailsEquipped.itemTypeWithSkill.armour : 0f);
            // Critical is passed with the percent flag, so a value of 0.125 is shown as 12.50%.
            SetBaseAbilityValue(ref CriticalLabel, item.itemTypeWithSkill.critical, null != itemDetailsEquipped ? itemDetailsEquipped.itemTypeWithSkill.critical : 0f, true);

            if (item.IsWeapon)
            {
                int minDamage = Mathf.RoundToInt(item.itemTypeWithSkill.minDamage);
                int equippedMinDamage = null != itemDetailsEquipped ? Mathf.RoundToInt(itemDetailsEquipped.itemTypeWithSkill.minDamage) : 0;

                // The attack colour compares only the rounded minimum damage. Max damage is
                // rounded for display but not compared, so 12.4 to 18.6 shows 12-19.
                AttackLabel.color = SingletonComponent<ItemManager>.Instance.GetCompareColor(minDamage, equippedMinDamage);
                AttackLabel.text = minDamage + "-"
                                 + Mathf.RoundToInt(item.itemTypeWithSkill.maxDamage);
            }
            else
            {
                AttackLabel.color = Color.white;
                // Non-weapons show a fixed white 0 - 0 instead of a damage range.
                AttackLabel.text = "0 - 0";
            }

            // An empty self skill label clears the skill name and description and hides the icon.
            if (string.IsNullOrEmpty(item.skill.visual.label_self))
            {
                SkillName.text = String.Empty;
                SkillDesc.text = String.Empty;
                SkillIcon.gameObject.SetActiveRecursively(false);
            }
            else
            {
                SkillIcon.gameObject.SetActiveRecursively(true);
                SkillName.text = SingletonComponent<NBLocalization>.Instance.Get(item.skill.visual.label_self);

                // With no equipped item to compare against, the skill name is still shown but the
                // description and icon are hidden.
                if (null != itemDetailsEquipped)
                {
                    SkillDesc.text = ProcessSkillDesc(
                        SingletonComponent<NBLocalization>.Instance.Get(item.skill.visual.description_self),
                        item.skill.directValue, itemDetailsEquipped.skill.directValue
                    );
                    SkillIcon.spriteName = item.skill.visual.sprite_self;
                }
                else
                {
                    SkillDesc.gameObject.SetActiveRecursively(false);
                    SkillIcon.gameObject.SetActiveRecursively(false);
                }
            }

            // The assist skill follows the same rules as the self skill, using assistValue and the
            // assist visuals.
            if (string.IsNullOrEmpty(item.skill.visual.label_assist))
            {
                AssistSkillName.text = String.Empty;
                AssistSkillDesc.text = String.Empty;
                AssistSkillIcon.gameObject.SetActiveRecursively(false);
            }
            else
            {
                AssistSkillIcon.gameObject.SetActiveRecursively(true);
                AssistSkillName.text = SingletonComponent<NBLocalization>.Instance.Get(item.skill.visual.label_assist);
                if (null != itemDetailsEquipped)
                {
                    AssistSkillDesc.text = ProcessSkillDesc(
                        SingletonComponent<NBLocalization>.Instance.Get(item.skill.visual.description_assist),
                        item.skill.assistValue, itemDetailsEquipped.skill.assistValue
                    );
                    AssistSkillIcon.spriteName = item.skill.visual.sprite_assist;

                }
                else
                {
                    AssistSkillDesc.gameObject.SetActiveRecursively(false);
                    AssistSkillIcon.gameObject.SetActiveRecursively(false);
                }
            }
        }
    }

    /// <summary>
    /// Wraps the first placeholder in an NGUI colour tag that compares the two values, then formats
    /// it. For a value of 12, "Deals {0} damage" becomes "Deals [tag]{0}[-] damage" and then "Deals
    /// [tag]12[-] damage".
    /// </summary>
    private string ProcessSkillDesc(string p_rawSkillDec, float p_itemSkillValue, float p_equippedItemSkillValue)
    {
        String desc = p_rawSkillDec;
        int pos = p_rawSkillDec.IndexOf("{");
        // If there is no brace, or the brace is at index 0, the text gets no colour.
        if (pos > 0)
        {
            desc = desc.Insert(pos,
                SingletonComponent<ItemManager>.Instance.GetCompareColorTag(
                            p_itemSkillValue, p_equippedItemSkillValue
                    ));
            pos = desc.IndexOf("}") + 1;
            // With no closing brace, IndexOf gives -1, so pos becomes 0 and no [-] is added.
            if (pos > 0)
            {
                desc = desc.Insert(pos, "[-]");
            }
        }
        // Formatting happens only when a {0 placeholder is present; other text is returned as it
        // is.
        return (desc.Contains("{0")) ? String.Format(desc, p_itemSkillValue) : desc;
    }

    private void SetBaseAbilityValue(ref UILabel p_label,
                                        float p_itemValue, float p_equippedItemValue, bool p_isCritical = false)
    {
        // The colour compares the raw float values. The text is the float's default ToString
        // unless the percent flag is set.
        p_label.color = SingletonComponent<ItemManager>.Instance.GetCompareColor(p_itemValue, p_equippedItemValue);
        if (p_isCritical)
        {
            p_label.text = String.Format("{0:0.00%}", p_itemValue);
        }
        else
        {
            p_label.text = p_itemValue.ToString();
        }
    }

    void InitTiers()
    {
        // The star widget is cloned at the anchor's position and rotation, then placed under the
        // anchor's parent.
        GameObject _obj = (GameObject)Instantiate(TierTemplate, TierTemplatePos.position, TierTemplatePos.rotation);
        tiers = _obj.GetComponent<TiersStars>();
        _obj.transform.parent = TierTemplatePos.parent;

        // Every child, inactive ones included, is moved to this panel's layer so the clone shares
        // the panel's layer.
        Transform[] ts = _obj.GetComponentsInChildren<Transform>(true);
        foreach(Transform t in ts)
            t.gameObject.layer = this.gameObject.layer;
    }
}
