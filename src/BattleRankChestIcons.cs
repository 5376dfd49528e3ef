/*
 * Shows a rank sprite and a chest sprite. SetRank picks the rank sprite by name, and Start hides
 * both icons if no rank was set before it runs. ChestIconFlyIn shrinks the chest from triple size,
 * then lets Update pulse its alpha.
 */
using UnityEngine;
using System.Collections;

public class BattleRankChestIcons : MonoBehaviour {

	[SerializeField] private UISprite m_rankIcon;
	[SerializeField] private UISprite m_chestIcon;
	private string m_rankText = string.Empty;

	/// <summary>
	/// Starts at PI, so Sin(PI*4) is 0 and the first shine frame is transparent; alpha then cycles
	/// every PI/2 (about 1.57) seconds.
	/// </summary>
	private float chestShineTimer = Mathf.PI;
	private bool canShine;

	// Use this for initialization
	private void Start () {
		if(string.IsNullOrEmpty(m_rankText)){
			m_rankIcon.enabled = false;
			m_chestIcon.enabled = false;
		}else{
			m_rankIcon.enabled = true;
			m_chestIcon.enabled = true;
			m_rankIcon.spriteName = m_rankText;
		}
	}

	// Update is called once per frame
	private void Update () {
		if( m_chestIcon != null && m_chestIcon.enabled == true && canShine){
			chestShineTimer += Time.deltaTime;
			m_chestIcon.color = new Color(1f,1f,1f,Mathf.Sin(chestShineTimer*4f));
		}
	}

	public void SetRank( string p_rank ){
		m_rankText = p_rank;
		if(string.IsNullOrEmpty(m_rankText)){
			m_rankIcon.gameObject.SetActiveRecursively(false);
		}else{
			m_rankIcon.gameObject.SetActiveRecursively(true);
			m_rankIcon.enabled = true;
			m_rankIcon.spriteName = m_rankText;
		}
	}

	public void ShowChest(bool p_enable){
		m_chestIcon.enabled = p_enable;
	}

	public void ChestIconFlyIn(){
		canShine = false;
		// Captured before tripling so the tween returns the chest to its normal size.
		Vector3 m_chestOrigScale = m_chestIcon.transform.localScale;
		m_chestIcon.transform.localScale *= 3f;

		Hashtable m_argsTable = new Hashtable();
		m_argsTable.Add ("scale", m_chestOrigScale);
		m_argsTable.Add ("time", 0.8f);
		iTween.ScaleTo( m_chestIcon.gameObject, m_argsTable );
		// The 1.2 second wait outlasts the 0.8 second scale tween, so pulsing begins only after
		// the chest has settled.
		StartCoroutine(DelayEnableCanShine(1.2f));
	}

	private IEnumerator DelayEnableCanShine (float time){
		yield return new WaitForSeconds(time);
		canShine = true;
	}
}
