/*
 * A hint component that draws attention to the battle block button. It pulses the button with
 * iTween, spawns floating "Block!" and "Slash!" labels, and repeats the pulse six seconds after
 * each sequence. While the player blocks, the hint stops. It returns after five seconds in a row
 * without blocking while hidden. Disabling the component also stops it.
 */
using UnityEngine;
using System.Collections;

public class TutorialPowerMoveHint : MonoBehaviour
{
	private UIImageButton		m_blockButton 		= null;
	private PlayerController	m_controller		= null;
	private Player				m_player			= null;
	private float				m_retryDuration		= 5f;
	private bool				m_showing;
	private bool				m_init;
	private float				m_retryTime;
	private UILabel				m_labelPrefab;
	
	void OnDisable()
	{
		Stop();
	}
	
	void Awake()
	{
		// Loads a label prefab from Resources; both text spawners clone it.
		m_labelPrefab = (Resources.Load("UI/Prefabs/Generic/UILabel") as GameObject).GetComponent<UILabel>();
	}
	
	void Start()
	{
		m_blockButton = SingletonComponent<BattleScreenUI>.Instance.m_blockButton;
		
		m_player = SingletonComponent<StageManager>.Instance.PlayerObject.GetComponent<Player>();	
		
		// Update ignores the retry timer until Start has captured the button and the player.
		m_init = true;
		Show();
	}
		
	void Show()
	{
		Pulse();
		m_showing = true;
	}

	private void Pulse()
	{
		Vector3 maxScale = Vector3.one * 2f;
		// Four tweens are queued on the button by delay: grow at 0 to 0.2s, shrink at 0.2 to 0.3s,
		// grow at 0.3 to 0.5s, and shrink at 0.5 to 0.6s. Each grow spawns "Block!", and the last
		// shrink spawns "Slash!" and calls Slash when it completes.
		iTween.ScaleTo( m_blockButton.gameObject, iTween.Hash("scale", maxScale, "time", 0.2f, "easetype", iTween.EaseType.easeOutExpo, "onstart", "SpawnBlockText", "onstarttarget", gameObject) );
		iTween.ScaleTo( m_blockButton.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.1f, "easetype", iTween.EaseType.easeOutExpo, "delay", 0.2f ) );
		iTween.ScaleTo( m_blockButton.gameObject, iTween.Hash("scale", maxScale, "time", 0.2f, "easetype", iTween.EaseType.easeOutExpo, "delay", 0.3f, "onstart", "SpawnBlockText", "onstarttarget", gameObject) );
		iTween.ScaleTo( m_blockButton.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.1f, "easetype", iTween.EaseType.easeOutExpo, "onstart", "SpawnSlashText", "onstarttarget", gameObject,"oncomplete", "Slash", "oncompletetarget", gameObject, "delay", 0.5f ));
	}
	
	void SpawnBlockText()
	{
		UILabel block = Instantiate(m_labelPrefab) as UILabel;
		block.text = "Block!";
		block.transform.parent = UIPopupController.Instance.Panel;
		block.transform.localPosition = Vector3.zero;
		block.transform.localScale = new Vector3(70f, 70f, 1f);
		
		SelfDestroy du = block.gameObject.AddComponent<SelfDestroy>();
		du.m_duration = 3f;
		
		// The label rises 500 units and fades to clear over 3 seconds, the same duration
		// SelfDestroy is given.
		TweenPosition.Begin(block.gameObject, 3f, block.transform.localPosition + Vector3.up * 500f);
		TweenColor.Begin( block.gameObject, 3f, Color.clear );
	}
	
	void SpawnSlashText()
	{
		UILabel slash = Instantiate(m_labelPrefab) as UILabel;
		slash.text = "Slash!";
		slash.transform.parent = UIPopupController.Instance.Panel;
		slash.transform.localPosition = -Vector3.up * 10f;
		slash.transform.localScale = new Vector3(70f, 70f, 1f);
		
		SelfDestroy du = slash.gameObject.AddComponent<SelfDestroy>();
		du.m_duration = 3f;
		
		TweenPosition.Begin(slash.gameObject, 3f, slash.transform.localPosition + Vector3.up * 500f);
		TweenColor.Begin( slash.gameObject, 3f, Color.clear );
	}
	
	void Slash()
	{
		// Started by name, so Stop can cancel it with StopCoroutine("DoWait").
		StartCoroutine("DoWait", 6f);
	}
	
	private IEnumerator DoWait( float p_duration )
	{
		yield return new WaitForSeconds( p_duration );
		Pulse();
	}
	
	private void Stop()
	{
		// Cancels pending tweens and restores the button's scale, so it is not left enlarged
		// mid-pulse.
		iTween.Stop( m_blockButton.gameObject );
		m_blockButton.transform.localScale = Vector3.one;
		StopCoroutine("DoWait");
		m_showing = false;
	}

	void Update()
	{
		// Blocking clears the retry timer, so the hint comes back only after five seconds in a row
		// without blocking.
		if (m_player.IsBlocking())
		{
			m_retryTime = 0f;
			if ( m_showing )
			{
				Stop();
			}
			return;
		}
		
		if (!m_showing && m_init)
		{
			m_retryTime += Time.deltaTime;
			if (m_retryTime >= m_retryDuration)
			{
				Show();
			}
		}
	}
}
