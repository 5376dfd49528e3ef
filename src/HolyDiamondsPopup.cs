/*
 * Runs a diamonds popup in one of two modes, REWARD or WARNING, which m_type selects before the
 * object is enabled. OnEnable shows the OK button for REWARD, and the back and treasure buttons
 * for WARNING. A click is matched to a button by comparing the sender with each button's game
 * object. It is then forwarded to the popup controller singleton as an "OnYes" or "OnClose"
 * message. The public setters fill the header, amount and info labels, putting amounts into
 * localized format strings.
 */
using UnityEngine;
      
public class HolyDiamondsPopup : MonoBehaviour {	
	
	public enum Type
	{
		REWARD, WARNING
	}			
	[SerializeField]
	private UILabel m_diamondsLabel;
	[SerializeField]
	private UILabel m_currentDiamondsLabel;
	[SerializeField]
	private UILabel m_infoLabel;
	[SerializeField]
	private UIButton m_okButton;
	[SerializeField]
	private UIButton m_backButton;
	[SerializeField]
	private UIButton m_treasureButton;
	[SerializeField]
	private NBUILocalize m_headerLabel;	
	/// <summary>
	/// Button visibility is read from this only in OnEnable, so a change while the popup is active
	/// takes effect only after it is enabled again.
	/// </summary>
	public Type m_type;
	
	// Use this for initialization
	void OnEnable ()
	{
		ShowButton( m_okButton, m_type == Type.REWARD );		
		ShowButton( m_backButton, m_type == Type.WARNING );
		ShowButton( m_treasureButton, m_type == Type.WARNING );
	}
	
	
	/// <summary>
	/// Buttons are checked in the order OK, back, treasure; a sender that matches none of them does
	/// nothing.
	/// </summary>
	private void OnButtonClick( GameObject p_sender )
	{
		if( null != m_okButton && m_okButton.gameObject == p_sender )
		{
			OnYes ();
		}		
		else if( null != m_backButton && m_backButton.gameObject == p_sender )
		{
			OnClose ();			
		}
		else if( null != m_treasureButton && m_treasureButton.gameObject == p_sender )
		{
			// Without a main menu instance the treasure click does nothing at all, not even the
			// OnYes message. With one, OnYes is sent before the gacha page opens.
			MainMenu mainMenu = MainMenu.Instance;
			if( null != mainMenu )
			{
				OnYes ();
				mainMenu.ShowGachaPage( true );					
			}			
		}
	}
	
	private void OnYes ()
	{
		{
			if( null != UIPopupController.Instance )
			{
				// DontRequireReceiver means no error is raised if the controller has no OnYes
				// handler.
				UIPopupController.Instance.SendMessage( "OnYes", SendMessageOptions.DontRequireReceiver );	
			}			
		}		
	}
	
	private void OnClose ()
	{
		{
			if( null != UIPopupController.Instance )
			{
				UIPopupController.Instance.SendMessage( "OnClose", SendMessageOptions.DontRequireReceiver );	
			}
		}
	}
	
	public void ShowButton( UIButton p_button, bool p_show )
	{
		if( null != p_button )
		{
			p_button.gameObject.SetActiveRecursively( p_show );
		}		
	}
	
	public void SetHeader( string p_textKey )
	{
		if( null != m_headerLabel )
		{			
			m_headerLabel.Key = p_textKey;
		}
	}
	
	public void SetDiamondsNumber( int p_amount, Color p_color )
	{
		if( null != m_diamondsLabel )
		{
			// Joining the int with an empty string gives its decimal text, for example 250 becomes
			// "250".
			m_diamondsLabel.text = p_amount + "";
			m_diamondsLabel.color = p_color;
		}
	}
	
	public void SetCurrentDiamonds( string p_textKey, int p_amount )
	{		
		if( null == m_currentDiamondsLabel )
		{
			return;
		}
		
		NBLocalization localize = SingletonComponent<NBLocalization>.Instance;
		
		// Without the localization singleton the raw key is shown unformatted. With it, the amount
		// fills placeholder {0}, so "You have {0}" with 30 becomes "You have 30".
		string toUseString = p_textKey;
		if( null != localize )
		{
			string str = localize.Get( p_textKey );
			toUseString  = string.Format( str, p_amount );
		}
		m_currentDiamondsLabel.text = toUseString;
	}
	
	public void SetInfoWithReward( string p_textKey, int p_amount )
	{
		if( null == m_infoLabel )
		{
			return;
		}
		
		NBLocalization localize = SingletonComponent<NBLocalization>.Instance;
		
		string toUseString = p_textKey;
		if( null != localize )
		{
			string str = localize.Get( p_textKey );
			toUseString = string.Format( str, p_amount );
		}
		m_infoLabel.text = toUseString;
	}
	
	public void SetInfo( string p_textKey )
	{
		if( null != m_infoLabel )
		{
			// Here only the key on the label's localize component is set, and no text is written
			// directly; a label without that component stays unchanged.
			NBUILocalize localize = m_infoLabel.GetComponent< NBUILocalize >();
			if( null != localize )
			{
				localize.Key = p_textKey;
			}			
		}
	}
}
