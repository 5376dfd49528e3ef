/*
 * Builds the grid version of the daily bonus calendar and runs its claim flow. Start creates one
 * cell per DailyManager.DailyBonuses entry, placed row by row and keyed by Sequence, and dims past
 * days that were not marked. It also disables the "UI" layer and fades the overlay in. Closing
 * stamps today's cell. When the stamp animation ends, the claim popup opens, and its callback
 * ClosePopup restores the overlay and layer, shows the promotion popup and destroys this object.
 * OnDailyBonusPopupClose needs the cells that Start created.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;

/// <summary>
/// DailyBonusPopup is the main controller to control the whole dialy bonus popup. 
/// </summary>
public class DailyBonusPopup : MonoBehaviour
{
  #region publicvariables
  public UIAtlas m_TreasureAtlas;
  public DailyBonusCell BonusCellTemplate;
  #endregion
  
  #region Window layout
  [SerializeField] private UISprite m_overlay;
  [SerializeField] private float gridLeft = -332;
  [SerializeField] private float gridRight = 332;
  [SerializeField] private float gridTop = 128;
  [SerializeField] private float gridBottom = -145;
  [SerializeField] private int numberInColumn = 7;
  [SerializeField] private int numberInRow = 4;
  #endregion
  
  /// <summary>
  /// Set when closing and read by FinishStampAnim once the stamp animation finishes.
  /// </summary>
  private DailyBonusCell todayCell = null;

  #region privatevariables
  ///<value>Dictionary that maps from cell sequences to DailyBonusCell</value>
  public Dictionary<int, DailyBonusCell> BonusCells = new Dictionary<int, DailyBonusCell>();
  #endregion
  #region mono

  ///<summary>Use for initializing</summary>
  void Awake()
  {
  }

  ///<summary>Use for instantiates cells and placement of cells.</summary>
  void Start()
  {
    if (SingletonComponent<DailyManager>.Instance.DailyBonuses != null)
    {
      #region Generate Bonus Cells
      
      int index = 0;
      
      foreach (Models.DailyBonusData item in SingletonComponent<DailyManager>.Instance.DailyBonuses)
      {
        // The index advances even when the clone lacks a DailyBonusCell, which leaves an empty
        // grid slot.
        GameObject o = Instantiate(BonusCellTemplate.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
        o.transform.parent = this.transform;
        DailyBonusCell cell = o.GetComponent<DailyBonusCell>();
        if (cell != null)
        {
          cell.m_DailyBonusWinRef = this;
          cell.transform.localPosition = CalculatePosByIndex(index);
          cell.transform.localScale = Vector3.one;
          cell.SetDailyBonusData(item);
          // Dictionary.Add throws if two bonuses share a Sequence.
          this.BonusCells.Add(item.Sequence, cell);
        }
        
        index++;
      }
      #endregion
      
      #region [Past days is darker] [Not marked]
      foreach (int sequence in BonusCells.Keys)
      {
        // A day is dimmed to 0.3 brightness when its Sequence is below TodayIndex and it was never
        // marked.
        if (sequence < SingletonComponent<DailyManager>.Instance.TodayIndex && !BonusCells[sequence].m_data.Marked)
        {
          BonusCells[sequence].SetBrightness(0.3f);
        }
      }
      #endregion
      
      #region [Overlay Callback to Hide popup]
      
      // The "UI" layer stays disabled until ClosePopup turns it back on.
      UIPopupController.SetEnableLayer("UI", false);
      
      if (m_overlay == null)
      {
        // As a fallback, looks up a sibling named "Inventory Overlay" under the parent.
        Transform t = base.gameObject.transform.parent.FindChild("Inventory Overlay");
        if (t != null)
        {
          m_overlay = t.gameObject.GetComponent<UISprite>();
        }
      }
      if (m_overlay != null)
      {
        m_overlay.gameObject.active = true;
        m_overlay.SendMessage("FadeIn", null, SendMessageOptions.DontRequireReceiver);
      }
      else
      {
        Dbg.LogWarn("[Warn] Unable to find \"Overlay\", please add the link to this prefab.", Dbg.NBLogType.COMMON_WARNING);
      }
      #endregion
      
      SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_notification", 0.5f);
    }
  }
  #endregion
  #region public
  private Vector3 CalculatePosByIndex(int p_index)
  {
    // Fills rows first. With the defaults, index 9 is column 2, row 1: x = -332 + 664/6*2 ≈ -110.7
    // and y = 128 + (-273)/3 = 37. A column or row count of 1 divides by zero and gives non-finite
    // positions.
    int column_index = p_index % numberInColumn;
    int row_index = p_index / numberInColumn;
    return new Vector3(gridLeft + (gridRight - gridLeft) / (numberInColumn - 1) * column_index, gridTop + (gridBottom - gridTop) / (numberInRow - 1) * row_index, -1);
  }
  
  ///<summary>Use for handling the event of closing the popup</summary>
  ///<remarks>Switch over from the properly gift dialog of the day of login to the congratulations popup always.</remarks>
  public void OnDailyBonusPopupClose()
  {
    int pSeq = SingletonComponent<DailyManager>.Instance.TodayIndex;
    // Falls back to sequence 1 when TodayIndex is not positive or has no cell. The lookup then
    // throws if no cell 1 exists either.
    if (pSeq <= 0 || !BonusCells.ContainsKey(pSeq))
    {
      pSeq = 1;
    }
    todayCell = BonusCells[pSeq];
    // Prevents a second stamp animation from starting on repeated close taps.
    if (!todayCell.IsAnimatingStamp)
    {
      StartCoroutine(todayCell.AnimStamp(FinishStampAnim));
    }
    
    SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
  }
  
  private void FinishStampAnim()
  {
    UIPopupController.Instance.ShowDailyBonusClaim(
      todayCell.m_data, 
      todayCell.m_DailyBonusAtlas,
      m_TreasureAtlas,
      ClosePopup
      );
  }
  
  private void ClosePopup()
  {
    if (m_overlay != null)
    {
      m_overlay.SendMessage("FadeOut", null, SendMessageOptions.DontRequireReceiver);
      // Cleared so that a later call logs the warning instead of fading out again.
      m_overlay = null;
    }
    else
    {
      Dbg.LogWarn("[Warn] Unable to find \"Overlay\", please add the link to this prefab.", Dbg.NBLogType.COMMON_WARNING);
    }
    UIPopupController.SetEnableLayer("UI", true);
    MainMenu.Instance.ShowPromotionPopup();
    DestroyImmediate(base.gameObject);
  }
  #endregion
}
