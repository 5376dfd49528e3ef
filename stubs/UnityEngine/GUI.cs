// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    // Nothing is drawn and nothing is clicked: buttons answer false, fields and toggles keep their value.
    public static class GUI
    {
        static Color s_color = Color.white;
        static Color s_backgroundColor = Color.white;
        static Color s_contentColor = Color.white;

        public static Color color
        {
            get { return s_color; }
            set { s_color = value; }
        }

        public static Color backgroundColor
        {
            get { return s_backgroundColor; }
            set { s_backgroundColor = value; }
        }

        public static Color contentColor
        {
            get { return s_contentColor; }
            set { s_contentColor = value; }
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static void Label(Rect position, string text)
        {
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        /// <summary>
        /// The width is ignored and the option carries nothing, unlike Unity, whose GUILayout.Width
        /// gives an option that fixes the element at that width; Height below does the same with
        /// the height.
        /// </summary>
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        /// <summary>
        /// Begin and End calls do nothing and are never paired, so an unmatched BeginArea,
        /// BeginHorizontal or BeginVertical passes silently, where Unity reports a layout error.
        /// </summary>
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return false;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(Texture image, params GUILayoutOption[] options)
        {
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return text;
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return value;
        }
    }

    public class GUIContent
    {
        public string text { get; set; }

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            padding = new RectOffset();
        }

        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public RectOffset padding { get; set; }
    }

    // Shows nothing; it keeps its tint.
    public sealed class GUITexture : Behaviour
    {
        public Color color { get; set; }

        public GUITexture()
        {
            color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }
}
