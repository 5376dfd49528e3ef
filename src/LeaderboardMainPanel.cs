/*
 * Leaderboard menu panel whose buttons request global or social rankings from LeaderboardManager.
 * Every time the panel is enabled it hides the shop and social buttons. Each request handler shows
 * a network-wait popup before asking for data and plays a tap sound.
 */
using UnityEngine;

public class LeaderboardMainPanel : NBUIMenuPanel
{
    [SerializeField]
    UIButton            m_spShop;
    UIButton            m_social;
	void Awake ()
	{
		// Found by child name rather than serialized, so m_social stays null when no child has
		// that name, and OnEnable then skips it.
		Transform tmpTf = transform.FindChild("2 - Social");
		if(tmpTf != null)
		{
			m_social = tmpTf.gameObject.GetComponent<UIButton>();
		}   
	}

	void OnEnable()
	{
        if (m_spShop != null)
        {
            // Runs on every enable, so these buttons are hidden again each time the panel
            // reappears.
            m_spShop.gameObject.SetActiveRecursively(false);
        }

		if (m_social != null)
		{
			m_social.gameObject.SetActiveRecursively(false);    
		}  
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnGlobalBtnClick()
    {
        Dbg.Log("[Info] OnGlobalBtnClick()", Dbg.NBLogType.COMMON_LOG);

        UIPopupController.Instance.ShowLoadingPopupNetWait(true);

        SingletonComponent<LeaderboardManager>.Instance.GetGlobalLeaderboard(0);
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
    }

    public void OnSocialBtnClick()
    {
        Dbg.Log("[Info] OnSocialBtnClick()", Dbg.NBLogType.COMMON_LOG);

        UIPopupController.Instance.ShowLoadingPopupNetWait(true);

        SingletonComponent<LeaderboardManager>.Instance.GetSocailLeaderboard(0);
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
    }

    /// <summary>
    /// Only logs and plays the tap sound; it makes no leaderboard request.
    /// </summary>
    void OnSpShopBtnClick()
    {
        Debug.LogWarning("[Info] OnSpShopBtnClick()");
        
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);
    }
}
