// Stand-in for the NGUI UI library's panels (UIPanel, UIDrawCall); no NGUI on this machine.
using UnityEngine;

/// <summary>
/// Holds its widgets' clip area: clipRange is the centre (x, y) and size (z, w) of the visible
/// rectangle in the panel's own space; a zero size means no clipping on that axis.
/// </summary>
public class UIPanel : MonoBehaviour
{
    public Vector4 clipRange = Vector4.zero;

    /// <summary>
    /// The offset that brings the rectangle min..max (panel space) inside the clip area, or, when
    /// it is larger than the area, makes it cover the area.
    /// </summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector3 offset = Vector3.zero;
        if (clipRange.z > 0f)
        {
            offset.x = ConstrainAxis(min.x, max.x, clipRange.x - clipRange.z * 0.5f, clipRange.x + clipRange.z * 0.5f);
        }
        if (clipRange.w > 0f)
        {
            offset.y = ConstrainAxis(min.y, max.y, clipRange.y - clipRange.w * 0.5f, clipRange.y + clipRange.w * 0.5f);
        }
        return offset;
    }

    static float ConstrainAxis(float min, float max, float areaMin, float areaMax)
    {
        bool fits = (max - min) <= (areaMax - areaMin);
        if (fits ? min < areaMin : min > areaMin)
        {
            return areaMin - min;
        }
        if (fits ? max > areaMax : max < areaMax)
        {
            return areaMax - max;
        }
        return 0f;
    }
}

/// <summary>
/// One batch of drawn widgets; only its type and renderer are looked at.
/// </summary>
public class UIDrawCall : MonoBehaviour
{
}
