/*
 * Controls the lighting of the object tagged Background through its animation. The animation is
 * stopped on creation, a dimming clip plays on DimScene during a super attack, and a lightening
 * clip plays when the attack ends. On destroy the tint is reset to white.
 */
using UnityEngine;

public class OmniSlashSceneLightingEvent : MonoBehaviour
{
	private GameObject m_levelBackgroud;

	private void Awake()
	{
		m_levelBackgroud = GameObject.FindGameObjectWithTag( "Background" );
		
		if( IsAbleToAnimate() ) {
			
			m_levelBackgroud.animation.Stop();
		}
		
		Messenger.AddListener( "player_super_atk_end", LightenScene );

		this.enabled = false;
	}
	
	private void OnDestroy()
	{
		ResetLight();

		Messenger.RemoveListener( "player_super_atk_end", LightenScene );
	}
	
	private void DimScene()
	{
		if( IsAbleToAnimate() && SuperAttack.Playing ) {
			
			m_levelBackgroud.animation.Play( "Anim_Dimming_Env" );
		}
	}
	
	private void LightenScene()
	{
		if( IsAbleToAnimate() ) {
			
			m_levelBackgroud.animation.Play( "Anim_Lightening_Env" );
		}
		else {
			
			// Without an animation component the reset also does nothing, since it needs the same
			// check.
			ResetLight();
		}
	}
	
	private void ResetLight()
	{
		if( IsAbleToAnimate() ) {
			
			m_levelBackgroud.animation.Stop();
			
			AnimateTintColor animTintColor = m_levelBackgroud.GetComponent<AnimateTintColor>();
			
			if( null != animTintColor ) {
				
				animTintColor.SetColor( Color.white );
				animTintColor.enabled = false;
			}
		}
	}
	
	private bool IsAbleToAnimate()
	{
		return null != m_levelBackgroud && null != m_levelBackgroud.animation;
	}		
}
