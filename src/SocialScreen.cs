/*
 * A panel-stack social screen whose button ids map to pushes and whose back button pops. Every
 * currState assignment shows or hides the back button.
 */
using UnityEngine;

public class SocialScreen : NBUIMenuScreen
{
	/// <summary>
	/// Panel indexes in menuPanels must follow this order, because PopState casts the current panel
	/// index back to it.
	/// </summary>
	public enum ScreenState
	{
		HOME = 0,
		FRIENDS_LIST,
		FRIENDS_REQUEST,
		GIFT_MYSTERY_BOX,
		MESSAGE_BOX,
		
		CHARACTER_INFO,
		STRANGERS_LIST,
		FRIENDS_SEARCH,
	};
	
	public enum Choice
	{
		FRIEND_LIST = 0,
		FRIEND_REQUEST,
		GIFT_A_MYSTERY_BOX,
		MESSAGE_BOX,
	};
	
	private ScreenState _currState;
	public ScreenState currState
	{
		get { return _currState;}
		set 
		{ 
			_currState = value;
			// Outside HOME, the back button is shown and snapped to y -101 with a warning whenever
			// its height falls outside -102 to -100.
			if (_currState != ScreenState.HOME)
			{
				backButton.SetActiveRecursively(true);
				if (backButton.transform.localPosition.y > -100 || backButton.transform.localPosition.y < -102)
				{
					Vector3 tempPosition = backButton.transform.localPosition;
					tempPosition.y = -101;
					backButton.transform.localPosition = tempPosition;
					Dbg.LogWarn("The back button position is incorrect, move it to proper position");
				}
			}
			else
			{
				backButton.SetActiveRecursively(false);
			}
		}
	}
	
	private FriendCell _cellSelected;
	
	public override void Start()
	{
		PushState(ScreenState.HOME);
	}
	
	private void PushState(ScreenState nextState)
    {
        int index = (int)nextState;
        if (index < 0 || index >= menuPanels.Length)
        {
            return;
        }
        // Unlike SocialMenuScreen, the panel is pushed before currState is set.
        PushPanel(menuPanels[index]);
        currState = nextState;
    }

    private void PopState()
    {
        PopPanel(true);
        ScreenState nextState = (ScreenState)GetCurrentPanelIndex();
        currState = nextState;
    }
	
	private void OnButtonClick(GameObject source)
	{
		// The button's UIButtonMessage id is read as a Choice, and ids outside the enum fall
		// through to the default case.
		UIButtonMessage m = source.GetComponent<UIButtonMessage>();
		int id = m.id;
		switch ((Choice)id)
        {
	        case Choice.FRIEND_LIST: OnFriendListSelected();
	            break;
	        case Choice.FRIEND_REQUEST: OnFriendRequestSelected();
	            break;
	        case Choice.GIFT_A_MYSTERY_BOX: OnGiftSelected();
	            break;
	        case Choice.MESSAGE_BOX: OnMessageBoxSelected();
	            break;
	
	        default: break;
        }
	}
	
	private void OnFriendListSelected()
	{
		PushState(ScreenState.FRIENDS_LIST);
	}
	
	private void OnFriendRequestSelected()
	{
		PushState(ScreenState.FRIENDS_REQUEST);
	}
	
    
	private void OnGiftSelected()
	{
		Dbg.LogWarn("Gift Mystery Box");
	}
	
	private void OnMessageBoxSelected()
	{
		Dbg.LogWarn("Message Box");
	}
	
	private void OnBack()
    {
        PopState();
    }
	
}
