/*
 * Fills an item-detail panel of labels and sprites from an ItemDetails record, or reuses it for
 * daily-bonus rewards and gold. A clone of the cell template and a clone of the tier-stars
 * template are created lazily, kept in fields and shared by every show method. The reward and gold
 * methods destroy the tier clone, and the next ShowItem or alpha change re-creates it through
 * InitTiers. ShowItem writes name, level, set, stats, skill texts and stars, and colours stats
 * against the item the player has equipped in the same part. ShowItemVsOld writes values
 * interpolated between an old and a new item by a ratio.
 */
using UnityEngine;

public class ItemInfo : MonoBehaviour
{
    /// <summary>
    /// Instantiated once into m_cell, at the world position and rotation of m_cellTemplatePos, then
    /// placed under that transform's parent.
    /// </summary>
    public InventoryCell m_cellTemplate;
    /// <summary>
    /// Instantiated into the tier-stars object; its TiersStars component becomes m_tiers.
    /// </summary>
    public GameObject m_tierTemplate;
    public Transform m_cellTemplatePos;
    public Transform m_tierTemplatePos;
    public UISprite m_healthLabel;
    public UISprite m_armourLabel;
    public UISprite m_damageLabel;
    public UISprite m_criticalLabel;
    public UISprite m_spriteSkillSelf;
    public UISprite m_spriteSkillAssist;
    public UILabel m_labelSkillSelf;
    public UILabel m_labelSkillAssist;
    public UILabel m_labelSkillSelfDesc;
    public UILabel m_labelSkillAssistDesc;
    public UILabel m_descriptionHeadline;
    public UILabel m_descriptionContent;
    public UILabel m_name;
    public UILabel m_setName;
    public UILabel m_level;
    public UILabel m_health;
    public UILabel m_armour;
    public UILabel m_damage;
    public UILabel m_damageMax;
    public UILabel m_critical;
    [SerializeField]
    private UILabel m_noSkillLabel;
    /// <summary>
    /// Clone built by InitInventoryCell; every public show method re-creates it when Unity reports
    /// it missing, so it may be used before Awake has run.
    /// </summary>
    private InventoryCell m_cell;
    /// <summary>
    /// Stays null when m_tierTemplatePos is unset. It is destroyed by the reward and gold displays
    /// and by non-equipment essences, and rebuilt by InitTiers on the next ShowItem or alpha
    /// change.
    /// </summary>
    private TiersStars m_tiers;
    private InventoryManager m_inventoryMgr;
    /// <summary>
    /// Copied onto the stars when they are created and again before every SetTier call, so changing
    /// it takes effect on the next equipment shown.
    /// </summary>
    public TiersStars.Alignment m_starsAlignment;

    [SerializeField]
    private UISprite m_highlight1;
    [SerializeField]
    private UISprite m_highlight2;

    /// <summary>
    /// The clone's local scale is reset to one and then multiplied by this value, so 1.65 gives a
    /// uniform local scale of 1.65 on each axis.
    /// </summary>
    public float m_CellSpriteScaleFactor = 1.65f; //This factor sets this item info cell to fit all screen resolutions

    /// <summary>
    /// When false, the clone's BoxCollider is destroyed right after creation; changing it later has
    /// no effect on an existing cell.
    /// </summary>
    public bool useCollider = true;

	/// <summary>
	/// The three comparison colours are picked by GetCompareColor, which replaces their alpha with
	/// the panel alpha.
	/// </summary>
	public Color betterColor = Color.green;
	public Color worseColor = Color.red;
	public Color sameColor	= Color.white;
	
    /// <summary>
    /// Panel alpha kept so that colours assigned later, in ShowItem and GetCompareColor, match the
    /// current fade.
    /// </summary>
    private float m_alpha = 1.0f;

