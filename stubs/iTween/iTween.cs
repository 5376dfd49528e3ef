// Stand-in for the iTween tweening library (global namespace); tweens run over the engine's frames.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeInExpo,
        easeOutExpo,
        easeInOutExpo,
        easeInOutSine,
        easeOutBack,
        easeInOutBack,
        easeOutBounce
    }

    public enum LoopType { none, loop, pingPong }

    private enum Kind { Move, Scale, ShakePosition, ShakeRotation }

    private Kind m_kind;
    private bool m_from;
    private Hashtable m_args;
    private float m_time = 1f;
    private float m_delay;
    private float m_elapsed;
    private EaseType m_easeType = EaseType.easeOutExpo;
    private LoopType m_loopType = LoopType.none;
    private bool m_isLocal;
    private bool m_ignoreTimeScale;
    private bool m_running;
    private bool m_reverse;
    private bool m_stopped;
    private float m_lastRealTime;
    private Vector3 m_start;
    private Vector3 m_end;
    private Vector3[] m_path;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        // An odd last argument is dropped without notice; iTween logs an error for an odd count
        // and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Move, false);
    }

    public static void MoveFrom(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Move, true);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Scale, false);
    }

    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Scale, true);
    }

    public static void ShakePosition(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ShakePosition, false);
    }

    public static void ShakeRotation(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ShakeRotation, false);
    }

    /// <summary>
    /// Stops every tween in the scene.
    /// </summary>
    public static void Stop()
    {
        foreach (UnityEngine.Object tween in FindObjectsOfType(typeof(iTween)))
        {
            ((iTween)tween).Kill(false);
        }
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Kill(false);
        }
    }

    public static void StopImmediate(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Kill(true);
        }
    }

    private static void Launch(GameObject target, Hashtable args, Kind kind, bool from)
    {
        // Argument names are not case-sensitive ("easeType" and "easetype" are the same).
        Hashtable clean = new Hashtable();
        foreach (DictionaryEntry entry in args)
        {
            clean[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
        }

        iTween tween = target.AddComponent<iTween>();
        tween.m_kind = kind;
        tween.m_from = from;
        tween.m_args = clean;
        // A speed argument is never read, so only time sets the duration; iTween lets speed
        // override time.
        if (clean.Contains("time"))
        {
            tween.m_time = Convert.ToSingle(clean["time"]);
        }
        if (clean.Contains("delay"))
        {
            tween.m_delay = Convert.ToSingle(clean["delay"]);
        }
        EaseType easeType;
        if (clean["easetype"] is EaseType)
        {
            tween.m_easeType = (EaseType)clean["easetype"];
        }
        else if (clean["easetype"] is string && Enum.TryParse((string)clean["easetype"], out easeType))
        {
            tween.m_easeType = easeType;
        }
        LoopType loopType;
        if (clean["looptype"] is LoopType)
        {
            tween.m_loopType = (LoopType)clean["looptype"];
        }
        else if (clean["looptype"] is string && Enum.TryParse((string)clean["looptype"], out loopType))
        {
            tween.m_loopType = loopType;
        }
        tween.m_isLocal = clean["islocal"] is bool && (bool)clean["islocal"];
        tween.m_ignoreTimeScale = clean["ignoretimescale"] is bool && (bool)clean["ignoretimescale"];
    }

    // A tween's clock starts when it wakes: at once on an active object, or when an inactive one is turned on.
    private void Awake()
    {
        m_lastRealTime = Time.realtimeSinceStartup;
    }

    private void Kill(bool immediate)
    {
        m_stopped = true;
        if (immediate)
        {
            DestroyImmediate(this);
        }
        else
        {
            Destroy(this);
        }
    }

    private void Update()
    {
        if (m_stopped)
        {
            return;
        }

        float now = Time.realtimeSinceStartup;
        float dt = m_ignoreTimeScale ? now - m_lastRealTime : Time.deltaTime;
        m_lastRealTime = now;

        if (!m_running)
        {
            m_delay -= dt;
            if (m_delay > 0f)
            {
                return;
            }
            Begin();
        }

        m_elapsed += dt;
        float percentage = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        if (percentage < 1f)
        {
            Apply(m_reverse ? 1f - percentage : percentage);
            return;
        }

        switch (m_loopType)
        {
            case LoopType.loop:
                Apply(1f);
                m_elapsed = 0f;
                break;
            case LoopType.pingPong:
                Apply(m_reverse ? 0f : 1f);
                m_reverse = !m_reverse;
                m_elapsed = 0f;
                break;
            default:
                Apply(1f);
                m_stopped = true;
                SendCallback("oncomplete");
                Destroy(this);
                break;
        }
    }

    /// <summary>
    /// Runs when the delay is over: a newer tween of the same kind replaces a running one on the object.
    /// </summary>
    private void Begin()
    {
        m_running = true;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other != this && other.m_running && !other.m_stopped && other.m_kind == m_kind)
            {
                other.Kill(false);
            }
        }

        SendCallback("onstart");

        switch (m_kind)
        {
            case Kind.Move:
                m_start = m_isLocal ? transform.localPosition : transform.position;
                m_path = m_args["path"] as Vector3[];
                if (m_path != null && m_path.Length > 0 && m_path[0] != m_start)
                {
                    // The object first travels from where it is to the start of the path.
                    Vector3[] path = new Vector3[m_path.Length + 1];
                    path[0] = m_start;
                    Array.Copy(m_path, 0, path, 1, m_path.Length);
                    m_path = path;
                }
                m_end = ReadVector("position", m_start);
                break;
            case Kind.Scale:
                m_start = transform.localScale;
                m_end = ReadVector("scale", m_start);
                break;
            case Kind.ShakePosition:
                m_start = m_isLocal ? transform.localPosition : transform.position;
                m_end = ReadVector("amount", Vector3.zero);
                break;
            case Kind.ShakeRotation:
                m_start = m_isLocal ? transform.localEulerAngles : transform.eulerAngles;
                m_end = ReadVector("amount", Vector3.zero);
                break;
        }

        // The swap waits until the delay ends, so the object stays where it is meanwhile; iTween's
        // MoveFrom and ScaleFrom set the from value at the moment of the call.
        if (m_from)
        {
            Vector3 swap = m_start;
            m_start = m_end;
            m_end = swap;
        }
        Apply(0f);
    }

    private Vector3 ReadVector(string key, Vector3 current)
    {
        // Only a Vector3 value counts: a Transform is passed over and the current value kept,
        // where iTween reads the Transform's position or scale.
        Vector3 value = m_args[key] is Vector3 ? (Vector3)m_args[key] : current;
        if (m_args.Contains("x"))
        {
            value.x = Convert.ToSingle(m_args["x"]);
        }
        if (m_args.Contains("y"))
        {
            value.y = Convert.ToSingle(m_args["y"]);
        }
        if (m_args.Contains("z"))
        {
            value.z = Convert.ToSingle(m_args["z"]);
        }
        return value;
    }

    private void Apply(float percentage)
    {
        float eased = Ease(m_easeType, percentage);
        switch (m_kind)
        {
            case Kind.Move:
                Vector3 position = m_path != null ? PointOnPath(m_path, eased) : m_start + (m_end - m_start) * eased;
                if (m_isLocal)
                {
                    transform.localPosition = position;
                }
                else
                {
                    transform.position = position;
                }
                break;
            case Kind.Scale:
                transform.localScale = m_start + (m_end - m_start) * eased;
                break;
            case Kind.ShakePosition:
                if (m_isLocal)
                {
                    transform.localPosition = m_start + ShakeOffset(percentage);
                }
                else
                {
                    transform.position = m_start + ShakeOffset(percentage);
                }
                break;
            case Kind.ShakeRotation:
                if (m_isLocal)
                {
                    transform.localEulerAngles = m_start + ShakeOffset(percentage);
                }
                else
                {
                    transform.eulerAngles = m_start + ShakeOffset(percentage);
                }
                break;
        }
    }

    /// <summary>
    /// A random offset within the amount, shrinking to nothing at the end of the shake.
    /// </summary>
    private Vector3 ShakeOffset(float percentage)
    {
        float decay = 1f - percentage;
        return new Vector3(
            (UnityEngine.Random.value * 2f - 1f) * m_end.x * decay,
            (UnityEngine.Random.value * 2f - 1f) * m_end.y * decay,
            (UnityEngine.Random.value * 2f - 1f) * m_end.z * decay);
    }

    /// <summary>
    /// Catmull-Rom curve through every node, t running from the first node (0) to the last (1).
    /// </summary>
    private static Vector3 PointOnPath(Vector3[] nodes, float t)
    {
        int sections = nodes.Length - 1;
        if (sections <= 0)
        {
            return nodes[0];
        }
        int current = Math.Min(Math.Max((int)Math.Floor(t * sections), 0), sections - 1);
        float u = t * sections - current;
        Vector3 a = nodes[Math.Max(current - 1, 0)];
        Vector3 b = nodes[current];
        Vector3 c = nodes[current + 1];
        // The ends reuse the first and last nodes as their outer control points, where iTween
        // extrapolates an extra point past each end.
        Vector3 d = nodes[Math.Min(current + 2, sections)];
        return ((-a + b * 3f - c * 3f + d) * (u * u * u)
            + (a * 2f - b * 5f + c * 4f - d) * (u * u)
            + (-a + c) * u
            + b * 2f) * 0.5f;
    }

    private void SendCallback(string name)
    {
        // Only onstart and oncomplete are sent, always without a parameter; iTween also sends
        // onupdate and passes the onstartparams and oncompleteparams values.
        string method = m_args[name] as string;
        if (string.IsNullOrEmpty(method))
        {
            return;
        }
        GameObject target = m_args[name + "target"] as GameObject;
        if (target == null)
        {
            target = gameObject;
        }
        target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
    }

    private static float Ease(EaseType ease, float t)
    {
        const float back = 1.70158f;
        switch (ease)
        {
            case EaseType.linear:
                return t;
            case EaseType.easeInCubic:
                return t * t * t;
            case EaseType.easeOutCubic:
                t -= 1f;
                return t * t * t + 1f;
            case EaseType.easeInOutCubic:
                t *= 2f;
                if (t < 1f)
                {
                    return 0.5f * t * t * t;
                }
                t -= 2f;
                return 0.5f * (t * t * t + 2f);
            case EaseType.easeInExpo:
                return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo:
                return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
            case EaseType.easeInOutExpo:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                t *= 2f;
                if (t < 1f)
                {
                    return 0.5f * MathF.Pow(2f, 10f * (t - 1f));
                }
                return 0.5f * (2f - MathF.Pow(2f, -10f * (t - 1f)));
            case EaseType.easeInOutSine:
                return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
            case EaseType.easeOutBack:
                t -= 1f;
                return t * t * ((back + 1f) * t + back) + 1f;
            case EaseType.easeInOutBack:
                float s = back * 1.525f;
                t *= 2f;
                if (t < 1f)
                {
                    return 0.5f * (t * t * ((s + 1f) * t - s));
                }
                t -= 2f;
                return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
            case EaseType.easeOutBounce:
                if (t < 1f / 2.75f)
                {
                    return 7.5625f * t * t;
                }
                if (t < 2f / 2.75f)
                {
                    t -= 1.5f / 2.75f;
                    return 7.5625f * t * t + 0.75f;
                }
                if (t < 2.5f / 2.75f)
                {
                    t -= 2.25f / 2.75f;
                    return 7.5625f * t * t + 0.9375f;
                }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
        }
        return t;
    }
}
