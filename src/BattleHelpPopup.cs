using UnityEngine;

public class BattleHelpPopup : MonoBehaviour {
	
	/// <summary>
	/// The social points description.
	/// </summary>
	[SerializeField]
	private UILabel m_socialPointsDesc;
	
	/// <summary>
	/// The number of users description.
	/// </summary>
	[SerializeField]
	private UILabel m_userNumDesc;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Does nothing when DailyManager is absent, so the labels keep their previous text.
	/// </summary>
	public void SetupDisplay()
	{
		if (SingletonComponent<DailyManager>.Instance != null)
		{
			m_socialPointsDesc.text = SingletonComponent<DailyManager>.Instance.m_BattleHelpData.SocialPointsGained + " " + 
				SingletonComponent<NBLocalization>.Instance.Get("social_point");
			// The [00FF00]...[-] pair is NGUI colour markup that tints only the user count.
			m_userNumDesc.text = "[00FF00]" + SingletonComponent<DailyManager>.Instance.m_BattleHelpData.UserNum.ToString() + 
				"[-] " + SingletonComponent<NBLocalization>.Instance.Get("battle_help_desc1");
		}
	}
}
