using UnityEngine;

//! This class will turn the object according to given parameters
public class Rotor : MonoBehaviour {
    private float m_turnSpeed;          //!< Amount to turn in 1 second
    private float m_lerp;               //!< value for lerping
    private VoidCallback m_endCallback;
    private Quaternion m_startRotation = Quaternion.identity;
    private Quaternion m_targetRotation = Quaternion.identity;

    /// <summary>
    /// Starts disabled so Update does not slerp between two identity rotations before any
    /// BeginRotate call.
    /// </summary>
    private void Awake() {
        enabled = false;
    }

    /*! \brief Checks if the rotation is done
     * \return true if not done, false if done
     */
    public bool IsRotating() {
        // A zero speed means idle, since StopRotate zeroes it and BeginRotate never stores zero
        // because it rejects a period of zero or less.
        return (m_turnSpeed != 0);
    }

    /*! \brief Start turn until the object points to a certain position within a certain time period
     * \param p_lookTarget Direction at which the object will be pointing at in the end
     * \param p_period The time taken for the turn
     */
    public void BeginRotate(Vector3 p_lookTarget, float p_period, VoidCallback p_endCallback = null) {
        // The look target becomes a yaw delta, so this overload only turns the object around its Y
        // axis.
        float targetAngle = TransformExtension.GetLookAngle(transform, p_lookTarget);
        BeginRotate(targetAngle, p_period, p_endCallback);
    }

    /*! \brief Start turn a certain angle within a certain time period
     * \param p_angle The amount of rotation in degree. + for clockwise, - for counter-clockwise
     * \param p_period The time taken for the turn. Cannot be less than or equal to 0
     */
    public void BeginRotate(float p_angle, float p_period, VoidCallback p_endCallback = null) {
        Quaternion targetRot = Quaternion.identity;
        Vector3 currentRot = transform.rotation.eulerAngles;
        // Only yaw changes; pitch and roll are kept as they are now. Example: current Y of 350
        // plus 30 gives 380, which the quaternion treats as 20.
        currentRot.y += p_angle;
        targetRot.eulerAngles = currentRot;
        BeginRotate(targetRot,p_period,p_endCallback);
    }

    public void BeginRotate(Quaternion p_targetRot, float p_period, VoidCallback p_endCallback = null) {
        if( p_period <= 0 ) {
            Debug.LogWarning("Turn period cannot be less than or equal to 0: " + p_period);
            return;
        }
        
        // The start is captured now, so calling this mid-turn restarts the slerp from the current
        // pose and drops the previous callback.
        m_startRotation = transform.rotation;
        m_targetRotation = p_targetRot;
        // Speed is the lerp fraction per second. Example: a period of 0.5 gives 2, so the lerp
        // reaches 1 after half a second.
        m_turnSpeed = 1/p_period;
        m_lerp = 0;
        m_endCallback = p_endCallback;
        enabled = true;
    }

    public void StopRotate () {
        m_turnSpeed = 0;
        m_startRotation = Quaternion.identity;
        m_targetRotation = Quaternion.identity;
        m_lerp = 0;
        m_endCallback = null;
        enabled = false;
    }

    private void Update () {
        float turn = m_turnSpeed * Time.deltaTime;
        m_lerp += turn;
        // Slerp clamps t to 1, so the last frame lands on the target even if the lerp has gone
        // past 1.
        transform.rotation = Quaternion.Slerp(m_startRotation, m_targetRotation, m_lerp);

        if (m_lerp >= 1) {
            // The callback runs after StopRotate, so a callback that calls BeginRotate starts a
            // new turn that stays active.
            VoidCallback callback = m_endCallback;
            StopRotate();

            if( callback != null) {
                callback();
            }
        }
    }
}
