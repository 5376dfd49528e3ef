/*
 * Writes one leaderboard entry's rank, name, title and score into four labels.
 */
using UnityEngine;

public class LeaderboardResultSinglePlayer : MonoBehaviour {
	// Public Members
	[SerializeField]	private UILabel m_rankText;
	[SerializeField]	private UILabel m_playerName;
	[SerializeField]	private UILabel m_playerTitle;
	[SerializeField]	private UILabel m_score;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/**
	 * ======================================================
	 * Public function
	 * 
	 * ======================================================
	 **/
	public void SetInfo(LeaderPlayer m_playerData) {
		// A rank of 0 or less shows "#-", while rank 7, for example, shows "#7".
		m_rankText.text = (m_playerData.Rank > 0 ? ("#" + m_playerData.Rank.ToString()) : ("#-"));
		m_playerName.text = m_playerData.CharaName;
		m_playerTitle.text = m_playerData.Title;
		// Negative scores are displayed as 0.
		m_score.text = m_playerData.Score >= 0 ? m_playerData.Score.ToString() : "0";
	}
}
