/*
 * Event button whose Lock setter greys its background and text, shows the lock icon and disables
 * its collider so it cannot be clicked. Unlocking reverses each of these changes.
 */
using UnityEngine;

public class EventBtnEx : MonoBehaviour {
	[SerializeField] UITexture m_background;
	[SerializeField] UISprite m_eventTextImg;
	[SerializeField] UISprite m_lockImg;
	
	private bool m_lock = false;
	public bool Lock{
		get{return m_lock;}
		set{
			m_lock = value;

			if(m_lock){
				m_background.color = Color.gray;
				m_eventTextImg.color = Color.gray;
				m_lockImg.gameObject.SetActiveRecursively(true);
				this.collider.enabled = false;
			}else{
				m_background.color = Color.white;
				m_eventTextImg.color = Color.white;
				m_lockImg.gameObject.SetActiveRecursively(false);
				this.collider.enabled = true;
			}
		}
	}
	
	private UIButton m_uiBtn;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {

	}
}
