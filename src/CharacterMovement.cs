using UnityEngine;

/// <summary>
/// Moves the object in a straight line toward a target, changing speed linearly from a start speed
/// to a final speed.
/// </summary>
public class CharacterMovement : MonoBehaviour
{
	private Vector3	 		m_moveVec = Vector3.zero;
	private Vector3 		m_targetPos = Vector3.zero;
	private float		 	m_moveSpeed;
	private float		 	m_finalSpeed;
	private float	 		m_moveAccel;
	private VoidCallback	m_endCallback;
	
	public Vector3 MoveVector { get { return m_moveVec; } }
	
	public bool IsMoving() {
		return m_moveVec != Vector3.zero;
	}

	public void StopMove() {
		m_moveSpeed = 0;
		m_finalSpeed = 0;
		m_moveAccel = 0;
		m_moveVec = Vector3.zero;
	}

	public void MoveTo(Vector3 		p_targetPos,
					   float 		p_startSpeed,
					   float 		p_finalSpeed,
					   float 		p_timeReachFinalSpeed = 0,
					   VoidCallback p_endCallback = null) {
		// Both speeds at zero would never move, so the call is ignored and any current move
		// carries on.
		if (p_startSpeed == 0 && p_finalSpeed == 0)
		{
			Dbg.LogWarn("Invalid parameter(s). p_startSpeed: " + p_startSpeed + ", p_finalSpeed: " + p_finalSpeed, Dbg.NBLogType.COMMON_WARNING);
			return;
		}

		m_targetPos = p_targetPos;
		m_moveSpeed = p_startSpeed;
		m_finalSpeed = p_finalSpeed;
		m_moveVec = (p_targetPos - transform.position).normalized;
		// For example, going from 2 to 8 over 3 seconds gives an acceleration of 2 per second
		// squared; a zero time keeps the start speed.
		m_moveAccel = p_timeReachFinalSpeed > 0 ? (p_finalSpeed - p_startSpeed)/ p_timeReachFinalSpeed : 0;
		m_endCallback = p_endCallback;

		// OnMove and OnFinishMove go to every component on this object, and no receiver is
		// required.
		SendMessage("OnMove", SendMessageOptions.DontRequireReceiver);

		// Already at the target: any direction keeps the move alive, so the next Update arrives at
		// once and still sends the callback and finish message.
		if (m_moveVec == Vector3.zero) {
			m_moveVec = transform.forward;
		}
	}
	
	void Update() {
		if (IsMoving()) {
			float moveDistPerSec = m_moveSpeed * Time.deltaTime;

			// If moving length is greater than the distance to destination.
			float dist = (transform.position - m_targetPos).sqrMagnitude;
			// Squared lengths are compared to avoid a square root; the move snaps to the target
			// when this frame's step would reach or pass it.
			if (dist <= moveDistPerSec * moveDistPerSec) {
				// Stop moving and call the callback.
				transform.position = m_targetPos;
				// Stopping before the callback lets the callback begin a new MoveTo without having
				// its state cleared afterwards.
				StopMove();
				if (m_endCallback != null)
					m_endCallback();
				SendMessage("OnFinishMove", SendMessageOptions.DontRequireReceiver);
			} else {
				// Move and increase the speed until it reaches the final speed.
				transform.position += m_moveVec * moveDistPerSec;
				m_moveSpeed += m_moveAccel * Time.deltaTime;
				
				// Clamps at the final speed from either side, so speed never goes past it.
				if (m_moveAccel < 0 && m_moveSpeed < m_finalSpeed) {
					m_moveSpeed = m_finalSpeed;
					m_moveAccel = 0;
				} else if (m_moveAccel > 0 && m_moveSpeed > m_finalSpeed) {
					m_moveSpeed = m_finalSpeed;
					m_moveAccel = 0;
				}
				
				// Reset destination when the object starts to screw the path for some reason.
				float curDist = (transform.position - m_targetPos).sqrMagnitude;
				// The snap to the target does not clear m_moveVec, so the next frame ends the move
				// through the arrival branch.
				if (m_moveSpeed.CompareTo(0) == 0 && m_moveAccel.CompareTo(0) == 0) {
					Dbg.LogWarn("Character is stopped prematurely.", Dbg.NBLogType.COMMON_WARNING);
					transform.position = m_targetPos;
				} else if (curDist > dist) {
					Dbg.LogWarn("Character is start moving away from the target position.", Dbg.NBLogType.COMMON_WARNING);
					transform.position = m_targetPos;
				}
			}
		}
	}
}
