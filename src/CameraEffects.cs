using UnityEngine;

/// <summary>
/// Applies one tilt or iTween shake at a time, restoring the saved transform when it ends or is
/// stopped.
/// </summary>
public class CameraEffects : MonoBehaviour
{
    #region Constants

    private enum ShakeStates { Impact, ImpactReverse, Finish }
    private enum TiltStates { Impact, Recover, Finish }   
    
    #endregion

    #region Static public members

    #endregion

    #region Serialized public members

    public enum CameraEffectTypes { None, Shake, Tilt }
    public enum LerpModes { Position, Rotation }
    #endregion

    #region Not serialized

    // Camera private members
    private Transform		m_myTransform;

    private CameraEffectTypes	m_cameraEffectMode;
    private LerpModes m_lerpMode;

    // Global tilt variables
    private float m_time = 0f;

    private Vector3 m_targetPosition = Vector3.zero;
    private Quaternion m_targetRotation = Quaternion.identity;

    private Vector3 m_originalPosition = Vector3.zero;
    private Quaternion m_originalRotation = Quaternion.identity;


    private Vector3 m_direction = Vector3.zero;
    /// <summary>
    /// Speeds multiply deltaTime, so each stage lasts 1 / speed seconds; riseup 3 gives about 0.33
    /// s.
    /// </summary>
    private float m_riseup = 3f;
    private float m_cooldown = 1f;

    private TiltStates m_tiltState = TiltStates.Finish;

    #endregion

    #region Static private members

    #endregion

    #region MonoBehaviour methods

    /// <summary>
    /// Initialization
    /// </summary>
    private void Awake()
    {
        m_myTransform = GetComponent<Transform>();
        // Saves the pose so a stop before any effect has a pose to go back to.
        CopyToOriginalTransform( m_myTransform );
    }

    /// <summary>
    /// Returns the camera effect mode currently applied
    /// </summary>
    public CameraEffectTypes GetCameraEffectMode()
    {
        return m_cameraEffectMode;
    }

    /// <summary>
    /// Camera effect mode update (called by unity)
    /// </summary>
    private void Update()
    {
        if( m_cameraEffectMode == CameraEffectTypes.None ) return;
        if( m_cameraEffectMode == CameraEffectTypes.Shake )
        {
            UpdateShake();
        }
        else if( m_cameraEffectMode == CameraEffectTypes.Tilt )
        {
            UpdateTilt();
        }
    }


    /// <summary>
    /// Shake is driven by iTween; this stays empty so Update does nothing while Shake is set.
    /// </summary>
    private void UpdateShake()
    {
    }

