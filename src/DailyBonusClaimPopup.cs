/*
 * Fills a reward popup's title, description, item cell and two "double" sprites, either from one
 * daily bonus record or from a generic announcement reward. ShowDailyBonusData switches on the
 * record's TypeId to decide what the inventory cell shows and which double-bonus sprites are
 * visible. ShowReward does the same for a reward type string. Both write to the same serialized
 * widgets, so each call overwrites whatever the previous call set, except for widgets that a given
 * branch leaves alone.
 */
using UnityEngine;

/*
    - 5 : Social Gacha , 6 : Premium Gacha
*/
public class DailyBonusClaimPopup : MonoBehaviour {
  [SerializeField]
  private InventoryCell m_invCell;
  [SerializeField]
  private UILabel m_title;
  [SerializeField]
  private UILabel m_desc;
  [SerializeField]
  private UISprite m_double_chest;
  [SerializeField]
  private UISprite m_double_text;
  
  private Models.DailyBonusData m_data;
  
  /// <summary>
  /// Title and description start as generic localized text. Only some branches replace the
  /// description, so the sc, pc and default branches keep "daily_login_desc".
  /// </summary>
  public void ShowDailyBonusData(Models.DailyBonusData p_data, UIAtlas p_cellAtlas, UIAtlas p_treasureAtlas){
    m_title.text = SingletonComponent<NBLocalization>.Instance.Get("daily_bonus");
    m_desc.text = SingletonComponent<NBLocalization>.Instance.Get("daily_login_desc");
    
    m_data = p_data;
    // The switch keys off the record kept in m_data, which is the same object as p_data.
    switch (m_data.TypeId){
    case 1: // item
      m_double_chest.enabled = false;
      m_double_text.enabled = false;
      
      // Full item data with a non-empty ItemId wins, and it is the only branch that names the item
      // in the description. Otherwise a bare item id in Item fills the cell, keeping the generic
      // description. If neither is present, the cell keeps its previous contents.
      if (p_data.MyItemData != null && !string.IsNullOrEmpty(p_data.MyItemData.ItemId)) {
        ItemDetails id = SingletonComponent<ItemManager>.Instance.CreateItemDetails(p_data.MyItemData.ItemId,p_data.MyItemData.ItemTier, p_data.MyItemData.ItemLevel);
        m_invCell.data = id;
        m_desc.text = string.Format(
          SingletonComponent<NBLocalization>.Instance.Get("you_got_daily_bonus_item"),
          id.Name);
      }
      else if(!string.IsNullOrEmpty(p_data.Item)) {
        ItemDetails id = SingletonComponent<ItemManager>.Instance.CreateItemDetails(p_data.Item);
        m_invCell.data = id;
      }
      break;
    case 2: // igc
      m_double_chest.enabled = false;
      m_double_text.enabled = false;
      
      int igc_amount = 0;
      // Item must hold a decimal integer here. For example, "250" gives 250 and the text
      // "you_got_daily_bonus_igc" formatted with "250". A non-numeric string makes int.Parse throw
      // a FormatException, and a null string makes it throw an ArgumentNullException, so the popup
      // is left half filled.
      igc_amount = int.Parse(p_data.Item);
      m_invCell.ShowIgc(igc_amount, 20f, -52f);
      
      m_desc.text = string.Format(
        SingletonComponent<NBLocalization>.Instance.Get("you_got_daily_bonus_igc"),
        igc_amount.ToString());
      break;
    case 3: // sc
      // The sc and pc types hide the whole cell and do not touch the double sprites, so those keep
      // whatever enabled state they already had.
      m_invCell.gameObject.SetActiveRecursively(false);
      break;
    case 4: // pc
      m_invCell.gameObject.SetActiveRecursively(false);
      break;
    case 5: // Social Gacha
      m_double_chest.enabled = false;
      m_double_text.enabled = false;
      
      // A gacha reward shows a concrete item only once it is Marked and carries item data with an
      // id. Until then, the cell shows the gacha art from the treasure atlas. The Social and
      // Premium cases are identical, and both use ShowSocialGacha.
      if (p_data.Marked && p_data.MyItemData != null && !string.IsNullOrEmpty(p_data.MyItemData.ItemId)) {
        ItemDetails id = SingletonComponent<ItemManager>.Instance.CreateItemDetails(p_data.MyItemData.ItemId, p_data.MyItemData.ItemTier, p_data.MyItemData.ItemLevel);
        m_invCell.data = id;
        m_desc.text = string.Format(
          SingletonComponent<NBLocalization>.Instance.Get("you_got_daily_bonus_item"),
          id.Name);
      }
      else {
        m_invCell.ShowSocialGacha(p_treasureAtlas);
      }
      
      break;
    case 6: // Premium Gacha
      m_double_chest.enabled = false;
      m_double_text.enabled = false;
      
      if (p_data.Marked && p_data.MyItemData != null && !string.IsNullOrEmpty(p_data.MyItemData.ItemId)) {
        ItemDetails id = SingletonComponent<ItemManager>.Instance.CreateItemDetails(p_data.MyItemData.ItemId, p_data.MyItemData.ItemTier, p_data.MyItemData.ItemLevel);
        m_invCell.data = id;
        m_desc.text = string.Format(
          SingletonComponent<NBLocalization>.Instance.Get("you_got_daily_bonus_item"),
          id.Name);
      }
      else {
        m_invCell.ShowSocialGacha(p_treasureAtlas);
      }
      
      break;
    case 7: // double xp
      // Double XP empties the cell and shows only the text sprite, moved to local y = 0 while
      // keeping its x and z.
      m_invCell.HideChildren();
      m_invCell.EnableChildren(false);
      
      m_double_chest.enabled = false;
      m_double_text.enabled = true;
      m_double_text.spriteName = "double_xp";
      m_double_text.transform.localPosition = new Vector3(
        m_double_text.transform.localPosition.x,
        0,
        m_double_text.transform.localPosition.z);
      
      m_desc.text = SingletonComponent<NBLocalization>.Instance.Get("you_got_daily_bonus_double_xp");
      break;
    case 8: // double loot
      // Double loot also empties the cell, but enables the chest sprite as well and puts the text
      // sprite at local y = -20.
      m_invCell.HideChildren();
      m_invCell.EnableChildren(false);
      
      m_double_chest.enabled = true;
      m_double_text.enabled = true;
      m_double_text.spriteName = "double_loot_2";
      m_double_text.transform.localPosition = new Vector3(
        m_double_text.transform.localPosition.x,
        -20,
        m_double_text.transform.localPosition.z);
      m_desc.text = SingletonComponent<NBLocalization>.Instance.Get("you_got_daily_bonus_double_loot");
      break;
    default: // Nothing
      // Unknown type ids hide the cell and keep the generic description.
      m_invCell.gameObject.SetActiveRecursively(false);
      break;
    }
  }
  
