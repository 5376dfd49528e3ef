using UnityEngine;

/// <summary>
/// Wraps the NBAnimation found on the same GameObject in Awake.
/// </summary>
public class MascotController : MonoBehaviour {
	// Private members
	private NBAnimation		m_nbAnim;
	
	// Use this for initialization
	void Awake(){
		// Find attach NBAnimation
		m_nbAnim	= this.gameObject.GetComponent<NBAnimation>();
	}
	
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}
	
	// Show mascot UI
	public void	Show(){
		this.gameObject.SetActiveRecursively(true);
	}
	
	// Hide mascot UI
	public void Hide(){
		this.gameObject.SetActiveRecursively(false);
	}
	
	// Play animation
	public void PlayAnim(string p_anim){
		// If no NBAnimation was attached, this only logs and plays nothing.
		if(m_nbAnim != null){
			m_nbAnim.Play(p_anim);
		}else{
			Dbg.LogError("[Error] Unable to find \"m_nbAnim\"", Dbg.NBLogType.COMMON_ERROR);
		}
	}
}