    /// <summary>
    /// To change a little the game player point of view
    /// </summary>
    private void UpdateTilt()
    {
        // First stage ( going up / forward from the original position )
        if( m_tiltState == TiltStates.Impact )
        {
            // Advance time
            m_time += Time.deltaTime * m_riseup;

            // Position movement
            if( m_lerpMode == LerpModes.Position )
            {
                m_myTransform.position = Vector3.Lerp( m_originalPosition, m_targetPosition, m_time );
            }

            // Rotation movement
            else
            {
                m_myTransform.rotation = Quaternion.Lerp( m_originalRotation, m_targetRotation, m_time );
            }

            // Next stage ?
            if( m_time >= 1f )
            {
                // Time restarts at 0 so the recover stage runs its own full 0..1 range.
                m_time = 0f;
                m_tiltState = TiltStates.Recover;
            }
        }

        // Second stage ( going back to the original position )
        else if( m_tiltState == TiltStates.Recover )
        {
            // Advance time
            m_time = m_time + (Time.deltaTime * m_cooldown);

            // Position movement
            if( m_lerpMode == LerpModes.Position )
            {
                m_myTransform.position = Vector3.Lerp( m_targetPosition, m_originalPosition, m_time );
            }

            // Rotation movement
            else
            {
                m_myTransform.rotation = Quaternion.Lerp( m_targetRotation, m_originalRotation, m_time );
            }

            // Next stage ?
            if( m_time >= 1f )
            {
                // Snaps to the saved pose, removing the small error left by the last lerp step.
                ApplyOriginalTransform();

                // Tilt is complete...
                SendMessage( "OnTiltComplete", null, SendMessageOptions.DontRequireReceiver );

                m_tiltState = TiltStates.Finish;
                m_cameraEffectMode = CameraEffectTypes.None;
            }
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Stops the camera effect immediately ( will send a message "OnEffectCancelled" if you are listening to it )
    /// </summary>
    public void StopCameraEffect()
    {
        Debug.Log("StopCameraEffect") ;
        // The pose is restored before iTween stops, so a running shake may still move the camera
        // in this frame.
        ApplyOriginalTransform();
        m_cameraEffectMode = CameraEffectTypes.None;
        m_tiltState = TiltStates.Finish;

        // Stops only this object's iTweens.
        iTween.Stop( gameObject );
        // The mode is already None when this message is sent, so receivers always get None.
        this.SendMessage("OnEffectCancelled", m_cameraEffectMode, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Shaking camera using iTween API, can be position shake or rotation shake
    /// </summary>
    /// <param name="p_direction">Direction of the shake</param>
    /// <param name="p_duration">Duration in seconds</param>
    /// <param name="p_lerpMode">Position / Rotation</param>
    private void iTweenShake( Vector3 p_direction, float p_duration, LerpModes p_lerpMode )
    {
        // A running tilt is cut off by snapping back to the saved pose, but its state is not
        // reset.
        if( ( m_cameraEffectMode != CameraEffectTypes.None ) && ( m_cameraEffectMode != CameraEffectTypes.Shake ) )
        {
            // Another effect is currently playing
            ApplyOriginalTransform();
        }

        if( m_cameraEffectMode != CameraEffectTypes.Shake )
            CopyToOriginalTransform( m_myTransform );

        if( p_lerpMode == LerpModes.Position )
        {
            // Shakes are local and end through iTweenCompleteCallback, which puts the mode back to
            // None.
            iTween.ShakePosition( gameObject , iTween.Hash(
                                "amount", p_direction, "time", p_duration, "islocal", true,
                                "oncomplete", "iTweenCompleteCallback" ) );
        }
        else if( p_lerpMode == LerpModes.Rotation )
        {
            iTween.ShakeRotation( gameObject , iTween.Hash(
                                "amount", p_direction, "time", p_duration, "islocal", true,
                                "oncomplete", "iTweenCompleteCallback") );
        }

        m_cameraEffectMode = CameraEffectTypes.Shake;
    }

    private void iTweenCompleteCallback()
    {
        m_cameraEffectMode = CameraEffectTypes.None;
    }

    public void iTweenShakePosition( Vector3 p_direction, float p_duration )
    {
        iTweenShake( p_direction, p_duration, LerpModes.Position );
    }

    public void iTweenShakeRotation( Vector3 p_direction, float p_duration )
    {
        iTweenShake( p_direction, p_duration, LerpModes.Rotation );
    }

    /// <summary>
    /// Changing a little the game player point of view
    /// </summary>
    /// <param name="p_direction">Local direction of the return</param>
    /// <param name="p_riseup">Speed of the first stage</param>
    /// <param name="p_cooldown">Speed of the return stage</param>
    public void Tilt( Vector3 p_direction, float p_riseup, float p_cooldown, LerpModes p_lerpMode )
    {
        // A running shake makes this call do nothing; a running tilt is restarted from the current
        // pose.
        if( ( m_cameraEffectMode != CameraEffectTypes.None ) && ( m_cameraEffectMode != CameraEffectTypes.Tilt ) ) return;

        // The saved pose is kept while re-tilting, so repeated tilts always recover to the first
        // pose.
        if( m_cameraEffectMode == CameraEffectTypes.None )
            CopyToOriginalTransform( m_myTransform );

        m_cameraEffectMode = CameraEffectTypes.Tilt;

        m_direction = p_direction;
        m_riseup = p_riseup;
        m_cooldown = p_cooldown;

        m_tiltState = TiltStates.Impact;

        m_lerpMode = p_lerpMode;

        m_time = 0f;


        // Position movement
        if( m_lerpMode == LerpModes.Position )
        {
            // Original values
            m_targetPosition = m_direction + m_myTransform.position;
            // Keeps the rotation when the tilt is positional.
            m_targetRotation = m_myTransform.rotation;
        }

        // Rotation movement
        else
        {
            // Original values
            Vector3 tmpLookDirection = m_myTransform.forward;
            tmpLookDirection.Normalize();

            // Tilts the look direction by the offset: forward (0,0,1) plus (1,0,0) aims 45 degrees
            // to the side.
            Vector3 tmpForward = tmpLookDirection + m_direction;

            m_targetPosition = m_myTransform.position;

            m_targetRotation = Quaternion.identity;
            m_targetRotation.SetLookRotation( tmpForward );
        }

        // Tilt is about to begin...
        this.SendMessage("OnTiltBegin", null, SendMessageOptions.DontRequireReceiver);
    }

    public void TiltPosition( Vector3 p_direction, float p_riseup, float p_cooldown )
    {
        Tilt( p_direction, p_riseup, p_cooldown, LerpModes.Position );
    }

    public void TiltRotation( Vector3 p_direction, float p_riseup, float p_cooldown )
    {
        Tilt( p_direction, p_riseup, p_cooldown, LerpModes.Rotation );
    }

    #endregion

    #region Protected methods

    #endregion

    #region Private methods

    private void ApplyOriginalTransform()
    {
        m_myTransform.position = m_originalPosition;
        m_myTransform.rotation = m_originalRotation;
    }

    private void CopyToOriginalTransform(Transform p_transform)
    {
        m_originalPosition = p_transform.position;
        m_originalRotation = p_transform.rotation;
    }

    #endregion

}
