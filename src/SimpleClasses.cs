/*
 * Collects general Unity helpers: UTC date and Unix-seconds conversions, Transform hierarchy
 * searches and pose tools, a world-to-UI position mapping, pausable coroutine waits, and a
 * friend-invite record with its grid cell. Every hierarchy search runs through Iterate, a
 * depth-first pre-order walk that stops at the first node whose callback returns true. The
 * collecting searches return false from their callbacks so that every node is visited. Waiter
 * instances register themselves in a shared weak-reference list so that PauseAll can toggle every
 * live one. WeiboUser keeps its invite flag and timestamp in PlayerPrefs, and WeiboFriendCell
 * reads that flag when data is assigned, to grey out the invite button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// All calendar getters read DateTime.UtcNow, so near midnight they can differ from the local date.
/// </summary>
public class TimeUtil
{
    public static int GetCurrentYear()
    {
        return DateTime.UtcNow.Year;
    }

    public static int GetCurrentMonth()
    {
        return DateTime.UtcNow.Month;
    }

    public static int GetCurrentDay()
    {
        return DateTime.UtcNow.Day;
    }

    public static DayOfWeek GetCurrentDayOfWeek()
    {
        return DateTime.UtcNow.DayOfWeek;
    }

    /// <summary>
    /// Whole seconds since the Unix epoch, with the fraction truncated by the cast; for example,
    /// 1.9 s past the epoch gives 1.
    /// </summary>
    public static long GetUnixEpochTime()
    {
        return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// Inverse of GetUnixEpochTime; the result carries DateTimeKind.Unspecified even though the
    /// seconds count from UTC.
    /// </summary>
    public static DateTime GetFromUnixEpochTime(long p_unixEpochTime)
    {
        TimeSpan time = TimeSpan.FromSeconds(p_unixEpochTime);
        return new DateTime(1970, 1, 1).Add(time);
    }

    /// <summary>
    /// Weeks start on Monday, and week 1 is the first week with at least four days in the new year.
    /// Days before it count as the last week of the previous year, so early January can return 52
    /// or 53. Uses the current culture's calendar.
    /// </summary>
    public static int GetWeekNumber(DateTime p_value)
    {
        return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
            p_value,
            System.Globalization.CalendarWeekRule.FirstFourDayWeek,
            DayOfWeek.Monday);
    }

    public static int GetWeekNumber(long p_unixEpochTime)
    {
        return GetWeekNumber(GetFromUnixEpochTime(p_unixEpochTime));
    }

    public static DayOfWeek GetDayOfTheWeek(DateTime p_value)
    {
        return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(p_value);
    }

    public static DayOfWeek GetDayOfTheWeek(long p_unixEpochTime)
    {
        return GetDayOfTheWeek(GetFromUnixEpochTime(p_unixEpochTime));
    }
}

public static class TransformExtension
{
    /// <summary>
    /// Returns the first transform in pre-order whose name equals p_name exactly, p_current
    /// included; logs a warning and returns null when none does.
    /// </summary>
    public static Transform FindInHierarchy(
        this Transform p_current,
        string p_name)
    {
        Func<Transform, object, bool> func = delegate(Transform current, object param)
        {
            return current.name == p_name;
        };

        Transform found = p_current.Iterate(func);
        if (found == null)
        {
            Debug.LogWarning(p_name + " cannot be found.");
        }

        return found;
    }

    /// <summary>
    /// Same search with a caller-supplied predicate; p_param is handed to it on every call, and no
    /// warning is logged on a miss.
    /// </summary>
    public static Transform FindInHierarchy(
        this Transform p_current,
        Func<Transform, object, bool> p_function,
        object p_param)
    {
        Func<Transform, object, bool> func = delegate(Transform current, object param)
        {
            return p_function(current, param);
        };

        Transform found = p_current.Iterate(func, p_param);
        return found;
    }
    
    /// <summary>
    /// The callback always returns false, so Iterate never stops early. Matches, p_current
    /// included, are gathered in pre-order into the list passed as Iterate's parameter. An empty
    /// array is returned, with a warning, when nothing matches.
    /// </summary>
    public static Transform[] FindChildrenInHierarchy(
        this Transform p_current,
        string p_name)
    {
        List<Transform> children = new List<Transform>();

        Func<Transform, object, bool> func = delegate(Transform current, object childList)
        {
            if (current.name == p_name)
            {
                ((List<Transform>)childList).Add(current);
            }
            return false;
        };

        p_current.Iterate(func, children);
        if (children.Count == 0)
        {
            Debug.LogWarning(p_name + " cannot be found.");
        }
        
        return children.ToArray();
    }

    /// <summary>
    /// Collects in pre-order the first component of type T on each transform of the subtree,
    /// p_current included; the list is captured by the closure, so null is passed as the parameter.
    /// </summary>
    public static List<T> FindComponentsInHierarchy<T>(
        this Transform p_current) where T:Component
    {
        List <T> children = new List<T>();
        Func<Transform, object, bool> func = delegate(Transform current, object arg)
        {
            T comp = current.GetComponent<T>();
            if(comp != null)
                children.Add(comp);
            return false;
        };

        p_current.Iterate(func, null);
        if (children.Count == 0)
        {
            Debug.LogWarning("Unable to found type");
        }

        return children;
    } 

    /// <summary>
    /// p_param goes to p_function, while the result list travels through Iterate's own parameter;
    /// no warning on an empty result.
    /// </summary>
    public static Transform[] FindChildrenInHierarchy(
        this Transform p_current,
        Func<Transform, object, bool> p_function,
        object p_param)
    {
        List<Transform> children = new List<Transform>();

        Func<Transform, object, bool> func = delegate(Transform current, object childList)
        {
            if (p_function(current, p_param))
            {
                ((List<Transform>)childList).Add(current);
            }
            return false;
        };

        p_current.Iterate(func, children);
        
        return children.ToArray();
    }

    /// <summary>
    /// Builds the path from p_target down to p_current with both names included, or returns empty
    /// if p_target is not a strict ancestor. For example, hierarchy A/B/C with p_current C and
    /// p_target A gives "A/B/C"; p_target equal to p_current gives empty.
    /// </summary>
    public static string GetPathTo(
        this Transform p_current,
        Transform p_target)
    {
        Transform current = p_current;
        string path = current.name;
        bool found = false;
        // The parent check ends the walk at the root, so a target that is not an ancestor, or is
        // null, falls through to the empty result.
        while (current != null && current.parent != null)
        {
            path = current.parent.name + "/" + path;
            if (current.parent == p_target)
            {
                found = true;
                break;
            }
            current = current.parent;
        }

        if (found)
        {
            return path;
        }

        return string.Empty;
    }

    /// <summary>
    /// Get relative path between current and target.
    /// If current is not a direct or indirect child to target, empty string is returned.
    /// Name of target is not included in returned string.
    /// e.g. p_current is the root in the hierachy, and p_target is a child, then empty string will be returned because target name
    /// is not included in the returned string.
    /// </summary>
    /// <param name="p_current"></param>
    /// <param name="p_target"></param>
    /// <returns></returns>
    public static string GetPathBetween(
        this Transform p_current,
        Transform p_target)
    {
        string path = string.Empty;
        Transform current = p_current;
        bool found = false;
        while (current != null && current.parent != null)
        {
            if (current.parent == p_target)
            {
                found = true;
                break;
            }
            // Only the names strictly between the two transforms are kept, each followed by '/'.
            // For example, A/B/C/D with p_current D and p_target A collects "C/" then "B/C/", and
            // stops when B's parent is A.
            path = current.parent.name + "/" + path;
            current = current.parent;
        }

        if (found)
        {
            // remove last '/'
            int index = path.LastIndexOf('/');
            // The trailing slash is cut, so "B/C/" becomes "B/C". When p_target is p_current's
            // direct parent nothing was collected, index is -1 and the result is empty.
            if (index >= 0)
            {
                path = path.Remove(index);
            }
            else
            {
                path = string.Empty;
            }
            return path;
        }

        return string.Empty;
    }
    
    public static float GetLookAngle(
        this Transform p_this,
        Transform p_lookTarget)
    {
        return GetLookAngle(p_this, p_lookTarget.position);
    }

    /// <summary>
    /// Signed horizontal angle in degrees, from -180 to 180, of the target relative to this
    /// transform's forward axis: 0 is straight ahead on +Z, and positive angles lie toward local
    /// +X. The local Y offset is ignored; local (1, 0, 1) gives 45 and (-1, 5, 0) gives -90.
    /// </summary>
    public static float GetLookAngle(
        this Transform p_this,
        Vector3 p_lookTarget)
    {
        Vector3 targetPos = p_this.InverseTransformPoint(p_lookTarget);
        return Mathf.Atan2(targetPos.x, targetPos.z) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Recursive depth-first pre-order walk: a node is tested before its children, and the first
    /// node whose callback returns true is passed back up the recursion, ending the search. Returns
    /// null if no callback returns true.
    /// </summary>
    public static Transform Iterate(
        this Transform p_current, 
        Func<Transform, object, bool> p_function, 
        object p_param = null)
    {
        if (p_function(p_current, p_param))
        {
            return p_current;
        }
        
        for (int i = 0; i < p_current.GetChildCount(); ++i)
        {
            Transform found = Iterate(p_current.GetChild(i), p_function, p_param);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Copies world position and rotation only, not scale. Reparenting happens afterwards, and
    /// Unity's parent setter keeps the world pose just assigned.
    /// </summary>
    public static void Copy(this Transform p_this, Transform p_source, bool p_sharedParent = false)
    {
        p_this.position = p_source.position;
        p_this.rotation = p_source.rotation;

        if (p_sharedParent)
        {
            p_this.parent = p_source.parent;
        }
    }

    public static void SetLayerRecursively(this Transform p_this, int layer)
    {
        // includeInactive is true and the array contains p_this itself, so the root and inactive
        // descendants are relayered too.
        Transform[] all = p_this.GetComponentsInChildren<Transform>(true);
        foreach (Transform trans in all)
        {
            trans.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Does nothing when p_parent is null, so it cannot be used to detach.
    /// </summary>
    public static void AttachTo(
        this Transform p_this,
        Transform p_parent,
        TransformAttachMode p_mode = TransformAttachMode.RETAIN_GLOBAL_TRANSFORM)
    {
        if (null != p_parent)
        {
            // Local values are saved first because assigning parent keeps the world pose and
            // rewrites the local values. RETAIN_GLOBAL_TRANSFORM has no case and simply keeps that
            // result.
            Vector3 tmpLocalPos = p_this.localPosition;
            Vector3 tmpLocalScale = p_this.localScale;
            Quaternion tmpLocalRot = p_this.localRotation;

            p_this.parent = p_parent;
            switch (p_mode)
            {
                case TransformAttachMode.PARENT_ORIGIN:
                    p_this.localPosition = Vector3.zero;
                    p_this.localRotation = Quaternion.identity;
                    p_this.localScale = Vector3.one;
                    break;
                case TransformAttachMode.RETAIN_LOCAL_TRANSFORM:
                    p_this.localPosition = tmpLocalPos;
                    p_this.localRotation = tmpLocalRot;
                    p_this.localScale = tmpLocalScale;
                    break;
            }
        }
    }

    /// <summary>
    /// localPosition returns a Vector3 struct copy, so the component is changed on the copy and
    /// written back; SetLocalY and SetLocalZ do the same.
    /// </summary>
    public static void SetLocalX(this Transform p_this, float p_value)
    {
        Vector3 localPosition = p_this.localPosition;
        localPosition.x = p_value;
        p_this.localPosition = localPosition;
    }

    public static void SetLocalY(this Transform p_this, float p_value)
    {
        Vector3 localPosition = p_this.localPosition;
        localPosition.y = p_value;
        p_this.localPosition = localPosition;
    }

    public static void SetLocalZ(this Transform p_this, float p_value)
    {
        Vector3 localPosition = p_this.localPosition;
        localPosition.z = p_value;
        p_this.localPosition = localPosition;
    }
}

public class UiUtils
{
    // only for Panel-Perfect, follow 3dpos
    public static Vector3 GetScreenPos(Vector3 p_3dPos, Camera p_3dCamera, Camera p_uiCamera)
    {
        // A missing camera yields Vector3.zero, the same value as a point at the view centre.
        if(p_3dCamera == null || p_uiCamera == null)
            return Vector3.zero;

        // Viewport coordinates run from 0 to 1, and subtracting 0.5 centres them before they are
        // scaled to the UI camera's orthographic extent. For example, orthographicSize 1 and
        // aspect 2 give a 4 by 2 area, so viewport (0.75, 0.5) becomes (1, 0). The result is
        // relative to the UI camera's centre and does not add its position.
        Vector3 tmpPosition = p_3dCamera.WorldToViewportPoint(p_3dPos);
        tmpPosition.x -= 0.5f;
        tmpPosition.y -= 0.5f;

        float worldWidth = p_uiCamera.orthographicSize * p_uiCamera.aspect * 2;
        float worldHeight = p_uiCamera.orthographicSize * 2;
        tmpPosition.x *= worldWidth;    
        tmpPosition.y *= worldHeight;
        tmpPosition.z = 0.0f ;

        return tmpPosition;
    } 
}

public class Waiter
{
    /// <summary>
    /// Shared by all instances and guarded by locking the list itself; the weak references let a
    /// Waiter be collected while it is still listed.
    /// </summary>
    private static List<WeakReference> ms_waiters = new List<WeakReference>();
    public bool enabled = true;

    public  Waiter()
    {
        lock (ms_waiters)
        {
            ms_waiters.Add(new WeakReference(this));
        }
    }

    /// <summary>
    /// Runs on the finalizer thread, hence the lock; it prunes every dead entry, not only this one.
    /// </summary>
    ~Waiter()
    {
        lock (ms_waiters)
        {
            ms_waiters.RemoveAll(r => !r.IsAlive);
        }
    }

    /// <summary>
    /// p_flag true disables every live Waiter and false re-enables them. Waits already running keep
    /// yielding but stop counting time while disabled.
    /// </summary>
    public static void PauseAll(bool p_flag)
    {
        lock (ms_waiters)
        {
            foreach (WeakReference reference in ms_waiters)
            {
                Waiter waiter = reference.Target as Waiter;
                if (waiter != null)
                {
                    waiter.enabled = !p_flag;
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that ends once the time counted while enabled reaches p_seconds; a zero or
    /// negative duration ends at once without yielding.
    /// </summary>
    public IEnumerator WaitUntil(float p_seconds, bool p_timeScaleInsensitive = false)
    {
        float duration = 0.0f;
        while (duration < p_seconds)
        {
            yield return new WaitForFixedUpdate();
            if (enabled)
            {
                // With p_timeScaleInsensitive, dividing by timeScale undoes the scaling, so
                // deltaTime 0.01 at timeScale 0.5 counts as 0.02.
                float elapsed = Time.deltaTime / (p_timeScaleInsensitive ? Time.timeScale : 1.0f);
                duration += elapsed;
            }
        }
    }
}

public class WeiboUser
{
	/// <summary>
	/// "-1" marks an unset id, and the InviteSent setter ignores writes while it holds.
	/// </summary>
	public string uid = "-1";
	/// <summary>
	/// Number of whole days after the stored timestamp at which the invite flag is cleared.
	/// </summary>
	private int expiryDay = 1;
	public string name;
	public string imgUrl;	
	
	/// <summary>
	/// Both values live in PlayerPrefs under keys built from uid, so they persist between sessions
	/// and are shared by every WeiboUser with the same uid.
	/// </summary>
	public bool InviteSent
	{
		get
		{
			long timestamp = 0;
			long now = TimeUtil.GetUnixEpochTime();
			string timestampString = PlayerPrefs.GetString("weibouser." + this.uid + ".ts");

			NBGeneric.TryParse<long>(timestampString, out timestamp);
			
			// Reading can write: a zero timestamp clears the stored flag.
			if (timestamp == 0)
			{
				PlayerPrefs.SetInt("weibouser." + this.uid + ".InviteSent", 0);
			}
			else
			{
				long diff = now - timestamp;				
				TimeSpan ts = new TimeSpan(0, 0, (int)diff);
				// Only whole days count. 90000 s is 1 day 1 hour, so Days is 1 and the flag
				// clears; 3600 s gives 0 and the flag stays. A negative span, from the clock going
				// back, also clears it.
				if (ts.Days >= this.expiryDay || ts.Days < 0)
				{
					PlayerPrefs.SetInt("weibouser." + this.uid + ".InviteSent", 0);
				}
			}
			
			return PlayerPrefs.GetInt("weibouser." + this.uid + ".InviteSent", 0) > 0;
		}
		set
		{
			if (this.uid != "-1")
			{
				// Every write stamps the current time, so setting false also restarts the expiry
				// window.
				PlayerPrefs.SetInt("weibouser." + this.uid + ".InviteSent", value? 1:0);
				PlayerPrefs.SetString("weibouser." + this.uid + ".ts", TimeUtil.GetUnixEpochTime().ToString());				
			}
		}
	}
}

public class WeiboFriendCell : NBUIGridCell<WeiboUser>
{
    [SerializeField]
    private UISprite m_defaultAvatar;
    [SerializeField]
    private UITexture m_friendPic;
    [SerializeField]
    private UILabel m_friendName;
    [SerializeField]
    private UIButtonMessage m_inviteButton;

    public override WeiboUser data
    {
        get
        {
            return base.data;
        }
        // Assigns base first so that m_data reflects the new value. The label and the button's
        // grey state are refreshed only for non-null data, and reading InviteSent may write
        // PlayerPrefs.
        set
        {
            base.data = value;
            if (null == m_data)
            {
                return;
            }

            if (null != m_friendName)
            {
                m_friendName.text = m_data.name;
            }
            if (null != m_inviteButton)
            {
                UIButton button = m_inviteButton.gameObject.GetComponent<UIButton>();
                if (null != button)
                {
                    button.SetButtonGrey(data.InviteSent);
                }
            }
        }
    }

    /// <summary>
    /// Swaps the default avatar for the texture shown through a new material built on the
    /// Unlit/Transparent Colored shader, creating a Material on each call. Returns without change
    /// if the texture, the shader or m_friendPic is missing.
    /// </summary>
    public void SetWBPicture(Texture2D p_texture)
    {
        if (null == p_texture)
        {
            return;
        }
        Shader shader = Shader.Find("Unlit/Transparent Colored");
        if (null == shader)
        {
            return;
        }
        Material material = new Material(shader);
        if (null == material)
        {
            return;
        }
        if (null == m_friendPic)
        {
            return;
        }

        if (null != m_defaultAvatar)
        {
            m_defaultAvatar.enabled = false;
        }
        material.mainTexture = p_texture;
        m_friendPic.material = material;
        m_friendPic.enabled = true;
        if (null != m_defaultAvatar)
        {
            m_friendPic.transform.localScale = m_defaultAvatar.transform.localScale;    
        }
    }

    /// <summary>
    /// Points the invite button's message at p_functionName on p_target; nothing happens when the
    /// button reference is unset.
    /// </summary>
    public void SetTarget(GameObject p_target, string p_functionName)
    {
        if (null != m_inviteButton)
        {
            m_inviteButton.target = p_target;
            m_inviteButton.functionName = p_functionName;
        }
    }
}

public class WeiboLogic : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
