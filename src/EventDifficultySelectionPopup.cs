/*
 * Lets the player pick an event map difficulty. SetButtonMessageTarget routes the button messages
 * to this object, and SetButtonBpCost writes each difficulty's cost from GLOBAL.GAME_SETTINGS into
 * its label. A click compares the player's shield count with that cost. If it is enough, the
 * difficulty is stored on DungeonManager, the popup closes and the dungeon screen moves to friend
 * selection. If not, the popup closes and the battle point shop opens. No cost is deducted here.
 */
using UnityEngine;
/// <summary>
/// For event map only feature
/// </summary>
public class EventDifficultySelectionPopup : MonoBehaviour {
  [SerializeField] private UIButtonMessage[] m_buttonMessages;
  [SerializeField] private UILabel m_easy_btn_desc;
  [SerializeField] private UILabel m_normal_btn_desc;
  [SerializeField] private UILabel m_hard_btn_desc;
  // Use this for initialization
  void Start () {
  }
  
  // Update is called once per frame
  void Update () {
  }
  
  public void SetButtonMessageTarget() {
    foreach (UIButtonMessage it in m_buttonMessages)
    {
      // Without this, the buttons' messages such as OnEasyClick would not reach this component.
      it.target = this.gameObject;
    }
  }
  
  public void SetButtonBpCost() {
    // If localization is missing, the labels keep their existing text.
    if (SingletonComponent<NBLocalization>.Instance != null) {
      m_easy_btn_desc.text = string.Format(
        SingletonComponent<NBLocalization>.Instance.Get("event_easy_desc"),
        GLOBAL.GAME_SETTINGS.event_easy_cost.ToString()
      );
      m_normal_btn_desc.text = string.Format(
        SingletonComponent<NBLocalization>.Instance.Get("event_normal_desc"),
        GLOBAL.GAME_SETTINGS.event_normal_cost.ToString()
      );
      m_hard_btn_desc.text = string.Format(
        SingletonComponent<NBLocalization>.Instance.Get("event_hard_desc"),
        GLOBAL.GAME_SETTINGS.event_hard_cost.ToString()
      );
    }
  }
  
  public void OnEasyClick() {
    ChooseDifficulty((int)Models.DungeonDifficulty.EASY);
  }
  
  public void OnNormalClick() {
    ChooseDifficulty((int)Models.DungeonDifficulty.NORMAL);
  }
  
  public void OnHardClick() {
    ChooseDifficulty((int)Models.DungeonDifficulty.HARD);
  }
  
  private void ChooseDifficulty(int p_difficulty) {
    if (CheckBattlePointEnough(p_difficulty) == true) {
      SetDifficulty(p_difficulty);
    }
    else {
      UIPopupController.Instance.CloseCurrentPopup();
      SingletonComponent<StoreManager>.Instance.ShowInsufficientBattlePointShop();
    }
  }
  
  private void SetDifficulty(int p_difficulty = (int)Models.DungeonDifficulty.EASY)
  {
    // Without a DungeonManager, the difficulty is not stored, but the popup still closes and the
    // screen still advances.
    if (SingletonComponent<DungeonManager>.Instance != null) {
      SingletonComponent<DungeonManager>.Instance.CurrentEventDifficulty = p_difficulty;
      Dbg.LogEx("Event difficulty : {0}", Dbg.NBLogType.COMMON_LOG,
        SingletonComponent<DungeonManager>.Instance.CurrentEventDifficulty.ToString());
    }
    UIPopupController.Instance.CloseCurrentPopup();
    DungeonMenuScreen d_mScreen = MainMenu.Instance.currScreen as DungeonMenuScreen;
    // The state is pushed only when the current screen is a DungeonMenuScreen.
    if (d_mScreen != null)
    {
      d_mScreen.PushState(DungeonMenuScreen.ScreenState.FRIEND_SELECT);
    }
  }
  
  private bool CheckBattlePointEnough(int p_difficulty) {
    // A shield count equal to the cost is enough, so shield 5 against cost 5 passes. Missing
    // player data or an unknown difficulty returns false and leads to the shop.
    PlayerData data = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
    if (data != null) {
      switch (p_difficulty) {
      case (int)Models.DungeonDifficulty.EASY :
        return (data.m_userData.shield >= GLOBAL.GAME_SETTINGS.event_easy_cost);
      case (int)Models.DungeonDifficulty.NORMAL :
        return (data.m_userData.shield >= GLOBAL.GAME_SETTINGS.event_normal_cost);
      case (int)Models.DungeonDifficulty.HARD :
        return (data.m_userData.shield >= GLOBAL.GAME_SETTINGS.event_hard_cost);
      default:
        return false;
      }
    }
    return false;
  }
}
