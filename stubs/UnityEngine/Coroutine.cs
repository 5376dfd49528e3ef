// Stand-in for the Unity engine's Coroutine and yield instructions (UnityEngine); no engine on this machine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal bool m_done;
        internal bool m_stopped;
        internal object m_wait;
        internal int m_waitFrame;
        internal double m_resumeTime;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    // Done from the start unless the engine says otherwise (a level load is done after it ran).
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done = true;

        public bool isDone { get { return m_done; } }
        public float progress { get { return m_done ? 1f : 0f; } }
    }
}
