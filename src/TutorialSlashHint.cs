/*
 * An animated slash hint made of three sprites: a slash trail, a hand that slides along it, and a
 * pulsing slash text. It runs on real time through IgnoreTimeScale, so it keeps playing while the
 * game is paused. Show sets the hand's path for m_direction and activates the object. Update then
 * moves the hand over m_slashDuration seconds, disables this component, and starts the pause timer
 * with the name OnShow, whose Show call re-enables it. Hide resets the state, stops the text tween
 * and deactivates the whole hierarchy.
 */
using UnityEngine;
using System.Collections;

public class TutorialSlashHint : IgnoreTimeScale
{
    public UISprite m_spriteSlash;
    public UISprite m_spriteHand;
    public UISprite m_spriteTextSlash;

    public PlayerAttack.Direction m_direction = PlayerAttack.Direction.TopLeftToBottomRight;

	private float m_angle = 40;
    private float m_slashDuration = 2f;
    private float m_pauseDuration = 2f;
	
	private Vector3 m_startPos;
	private Vector3 m_endPos;
	private Vector3 m_defaultTextPosition;
	private Vector3 m_defaultTextScale;
    private bool m_show;
	private float m_slashTime;
	private float m_slashSpeed;
    private NBTimer m_pauseTimer;
	
    void Awake()
    {
        Dbg.Assert(m_spriteSlash, "Missing reference.");
        Dbg.Assert(m_spriteHand, "Missing reference.");
		Dbg.Assert(m_spriteTextSlash, "Missing reference.");
        m_pauseTimer = gameObject.AddComponent<NBTimer>();
        Dbg.Assert(m_pauseTimer, "Missing reference.");
        // The pause timer also runs on real time.
        m_pauseTimer.m_ignoreTimeScale = true;

		// Saves the text's authored position and scale. Show offsets the text from these values,
		// and Hide restores them.
		m_defaultTextPosition = m_spriteTextSlash.transform.localPosition;
		m_defaultTextScale = m_spriteTextSlash.transform.localScale;
    }

    void OnDisable()
    {
        Reset();
    }
	
    protected override void OnEnable()
    {
        base.OnEnable();
    }

	
	private void Reset()
	{
		m_slashTime = 0f;
		m_show = false;
	}
	
