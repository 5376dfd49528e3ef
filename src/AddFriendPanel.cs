/*
 * Lets the player send a friend request by ID. Start shows the player's own Vallador ID in the
 * header and hides the info label. OnAddFriend resets the retry count and starts a request, and
 * SocialManager answers through OnFriendAddSuccess or OnFriendAddFail. Failure codes map to
 * localized messages in the info label, while a plain FAILED code sends the same request again
 * until the retry limit is reached.
 */
using UnityEngine;

/// <summary>
/// Add Friend Panel
/// </summary>
public class AddFriendPanel : MonoBehaviour
{
	/// <summary>
	/// Counts re-sends after FAILED responses for the current request; OnAddFriend sets it to 0,
	/// and RetryOnFail sets it back to 0 when it gives up.
	/// </summary>
	private int							m_retry;
	private int							m_retryMax = 5;

	/// <summary>
	/// These are localization keys, not display text; each goes through NBLocalization before it is
	/// shown.
	/// </summary>
	private string						m_yourValladorID					= "social_your_vallador_id";
	private string						m_addSuccessfullKey				= "social_friend_request_sent";
	private string						m_friendIdNotFound				= "social_friend_id_not_found";
	private string						m_commonError					= "social_add_friend_common_error";
	private string						m_friendLimitKey				= "social_friend_limit_reached";
	private string						m_requestBlockedKey				= "social_friend_request_blocked";
	private string						m_alreadyRequestKey				= "social_friend_already_requested";
	private string						m_requestingHeader				= "social_requesting_friend_header";
	private string						m_requestingContent				= "social_requesting_friend_content";
	private string						m_cannotAddYourself				= "social_cannot_add_yourself";
	private string						m_alreadyFriends				= "social_already_friends";
	private string						m_characterNotFound				= "social_character_not_found";

	public Color						m_addedColor					= Color.green;
	public Color						m_failColor						= Color.red;
	public UILabel						m_headerLabel					= null;
	public UILabel						m_inputID						= null;
	public UILabel						m_infoLabel						= null;
	
	private SocialManager				m_socialManager					= null;
	private UIPopupController			m_uiPopupController				= null;

	void Start()
	{
		m_uiPopupController = UIPopupController.Instance;
		m_socialManager = SingletonComponent<SocialManager>.Instance;
		
		m_infoLabel.gameObject.SetActiveRecursively(false);
		
		// Set vallador id
		string valladorID = SingletonComponent<NBLocalization>.Instance.Get(m_yourValladorID);
		// The localized header text must contain a format placeholder for the player's own Vallador
		// ID.
		string valladorIDAfter = string.Format(valladorID, SingletonComponent<Services>.Instance.ValladorId);
		m_headerLabel.text = valladorIDAfter;

		// Disable AppleStore promotion
		Transform appleStorePromoGroup = this.transform.FindChild("3-AppleStoreGroup");

		// The group is found by child name, so if the prefab child is renamed, only the warning
		// below is logged and the group stays visible.
		if(appleStorePromoGroup != null)
		{
			appleStorePromoGroup.gameObject.SetActiveRecursively(false);
		}
		else
		{
			Dbg.LogWarn("Unable to find \"3-AppleStoreGroup\" and disable it", Dbg.NBLogType.COMMON_WARNING);
		}
	}

	private void OnBack()
	{
		if(m_uiPopupController != null)
		{
			m_uiPopupController.CloseCurrentPopup();
		}
	}
	
	private void OnAppStoreClick(GameObject _obj)
	{
		Dbg.Log(" Go To AppStore. ", Dbg.NBLogType.COMMON_LOG);
	}
	
	private void OnAddFriend()
	{
		// If any of these references is missing, only a warning is logged and no request is sent.
		if(m_inputID == null || m_socialManager == null || m_uiPopupController == null)
		{
			Dbg.LogWarn(" Missing Managers or prefab connections. ", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		
		m_retry = 0;
		// Clears any loading popup left from an earlier attempt; AddFriend shows a new one for
		// each send.
		m_uiPopupController.HideLoadingPopup(true);
		m_infoLabel.gameObject.SetActiveRecursively(false);
		AddFriend();
	}
	
	private void AddFriend()
	{
		m_uiPopupController.ShowLoadingPopup(m_requestingHeader, m_requestingContent, true);
		// The label's text is sent as the friend ID, and the result arrives through
		// OnFriendAddSuccess or OnFriendAddFail.
		m_socialManager.AddFriend(m_inputID.text, "0", new SocialManager.SocialCallback(OnFriendAddSuccess), new SocialManager.SocialCallback(OnFriendAddFail));
	}
	
	private void OnFriendAddSuccess(ServiceResponseCodes _code)
	{
		Dbg.Log(" --> Friend Added <-- ", Dbg.NBLogType.COMMON_LOG);
		m_infoLabel.gameObject.SetActiveRecursively(true);
		m_infoLabel.text = SingletonComponent<NBLocalization>.Instance.Get(m_addSuccessfullKey);
		m_infoLabel.color = m_addedColor;
		m_uiPopupController.HideLoadingPopup(true);
	}
	
	private void ShowFailMessage(string _key)
	{
		m_uiPopupController.HideLoadingPopup(true);
		m_infoLabel.gameObject.SetActiveRecursively(true);
		m_infoLabel.text = SingletonComponent<NBLocalization>.Instance.Get(_key);
		m_infoLabel.color = m_failColor;
	}
	
	private void OnFriendAddFail(ServiceResponseCodes _code)
	{
		// Only FAILED is retried. Each listed EXCEPTION code shows its own message at once, and
		// any other code shows the common error.
		switch(_code)
		{
			case (ServiceResponseCodes.FAILED):
			{
				RetryOnFail();
				break;
			}
			case (ServiceResponseCodes.EXCEPTION_FRIEND_LIMIT_EXCEEDED):
			{
				ShowFailMessage(m_friendLimitKey);
				break;
			}
			case (ServiceResponseCodes.EXCEPTION_FRIEND_REQUEST_BLOCKED):
			{
				ShowFailMessage(m_requestBlockedKey);
				break;
			}
			case (ServiceResponseCodes.EXCEPTION_FRIEND_ALREADY_REQUESTED):
			{
				ShowFailMessage(m_alreadyRequestKey);
				break;
			}
			case (ServiceResponseCodes.EXCEPTION_FRIEND_ALREADY_APPROVED):
			{
				ShowFailMessage(m_alreadyFriends);
				break;
			}
			case (ServiceResponseCodes.EXCEPTION_FRIEND_ADD_YOURSELF):
			{
				ShowFailMessage(m_cannotAddYourself);
				break;
			}
			case (ServiceResponseCodes.EXCEPTION_USER_CHARACTER_NOT_FOUND):
			{
				ShowFailMessage(m_characterNotFound);
				break;
			}
			default:
			{
				ShowFailMessage(m_commonError);
				break;
			}
		}
	}
	
	private void RetryOnFail()
	{
		// With m_retryMax at 5, the first request plus five re-sends make six attempts. When the
		// sixth returns FAILED, m_retry is already 5, so the count resets and the ID-not-found
		// message is shown.
		if(m_retry < m_retryMax)
		{
			m_retry++;
			AddFriend();
		}
		else
		{
			m_retry = 0;
			ShowFailMessage(m_friendIdNotFound);
		}
	}
}
