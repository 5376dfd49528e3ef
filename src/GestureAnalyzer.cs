/*
 * Turns raw Unity touches into single gesture events. Each frame, Update routes touches by
 * multitouch mode. AnalyzeSingleTouch records a GestureTouchInfo per finger id in m_touches on
 * Began, updates it on Moved or Stationary, and removes it on Ended or Canceled. Once
 * m_recognitionSensitivity seconds have passed since the last Began, or when the touch ends first,
 * EvaluateGesture classifies the stored info as Tap, LongPress, Swipe or Pan and sends it through
 * SendMessage("OnGesture") to this GameObject. The start time and the m_touchDown flag are single
 * fields shared by all fingers, so a new Began resets them for every touch in progress.
 */
using UnityEngine;
using System.Collections.Generic;

public class GestureAnalyzer : MonoBehaviour
{
    /// <summary>
    /// Mirrors Unity's TouchPhase values in the same order, with Unknown added to mark info that
    /// UpdateTouchInfo has never filled in.
    /// </summary>
    public enum GestureTouchPhase : int
    {
        Began       = 0,
        Moved       = 1,
        Stationary  = 2,
        Ended       = 3,
        Canceled    = 4,
        Unknown     = 5
    }
	
	/// <summary>
	/// Only Tap, LongPress, Swipe and Pan are ever assigned by EvaluateGesture; Pinch and Rotate
	/// are never set in this class.
	/// </summary>
	public enum GestureTypes : int
	{
		Unknown		= 0,
		Tap			= 1,
		Pinch		= 2,
		Pan			= 3,
		Swipe		= 4,
		Rotate		= 5,
		LongPress	= 6
	}
    
    /// <summary>
    /// Serializable so rectangles can be edited in the m_exceptions list in the inspector. Corners
    /// are compared against screen-pixel touch positions, so the default (0,0)-(1,1) covers only
    /// the bottom-left corner pixels.
    /// </summary>
    [System.Serializable]
    public class GestureExceptionRect
    {
        public Vector2 bottomLeft       = Vector2.zero;
        public Vector2 topRight         = new Vector2(1, 1);
    }

    /// <summary>
    /// Per-finger record kept in m_touches. The same instance is fetched and mutated across frames,
    /// so EvaluateGesture sees the last values written by UpdateTouchInfo.
    /// </summary>
    public class GestureTouchInfo
    {
        public int              finger      = -1;

        public float            timeDelta   = 0;
        /// <summary>
        /// Sum of Touch.deltaTime over Moved and Stationary frames only. The Began frame adds
        /// nothing, so a touch that ends right after beginning has 0.
        /// </summary>
        public float            timeTotal   = 0;

        public Vector2          firstPosition = Vector2.zero;

        public Vector2          deltaPosition = Vector2.zero;
        public Vector2          currentPosition = Vector2.zero;

        public GestureTypes     type        = GestureTypes.Unknown;
        public GestureTouchPhase phase      = GestureTouchPhase.Unknown;
    }

    /// <summary>
    /// Seconds after Began before a still-active touch is evaluated. For example, Began at 1.00
    /// with 0.05 means the first Moved or Stationary frame at or after 1.05 triggers
    /// EvaluateGesture.
    /// </summary>
    public float                                        m_recognitionSensitivity     = 0.05f;
    public float                                        m_howLongIsTap               = 0.1f;         // in seconds
    public float                                   	    m_SlowestSwipeTime           = 0.1f; // in seconds
    public bool                                         m_enableMultitouch           = false;

    /// <summary>
    /// Keyed by Touch.fingerId. An entry exists from Began until Ended or Canceled, and phases for
    /// ids not present are ignored.
    /// </summary>
    private Dictionary<int, GestureTouchInfo>           m_touches                    = new Dictionary<int, GestureTouchInfo>();
    /// <summary>
    /// Set on Began and cleared after an evaluation, so one Began leads to at most one
    /// EvaluateGesture call.
    /// </summary>
    private bool                                        m_touchDown                  = false;
    private float                                       m_timeStartTouch             = 0;

    public List<GestureExceptionRect>                   m_exceptions                 = new List<GestureExceptionRect>();

    // Use this for initialization
    private void Start()
    {
        // Update branches on Input.multiTouchEnabled rather than on this field, so the value
        // written here decides the routing.
        Input.multiTouchEnabled = m_enableMultitouch;
    }

