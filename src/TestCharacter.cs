/*
 * Turns pointer swipes into attacks on a test character. Awake adds a Pointer component and
 * squares the distance thresholds, and Start stops any assigned particle effects. While the
 * pointer moves, Update sums move vectors longer than the small-move threshold. Once the sum
 * reaches the recognition distance, InterpretPointerMoved maps its angle to one of eight
 * directions, queues the attack animation, emits a slash and plays the life-steal effect.
 * m_isInputConsume allows only one attack per press.
 */
using UnityEngine;

public class TestCharacter : MonoBehaviour {

	private Pointer m_pointer;

	private Vector2 m_swipeVec = Vector2.zero;
	public float m_minRecognitionDistance = 15f;
	public float m_maxRecognitionDistance = 40f;
	public float m_smallMoveDistance = 5f;

	private bool m_isInputConsume = false;
	
	public SlashEffectEmitter[] m_slashEffects;
	
	private int m_effectIndex;
	private int m_slashIndex = 0;	
	
	public ParticleSystemController m_perfectBlockFx;
	public ParticleSystemController m_healFx;
	public ParticleSystemController m_lifeStealFx;
	public ParticleSystemController m_superMoveFx;
	
	private void Awake() {
		
		m_pointer = gameObject.AddComponent<Pointer>();
		
		// Squared once so Update can compare against sqrMagnitude without square roots: 15 becomes
		// 225 and 5 becomes 25.
		m_minRecognitionDistance *= m_minRecognitionDistance;
		m_maxRecognitionDistance *= m_maxRecognitionDistance;
		m_smallMoveDistance *= m_smallMoveDistance;
	}
	
	// Use this for initialization
	private void Start () {
		
		if (m_perfectBlockFx != null) {
			
			m_perfectBlockFx.Stop(true);
		}
		
		if (m_healFx != null) {
			
			m_healFx.Stop(true);
		}
		
		if (m_lifeStealFx != null) {
			
			m_lifeStealFx.Stop(true);
		}

		if (m_superMoveFx != null) {
			
			m_superMoveFx.Stop(true);
		}
	}
	
	/// <summary>
	/// Sorts the Atan2 angle, in degrees from -180 to 180, into eight bands: 30 degrees wide around
	/// the axes and 60 around the diagonals. A swipe of (10,10) is 45 degrees and gives
	/// BottomLeftToTopRight. A zero vector is 0 degrees and gives LeftToRight.
	/// </summary>
	private PlayerAttack.Direction EvaluateAttack(Vector2 p_pointerMoveVec) {
		
		var uiAngle = Mathf.Atan2(p_pointerMoveVec.y, p_pointerMoveVec.x) * Mathf.Rad2Deg;
		
		PlayerAttack.Direction dir;
		
		if (-165 < uiAngle && uiAngle <= -105) {
			
			dir = PlayerAttack.Direction.TopRightToBottomLeft;
		} else if (-105 < uiAngle && uiAngle <= -75) {
			
			dir = PlayerAttack.Direction.TopToBottom;
		} else if (-75 < uiAngle && uiAngle <= -15) {
			
			dir = PlayerAttack.Direction.TopLeftToBottomRight;
		} else if (-15 < uiAngle && uiAngle <= 15) {
			
			dir = PlayerAttack.Direction.LeftToRight;
		} else if (15 < uiAngle && uiAngle <= 75) {
			
			dir = PlayerAttack.Direction.BottomLeftToTopRight;
		} else if (75 < uiAngle && uiAngle <= 105) {
			
			dir = PlayerAttack.Direction.BottomToTop;
		} else if (105 < uiAngle && uiAngle <= 165) {
			
			dir = PlayerAttack.Direction.BottomRightToTopLeft;
		} else {
			
			// Covers angles above 165 and at -165 or below, the leftward band.
			dir = PlayerAttack.Direction.RightToLeft;
		}
		
		return dir;
	}
	
	private void InterpretPointerMoved() {

		// Indexed by the Direction value, so this order must follow the enum's declaration order.
		string[] playerAttack = {"Att_Top","Att_Down","Att_Left","Att_Right","Att_Lefttop","Att_Righttop","Att_Leftdown","Att_Rightdown"};
		
		var dir = EvaluateAttack(m_swipeVec);
		
		animation.CrossFadeQueued(playerAttack[(int)dir], .1f);
		
		CallSlashEmitter((SlashEffectEmitter.FxType)m_slashIndex, dir);
		
		if (m_lifeStealFx != null) {
			
			m_lifeStealFx.Play();
		}
		
		// Clears the sum and marks the press as consumed, so further movement before pointer up
		// triggers no second attack.
		m_swipeVec = Vector2.zero;
		m_isInputConsume = true;	
	}
	
	private void CallSlashEmitter(SlashEffectEmitter.FxType p_fxType, PlayerAttack.Direction p_dir) {
		
		if (m_slashEffects == null || m_slashEffects.Length == 0) {
			Dbg.LogWarn("Slash emitter is null", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
						
		Vector3 dir = Vector3.zero;
		
		// Builds a world-space slash vector from the character's own axes. The diagonals are sums
		// of two unit axes, about 1.41 long, and are not normalized.
		switch (p_dir) {
			case PlayerAttack.Direction.TopToBottom:
				dir = transform.up * -1f;
				break;
			case PlayerAttack.Direction.BottomToTop:
				dir = transform.up;
				break;
			case PlayerAttack.Direction.LeftToRight:
				dir = transform.right;
				break;
			case PlayerAttack.Direction.RightToLeft:
				dir = transform.right * -1f;
				break;
			case PlayerAttack.Direction.TopLeftToBottomRight:
				dir = (transform.up - transform.right) * -1f;
				break;
			case PlayerAttack.Direction.BottomRightToTopLeft:
				dir = transform.up - transform.right;
				break;
			case PlayerAttack.Direction.TopRightToBottomLeft:
				dir = (transform.right + transform.up) * -1f;
				break;
			case PlayerAttack.Direction.BottomLeftToTopRight:
				dir = transform.right + transform.up;
				break;
		}
				
		// A Direction not listed in the switch leaves dir at zero, and nothing is emitted.
		if (dir != Vector3.zero) {
			
			// m_effectIndex is never assigned in this class, so the first emitter is used.
			var emitter = m_slashEffects[m_effectIndex];
			
			emitter.EmitSlash(p_fxType, emitter.transform.position, dir);
		}
	}
	
	
	// Update is called once per frame
	private void Update() {
		
		if (m_pointer.m_state == Pointer.State.None) return;
		
		if (m_pointer.m_state == Pointer.State.Down) {

			m_swipeVec = Vector2.zero;
		}
			
		if (m_pointer.m_state == Pointer.State.Move) {
			
			// Ignores per-frame moves of 5 units or less as jitter, comparing against the squared
			// value 25.
			if (m_pointer.MoveVector.sqrMagnitude > m_smallMoveDistance) {
			
				m_swipeVec += m_pointer.MoveVector;
			}
		
			// For moves of (8,0), each passes the jitter check at 64. After two frames the sum is
			// 16, which squares to 256, reaches 225 and fires the attack.
			if (m_swipeVec.sqrMagnitude >= m_minRecognitionDistance && !m_isInputConsume) {
				
				InterpretPointerMoved();
			}
		}
		else if (m_pointer.m_state == Pointer.State.Up || m_pointer.m_state == Pointer.State.None) {

			m_isInputConsume = false;
		}
	}
	
	private void OnGUI()
	{
	}
}