  /// <summary>
  /// The description is cleared first, so an unknown type leaves it empty. The double sprites are
  /// always hidden for rewards.
  /// </summary>
  public void ShowReward(string p_rewardType, int p_amount, ItemDetails p_itemData) {
    m_title.text = SingletonComponent<NBLocalization>.Instance.Get("announcement_reward_title");
    m_desc.text = string.Empty;
    
    m_double_chest.enabled = false;
    m_double_text.enabled = false;
    
    switch (p_rewardType) {
    case "IGC":
      m_invCell.ShowIgc(p_amount, 20f, -52f);
      m_desc.text = string.Format(SingletonComponent<NBLocalization>.Instance.Get("you_got_igc"), p_amount.ToString());
      break;
    case "PGC":
      m_invCell.ShowPgc(p_amount, 20f, -52f);
      m_desc.text = string.Format(SingletonComponent<NBLocalization>.Instance.Get("you_got_pgc"), p_amount.ToString());
      break;
    case "Item":
      // For "Item", p_itemData must be non-null, because its Name is read for the description.
      m_invCell.data = p_itemData;
      m_desc.text = string.Format(SingletonComponent<NBLocalization>.Instance.Get("you_got_item"), p_itemData.Name);
      break;
    default:
      // An unrecognized type is only logged, and the cell keeps its previous contents.
      Dbg.LogWarnEx("Unknown reward type : {0}", Dbg.NBLogType.COMMON_WARNING, p_rewardType);
      break;
    }
  }
  
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