    private void Update()
    {
        // No touches this frame means no work; entries in m_touches persist until an Ended or
        // Canceled phase arrives.
        if (Input.touches.Length < 1)
            return;

        if (Input.multiTouchEnabled)
            UpdateMultiTouch();
        else
            AnalyzeSingleTouch(Input.touches[0]);
    }

    private void UpdateMultiTouch()
    {
        // With two or more touches, the first two go to AnalyzeTwoTouches instead of single-touch
        // analysis, and only touches from the third onward get per-finger tracking; a lone touch
        // is analyzed on its own.
        bool atLeastTwoTouches = Input.touches.Length > 1;
        
        if(atLeastTwoTouches)
        {
            AnalyzeTwoTouches(Input.touches[0], Input.touches[1]);

            if (Input.touches.Length > 2)
            {
                for(int i = 2; i < Input.touches.Length; i++)
                    AnalyzeSingleTouch(Input.touches[i]);
            }
        }
        else
        {
            AnalyzeSingleTouch(Input.touches[0]);
        }
    }

    private void AnalyzeTwoTouches(Touch p_first, Touch p_second)
    {

    }

    private void AnalyzeSingleTouch(Touch p_touch)
    {
        Touch touch = p_touch;

        // The fresh instance is only kept for Began, where UpdateTouchInfo stores it; for other
        // phases GetTouch replaces it with the stored record.
        GestureTouchInfo touchCurrent = new GestureTouchInfo();

        Dbg.Log("Touch Phase: " + touch.phase.ToString(),
		        Dbg.NBLogType.COMMON_LOG);

		// Only a Began inside an exception rect is dropped. Since no entry is then created, its
		// later phases fail GetTouch and are ignored too. A touch that began outside keeps being
		// tracked when it moves into a rect.
		if(IsWithinExceptionRegions(touch.position))
		{
            Dbg.LogWarn("Exception Region", Dbg.NBLogType.COMMON_WARNING);

            if (touch.phase == TouchPhase.Began)
                return;
        }

        if(touch.phase == TouchPhase.Began)
        {
            // Resetting the start time and flag here also affects any other finger already down.
            m_timeStartTouch = Time.time;
            m_touchDown = true;
            UpdateTouchInfo(ref touch, ref touchCurrent);
        }
        else if(touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
        {
            if (!GetTouch(p_touch.fingerId, ref touchCurrent))
                return;

            UpdateTouchInfo(ref touch, ref touchCurrent);

            if(m_touchDown)
            {
                // Evaluates mid-touch once the sensitivity delay has elapsed; clearing the flag
                // stops the later Ended frame from evaluating again.
                if (m_timeStartTouch + m_recognitionSensitivity <= Time.time)
                {
                    EvaluateGesture(ref touchCurrent);
                    m_touchDown = false;
                }
            }
        }
        else if(touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
        {
            if(!GetTouch(p_touch.fingerId, ref touchCurrent))
                return;

            // A touch that ends before the delay elapsed is evaluated here with its last recorded
            // phase. For example, Began then Ended gives phase Began and timeTotal 0, which is a
            // Tap.
            if (m_touchDown)
                EvaluateGesture(ref touchCurrent);

            m_touchDown = false;
			// Ended and Canceled both end tracking, so the finger id may be reused by a later
			// Began.
			DestroyTouch(p_touch.fingerId);
        }
    }

    private void UpdateTouchInfo(
        ref Touch           p_touch, 
        ref GestureTouchInfo     p_info)
    {
        // Began creates and registers the record; Moved and Stationary only update a record that
        // IsValidTouch accepts.
        if(p_touch.phase == TouchPhase.Began)
        {
			CreateTouch(p_touch.fingerId, ref p_info);
            p_info.firstPosition = p_touch.position;
            p_info.phase = GestureTouchPhase.Began;
        }
        else if(p_touch.phase == TouchPhase.Moved)
        {
            if(IsValidTouch(ref p_info))
            {
                p_info.timeDelta = p_touch.deltaTime;
                p_info.timeTotal += p_touch.deltaTime;
                p_info.currentPosition = p_touch.position;
                p_info.deltaPosition = p_touch.deltaPosition;
                p_info.phase = GestureTouchPhase.Moved;   
            }
		}
        else if(p_touch.phase == TouchPhase.Stationary)
        {
            if (IsValidTouch(ref p_info))
            {
                p_info.timeDelta = p_touch.deltaTime;
                p_info.timeTotal += p_touch.deltaTime;
                p_info.currentPosition = p_touch.position;
                p_info.deltaPosition = p_touch.deltaPosition;
                // Stationary is recorded as Stationary, so a held finger that has passed the Began
                // frame is classed as a tap or long press.
                p_info.phase = GestureTouchPhase.Stationary;
            }
        }
    }

    private void EvaluateGesture(ref GestureTouchInfo p_info)
    {
        Dbg.LogWarn("EvaluateGesture", Dbg.NBLogType.COMMON_WARNING);

        // touchInfo refers to the same object as the stored record, so setting type also changes
        // the entry in m_touches.
        GestureTouchInfo touchInfo = p_info;

        // Tap and long press are only reachable while the phase is Began or Stationary, which happens
        // when the touch ends before any Moved update or was last held still.
        if((touchInfo.phase == GestureTouchPhase.Began || touchInfo.phase == GestureTouchPhase.Stationary) && 
            touchInfo.timeTotal <= m_howLongIsTap)
        {
            touchInfo.type = GestureTypes.Tap;
            // SendMessage calls an OnGesture method on every script of this GameObject, passing
            // the record itself.
            gameObject.SendMessage("OnGesture", touchInfo);
        }
        else if((touchInfo.phase == GestureTouchPhase.Began || touchInfo.phase == GestureTouchPhase.Stationary) &&
            touchInfo.timeTotal > m_howLongIsTap)
        {
            touchInfo.type = GestureTypes.LongPress;
            gameObject.SendMessage("OnGesture", touchInfo);
        }
        else if(touchInfo.phase == GestureTouchPhase.Moved)
        {
            // With m_SlowestSwipeTime 0.1, a Moved-phase evaluation after 0.06 s of accumulated
            // time gives Swipe, and after 0.15 s gives Pan.
            if(touchInfo.timeTotal <= m_SlowestSwipeTime)
            {
                touchInfo.type = GestureTypes.Swipe;
                gameObject.SendMessage("OnGesture", touchInfo);
            }
            else
            {
                touchInfo.type = GestureTypes.Pan;
                gameObject.SendMessage("OnGesture", touchInfo);
            }
		}
		else
		{
			Dbg.LogError("Unknown phase to evaluate.", Dbg.NBLogType.COMMON_ERROR);
		}
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException when the finger id is already stored, so
    /// DestroyTouch must have run for that id first.
    /// </summary>
    private void CreateTouch(
        int p_finger,
        ref GestureTouchInfo p_info)
    {
        p_info.finger = p_finger;
        m_touches.Add(p_finger, p_info);
    }

    private void DestroyTouch(int p_finger)
    {
        m_touches.Remove(p_finger);
    }

    /// <summary>
    /// On a miss, TryGetValue sets p_info to null, which is why callers return at once when this is
    /// false.
    /// </summary>
    private bool GetTouch(
        int p_finger,
        ref GestureTouchInfo p_info)
    {
        return m_touches.TryGetValue(p_finger, out p_info);
    }

    /// <summary>
    /// False only when every checked field still holds its constructor default, meaning the record
    /// was never registered or filled; any entry made by CreateTouch has a finger id and passes.
    /// </summary>
    private bool IsValidTouch(ref GestureTouchInfo p_touch)
    {
        return
        !(
            p_touch.finger == -1 &&
            p_touch.timeDelta == 0 &&
            p_touch.timeTotal == 0 &&
            p_touch.phase == GestureTouchPhase.Unknown &&
            p_touch.deltaPosition == Vector2.zero &&
            p_touch.currentPosition == Vector2.zero  
          );
    }

	/// <summary>
	/// Bounds are inclusive on all four sides; the first matching rect ends the search, and an
	/// empty list yields false.
	/// </summary>
	public bool IsWithinExceptionRegions(Vector2 p_point)
	{
        bool result = false;

        foreach(GestureExceptionRect exception in m_exceptions)
        {
            if(p_point.x >= exception.bottomLeft.x &&
                p_point.x <= exception.topRight.x &&
                p_point.y >= exception.bottomLeft.y &&
                p_point.y <= exception.topRight.y)
            {
                result = true;
                break;
            }
        }

        return result;
    }
}
