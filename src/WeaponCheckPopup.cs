/*
 * Shows a popup that compares a weapon with a dungeon. While the popup exists, MainMenu's shared
 * back button is deactivated in Start and reactivated on destroy. SetInfo fills the weapon cell,
 * the tier stars and the labels. It shows the element symbols and levels of both side by side,
 * colouring the weapon's element and level by how they relate to the dungeon's.
 */
using UnityEngine;

public class WeaponCheckPopup : MonoBehaviour
{
    [SerializeField] private InventoryCell m_weaponCell;
    [SerializeField] private UILabel m_dungeonName;
    [SerializeField] private UILabel m_dungeonElement;
    [SerializeField] private UILabel m_dungeonLevel;
    [SerializeField] private UILabel m_weaponName;
    [SerializeField] private UILabel m_weaponElement;
    [SerializeField] private UILabel m_weaponLevel;
    [SerializeField] private TiersStars m_tiersStars;
    /// <summary>
    /// Indexed by the integer value of an element, so element values must lie between 0 and 4.
    /// </summary>
    private string[] m_elementSymbol = { "[F]", "[E]", "[L]", "[W]", "[M]" };

    private void Start()
    {
        if (null == MainMenu.Instance)
        {
            return;
        }

        if (null != MainMenu.Instance.m_sharedBackButton)
        {
            MainMenu.Instance.m_sharedBackButton.gameObject.SetActiveRecursively(false);
        }
    }

    private void OnDestroy()
    {
        if (null == MainMenu.Instance)
        {
            return;
        }

        if (null != MainMenu.Instance.m_sharedBackButton)
        {
            MainMenu.Instance.m_sharedBackButton.gameObject.SetActiveRecursively(true);
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// Gives the content of the popup.
    /// </summary>
    /// <param name='p_weaponData'>
    /// Weapon to check.
    /// </param>
    /// <param name='p_dungeonData'>
    /// Current dungeon.
    /// </param>
    public void SetInfo(Equipment.Data p_weaponData, DungeonDbStruct p_dungeonData)
    {
        // Null weapon data leaves the popup unchanged; a missing localization instance is logged
        // and also stops the fill.
        if (null == p_weaponData)
        {
            return;
        }

        NBLocalization l_localization = SingletonComponent<NBLocalization>.Instance;
        if (null == l_localization)
        {
            Dbg.LogError("Missing instance for NBLocalization", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        if (null != m_weaponCell)
        {
            m_weaponCell.data = p_weaponData.itemDetails;
        }

        // Dungeon
        // -------
        if (null != m_dungeonName)
        {
            m_dungeonName.text = l_localization.Get(p_dungeonData.name);
        }

        if (null != m_dungeonElement)
        {
            m_dungeonElement.text = l_localization.Get("weaponcheck_element_label") + ": " + m_elementSymbol[(int)p_dungeonData.element];
        }

        if (null != m_dungeonLevel)
        {
            // The dungeon's level shown is its min value.
            m_dungeonLevel.text = l_localization.Get("weaponcheck_level_label") + ": " + p_dungeonData.min.ToString();
        }

        // Weapon
        // ------
        if (null != m_weaponName)
        {
            m_weaponName.text = l_localization.Get(p_weaponData.itemDetails.Name);
        }

        if (null != m_weaponElement)
        {
            string l_tagColor = NBColorTags.TAG_WHITE;
            // Green when the weapon element's weak element is the dungeon's element, red when the
            // dungeon element's weak element is the weapon's, and white otherwise.
            if (Element.GetWeakElement(p_weaponData.element) == p_dungeonData.element)
            {
                l_tagColor = NBColorTags.TAG_GREEN;
            }
            else if (Element.GetWeakElement(p_dungeonData.element) == p_weaponData.element)
            {
                l_tagColor = NBColorTags.TAG_RED;
            }

            // Only the label text up to the colon is coloured, because "[-]" ends the colour
            // before the element symbol.
            m_weaponElement.text = l_tagColor + l_localization.Get("weaponcheck_element_label") + ":[-] " + m_elementSymbol[(int)p_weaponData.element];
        }

        if (null != m_weaponLevel)
        {
            string l_tagColor = NBColorTags.TAG_WHITE;
            // Example: against a dungeon min of 10, a level 12 weapon is green, level 8 is red and
            // level 10 stays white; here the number itself is inside the colour.
            if (p_weaponData.itemDetails.Level > p_dungeonData.min)
            {
                l_tagColor = NBColorTags.TAG_GREEN;
            }
            else if (p_weaponData.itemDetails.Level < p_dungeonData.min)
            {
                l_tagColor = NBColorTags.TAG_RED;
            }

            m_weaponLevel.text = l_tagColor + l_localization.Get("weaponcheck_level_label") + ": " + p_weaponData.itemDetails.Level.ToString() + "[-]";
        }

        if (null != m_tiersStars)
        {
            m_tiersStars.SetTier(p_weaponData.itemDetails);
        }
    }
}