    #region MonoBehaviour functions
    void Awake()
    {
        // Creation is skipped when a show method has already built the clones before Awake.
        if (!m_cell)
        {
            InitInventoryCell();
        }
        if (!m_tiers)
        {
            InitTiers();
        }
        // Cached here, and fetched again by ShowItem(string) when that method runs before Awake.
        m_inventoryMgr = SingletonComponent<InventoryManager>.Instance;

        Dbg.Assert(m_noSkillLabel, "Missing reference.");
        Dbg.Assert(m_spriteSkillSelf, "Missing reference.");
        Dbg.Assert(m_labelSkillSelf, "Missing reference.");
        Dbg.Assert(m_labelSkillSelfDesc, "Missing reference.");
        Dbg.Assert(m_spriteSkillAssist, "Missing reference.");
        Dbg.Assert(m_labelSkillAssist, "Missing reference.");
        Dbg.Assert(m_labelSkillAssistDesc, "Missing reference.");
    }
    #endregion
    //-----------------------------
    private void InitInventoryCell()
    {
        // The clone takes the template position's world pose and is then moved under the same
        // parent as that position marker.
        m_cell = Object.Instantiate(m_cellTemplate, m_cellTemplatePos.position, m_cellTemplatePos.rotation) as InventoryCell;
        m_cell.transform.parent = m_cellTemplatePos.parent;
        // Scale is reset before multiplying so that a scale inherited from the template is not
        // compounded with the factor.
        m_cell.transform.localScale = Vector3.one;
        m_cell.transform.localScale *= m_CellSpriteScaleFactor;
        // The whole clone hierarchy takes this panel's layer so it is rendered together with the
        // rest of the panel.
        m_cell.SetLayerRecursively(gameObject.layer);

        BoxCollider cellCollider = m_cell.GetComponent<BoxCollider>();
        // Only a collider already on the clone root is removed; colliders on child objects are
        // left alone.
        if (!useCollider && cellCollider != null) 
        {
            Destroy(cellCollider);
        }
    }
    //-----------------------------
    private void InitTiers()
    {
		// Without a position marker no stars are built, and m_tiers stays null; every user of
		// m_tiers checks for that.
		if ( m_tierTemplatePos == null )
			return;

        // initialize tiers
		GameObject tiers = (GameObject) Object.Instantiate(m_tierTemplate, m_tierTemplatePos.position, m_tierTemplatePos.rotation);
		// The clone's own UIPanel is removed so the stars are not drawn by a separate panel of
		// their own.
		UIPanel panel = tiers.GetComponent<UIPanel>();
		if ( panel != null )
			Destroy(panel);

		// The template is expected to carry a TiersStars component, and the configured alignment
		// is applied right away.
		m_tiers = tiers.GetComponent<TiersStars>();
		m_tiers.m_alignment = m_starsAlignment;
		
        tiers.transform.parent = m_tierTemplatePos.parent;
		
		// The true argument includes inactive children, so stars that are hidden now also get the
		// panel layer.
		Transform[] children = tiers.GetComponentsInChildren<Transform>(true);
		foreach (Transform child in children)
		{
			child.gameObject.layer = gameObject.layer;
		}
    }
    //-----------------------------
    public float alpha
    {
        get { return m_alpha; }
        // Pushes the value to every stat, name, level and skill widget; m_setName and
        // m_noSkillLabel are optional and are skipped when unassigned. The description labels and
        // highlights are not faded.
        set
        {
		    m_alpha = value;

		    m_healthLabel.alpha 	= m_alpha;
		    m_armourLabel.alpha 	= m_alpha;
		    m_damageLabel.alpha 	= m_alpha;
		    m_criticalLabel.alpha 	= m_alpha;
           
		    m_name.alpha 			= m_alpha;
		    if( null != m_setName )
				m_setName.alpha 	= m_alpha;
				
		    m_level.alpha 			= m_alpha;
    		
		    m_health.alpha 			= m_alpha;
		    m_armour.alpha 			= m_alpha;
		    m_damage.alpha 			= m_alpha;
		    m_critical.alpha 		= m_alpha;
    		
            if( m_noSkillLabel != null )
			    m_noSkillLabel.alpha 	= m_alpha;

		    m_spriteSkillSelf.alpha 	= m_alpha;
		    m_spriteSkillAssist.alpha		= m_alpha;
		    m_labelSkillSelf.alpha 			= m_alpha;
		    m_labelSkillAssist.alpha 	= m_alpha;
            m_labelSkillSelfDesc.alpha = m_alpha;
            m_labelSkillAssistDesc.alpha = m_alpha;

            // The stars may have been destroyed by a reward display, so they are rebuilt here
            // before fading.
            if (!m_tiers) { InitTiers(); }
		    if ( m_tiers != null )
		    {
			    foreach ( UISprite sprite in m_tiers.m_stars )
			    {
				    sprite.alpha = m_alpha;
			    }
		    }
        }
    }
    //-----------------------------
    private void ShowStats(bool _weapon, bool _armour)
    {
        // The armour flag controls the health and armour rows, and the weapon flag controls the
        // damage and critical rows. Only the widgets are enabled or disabled; their texts stay as
        // they are.
        m_healthLabel.enabled = _armour;
        m_armourLabel.enabled = _armour;
        m_health.enabled = _armour;
        m_armour.enabled = _armour;

        m_damageLabel.enabled = _weapon;
        m_criticalLabel.enabled = _weapon;
        m_damage.enabled = _weapon;
        m_critical.enabled = _weapon;
        // When any stats are shown, description text left by an earlier essence display is
        // cleared. With both flags false the description is kept.
        bool hasStats = _weapon || _armour;
        if (hasStats && m_descriptionHeadline != null && m_descriptionContent != null)
        {
            m_descriptionHeadline.text = string.Empty;
            m_descriptionContent.text = string.Empty;
        }
    }
    //-----------------------------
    private void ShowWeapon()
    {
        this.ShowStats(true, false);
    }
    //-----------------------------
    private void ShowArmour()
    {
        this.ShowStats(false, true);
    }
    //-----------------------------
    private void ShowEssence(ItemDetails pcItemDetails)
    {
        // All four stat rows are hidden before the description is used instead.
        ShowStats(false, false);

        if (m_descriptionHeadline != null && m_descriptionContent != null)
        {
            // When the item or its loot data is missing, the content keeps whatever text it had
            // before, but it is still shown.
            if (pcItemDetails != null && pcItemDetails.loot != null)
            {
                m_descriptionContent.text = SingletonComponent<NBLocalization>.Instance.Get(pcItemDetails.loot.description);
            }

            m_descriptionHeadline.enabled = true;
            m_descriptionContent.enabled = true;
            // Only x is forced, to -130; the current y and z are kept.
            m_descriptionContent.transform.localPosition = new Vector3(-130f, m_descriptionContent.transform.localPosition.y, m_descriptionContent.transform.localPosition.z);
        }

        HideHighlights();
    }

