/*
 * Fills the newer daily bonus claim popup from one bonus record. DailyManager.DisplayReward sets
 * the reward icon and amount through ref parameters. The record type then picks the art: PC gets a
 * gold frame and dragon head, and every other type gets a silver frame that is rescaled and moved.
 * The description comes from the "you_got_daily_bonus" template, with the value prefixed by "[D]"
 * for PC and "[G]" for IGC.
 */
using UnityEngine;
using System.Linq;

/*
    - 5 : Social Gacha , 6 : Premium Gacha
*/
public class DailyBonusClaimPopupNew : MonoBehaviour {
  [SerializeField]
  private UISprite m_rewardIcon;
  [SerializeField]
  private NBUILocalize m_amount;
  [SerializeField]
  private UISprite m_frame;
  [SerializeField]
  private UISprite m_dragonHead;
  [SerializeField]
  private NBUILocalize m_desc;
  
  void Start()
  {
  }
  
  void Update()
  {
  }
  
  public void ShowDailyBonusData(Models.DailyBonusData p_data)
  {
    SingletonComponent<DailyManager>.Instance.DisplayReward(p_data, ref m_rewardIcon, ref m_amount);
    string desc = SingletonComponent<NBLocalization>.Instance.Get("you_got_daily_bonus");
    if (p_data.TypeId == (int)Models.DailyBonusData.Type.PC) {
      m_frame.spriteName = "popup/gold_frame_shop_no_bg";
      m_dragonHead.spriteName = "popup/dragon_head_gold";
      // The template is formatted only when it holds a "{0" placeholder. Otherwise the raw
      // localized text is used.
      if (desc.Contains("{0")) {
        m_desc.Key = string.Format(desc, "[D]" + p_data.Item);
      } 
      else {
        m_desc.key = desc;
      }
    }
    else {
      m_frame.spriteName = "common/frame_silver";
      // Only the y scale and y position of the frame change; x and z are kept.
      m_frame.transform.localScale = new Vector3(m_frame.transform.localScale.x, 362, m_frame.transform.localScale.z);
      m_frame.transform.localPosition = new Vector3(m_frame.transform.localPosition.x, -23, m_frame.transform.localPosition.z);
      m_dragonHead.spriteName = "popup/message_box_dragonhead";
      
      if (p_data.TypeId == (int)Models.DailyBonusData.Type.Item) {
        if (desc.Contains("{0")) {
          m_desc.Key = string.Format(desc, p_data.Item);
        } 
        else {
          m_desc.key = desc;
        }
      } 
      else if (p_data.TypeId == (int)Models.DailyBonusData.Type.IGC) {
        // IGC formats the template without the placeholder check. Types other than PC, Item and
        // IGC leave m_desc unchanged.
        m_desc.Key = string.Format(desc, "[G]" + p_data.Item);
      }
    }
  }
  
  public void SetRewardIconPixelPerfect()
  {
    // Does nothing when no icon is assigned.
    if (m_rewardIcon != null) {
      m_rewardIcon.MakePixelPerfect();
    }
  }
  
  
}
