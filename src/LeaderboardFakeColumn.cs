/*
 * Shows a rank, name and score on a plain MonoBehaviour row outside the grid cells. Each label is
 * set through its own setter, and the rank gets the same "#" prefix that LeaderboardCell uses.
 */
using UnityEngine;

public class LeaderboardFakeColumn : MonoBehaviour {

    // Sprites and labels
    [SerializeField]
    UISprite    m_columnBg;
    
    [SerializeField]
    UILabel     m_rank;
    
    [SerializeField]
    UILabel     m_name;
    
    [SerializeField]
    UILabel     m_score;
    
    [SerializeField]
    UISprite    m_icon;
    
    
	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void SetRankText(string p_rank)
    {
        m_rank.text = "#" + p_rank;
    }
    
    public void SetNameText(string p_name)
    {
        m_name.text = p_name;
    }
    
    public void SetScoreText(string p_score)
    {
        m_score.text = p_score;
    }
    
}