    private void HideHighlights()
    {
        // The highlights are hidden only when both are assigned; if one is missing, neither is
        // touched.
        if (null != m_highlight1 && null != m_highlight2)
        {
            m_highlight1.enabled = false;
            m_highlight2.enabled = false;
        }
    }

    /// <summary>
    /// Null until Awake or one of the show methods has created the clone.
    /// </summary>
    public InventoryCell InventoryCell { get { return m_cell; } }

    public void ShowItem(string _db_id, bool showCell = true, bool showSkillDescriptions = true)
    {
        // Covers calls made before Awake has cached the manager.
        if (m_inventoryMgr == null) { m_inventoryMgr = SingletonComponent<InventoryManager>.Instance; }
        ItemDetails pcItemData = m_inventoryMgr.GetByDBID(_db_id);
        // A null result goes to the overload's empty-item branch, which clears the panel.
        ShowItem(pcItemData, showCell, showSkillDescriptions);
    }

    /// <summary>
    /// Writes stats for a point between two items: ratio 0 shows the old values, ratio 1 the new
    /// ones. Nothing happens when either item is null or when the new item is not equipment.
    /// </summary>
    public void ShowItemVsOld(ItemDetails p_newItem, ItemDetails p_oldItem, float p_ratio)
    {
        if(p_newItem == null || p_oldItem == null)
        {
            return;
        }
        if(p_newItem.IsEquipment)
        {
            // All four rows are shown at once, whatever the item kind.
            ShowStats(true, true);

            // Colours go to opaque white, not the panel alpha, so the green tags are the only
            // highlight.
            m_health.color = Color.white;
            m_armour.color = Color.white;
            m_damage.color = Color.white;
            m_critical.color = Color.white;

            int hp = 0;
            int arm = 0;
            int min = 0;
            int max = 0;
            float crit = 0f;

            int ohp = 0;
            int oarm = 0;
            int omin = 0;
            float ocrit = 0f;

            // Linear interpolation then floor: old hp 100, new hp 150 and ratio 0.5 give 50 * 0.5
            // + 100 = 125. A falling value also floors downward, so 99.5 becomes 99.
            hp = Mathf.FloorToInt((p_newItem.itemTypeWithSkill.hp - p_oldItem.itemTypeWithSkill.hp) * p_ratio + p_oldItem.itemTypeWithSkill.hp);
            arm = Mathf.FloorToInt((p_newItem.itemTypeWithSkill.armour - p_oldItem.itemTypeWithSkill.armour) * p_ratio + p_oldItem.itemTypeWithSkill.armour);
            min = Mathf.FloorToInt((p_newItem.itemTypeWithSkill.minDamage - p_oldItem.itemTypeWithSkill.minDamage) * p_ratio + p_oldItem.itemTypeWithSkill.minDamage);
            max = Mathf.FloorToInt((p_newItem.itemTypeWithSkill.maxDamage - p_oldItem.itemTypeWithSkill.maxDamage) * p_ratio + p_oldItem.itemTypeWithSkill.maxDamage);
            crit = (p_newItem.itemTypeWithSkill.critical - p_oldItem.itemTypeWithSkill.critical) * p_ratio + p_oldItem.itemTypeWithSkill.critical;

            // The old values are floored the same way so that they compare directly with the
            // interpolated ones.
            ohp = Mathf.FloorToInt(p_oldItem.itemTypeWithSkill.hp);
            oarm = Mathf.FloorToInt(p_oldItem.itemTypeWithSkill.armour);
            omin = Mathf.FloorToInt(p_oldItem.itemTypeWithSkill.minDamage);
            ocrit = p_oldItem.itemTypeWithSkill.critical;

            if(p_newItem.IsWeapon)
            {
                // Weapon bonuses grow as "+old" then green "->+new", and only when the value is
                // nonzero and above the old one. For example, ohp 10 and hp 14 give "+10" followed
                // by green "->+14". Otherwise the plain interpolated number is shown.
                if (hp != 0 && hp > ohp)
                    m_health.text = "+" + ohp.ToString() + NBColorTags.TAG_GREEN + "->+" + hp.ToString() + NBColorTags.TAG_END;
                else
                    m_health.text = hp.ToString();
                if (arm != 0 && arm > oarm)
                    m_armour.text = "+" + oarm.ToString() + NBColorTags.TAG_GREEN + "->+" + arm.ToString() + NBColorTags.TAG_END;
                else
                    m_armour.text = arm.ToString();
                // Damage and critical are rewritten only when they grow; otherwise the labels keep
                // the text they already had.
                if (min > omin)
                    m_damage.text = Mathf.FloorToInt(p_oldItem.itemTypeWithSkill.minDamage) + "-" + Mathf.FloorToInt(p_oldItem.itemTypeWithSkill.maxDamage) + NBColorTags.TAG_GREEN + "->" + min + "-" + max + NBColorTags.TAG_END;
                if (crit > ocrit)
                    m_critical.text = string.Format("{0:0.00}%" + NBColorTags.TAG_GREEN + "->{1:0.00}%" + NBColorTags.TAG_END, ocrit, crit);
            }
            else if(p_newItem.IsArmour)
            {
                // Armour damage is written as "+old" then green "->+new" from the floored minimum
                // values.
                if (min > omin)
                {
                    if (min != 0)
                        m_damage.text = "+" + omin.ToString() + NBColorTags.TAG_GREEN + "->+" + min.ToString() + NBColorTags.TAG_END;
                    else
                        m_damage.text = Mathf.FloorToInt(p_newItem.itemTypeWithSkill.minDamage) + "-" + Mathf.FloorToInt(p_newItem.itemTypeWithSkill.maxDamage) + "->" + NBColorTags.TAG_GREEN + min + "-" + max + NBColorTags.TAG_END;
                }
                // Armour critical is written only when it is positive and above the old value,
                // with a "+" before both numbers.
                if (crit > 0 && crit > ocrit)
                {
                    m_critical.text = string.Format("+{0:0.00}%" + NBColorTags.TAG_GREEN + "->+{1:0.00}%" + NBColorTags.TAG_END, ocrit, crit);
                }
                // Armour health and armour are shown without a "+", unlike the weapon branch.
                if (hp > ohp)
                {
                    m_health.text = ohp.ToString() + NBColorTags.TAG_GREEN + "->" + hp.ToString() + NBColorTags.TAG_END;
                }
                if (arm > oarm)
                {
                    m_armour.text = oarm.ToString() + NBColorTags.TAG_GREEN + "->" + arm.ToString() + NBColorTags.TAG_END;
                }
            }

            SkillVisual skillVisual = p_newItem.skill.visual;
            // Skill strengths use the same formula, without flooring: old 10, new 20 and ratio
            // 0.25 give 12.5.
            float selfSkillValue = (p_newItem.skill.directValue - p_oldItem.skill.directValue) * p_ratio + p_oldItem.skill.directValue;
            float assistSkillValue = (p_newItem.skill.assistValue - p_oldItem.skill.assistValue) * p_ratio + p_oldItem.skill.assistValue;

            // Descriptions are rewritten only for non-base equipment with a real skill. The self
            // label text is changed, but sprite and label visibility are left as they were.
            if (p_newItem.IsEquipment && !p_newItem.IsBaseItem && !p_newItem.IsEssence
                && skillVisual.skill != ItemEnum.Skill.WEAPON_NONE && skillVisual.skill != ItemEnum.Skill.ARMOUR_NONE)
            {
                m_labelSkillSelf.text = SingletonComponent<NBLocalization>.Instance.Get(skillVisual.label_self);
                m_labelSkillSelfDesc.enabled = true;
                string descriptionSelf = SingletonComponent<NBLocalization>.Instance.Get(skillVisual.description_self);
                // Green is opened just before the first "{" placeholder. It is closed at the next
                // space after it, so the tag wraps only the number token. If there is no "{",
                // no tag is put in.
                int index = descriptionSelf.IndexOf("{");
                if (index >= 0)
                {
                    descriptionSelf = descriptionSelf.Insert(index, NBColorTags.TAG_GREEN);
                }
                // The space search starts at the position of the inserted tag. When the
                // placeholder is the last token no space follows, so no end tag is added and the
                // green runs to the end of the text.
                int enIndex = index >= 0 ? descriptionSelf.IndexOf(" ", index) : -1;
                if (enIndex > index)
                {
                    descriptionSelf = descriptionSelf.Insert(enIndex, NBColorTags.TAG_END);
                }
                // Formatting is done only when a "{0" placeholder exists; other descriptions are
                // shown as they are, with their colour tag.
                if (descriptionSelf.Contains("{0"))
                {
                    if(p_newItem.skill.selfAction == SkillEnum.SelfSkill.Critical)
                    {
                        // "#.00" always prints two decimals, so 12.5 gives "12.50". "#.##" drops
                        // trailing zeros, so 12.5 gives "12.5". Under "#.00" a value below one has
                        // no leading digit: 0.5 gives ".50".
                        m_labelSkillSelfDesc.text = string.Format(descriptionSelf, selfSkillValue.ToString("#.00"));
                    }
                    else
                    {
                        m_labelSkillSelfDesc.text = string.Format(descriptionSelf, selfSkillValue.ToString("#.##"));
                    }
                }
                else
                {
                    Dbg.Log("No text need to be replaced in self skill description", Dbg.NBLogType.COMMON_LOG);
                    m_labelSkillSelfDesc.text = descriptionSelf;
                }

                // Only weapons have an assist skill; its description gets the same tag insertion
                // and formatting as the self skill.
                if (p_newItem.IsWeapon)
                {
                    m_labelSkillAssist.text = SingletonComponent<NBLocalization>.Instance.Get(skillVisual.label_assist);
                    string descriptionAssist = SingletonComponent<NBLocalization>.Instance.Get(skillVisual.description_assist);
                    int index2 = descriptionAssist.IndexOf("{");
                    if (index2 >= 0)
                    {
                        descriptionAssist = descriptionAssist.Insert(index2, NBColorTags.TAG_GREEN);
                    }
                    int enIndex2 = index2 >= 0 ? descriptionAssist.IndexOf(" ", index2) : -1;
                    if (enIndex2 > index2)
                    {
                        descriptionAssist = descriptionAssist.Insert(enIndex2, NBColorTags.TAG_END);
                    }

                    if (descriptionAssist.Contains("{0"))
                    {
                        // The assist buff-critical action takes the two-decimal format, like the
                        // self critical action.
                        if (p_newItem.skill.assistAction == SkillEnum.AssistSkill.BuffCritical)
                        {
                            m_labelSkillAssistDesc.text = string.Format(descriptionAssist, assistSkillValue.ToString("#.00"));
                        }
                        else
                        {
                            m_labelSkillAssistDesc.text = string.Format(descriptionAssist, assistSkillValue.ToString("#.##"));
                        }
                    }
                    else
                    {
                        Dbg.Log("No text need to be replaced in assist skill description", Dbg.NBLogType.COMMON_LOG);
                        m_labelSkillAssistDesc.text = descriptionAssist;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Main display. Order matters: clones are rebuilt first, then texts and stats, then skills,
    /// and the cell and stars last. p_ignoreColor keeps the stats white and skips the comparison
    /// tag in skill descriptions.
    /// </summary>
    public void ShowItem(ItemDetails _item, bool showCell = true, bool showSkillDescriptions = true, bool p_ignoreColor = false)
    {
        // The stars may have been destroyed by a reward or gold display, so they are rebuilt here.
        if (!m_cell) { InitInventoryCell(); }
        if (!m_tiers) { InitTiers(); }

        // ItemManager.s_NULL_DATA is treated like null: the panel is cleared, the cell is hidden
        // and the stars are set to an empty tier.
        if ( _item == null || _item == ItemManager.s_NULL_DATA )
        {
            m_name.text				= string.Empty;
			
			if ( null != m_setName )
				m_setName.text			= string.Empty;
            // The level keeps its "LVL " prefix with no number, while the other texts are emptied.
            m_level.text			= "LVL ";

            m_health.text			= string.Empty;
            m_armour.text			= string.Empty;
            m_damage.text			= string.Empty;
            m_critical.text			= string.Empty;

            m_spriteSkillSelf.enabled	= false;
            m_spriteSkillAssist.enabled  = false;
            m_labelSkillSelf.enabled = false;
            m_labelSkillAssist.enabled = false;

            if (m_descriptionHeadline)
            {
                m_descriptionHeadline.enabled = false;
                m_descriptionHeadline.text = string.Empty;
            }
            if (m_descriptionContent)
            {
                m_descriptionContent.enabled = false;
                m_descriptionContent.text = string.Empty;
            }

            if (m_labelSkillSelfDesc)
            {
                m_labelSkillSelfDesc.enabled = false;
            }
            if (m_labelSkillAssistDesc)
            {
                m_labelSkillAssistDesc.enabled = false;
            }

            m_cell.m_hidden   = true;
            m_cell.Empty      = true;
            if ( m_tiers != null )
            {
                m_tiers.SetEmptyTier();
            }

            Dbg.LogWarn ("Cannot print null/Dummy Item info.", Dbg.NBLogType.COMMON_WARNING);

            // Hides the four stat rows, which are only cleared in the code above; the no-skill
            // label is left unchanged.
            ShowStats(false,false); // basic item info
            return;
        }

        m_name.text	= SingletonComponent<NBLocalization>.Instance.Get(_item.Name);

        // The set name is cleared first and filled again only for equipment whose set is found.
        if( null != m_setName )
			m_setName.text = string.Empty;
      
		// Level 7 with tier maximum 10 gives "LVL 7/10". Level 12 with maximum 10 is logged and
		// shown as "LVL 10/10".
		if( _item.Level <= _item.MaxLevelInTier )
			m_level.text = "LVL " + _item.Level + "/" + _item.MaxLevelInTier;
		else
		{
			Dbg.LogWarn( "Strange situation, the level is higher than the max level, item : " + _item.ToString(), Dbg.NBLogType.COMMON_WARNING );
			m_level.text = "LVL " + _item.MaxLevelInTier + "/" + _item.MaxLevelInTier;
		}
		
      
        // Player data supplies the item equipped in the same part, used for stat colours and skill
        // comparison tags.
        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        if (_item.IsEquipment)
        {
            ShowStats(true,true); // basic item info

            ArmorSet set;
            // The set is looked up by the equipment's set id and special flag; its name is shown
            // only when a set is found and m_setName is assigned.
            set = SingletonComponent<ItemManager>.Instance.GetArmorSet( _item.equipment.setID, _item.equipment.isSpecial );
            if( null != set && null != m_setName )
				m_setName.text = SingletonComponent<NBLocalization>.Instance.Get(set.name);

            // Floored for display; the colour comparison further down uses the raw unfloored
            // values.
            int hp = Mathf.FloorToInt(_item.itemTypeWithSkill.hp);	// item hp
            int arm = Mathf.FloorToInt(_item.itemTypeWithSkill.armour);	// item armour
            int min = Mathf.FloorToInt(_item.itemTypeWithSkill.minDamage);	// item min damage
            float crit = _item.itemTypeWithSkill.critical; 					// chance of critical hit

            if( _item.IsWeapon )
            {
                // Weapon health and armour are bonuses, so nonzero values get a "+": 5 gives "+5"
                // and 0 gives "0".
                if ( hp != 0 )
                {
                    m_health.text	 = "+" + hp.ToString();
                } else
                {
                    m_health.text	 = hp.ToString();
                }

                if( arm != 0 )
                {
                    m_armour.text	 = "+" + arm.ToString();
                } else
                {
                    m_armour.text	 = arm.ToString();
                }

                // Damage is shown as a floored range, for example 12.7 and 18.2 give "12-18".
                // Critical always has two decimals, so 3.456 gives "3.46%".
                m_damage.text    = Mathf.FloorToInt(_item.itemTypeWithSkill.minDamage) + "-" + Mathf.FloorToInt(_item.itemTypeWithSkill.maxDamage);
                m_critical.text  = string.Format("{0:0.00}%", crit);

            } else if( _item.IsArmour )
            {
                // Armour damage is a flat bonus: a nonzero floored minimum gives "+min", and a
                // zero minimum falls back to the "min-max" range.
                if ( min != 0 )
                {
                    m_damage.text	 = "+" + min.ToString();
                } else
                {
                    m_damage.text	 = Mathf.FloorToInt(_item.itemTypeWithSkill.minDamage) + "-" + Mathf.FloorToInt(_item.itemTypeWithSkill.maxDamage);
                }

                // Armour set critical shows a preceding "+" when its value is positive
                if (crit > 0.0f)
                {
                    m_critical.text = string.Format("+{0:0.00}%", crit);
                }
                else
                {
                    m_critical.text = string.Format("{0:0.00}%", crit);
                }

                m_health.text = hp.ToString();
                m_armour.text = arm.ToString();
            }

            // Show item compare result
            bool colorIsDefault = true;
            // The equipped item in the same part is compared only when it exists and has a
            // different DB_ID, so showing the equipped item itself leaves the stats white.
            ItemDetails pCurItemData = playerData.GetEquipmentData( _item.equipment.part ).itemDetails;
            if (_item.IsEquipment && pCurItemData != null && _item.DB_ID != pCurItemData.DB_ID)
            {
                // Each stat compares raw values; damage compares minimum damage only. New 12
                // against equipped 10 gives betterColor, and equal values give sameColor.
                m_health.color   = GetCompareColor(_item.itemTypeWithSkill.hp, pCurItemData.itemTypeWithSkill.hp);
                m_armour.color   = GetCompareColor(_item.itemTypeWithSkill.armour, pCurItemData.itemTypeWithSkill.armour);
                m_damage.color   = GetCompareColor(_item.itemTypeWithSkill.minDamage, pCurItemData.itemTypeWithSkill.minDamage);
                m_critical.color = GetCompareColor(_item.itemTypeWithSkill.critical, pCurItemData.itemTypeWithSkill.critical);
                colorIsDefault   = false;
            }
            // White with the panel alpha is applied when nothing was compared, or when
            // p_ignoreColor is set; the latter overrides any comparison colours set just above.
            if (colorIsDefault || p_ignoreColor)
            {
                Color tempColor = Color.white;
                tempColor.a = m_alpha;
                m_health.color = tempColor;
                m_armour.color = tempColor;
                m_damage.color = tempColor;
                m_critical.color = tempColor;
            }
        } else
        {
            // Non-equipment shows the loot description instead of stats.
            this.ShowEssence(_item);
            if (m_tiers != null && _item.IsEssence)
            {
                // Essences lose the star object entirely; DestroyImmediate makes m_tiers compare
                // as null at once, and the next ShowItem rebuilds it.
                DestroyImmediate(m_tiers.gameObject);
            } else if (m_tiers != null)
            {
                m_tiers.SetEmptyTier();
            }
        }

        // A level of zero or less hides the level text, overriding what was written above.
        if ( _item.Level <= 0 )
        {
            m_level.text = string.Empty;
        }

        SkillVisual visual = _item.skill.visual;
        // Skill widgets are used only for non-base equipment that is not an essence; every other
        // item ends in the branch that hides them all.
        if (_item.IsEquipment && !_item.IsBaseItem && !_item.IsEssence)
        {
            // A skill other than the two NONE values counts as real: the no-skill label is hidden
            // and the self sprite and label are shown.
            if (visual.skill != ItemEnum.Skill.WEAPON_NONE && visual.skill != ItemEnum.Skill.ARMOUR_NONE)
            {
                if (m_noSkillLabel != null)
                {
                    m_noSkillLabel.enabled = false;
                }

                m_spriteSkillSelf.enabled = true;
                m_labelSkillSelf.enabled = true;

                m_spriteSkillSelf.spriteName = visual.sprite_self;
                m_labelSkillSelf.text = SingletonComponent<NBLocalization>.Instance.Get(visual.label_self);
                if (showSkillDescriptions)
                {
                    m_labelSkillSelfDesc.enabled = true;
                    string descriptionSelf = SingletonComponent<NBLocalization>.Instance.Get(visual.description_self);
                    ItemDetails compareItemDetails = playerData.GetEquipmentData(_item.equipment.part).itemDetails;
                    // A comparison colour tag is inserted before the first "{" when the equipped
                    // item has the same skill type or is a base item. Only an opening tag is added
                    // here, with no end tag.
                    if (!p_ignoreColor && compareItemDetails != null)
                    {
                        if ((compareItemDetails.skill != null && compareItemDetails.skill.type == _item.skill.type) || compareItemDetails.IsBaseItem)
                        {
                            int index1 = descriptionSelf.IndexOf("{");
                            if (index1 >= 0)
                            {
                                descriptionSelf = descriptionSelf.Insert(index1, SingletonComponent<ItemManager>.Instance.GetCompareColorTag(_item.skill.directValue, compareItemDetails.skill.directValue));
                            }
                        }
                    }

                    // The same formatting rules apply as in ShowItemVsOld: self critical uses
                    // "#.00", and other actions use "#.##".
                    if (descriptionSelf.Contains("{0"))
                    {
                        if(_item.skill.selfAction == SkillEnum.SelfSkill.Critical)
                        {
                            //hard code for critical skill, the details documentation said it should be .00
                            m_labelSkillSelfDesc.text = string.Format(descriptionSelf, _item.skill.directValue.ToString("#.00"));
                        }
                        else
                        {
                            m_labelSkillSelfDesc.text = string.Format(descriptionSelf, _item.skill.directValue.ToString("#.##"));
                        }
                    }
                    else
                    {
                        Dbg.Log("No text need to be replaced in self skill description", Dbg.NBLogType.COMMON_LOG);
                        m_labelSkillSelfDesc.text = descriptionSelf;
                    }
                }

                // The assist skill is shown only for weapons, with the same comparison tag and
                // formatting rules as the self skill.
                if (_item.IsWeapon)
                {
                    m_spriteSkillAssist.enabled = true;
                    m_labelSkillAssist.enabled = true;
                    m_spriteSkillAssist.spriteName = visual.sprite_assist;
                    m_labelSkillAssist.text = SingletonComponent<NBLocalization>.Instance.Get(visual.label_assist);
                    if (showSkillDescriptions)
                    {
                        m_labelSkillAssistDesc.enabled = true;
                        string descriptionAssist = SingletonComponent<NBLocalization>.Instance.Get(visual.description_assist);
                        ItemDetails compareItemDetails = playerData.GetEquipmentData(_item.equipment.part).itemDetails;
                        if (!p_ignoreColor && compareItemDetails != null)
                        {
                            if ((compareItemDetails.skill != null && compareItemDetails.skill.type == _item.skill.type) || compareItemDetails.IsBaseItem)
                            {
                                int index1 = descriptionAssist.IndexOf("{");
                                if (index1 >= 0)
                                {
                                    descriptionAssist = descriptionAssist.Insert(index1, SingletonComponent<ItemManager>.Instance.GetCompareColorTag(_item.skill.assistValue, compareItemDetails.skill.assistValue));
                                }
                            }
                        }

                        if (descriptionAssist.Contains("{0"))
                        {
                            if (_item.skill.assistAction == SkillEnum.AssistSkill.BuffCritical)
                            {
                                //hard code for critical skill, the details documentation said it should be .00
                                m_labelSkillAssistDesc.text = string.Format(descriptionAssist, _item.skill.assistValue.ToString("#.00"));
                            }
                            else
                            {
                                m_labelSkillAssistDesc.text = string.Format(descriptionAssist, _item.skill.assistValue.ToString("#.##"));
                            }
                        }
                        else
                        {
                            Dbg.Log("No text need to be replaced in assist skill description", Dbg.NBLogType.COMMON_LOG);
                            m_labelSkillAssistDesc.text = descriptionAssist;
                        }
                    }
                    else
                    {
                        // A weapon with descriptions turned off hides every skill widget, the self
                        // ones included, so no skill is shown at all.
                        m_spriteSkillSelf.enabled = false;
                        m_labelSkillSelf.enabled = false;

                        m_labelSkillSelfDesc.enabled = false;

                        m_spriteSkillAssist.enabled = false;
                        m_labelSkillAssist.enabled = false;
       
                        if (m_labelSkillAssistDesc)
                        {
                            m_labelSkillAssistDesc.enabled = false;
                        }
                        
                    }
                }
                else
                {
                    // Non-weapon equipment always hides the assist widgets, and hides the self
                    // widgets too when descriptions are off.
                    if (!showSkillDescriptions)
                    {
                        m_spriteSkillSelf.enabled = false;
                        m_labelSkillSelf.enabled = false;

                        m_labelSkillSelfDesc.enabled = false;
                    }

                    m_spriteSkillAssist.enabled = false;
                    m_labelSkillAssist.enabled = false;

                    if (m_labelSkillAssistDesc)
                    {
                        m_labelSkillAssistDesc.enabled = false;
                    }
                }
            }
            else
            {
                // Equipment without a real skill shows the no-skill label and hides every skill
                // widget.
                if (m_noSkillLabel != null)
                {
                    m_noSkillLabel.enabled = true;
                }

                m_spriteSkillSelf.enabled = false;
                m_labelSkillSelf.enabled = false;

                m_labelSkillSelfDesc.enabled = false;

                m_spriteSkillAssist.enabled = false;
                m_labelSkillAssist.enabled = false;

                m_labelSkillAssistDesc.enabled = false;
            }
        }
        else
        {
            // Base items, essences and other non-equipment hide every skill widget; the no-skill
            // label is shown for all of them except essences.
            m_spriteSkillSelf.enabled = false;
            m_labelSkillSelf.enabled = false;
            if (m_labelSkillSelfDesc)
            {
                m_labelSkillSelfDesc.enabled = false;
            }

            m_spriteSkillAssist.enabled = false;
            m_labelSkillAssist.enabled = false;
            if (m_labelSkillAssistDesc)
            {
                m_labelSkillAssistDesc.enabled = false;
            }

            if (m_noSkillLabel != null)
            {
                if (!_item.IsEssence)
                {
                    m_noSkillLabel.enabled = true;
                }
                else
                {
                    m_noSkillLabel.enabled = false;
                }
            }
        }

        // A hidden cell is also marked empty. Otherwise the item is assigned as the cell's data.
        if ( !showCell )
        {
            m_cell.m_hidden = true;
            m_cell.Empty    = true;
        } else
        {
            m_cell.data		= _item;
        }

        // set the tiers and stars, It must be IsEquipment!!!!
        if ( m_tiers != null && _item.IsEquipment)
        {
            // Alignment is re-applied before SetTier so that changes to m_starsAlignment after
            // creation are picked up.
            m_tiers.m_alignment = m_starsAlignment;
            m_tiers.SetTier( _item );
        }
    }

    /// <summary>
    /// Reuses the panel for a daily double-XP or double-loot bonus; the cell draws the icon from
    /// the given atlas and the name shows the localized description.
    /// </summary>
    public void ShowDoubleXpOrLoot(bool p_isDoubleXp, UIAtlas p_atlas)
    {
        if (!m_cell) { InitInventoryCell(); }
        
        if(p_isDoubleXp)
        {
            m_cell.ShowDoubleXp(p_atlas);
            m_name.text = SingletonComponent<NBLocalization>.Instance.Get("daily_bonus_double_xp_desc");
        }
        else
        {
            m_cell.ShowDoubleLoot(p_atlas);
            m_name.text = SingletonComponent<NBLocalization>.Instance.Get("daily_bonus_double_loot_desc");
        }
        m_level.text = string.Empty;
        // Description and skill texts are emptied but not disabled, and the stat texts are only
        // hidden by ShowStats at the end.
        m_descriptionContent.text = string.Empty;
        m_descriptionHeadline.text = string.Empty;

        m_spriteSkillSelf.enabled = false;
        m_spriteSkillAssist.enabled = false;

        m_labelSkillSelf.text = string.Empty;
        m_labelSkillSelfDesc.text = string.Empty;

        m_labelSkillAssist.text = string.Empty;
        m_labelSkillAssistDesc.text = string.Empty;

        // The stars are removed for bonus displays; ShowItem or an alpha change rebuilds them.
        if (m_tiers != null)
        {
            UnityEngine.Object.DestroyImmediate(m_tiers.gameObject);
        }

        this.ShowStats(false, false);  
    }

    /// <summary>
    /// Same layout as ShowDoubleXpOrLoot, used for a social or premium gacha bonus and its own
    /// localized name.
    /// </summary>
    public void ShowSocialOrPremGacha(bool p_isSocialGacha, UIAtlas p_atlas)
    {
        if (!m_cell) { InitInventoryCell(); }

        if (p_isSocialGacha)
        {
            m_cell.ShowSocialGacha(p_atlas);
            m_name.text = SingletonComponent<NBLocalization>.Instance.Get("daily_bonus_social_gacha");
        }
        else
        {
            m_cell.ShowPremGacha(p_atlas);
            m_name.text = SingletonComponent<NBLocalization>.Instance.Get("daily_bonus_prem_gacha");
        }
        m_level.text = string.Empty;
        m_descriptionContent.text = string.Empty;
        m_descriptionHeadline.text = string.Empty;

        m_spriteSkillSelf.enabled = false;
        m_spriteSkillAssist.enabled = false;

        m_labelSkillSelf.text = string.Empty;
        m_labelSkillSelfDesc.text = string.Empty;

        m_labelSkillAssist.text = string.Empty;
        m_labelSkillAssistDesc.text = string.Empty;

        // Destroyed immediately, so m_tiers compares as null at once and the next ShowItem
        // rebuilds it.
        if (m_tiers != null)
        {
            UnityEngine.Object.DestroyImmediate(m_tiers.gameObject);
        }

        this.ShowStats(false, false);  
    }

    private Color GetCompareColor(float itemValue, float equippedValue)
    {
        // A greater item value gives betterColor, a smaller one gives worseColor, and an equal one
        // gives sameColor. The alpha then comes from the alpha property, so comparison colours
        // follow the current fade.
        var ret = itemValue > equippedValue ? betterColor : itemValue < equippedValue ? worseColor : sameColor;
        ret.a = alpha;
        return ret;
    }
	
	/// <summary>
	/// Shows a gold amount in the cell. The stars are created when missing and then destroyed, so
	/// afterwards there is never a star object, and name, level, stats and skill widgets are
	/// emptied or hidden.
	/// </summary>
	public void ShowIgc( int p_gold)
    {
        if ( !m_cell )
			InitInventoryCell();
		
        if ( !m_tiers )
			InitTiers();
		
        if ( m_tiers != null )
        {
            UnityEngine.Object.DestroyImmediate(m_tiers.gameObject);
        }
		
        m_name.text		= string.Empty;
        m_level.text	= string.Empty;
        m_health.text	= string.Empty;
        m_armour.text	= string.Empty;
        m_damage.text	= string.Empty;
        m_critical.text	= string.Empty;

        m_spriteSkillSelf.enabled		= false;
        m_spriteSkillAssist.enabled		= false;
        m_labelSkillSelf.enabled		= false;
        m_labelSkillAssist.enabled		= false;
		
        if ( m_labelSkillSelfDesc )
			m_labelSkillSelfDesc.enabled = false;
		
        if ( m_labelSkillAssistDesc )
			m_labelSkillAssistDesc.enabled = false;

		// The cell is explicitly unhidden, since an earlier ShowItem may have hidden it.
		m_cell.m_hidden   		= false;
		
		// The stat row icons are disabled directly here instead of through ShowStats, and their
		// value labels are only emptied.
		m_healthLabel.enabled 	= false;
		m_armourLabel.enabled 	= false;
		m_damageLabel.enabled 	= false;
		m_criticalLabel.enabled = false;
		m_spriteSkillSelf.enabled = false;
		
		// Passes the gold amount to the cell together with two fixed numbers.
		m_cell.ShowIgc( p_gold, -50, -122 );
	}
}
