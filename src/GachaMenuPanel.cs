/*
 * Caches the UIButtonMessage of each object in buttons during Awake, so that OnEnable and outside
 * callers can enable or disable all of them together through EnableGachaBtns. It also points the
 * social points anchor at the camera found for the UI layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaMenuPanel : StandardMenuPanel 
{
	// social point hud
	[SerializeField]		private UIAnchor m_socialPointsAnchor;

	private List< UIButtonMessage > m_btnMsgs = new List< UIButtonMessage >();
	
	protected override void Awake()
	{
		base.Awake();

		m_btnMsgs.Clear();
		foreach( GameObject button in buttons )
		{
			UIButtonMessage btn_msg = button.GetComponent< UIButtonMessage >();
			m_btnMsgs.Add( btn_msg );
		}

		if( null != m_socialPointsAnchor )
		{
			// If no camera is found for the UI layer, the anchor keeps whatever uiCamera it
			// already had.
			UICamera currUICam = UICamera.FindCameraForLayer( LayerMask.NameToLayer( "UI" ) );
			if( null != currUICam )
			{
				m_socialPointsAnchor.uiCamera = currUICam.cachedCamera;
			}
		}
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		EnableGachaBtns( true );
	}

	public void EnableGachaBtns( bool p_enable )
	{
		foreach( UIButtonMessage button in m_btnMsgs )
		{
			button.enabled = p_enable;
		}
	}
}
