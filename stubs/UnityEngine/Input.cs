// Stand-in for the Unity engine's Input, KeyCode and Touch (UnityEngine); no engine on this machine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        A = 97,
        C = 99,
        D = 100,
        E = 101,
        P = 112,
        Q = 113,
        W = 119,
        X = 120,
        Z = 122,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Besides Unity's API, SetKey, SetMouseButton, SetMousePosition and SetTouches let the host and
    // the tests press keys and touch the screen; a press counts as "down" in the frame it happens in.
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> s_keysDown = new Dictionary<KeyCode, int>();
        static readonly int[] s_mouseDownFrame = { -1, -1, -1 };
        static readonly int[] s_mouseUpFrame = { -1, -1, -1 };
        static readonly bool[] s_mouseHeld = new bool[3];
        static Vector3 s_mousePosition;
        static Touch[] s_touches = new Touch[0];

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static int touchCount { get { return s_touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return s_keysDown.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        /// <summary>
        /// The name is parsed as a member of this KeyCode enum, ignoring case, and an unknown name
        /// gives false here, whereas Unity reads its own key names and throws an ArgumentException
        /// for an unknown one.
        /// </summary>
        public static bool GetKeyDown(string name)
        {
            KeyCode key;
            return Enum.TryParse(name, true, out key) && GetKeyDown(key);
        }

        /// <summary>
        /// Always 0 for any name, unlike Unity, which reads the configured axis and throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static bool anyKey
        {
            get { return s_keysDown.Count > 0 || Array.IndexOf(s_mouseHeld, true) >= 0; }
        }

        public static bool anyKeyDown
        {
            get { return s_keysDown.ContainsValue(Time.frameCount) || Array.IndexOf(s_mouseDownFrame, Time.frameCount) >= 0; }
        }

        public static bool GetMouseButton(int button)
        {
            return s_mouseHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_mouseDownFrame[button] == Time.frameCount;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_mouseUpFrame[button] == Time.frameCount;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (!down)
                s_keysDown.Remove(key);
            else if (!s_keysDown.ContainsKey(key))
                s_keysDown[key] = Time.frameCount;
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (s_mouseHeld[button] == down)
                return;
            s_mouseHeld[button] = down;
            if (down)
                s_mouseDownFrame[button] = Time.frameCount;
            else
                s_mouseUpFrame[button] = Time.frameCount;
        }

        public static void SetMousePosition(Vector3 position)
        {
            s_mousePosition = position;
        }

        public static void SetTouches(Touch[] touches)
        {
            s_touches = touches ?? new Touch[0];
        }

        internal static void ResetState()
        {
            s_keysDown.Clear();
            for (int i = 0; i < 3; i++)
            {
                s_mouseDownFrame[i] = -1;
                s_mouseUpFrame[i] = -1;
                s_mouseHeld[i] = false;
            }
            s_mousePosition = Vector3.zero;
            s_touches = new Touch[0];
            multiTouchEnabled = true;
        }
    }
}
