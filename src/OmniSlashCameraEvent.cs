/*
 * Moves the battle camera root to one of several preset poses and back with a short tween. The
 * target root's children serve only as poses, so their own cameras are switched off when the root
 * is assigned. SetupIntroCamera saves the camera's current local pose and tweens to the nearest
 * child. When the super attack ends, the saved pose is tweened back in 0.5 seconds and
 * onFinishResetCameraSetup fires. m_wasMoved ties the two halves together so a reset only happens
 * after an intro move.
 */
using UnityEngine;
using System;
using System.Collections;

public class OmniSlashCameraEvent : MonoBehaviour
{
	private Transform m_cameraTweenTargetRoot;
	
	public Transform cameraTweenTargetRoot
	{
		private get
		{
			return m_cameraTweenTargetRoot;
		}
		
		set
		{
			m_cameraTweenTargetRoot = value;
			
			if( null == m_cameraTweenTargetRoot ) {
				
				return;
			}
			
			// Each enabled Camera on a direct child is turned off; grandchildren are not visited.
			for( int i = 0; i < cameraTweenTargetRoot.childCount; ++i ) {
				
				Transform child = cameraTweenTargetRoot.GetChild( i );
				
				if( null != child && null != child.gameObject.camera && child.gameObject.camera.enabled ) {
					
					child.gameObject.camera.enabled = false;
				}
			}
		}
	}

	private Transform m_battleCameraRoot;
	
	public Transform battleCameraRoot
	{
		private get
		{
			return m_battleCameraRoot;
		}
		
		set
		{
			m_battleCameraRoot = value;
		}
	}
	
	private bool m_wasMoved = false;
	
	private Vector3    m_defaultPosition = Vector3.zero;
	private Quaternion m_defaultRotation = Quaternion.identity;

	public Action onFinishIntroCameraSetup;
	public Action onFinishResetCameraSetup;

	private void Awake()
	{
		Messenger.AddListener( "player_super_atk_end", OnSuperAttackEnd );

		this.enabled = false;
	}
	
	private void OnDestroy()
	{
		Messenger.RemoveListener( "player_super_atk_end", OnSuperAttackEnd );
	}
	
	private void OnSuperAttackEnd()
	{
		if( m_wasMoved ) {
			
			ResetCameraTransfrom( 0.5f );
		}
	}
	
	private void SetupIntroCamera( float p_seconds )
	{
		// Runs only while a super attack is playing and both roots are set.
		if( null == cameraTweenTargetRoot || null == battleCameraRoot || !SuperAttack.Playing ) {
			
			return;
		}
		
		Transform targetRoot = GetClosestTweenTarget();
		
		if( null == targetRoot ) {
		
			return;
		}
		
		m_wasMoved = true;

		// Saved before the tween so ResetCameraTransfrom can return to exactly this pose.
		m_defaultPosition = battleCameraRoot.localPosition;
		m_defaultRotation = battleCameraRoot.localRotation;

		StartCoroutine( Tween( p_seconds, targetRoot.localPosition, targetRoot.localRotation, battleCameraRoot, onFinishIntroCameraSetup ) );
	}

	private void ResetCameraTransfrom( float p_seconds )
	{
		if( null == cameraTweenTargetRoot || null == battleCameraRoot || !m_wasMoved ) {

			return;
		}

		StartCoroutine( Tween( p_seconds, m_defaultPosition, m_defaultRotation, battleCameraRoot, OnFinishResetCameraSetup ) );
	}

	private void OnFinishResetCameraSetup()
	{
		m_wasMoved = false;
		
		if( null != onFinishResetCameraSetup ) {
			
			onFinishResetCameraSetup();
		}
	}
	
	
	public IEnumerator Tween( float p_seconds, Vector3 p_targetPosition, Quaternion p_targetRotation, Transform p_cameraRoot, Action p_onTweenEnd )
	{
		// With zero seconds the tween ends at once and p_onTweenEnd is not called.
		if( null == p_cameraRoot || p_seconds == 0 ) {
			
			yield break;
		}
		
		float time = 0;
		float lerp = 0;
		const float minSeconds = 0.033333335f;
		
		Vector3    srcPosition = p_cameraRoot.localPosition;
		Quaternion srcRotation = p_cameraRoot.localRotation;
		
		while( lerp < 1f ) {
			
			// Each frame advances at most one thirtieth of a second, so slow frames stretch the
			// tween instead of jumping: at 10 fps a 0.5 s tween takes 15 frames, 1.5 s of real
			// time. Lerp and Slerp clamp t, so a last step past 1 lands exactly on the target.
			time += Mathf.Min( minSeconds, Time.deltaTime );
			
			lerp = time / p_seconds;
		
			p_cameraRoot.localPosition = Vector3.Lerp( srcPosition, p_targetPosition, lerp );
			p_cameraRoot.localRotation = Quaternion.Slerp( srcRotation, p_targetRotation, lerp );
			
			yield return null;
		}
		
		if( null != p_onTweenEnd ) {
			
			p_onTweenEnd();
		}
	}

	private Transform GetClosestTweenTarget()
	{
		if( null == cameraTweenTargetRoot || null == battleCameraRoot ) {

			return null;
		}
		
		// Linear search over direct children by squared world distance to the camera root; ties
		// keep the earlier child, and no children gives null.
		float sqrDis = float.MaxValue;
		
		Transform targetTransform = null;
		
		for( int i = 0; i < cameraTweenTargetRoot.childCount; ++i ) {
			
			Transform child     = cameraTweenTargetRoot.GetChild( i );
			float     newSqrDis = ( battleCameraRoot.position - child.position ).sqrMagnitude;
			
			if( newSqrDis < sqrDis ) {
				
				sqrDis = newSqrDis; 
				targetTransform = child;
			}
		}
		
		return targetTransform;
	}
}
