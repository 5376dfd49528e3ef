/*
 * Keeps a buff effect attached to a player bone in step with that player's visibility. Enabling
 * the component shows its child objects and disabling hides them, while a coroutine about thirty
 * times a second turns the component off when the player is hidden or inactive and back on when
 * visible again.
 */
using UnityEngine;
using System.Collections;

public class PlayerBuffFx : MonoBehaviour
{
	/// <summary>
	/// One thirtieth of a second, the polling interval of PeriodicUpdate.
	/// </summary>
	protected static readonly float frameUpdateRate = 0.033333335f;
	protected float m_elapsed = 0.0f;
	
	public Player player { get; set; }	
	
	protected virtual void Awake()
	{
		player = null;
		m_elapsed = 0.0f;
		enabled = false;
	}
	
	protected virtual void OnEnable()
	{
		ShowEffect(true);
	}
	
	protected virtual void OnDisable()
	{
		ShowEffect(false);
	}

	protected void Start()
	{
		// Start runs once the component is first enabled, for example by InstantiateFx, and Unity
		// keeps this coroutine running while the component is disabled, which lets it re-enable
		// the effect.
		StartCoroutine("PeriodicUpdate");
	}
	
	protected void OnDestroy()
	{
		StopCoroutine("PeriodicUpdate");
	}

	protected IEnumerator PeriodicUpdate()
	{
		while(true)
		{
			m_elapsed += Time.deltaTime;
			// Frame times add up until the interval passes; at 60 fps, two frames of about 0.0167
			// s reach it.
			if( m_elapsed >= frameUpdateRate )
			{	

				if( null != player )
				{
					if( player.IsVisible() == false || player.gameObject.active == false )
					{
						if( enabled == true )
						{
							enabled = false;
						}
					}

					if( player.IsVisible() && player.gameObject.active && enabled == false )
					{
						enabled = true;
					}
				}
				
				m_elapsed = 0.0f;
			}

			yield return null;
		}
	}
	
	protected void ShowEffect( bool p_show )
	{
		for( int i=0, iend=transform.childCount; i<iend; i++ )
			transform.GetChild(i).gameObject.active = p_show;
	}
	
	/// <summary>
	/// Returns null when the prefab or player is null, or when the prefab lacks a PlayerBuffFx.
	/// </summary>
	public static PlayerBuffFx InstantiateFx( GameObject p_prefab, Player p_player, string p_rootBone, TransformAttachMode p_mode = TransformAttachMode.TRANSLATE_ONLY )
	{
		if( null == p_prefab || null == p_player )
			return null;
		
		GameObject go = Instantiate( p_prefab ) as GameObject;
		PlayerBuffFx particle = go.GetComponent<PlayerBuffFx>();
		
		if( null != particle )
		{
			particle.transform.AttachTo( p_player.transform.FindInHierarchy( p_rootBone ), p_mode );			
			particle.player = p_player;
			particle.enabled = true;
		}
		
		return particle;
	}
}
