/*
 * Places a hand sprite so it points at a local position from one of eight directions, then
 * animates it with a looping back-and-forth move and a short fade in. Directions are bit flags
 * whose bits choose the sign of each axis, and PointTo turns them into a rotation and an offset
 * that keeps the hand clear of the target. Any running tween on the sprite is stopped before each
 * new PointTo and when the component is disabled.
 */
using UnityEngine;
using System.Collections;

public class PointingHand : MonoBehaviour
{
    /// <summary>
    /// Single directions are separate bits and diagonals combine two of them, so DownRight is 2 | 8
    /// = 10.
    /// </summary>
    [System.Flags]
    public enum Direction
    {
        Up			=	(1 << 0),
        Down		=	(1 << 1),
        Left		=	(1 << 2),
        Right		=	(1 << 3),
        DownLeft	=	Down | Left,
        DownRight	=	Down | Right,
        UpLeft		=	Up | Left,
        UpRight		=	Up | Right,
    }

    #region Fields

    [SerializeField]
    private Direction m_direction = Direction.Left;
    /// <summary>
    /// Distance in local units that the sprite moves away from its rest position, and the tween
    /// rate. Each half of the ping-pong takes 1 / m_tweenSpeed seconds, which is 0.2 with the
    /// default of 5.
    /// </summary>
    public float m_tweenDistance = 20;
    public float m_tweenSpeed = 5;

    private UISprite m_sprite;
    private Vector3 m_pointLocation;

    #endregion

    #region Properties

    public UISprite sprite { get { return m_sprite; } }

    public Direction direction
    {
        get { return m_direction; }
        // Keeps the sprite's scale magnitudes and sets only their signs: x stays positive, and y
        // turns negative whenever the Left bit is set.
        set 
        { 
            m_direction = value;
            int xSign = 1;
            int ySign = 1;
            if ((m_direction & Direction.Left) != 0)
            {
                ySign = -1;
            }

            if (m_sprite)
            {
                Vector3 scale = m_sprite.transform.localScale;
                scale.x = xSign * Mathf.Abs(scale.x);
                scale.y = ySign * Mathf.Abs(scale.y);
                m_sprite.transform.localScale = scale;
            }
        }
    }
    #endregion

    #region Unity Functions

    void OnEnable()
    {
    }

    void OnDisable()
    {
        Reset();
    }
    #endregion

    #region Functions

    /// <summary>
    /// Called before each PointTo and on disable so that tweens do not stack on the sprite.
    /// </summary>
    private void Reset()
    {
        if (m_sprite)
        {
            iTween.StopImmediate(m_sprite.gameObject);
        }
    }

    private void Awake()
    {
        m_sprite = GetComponentInChildren<UISprite>();
        Dbg.Assert(m_sprite, "Missing reference.");
    }

	// Use this for initialization
	void Start () 
	{
	}

    /// <summary>
    /// True when any bit is shared, so HasDirection(Down) holds for Down, DownLeft and DownRight.
    /// </summary>
    public bool HasDirection(Direction p_direction)
    {
        return !((m_direction & p_direction) == 0);
    }

    /// <summary>
    /// Sets up the pointing hand to roughly point to the characters.  All other
    /// customization (such as using the pointing hand in a tutorial) is
    /// handled on the TutorialManager class. 
    /// </summary>
    /// <param name="p_location"></param>
    /// <param name="p_direction"></param>
    public void PointTo(Vector3 p_location, Direction p_direction = Direction.DownRight)
    {
        if (!m_sprite)
        {
            return;
        }

        Reset();

        direction = p_direction;
        m_pointLocation = p_location;
 
        // Left wins over Right and Up wins over Down if both bits are set; an axis with neither
        // bit gets a sign of 0.
        int xSign = 0;
        if (HasDirection(PointingHand.Direction.Left))
        {
            xSign = -1;
        }
        else if (HasDirection(PointingHand.Direction.Right))
        {
            xSign = 1;
        }

        int ySign = 0;
        if (HasDirection(PointingHand.Direction.Up))
        {
            ySign = 1;
        }
        else if(HasDirection(PointingHand.Direction.Down))
        {
            ySign = -1;
        }

        // For DownRight the axis is (1, -1, 0), which gives an angle of -45 degrees. The offset is
        // that axis times half the sprite's y scale: with a y scale of 40 it is (20, -20, 0), and
        // subtracting it places the hand up and to the left of the target.
        Vector3 xAxis = Vector3.right * xSign + Vector3.up * ySign;
        Vector3 offset = xAxis * Mathf.Abs(m_sprite.transform.localScale.y) * 0.5f;
        
        float angle = Mathf.Atan2(xAxis.y, xAxis.x) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.Euler(0, 0, angle);
        transform.localPosition = p_location - offset;

        m_sprite.transform.localPosition = Vector3.zero;

        //Tween position
        Hashtable args = new Hashtable();
        // The sprite moves along its local -x axis, which the rotation above turns away from the
        // target, and it ping-pongs regardless of the time scale.
        args.Add("position", -Vector3.right * m_tweenDistance);
        args.Add("time", 1.0f / m_tweenSpeed);
        args.Add("looptype", iTween.LoopType.pingPong);
        args.Add("ignoretimescale", true);
        args.Add("islocal", true);
        iTween.MoveTo(m_sprite.gameObject, args);

        //Fade In
        Color color = m_sprite.color;
        // Alpha starts at 0 and tweens to the sprite's color at full alpha over 0.2 seconds.
        color.a = 1.0f;
        m_sprite.alpha = 0.0f;
        TweenColor.Begin(m_sprite.gameObject, 0.2f, color);

        enabled = true;
    }

    #endregion
}