    public void Show( bool showHandDirection = true)
    {
        if (showHandDirection)
        {
            m_startPos = m_endPos = Vector3.zero;
            m_spriteSlash.transform.localPosition = Vector3.zero;

            float xOffset = 0f;
            float yOffset = 0f;
            Vector3 offset = Vector3.zero;
            Vector3 scale = Vector3.one;
            switch (m_direction)
            {
                case PlayerAttack.Direction.TopRightToBottomLeft:
                    m_spriteSlash.transform.localRotation = Quaternion.Euler(0, 0, m_angle);
                    m_startPos = m_endPos = m_spriteSlash.transform.localPosition;
                    // Half the trail's x scale, projected at the 40 degree angle, gives the
                    // trail's end offsets. Example: an x scale of 200 gives xOffset ≈ 76.6 and
                    // yOffset ≈ 64.3. With the fixed offsets added, the hand starts at (-13.4,
                    // 114.3) and ends at (-146.6, 5.7).
                    xOffset = m_spriteSlash.transform.localScale.x * .5f * Mathf.Cos(m_angle * Mathf.Deg2Rad);
                    yOffset = m_spriteSlash.transform.localScale.x * .5f * Mathf.Sin(m_angle * Mathf.Deg2Rad);
                    offset = -90f * Vector3.right + 50f * Vector3.up;
                    m_startPos += xOffset * Vector3.right + yOffset * Vector3.up + offset;
                    offset = -70f * Vector3.right + 70f * Vector3.up;
                    m_endPos += -xOffset * Vector3.right + -yOffset * Vector3.up + offset;

                    scale = m_spriteHand.transform.localScale;
                    // The hand's x scale is forced positive here and negative in the other case,
                    // which mirrors the sprite.
                    scale.x = Mathf.Abs(scale.x);
                    m_spriteHand.transform.localScale = scale;

                    m_spriteHand.transform.localRotation = Quaternion.Euler(0, 0, -45);
                    break;

                case PlayerAttack.Direction.TopLeftToBottomRight:
                    // The mirrored direction: the trail is rotated 140 degrees, and every x offset
                    // has its sign flipped.
                    m_spriteSlash.transform.localRotation = Quaternion.Euler(0, 0, -m_angle + 180);
                    m_startPos = m_endPos = m_spriteSlash.transform.localPosition;
                    xOffset = m_spriteSlash.transform.localScale.x * .5f * Mathf.Cos(m_angle * Mathf.Deg2Rad);
                    yOffset = m_spriteSlash.transform.localScale.x * .5f * Mathf.Sin(m_angle * Mathf.Deg2Rad);
                    offset = 90f * Vector3.right + 50f * Vector3.up;
                    m_startPos += -xOffset * Vector3.right + yOffset * Vector3.up + offset;
                    offset = 70f * Vector3.right + 70f * Vector3.up;
                    m_endPos += xOffset * Vector3.right + -yOffset * Vector3.up + offset;

                    scale = m_spriteHand.transform.localScale;
                    scale.x = -Mathf.Abs(scale.x);
                    m_spriteHand.transform.localScale = scale;

                    m_spriteHand.transform.localRotation = Quaternion.Euler(0, 0, 45);

                    break;

                // Any other direction leaves both path ends at zero, so the hand does not move.
                default:
                    break;
            }

            m_spriteTextSlash.transform.localPosition = m_defaultTextPosition;
        }
        else
        {
            // Without the hand, the text is raised 200 units.
            m_spriteTextSlash.transform.localPosition = m_defaultTextPosition + Vector3.up * 200;
        }

        // Starts the text pulse, a ping-pong to 1.2 times the scale every 0.5 seconds, only when
        // the object is inactive and not already showing. Repeat Show calls from the pause timer
        // therefore do not stack tweens.
        if (!m_show && !gameObject.active)
        {
            Hashtable parms = new Hashtable();
            parms.Add("scale", m_defaultTextScale * 1.2f);
            parms.Add("time", .5f);
            parms.Add("looptype", iTween.LoopType.pingPong);
            parms.Add("ignoretimescale", true);
            parms.Add("islocal", true);
            parms.Add("easetype", iTween.EaseType.linear);
            iTween.ScaleTo(m_spriteTextSlash.gameObject, parms);
        }
		
		m_slashTime = 0f;
		// Example: an m_slashDuration of 2 gives a speed of 0.5 per second, so m_slashTime reaches
		// 1 after 2 real seconds.
		m_slashSpeed = 1f / m_slashDuration;
        m_show = true;
		base.enabled = true;
		
		// The sprites are switched on or off only when the object is activated. Later Show calls
		// find it active and leave the sprites as they were.
		if (!gameObject.active)
		{
        	gameObject.SetActiveRecursively(true);
	     	m_spriteHand.enabled = showHandDirection;
			m_spriteSlash.enabled = showHandDirection;
		}
    }
    private void OnShow()
    {
        Show( true );
    }

    public void Hide()
    {
		Reset();
		if (m_spriteTextSlash)
		{
			iTween.Stop(m_spriteTextSlash.gameObject);
			m_spriteTextSlash.transform.localScale = m_defaultTextScale;
		}
		if (m_pauseTimer)
		{
			m_pauseTimer.Reset();
		}
        // Deactivating the object also deactivates its children, and the resulting OnDisable runs
        // Reset.
        gameObject.SetActiveRecursively(false);
    }

    void Update()
    {
        // With the hand disabled, as after Show(false), nothing moves and the pause timer never
        // starts.
        if (m_show && m_spriteHand.enabled)
        {
			m_spriteHand.transform.localPosition = Vector3.Lerp(m_startPos, m_endPos, m_slashTime);
            // The delta comes from the IgnoreTimeScale base, so the stroke speed does not depend
            // on Time.timeScale.
            float deltaTime = UpdateRealTimeDelta();
			m_slashTime += deltaTime * m_slashSpeed;
			
            if (m_slashTime >= 1.0f )
            {			
	            m_slashTime = 0f;
                // Disabling the component stops Update until OnShow calls Show, which sets enabled
                // again and replays the stroke from the start.
                m_pauseTimer.CountDown(m_pauseDuration, "OnShow");
                base.enabled = false;
            }
        }
    }
}
