/*
 * Shows or hides the social menu's buttons according to the SNS login state and locks them while a
 * tutorial is unfinished. On enable it also asks its parent SocialMenuScreen to refresh the badge
 * counts.
 */
using UnityEngine;

public class SocialMenuPanel : StandardMenuPanel
{
	[SerializeField] private NBUILocalize m_connectString = null;

	public override void OnEnable()
	{
		base.OnEnable();
		EnableButtonsByFBLoginStatus();

		SocialMenuScreen socialMenuScreen = parentScreen as SocialMenuScreen;
		if (socialMenuScreen != null)
		{
			socialMenuScreen.UpdateRedIconNum();
		}

		if (null != m_connectString)
		{
			m_connectString.Key = "social_fb_connect";
		}
	}

	public void EnableButtonsByFBLoginStatus()
	{
		bool isLogon = SingletonComponent<SocialManager>.Instance.IsSNSLogin();

		TutorialManager tutorialManager = SingletonComponent<TutorialManager>.Instance;
		// True only when a TutorialManager exists and not every tutorial is complete. With no
		// manager, the buttons stay unlocked.
		bool isAnyTutorialProcessing = tutorialManager!=null && false==tutorialManager.IsCompleted(Tutorial.State.All);

		// Update: Now we simply support FB login
		for (int i=0; i<buttons.Length; i++)
		{
			if (null == buttons[i])
				continue;

			// Only FB Connect need hide after login
			if (i == (int)SocialMenuScreen.Choice.FBCONNECT)
				buttons[i].SetActiveRecursively(!isLogon);
			else
				buttons[i].SetActiveRecursively(isLogon);
			
			// Disable all buttons if any tutorial aren't completed.
			if( isAnyTutorialProcessing )
			{
				UIButton btn = buttons[i].GetComponent<UIButton>();
				btn.isLocked = true;
			}
			else
			{
				UIButton btn = buttons[i].GetComponent<UIButton>();
				if (btn != null)
					btn.isLocked = false;
			}
		}
	}
}
