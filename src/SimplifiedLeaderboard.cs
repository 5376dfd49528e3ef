/*
 * Fills a compact summary of the local player's leaderboard entry each time SetInfo is called,
 * reading it all from LeaderboardManager.m_player. The summary shows the rank, movement since the
 * last locally stored rank, name, title and score. Movement appears as a colored number and an
 * arrow sprite laid out to the right of the rank text.
 */
using UnityEngine;

public class SimplifiedLeaderboard : MonoBehaviour 
{
    /// <summary>
    /// Values index m_arrowSpriteName, so the enum order and the array order must stay the same.
    /// </summary>
    public enum RankMovement
    {
        Down = 0, // red
        NoChange = 1,
        Up = 2, // green
    }

    private string[] m_arrowSpriteName = {
	    "icon_small_arrow_down", "icon_small_arrow_nochange", "icon_small_arrow_up",
    };

	[SerializeField]
	private UILabel m_rank;

    [SerializeField]
    private UISprite m_rankUpDownTex;

    [SerializeField]
    private UILabel m_rankUpDown;

	[SerializeField]
	private UILabel m_playerName;

	[SerializeField]
	private UILabel m_playerTitle;

	[SerializeField]
	private UILabel m_playerBattleScore;

	public void SetInfo()
	{
		if (SingletonComponent<LeaderboardManager>.Instance != null) 
		{
			if (SingletonComponent<LeaderboardManager>.Instance.m_player != null) 
			{

				if (SingletonComponent<LeaderboardManager>.Instance.m_player.Rank > 0) 
				{
					m_rank.text = "#" + SingletonComponent<LeaderboardManager>.Instance.m_player.Rank.ToString ();

                    if (m_rankUpDownTex != null)
                    {
                        int lastRankInLocal = SingletonComponent<LeaderboardManager>.Instance.GetLastRankInLocal();

                        // A stored rank of 0 or less leaves nothing to compare against, so the
                        // movement display is hidden.
                        if (lastRankInLocal <= 0)
                        {
                            m_rankUpDown.text = string.Empty;
                            m_rankUpDownTex.enabled = false;
                        }
                        else
                        {
                            RankMovement rankMovement = RankMovement.NoChange;
                            int sub = 0;
                            // Lower rank numbers are better, so a positive difference is a drop,
                            // shown in red. Example: stored 12 and current 9 give sub -3, so the
                            // movement is Up with text "[00FF00]3[-]", a green 3.
                            sub = SingletonComponent<LeaderboardManager>.Instance.m_player.Rank - lastRankInLocal;
                            if (sub > 0)
                            {
                                rankMovement = RankMovement.Down;
                                m_rankUpDown.text = "[FF0000]" + sub.ToString() + "[-]";
                            }
                            else if (sub == 0)
                            {
                                rankMovement = RankMovement.NoChange;
                                m_rankUpDown.text = string.Empty;
                            }
                            else
                            {
                                rankMovement = RankMovement.Up;
                                m_rankUpDown.text = "[00FF00]" + Mathf.Abs(sub).ToString() + "[-]";
                            }

                            // The arrow goes past the rank text by half the label's x scale per
                            // character plus 10. Example: "#9" (2 characters) with x scale 20 at x
                            // 0 puts the arrow at 0 + 10 * 2 + 10 = 30.
                            float rankUpDownTex_x = m_rank.transform.localPosition.x + m_rank.transform.localScale.x / 2 * m_rank.text.Length + 10;
                            m_rankUpDownTex.transform.localPosition = new Vector3(rankUpDownTex_x, m_rankUpDownTex.transform.localPosition.y, m_rankUpDownTex.transform.localPosition.z);

                            m_rankUpDownTex.spriteName = m_arrowSpriteName[(int)rankMovement];

                            // NoChange still positions the arrow and the label but hides the
                            // arrow.
                            if (rankMovement == RankMovement.NoChange)
                            {
                                m_rankUpDownTex.enabled = false;
                            }
                            else
                            {
                                m_rankUpDownTex.enabled = true;
                            }

                            // The number sits the arrow's x scale plus 10 to the right of the
                            // arrow.
                            float rankUpDown_x = m_rankUpDownTex.transform.localPosition.x + m_rankUpDownTex.transform.localScale.x + 10;
                            m_rankUpDown.transform.localPosition = new Vector3(rankUpDown_x, m_rankUpDown.transform.localPosition.y, m_rankUpDown.transform.localPosition.z);
                        }
                    }
				} 
				else 
				{
					m_rank.text = "# -";
                    if (m_rankUpDownTex != null)
                    {
                        m_rankUpDownTex.enabled = false;
                    }
                    m_rankUpDown.text = string.Empty;
				}

				// A score of 0 or less also resets the stored last rank to 0, so the next SetInfo
				// hides the movement display.
				if (SingletonComponent<LeaderboardManager>.Instance.m_player.Score > 0) 
				{
					m_playerBattleScore.text = SingletonComponent<LeaderboardManager>.Instance.m_player.Score.ToString ();
				} 
				else 
				{
                    m_playerBattleScore.text = "0";
                    SingletonComponent<LeaderboardManager>.Instance.SetLastRankInLocal(0);
				}

				m_playerName.text = SingletonComponent<LeaderboardManager>.Instance.m_player.CharaName;

				m_playerTitle.text = SingletonComponent<LeaderboardManager>.Instance.m_player.Title;
			} 
			else 
			{
                Dbg.LogWarn("Unable to find the self character leaderboard data", Dbg.NBLogType.COMMON_WARNING);
            }
		} 
		else 
		{
            Dbg.LogError("LeaderboardManager.Instance is null, should shut down the game", Dbg.NBLogType.COMMON_ERROR);
		}
	}
}
