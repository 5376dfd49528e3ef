// Stand-in for the Unity engine's legacy Animation (UnityEngine); no engine on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }

        public AnimationEvent()
        {
            functionName = string.Empty;
            stringParameter = string.Empty;
        }
    }

    // A clip holds no curves. Its length reaches at least to its last event, since the events were
    // placed inside the clip they came with.
    public sealed class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> m_events = new List<AnimationEvent>();

        // Imported clips run at 30 frames a second.
        public float frameRate { get; set; } = 30f;

        public float length
        {
            get
            {
                float length = 0f;
                foreach (AnimationEvent e in m_events)
                    length = Mathf.Max(length, e.time);
                return length;
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_events.Add(evt);
        }
    }

    // A reference to an engine-held item; once the engine drops the item, it compares equal to null.
    public class TrackedReference
    {
        internal bool m_dropped;

        static bool IsNull(TrackedReference p_ref)
        {
            return (object)p_ref == null || p_ref.m_dropped;
        }

        public static bool operator ==(TrackedReference x, TrackedReference y)
        {
            if (IsNull(x) || IsNull(y))
                return IsNull(x) && IsNull(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(TrackedReference x, TrackedReference y) { return !(x == y); }

        public static implicit operator bool(TrackedReference exists) { return !IsNull(exists); }

        public override bool Equals(object o) { return o as TrackedReference == this; }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
    }

    // The state's time runs from game time (Time.time) while it is enabled; a Once clip stops at its
    // end, Loop, PingPong and ClampForever run on.
    public sealed class AnimationState : TrackedReference
    {
        internal Animation m_animation;
        internal string m_queuedFrom;
        internal bool m_waiting;
        internal float m_waitingFade;
        internal float m_eventCursor;
        internal bool m_eventFromStart;

        bool m_enabled;
        float m_timeAtBase;
        float m_base;
        float m_startTime;
        float m_speed = 1f;
        float m_weight;
        float m_fadeFrom;
        float m_fadeTo;
        float m_fadeStart;
        float m_fadeLength;
        bool m_stopWhenFaded;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }

        internal AnimationState(Animation p_animation, AnimationClip p_clip, string p_name)
        {
            m_animation = p_animation;
            clip = p_clip;
            name = p_name;
        }

        internal AnimationState Copy(Animation p_animation, string p_name)
        {
            AnimationState copy = (AnimationState)MemberwiseClone();
            copy.m_animation = p_animation;
            copy.name = p_name;
            return copy;
        }

        public float length { get { return clip != null ? clip.length : 0f; } }

        bool StopsAtEnd { get { return wrapMode == WrapMode.Once || wrapMode == WrapMode.Default; } }

        float RunningTime
        {
            get { return m_timeAtBase + (Time.time - m_base) * m_speed; }
        }

        // Played on an earlier frame and past the end of a clip that stops there.
        bool Ended
        {
            get { return m_enabled && StopsAtEnd && Time.time > m_startTime && RunningTime >= length; }
        }

        bool FadedOut
        {
            get { return m_enabled && m_stopWhenFaded && Time.time - m_fadeStart >= m_fadeLength; }
        }

        public bool enabled
        {
            get { return m_enabled && !Ended && !FadedOut; }
            set
            {
                Settle();
                if (value && !m_enabled)
                {
                    m_startTime = Time.time;
                    m_eventCursor = m_timeAtBase;
                    m_eventFromStart = true;
                }
                m_enabled = value;
                if (value)
                    m_animation.Track();
            }
        }

        public float time
        {
            get
            {
                if (!m_enabled)
                    return m_timeAtBase;
                float t = RunningTime;
                return StopsAtEnd && t > length ? length : t;
            }
            set
            {
                Settle();
                m_timeAtBase = value;
                m_eventCursor = value;
                m_eventFromStart = true;
            }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }

        public float speed
        {
            get { return m_speed; }
            set
            {
                Settle();
                m_speed = value;
            }
        }

        public float weight
        {
            get
            {
                if (m_fadeLength <= 0f)
                    return m_weight;
                return Mathf.Lerp(m_fadeFrom, m_fadeTo, (Time.time - m_fadeStart) / m_fadeLength);
            }
            set
            {
                Settle();
                m_weight = value;
                m_fadeLength = 0f;
                m_stopWhenFaded = false;
            }
        }

        /// <summary>
        /// Ignored in this stub, unlike Unity, where it limits the state to animating only the
        /// given transform (and its children when recursive is true).
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive)
        {
        }

        // Turns what has run so far into stored values, before one of them changes.
        void Settle()
        {
            if (m_enabled)
            {
                // The events up to the end still go out when a setter runs before the frame's animation step
                // (one of them may play the clip again).
                if (Ended && m_animation.enabled && m_animation.gameObject.activeInHierarchy)
                    SendEvents();
                if (Ended)
                {
                    m_timeAtBase = length;
                    m_enabled = false;
                }
                else if (FadedOut)
                {
                    Stop();
                }
                else
                {
                    m_timeAtBase = RunningTime;
                }
            }
            m_base = Time.time;
        }

        internal void Start(bool p_rewind)
        {
            Settle();
            if (p_rewind || !m_enabled)
                time = 0f;
            if (!m_enabled)
                m_startTime = Time.time;
            m_enabled = true;
            m_waiting = false;
            m_animation.Track();
        }

        internal void Stop()
        {
            m_enabled = false;
            m_timeAtBase = 0f;
            m_base = Time.time;
            m_weight = 0f;
            m_fadeLength = 0f;
            m_stopWhenFaded = false;
        }

        internal void FadeTo(float p_target, float p_length, bool p_stopWhenFaded)
        {
            Settle();
            if (p_length <= 0f)
            {
                weight = p_target;
                if (p_stopWhenFaded && p_target <= 0f)
                    Stop();
                return;
            }
            m_fadeFrom = weight;
            m_fadeTo = p_target;
            m_fadeStart = Time.time;
            m_fadeLength = p_length;
            m_stopWhenFaded = p_stopWhenFaded && p_target <= 0f;
        }

        internal bool Stored { get { return m_enabled; } }

        internal void Finish()
        {
            Settle();
        }

        // Sends the clip's events that the time has passed since the last call.
        internal void SendEvents()
        {
            if (clip == null || clip.m_events.Count == 0)
            {
                m_eventCursor = time;
                return;
            }
            float from = m_eventCursor;
            float to = time;
            bool fromStart = m_eventFromStart;
            m_eventCursor = to;
            m_eventFromStart = false;
            float len = length;
            bool wraps = !StopsAtEnd && wrapMode != WrapMode.ClampForever && len > 0f;
            foreach (AnimationEvent e in clip.m_events.ToArray())
            {
                if (!wraps)
                {
                    if ((fromStart ? e.time >= from : e.time > from) && e.time <= to)
                        m_animation.SendEvent(e);
                    continue;
                }
                for (float k = Mathf.Floor(from / len); k <= Mathf.Floor(to / len); k++)
                {
                    float t = e.time + k * len;
                    if ((fromStart ? t >= from : t > from) && t <= to)
                        m_animation.SendEvent(e);
                }
            }
        }
    }

    // Holds one state per clip name. Queued plays get their own copy of the state, which goes
    // away once it has finished.
    public sealed class Animation : Behaviour, IEnumerable
    {
        static readonly List<Animation> s_playing = new List<Animation>();

        List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        /// <summary>
        /// Stored, but nothing in this stub reads it, unlike Unity, where BasedOnRenderers stops
        /// animating while the object's renderers are off screen.
        /// </summary>
        public AnimationCullingType cullingType { get; set; }

        // A copy made by Instantiate shares the original's states at first; it gets its own.
        List<AnimationState> States
        {
            get
            {
                if (m_states.Count > 0 && !ReferenceEquals(m_states[0].m_animation, this))
                {
                    List<AnimationState> own = new List<AnimationState>();
                    foreach (AnimationState s in m_states)
                    {
                        if (s.m_queuedFrom == null)
                            own.Add(new AnimationState(this, s.clip, s.name));
                    }
                    m_states = own;
                }
                Refresh();
                return m_states;
            }
        }

        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        AnimationState Find(string p_name)
        {
            foreach (AnimationState s in States)
            {
                if (s.m_queuedFrom == null && s.name == p_name)
                    return s;
            }
            return null;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States)
                {
                    if (s.enabled)
                        return true;
                }
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            foreach (AnimationState s in States)
            {
                if ((s.name == name || s.m_queuedFrom == name) && s.enabled)
                    return true;
            }
            return false;
        }

        public int GetClipCount()
        {
            int count = 0;
            foreach (AnimationState s in States)
            {
                if (s.m_queuedFrom == null)
                    count++;
            }
            return count;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            List<AnimationState> states = States;
            AnimationState state = new AnimationState(this, clip, newName);
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].m_queuedFrom == null && states[i].name == newName)
                {
                    states[i].m_dropped = true;
                    states[i] = state;
                    return;
                }
            }
            states.Add(state);
        }

        public void RemoveClip(AnimationClip clip)
        {
            Drop(States, s => s.clip == clip);
        }

        public void RemoveClip(string clipName)
        {
            Drop(States, s => s.name == clipName || s.m_queuedFrom == clipName);
        }

        public bool Play()
        {
            if (clip == null)
                return false;
            foreach (AnimationState s in States)
            {
                if (s.m_queuedFrom == null && s.clip == clip)
                    return Play(s.name, PlayMode.StopSameLayer);
            }
            return false;
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = Find(animation);
            if (state == null)
                return false;
            StopOthers(state, mode);
            state.Start(false);
            state.weight = 1f;
            return true;
        }

        public void CrossFade(string animation)
        {
            CrossFade(animation, 0.3f);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            AnimationState state = Find(animation);
            if (state != null)
                FadeIn(state, fadeLength);
        }

        public void Blend(string animation)
        {
            AnimationState state = Find(animation);
            if (state == null)
                return;
            if (!state.enabled)
                state.weight = 0f;
            state.Start(false);
            state.FadeTo(1f, 0.3f, false);
        }

        public AnimationState CrossFadeQueued(string animation)
        {
            return Queue(animation, 0.3f, QueueMode.CompleteOthers);
        }

        public AnimationState CrossFadeQueued(string animation, float fadeLength)
        {
            return Queue(animation, fadeLength, QueueMode.CompleteOthers);
        }

        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
        {
            return Queue(animation, fadeLength, queue);
        }

        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            return Queue(animation, 0f, queue);
        }

        AnimationState Queue(string p_animation, float p_fadeLength, QueueMode p_queue)
        {
            AnimationState original = Find(p_animation);
            if (original == null)
                return null;
            bool playNow = p_queue == QueueMode.PlayNow || !isPlaying;
            AnimationState copy = original.Copy(this, p_animation + " - Queued Clone");
            copy.m_queuedFrom = p_animation;
            copy.Stop();
            copy.m_waiting = true;
            copy.m_waitingFade = p_fadeLength;
            m_states.Add(copy);
            if (playNow)
                FadeIn(copy, p_fadeLength);
            return copy;
        }

        // The other states of the layer fade out and stop.
        void FadeIn(AnimationState p_state, float p_fadeLength)
        {
            foreach (AnimationState s in m_states.ToArray())
            {
                if (s != p_state && s.layer == p_state.layer && s.enabled)
                    s.FadeTo(0f, p_fadeLength, true);
            }
            if (!p_state.enabled)
                p_state.weight = 0f;
            p_state.Start(false);
            p_state.FadeTo(1f, p_fadeLength, false);
        }

        void StopOthers(AnimationState p_state, PlayMode p_mode)
        {
            foreach (AnimationState s in m_states.ToArray())
            {
                if (s != p_state && (p_mode == PlayMode.StopAll || s.layer == p_state.layer))
                    s.Stop();
            }
        }

        public void Stop()
        {
            foreach (AnimationState s in States)
                s.Stop();
            Drop(m_states, s => s.m_queuedFrom != null);
        }

        public void Stop(string name)
        {
            foreach (AnimationState s in States)
            {
                if (s.name == name || s.m_queuedFrom == name)
                    s.Stop();
            }
            Drop(m_states, s => s.m_queuedFrom == name);
        }

        public void Rewind()
        {
            foreach (AnimationState s in States)
                s.time = 0f;
        }

        public void Rewind(string name)
        {
            AnimationState state = Find(name);
            if (state != null)
                state.time = 0f;
        }

        // There is no pose to apply.
        public void Sample()
        {
        }

        // Unity's enumerator walks the states by index, so removing states while enumerating skips some.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < States.Count; i++)
                yield return m_states[i];
        }

        static void Drop(List<AnimationState> p_states, Predicate<AnimationState> p_match)
        {
            foreach (AnimationState s in p_states)
            {
                if (p_match(s))
                    s.m_dropped = true;
            }
            p_states.RemoveAll(p_match);
        }

        // Drops finished queued copies and starts a waiting one once nothing else plays.
        void Refresh()
        {
            Drop(m_states, s => s.m_queuedFrom != null && !s.m_waiting && !s.Stored);
            foreach (AnimationState s in m_states)
            {
                if (!s.m_waiting && s.enabled)
                    return;
            }
            foreach (AnimationState s in m_states)
            {
                if (s.m_waiting)
                {
                    FadeIn(s, s.m_waitingFade);
                    return;
                }
            }
        }

        internal void Track()
        {
            if (!s_playing.Contains(this))
                s_playing.Add(this);
        }

        // Called by the frame loop after Update and before LateUpdate: sends the animation events
        // whose time has been passed, as Unity's animation step does.
        internal static void UpdateAll()
        {
            foreach (Animation a in s_playing.ToArray())
            {
                if (!a || !a.gameObject.activeInHierarchy)
                {
                    if (!a)
                        s_playing.Remove(a);
                    continue;
                }
                bool running = false;
                foreach (AnimationState s in a.States.ToArray())
                {
                    if (s.Stored)
                    {
                        if (a.enabled)
                            s.SendEvents();
                        if (!s.enabled)
                            s.Finish();
                    }
                    running |= s.Stored || s.m_waiting;
                }
                if (!running)
                    s_playing.Remove(a);
            }
        }

        // Sent like SendMessage, with the parameter the receiving method takes.
        internal void SendEvent(AnimationEvent p_event)
        {
            MethodInfo method = null;
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            {
                for (Type t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == p_event.functionName && m.GetParameters().Length <= 1)
                            method = m;
                    }
                }
            }
            if (method == null)
            {
                Debug.LogError("AnimationEvent '" + p_event.functionName + "' has no receiver! Are you missing a component?");
                return;
            }
            object value = null;
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length == 1)
            {
                Type type = parameters[0].ParameterType;
                if (type == typeof(float))
                    value = p_event.floatParameter;
                else if (type == typeof(int))
                    value = p_event.intParameter;
                else if (type == typeof(string))
                    value = p_event.stringParameter;
                else if (type == typeof(AnimationEvent))
                    value = p_event;
            }
            gameObject.SendMessage(p_event.functionName, value, SendMessageOptions.DontRequireReceiver);
        }
    }
}
