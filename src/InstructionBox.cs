/*
 * Slides an instruction panel in and out at the top or bottom of the screen. Awake finds the
 * localize component and the anchor. The anchor property reads or sets the anchored side and puts
 * the container at that side's starting offset. Show tweens the container to the opposite offset
 * and activates it. Hide tweens it back and deactivates it once the tween completes.
 */
using UnityEngine;
using System.Collections;

public class InstructionBox : MonoBehaviour
{
	public enum Anchor
	{		
		Top,
		Bottom,
	}
	
	// Important references.
	public Transform m_container;
	public UILabel m_label;
	private NBUILocalize m_localize;
	private UIAnchor m_anchor;
	
	// Script references
	private float m_tweenSpeed = 1.5f;
	
	public string text
	{
		get
		{
			if( !m_label )
			{
				return string.Empty;
			}
			
			return m_label.text;
		}
		
		set
		{
			if( !m_label )
			{
				return;
			}
			
			// With a localize component present, the value is taken as a localization key and the
			// component supplies the text; otherwise the value is shown as literal text.
			if( m_localize )
			{
				m_localize.Key = value;
			}
			else
			{
				m_label.text = value;
			}
		}
	}
	
	public Anchor anchor
	{
		get
		{
			// A missing anchor is reported as Top.
			if ( m_anchor && m_anchor.side == UIAnchor.Side.Bottom )
			{
				return Anchor.Bottom;
			}
			
			return Anchor.Top;
		}
		
		set
		{
			if( !m_anchor || !m_container )
			{
				return;
			}
			
			if( value == Anchor.Top )
			{
				m_anchor.side = UIAnchor.Side.Top;
				// This sets the starting offset for the side. Show then moves the container to the
				// mirrored offset: for Top, from +40 here to -40, and Hide returns it to +40.
				m_container.transform.localPosition = Vector3.up * 40.0f;
			}
			else if( value == Anchor.Bottom )
			{
				m_anchor.side = UIAnchor.Side.Bottom;
				m_container.transform.localPosition = Vector3.up * -40.0f;
			}
		}
	}
	
	private void Awake()
	{
		m_localize = GetComponentInChildren<NBUILocalize>();
		m_anchor = GetComponent<UIAnchor>();
		
		Dbg.Assert( m_localize, "Missing reference." );
		Dbg.Assert( m_anchor, "Missing reference." );
		Dbg.Assert( m_container, "Missing reference." );
		Dbg.Assert( m_label, "Missing reference." );
	}
	
	public void Show()
	{
		if( !m_container )
		{
			return;
		}
		
		iTween.StopImmediate( gameObject );
		
		int direction = anchor == Anchor.Top ? -1 : 1;
		
		Hashtable tweenPopUp = new Hashtable();
		tweenPopUp.Add("position", ( Vector3.up * 40.0f * direction ) );
		// The tween lasts 1 / 1.5, about 0.67 seconds. Ignoring time scale keeps it moving even
		// when game time is scaled or paused.
		tweenPopUp.Add("time", 1.0f/m_tweenSpeed);
		tweenPopUp.Add("ignoretimescale", true);
		tweenPopUp.Add("islocal", true);
		iTween.MoveTo( m_container.gameObject, tweenPopUp );
		// The container is activated right after the slide-in starts, so it is visible while it
		// moves.
		m_container.gameObject.SetActiveRecursively(true);
	}
	
	public void Hide()
	{
		if( !m_container )
		{
			return;
		}
		
		iTween.StopImmediate( gameObject );
		
		int direction = anchor == Anchor.Top ? 1 : -1;
		
		Hashtable tweenInstBox = new Hashtable();
		tweenInstBox.Add("position", ( Vector3.up * 40.0f * direction ) );
		tweenInstBox.Add("time", 1.0f/m_tweenSpeed);
		tweenInstBox.Add("ignoretimescale", true);
		tweenInstBox.Add("islocal", true);
		// Deactivation waits until the slide-out finishes, when iTween calls OnHideCompleted on
		// this object.
		tweenInstBox.Add( "oncomplete", "OnHideCompleted" );
		tweenInstBox.Add( "oncompletetarget", gameObject );
		
		iTween.MoveTo( m_container.gameObject, tweenInstBox );
	}
	
	private void OnHideCompleted()
	{
		m_container.gameObject.SetActiveRecursively(false);
	}
}
