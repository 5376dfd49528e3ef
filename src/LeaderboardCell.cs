/*
 * Fills one leaderboard grid row from text values and can highlight it as the local player's row.
 * Callers use SetEmpty, the Set*Text methods and the two background setters. Update then reports
 * the highlighted row's world Y to LeaderboardManager every frame. This only happens after
 * SetPlayerBackground has given the background a sprite name that contains "selected".
 */
using UnityEngine;

public class LeaderboardCell : NBUIGridCell<LeaderPlayer> 
{
	private Transform cachedTransform;

	[SerializeField]
	UILabel m_rank;
	
	[SerializeField]
	UILabel m_name;
	
	[SerializeField]
	UILabel m_score;
	
	[SerializeField]
	UISprite m_icon;
	
	[SerializeField]
	UISprite m_background;
	
	public float m_highlightedExtendRatio = 1.05f;
	
	protected override void Awake ()
	{
		base.Awake ();
		// Cached once here because Update reads the position every frame.
		cachedTransform = transform;

		// DestroyImmediate removes the UIPanel at once rather than at the end of the frame, so the
		// cell has no panel of its own by the time Start runs.
		DestroyImmediate(GetComponent<UIPanel>());
	}
	
	// Use this for initialization
	protected override void Start ()
    {
		base.Start ();
	}

	// Update is called once per frame
	void Update ()
    {
		// update player cell pos
		if(m_background != null && m_background.spriteName.Contains("selected")){
			// Only a row whose background was set by SetPlayerBackground matches "selected". Rows
			// using the separator sprites leave the stored position untouched.
			SingletonComponent<LeaderboardManager>.Instance.m_PlayerColumnPosY = cachedTransform.position.y;
		}
	}

	public void SetEmpty()
	{
		m_rank.text = "...";
		m_name.text = string.Empty;
		m_score.text = string.Empty;
		// The icon is optional here, while the three labels are used without a null check.
		if (m_icon != null) {
			m_icon.enabled = false;
		}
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
	
	public void SetBackground(bool p_isDark)
	{
		if (p_isDark) {
			m_background.spriteName = "name_separator_2";
		} else {
			m_background.spriteName = "name_separator";
		}
	}
	
	public void SetPlayerBackground()
	{
		m_background.spriteName = "leaderboard_player_selected";
		// The Y scale is set to 68 before MakePixelPerfect adjusts the sprite's scale.
		m_background.transform.localScale = new Vector3(m_background.transform.localScale.x, 68f, m_background.transform.localScale.z);
		m_background.MakePixelPerfect();
		// X is widened only after the pixel-perfect pass, so that pass cannot undo it. With the
		// default 1.05, a width of 400 becomes 420.
		m_background.transform.localScale = new Vector3(m_background.transform.localScale.x * m_highlightedExtendRatio, m_background.transform.localScale.y, m_background.transform.localScale.z);
		// Each call raises the depth by one more, so calling this twice on the same cell lifts the
		// highlight two levels.
		m_background.depth ++;
	}
    
}
