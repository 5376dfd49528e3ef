using UnityEngine;

public class NBColorTags : MonoBehaviour
{
    public static string TAG_END = "[-]";
    public static string TAG_BLUE = "[0000FF]";
    public static string TAG_GREEN = "[00FF00]";
    public static string TAG_RED = "[FF0000]";
    public static string TAG_WHITE = "[FFFFFF]";
    public const string TAG_YELLOW = "[FFCC00]";
    public const string TAG_PURPLE = "[FF00FF]";
    public const string TAG_LIGHTBLUE = "[5998FF]";

    /// <summary>
    /// Channels are floored, so 0.999 maps to FE. The returned tag ends with the closing ']' like the
    /// constants above.
    /// </summary>
    public string ColorToTag( Color col )
    {
        int actualColor32r = Mathf.FloorToInt(col.r * 255.0f);
        int actualColor32g = Mathf.FloorToInt(col.g * 255.0f);
        int actualColor32b = Mathf.FloorToInt(col.b * 255.0f);
        return "[" + actualColor32r.ToString("X2") + actualColor32g.ToString("X2") + actualColor32b.ToString("X2") + "]";
    }
}
