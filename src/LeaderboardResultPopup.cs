/*
 * Fills a leaderboard result screen: the top three ranks go to the top-row widgets, the caller's
 * own entry to its own widget, and its reward amount to a label.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardResultPopup : MonoBehaviour {
	[SerializeField] private LeaderboardResultSinglePlayer[] m_top3Players;
	[SerializeField] private LeaderboardResultSinglePlayer m_player;
	[SerializeField] private UILabel m_rewardText;

	void Start () {
	
	}
	
	void Update () {
	
	}
	
	/**
	 * ================================================
	 * Public function
	 * 
	 * ================================================
	 **/
	public void SetLeaderboardResultInfo(Dictionary<int, LeaderPlayer> p_players, LeaderPlayer p_selfPlayer) {
		// Dictionary keys are ranks starting at 1, so rank i fills slot i-1; a missing rank leaves
		// that slot unchanged.
		for(int i = 1; i < 4; ++i) {
			if(p_players.ContainsKey(i)) {
				m_top3Players[i-1].SetInfo(p_players[i]);
			}
		}
		
		m_player.SetInfo(p_selfPlayer);
		m_rewardText.text = p_selfPlayer.AmountOfPgcReward.ToString() + "[D]";
	}
}
