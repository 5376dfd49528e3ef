using UnityEngine;

public static class Vector3Extension
{
    /// <summary>
    /// False when any component is NaN or infinite, e.g. after a division by a zero angle.
    /// </summary>
    public static bool IsValidVector(this Vector3 p_this)
    {
        return !float.IsNaN(p_this.x) && !float.IsNaN(p_this.y) && !float.IsNaN(p_this.z) &&
            !float.IsInfinity(p_this.x) && !float.IsInfinity(p_this.y) && !float.IsInfinity(p_this.z);
    }
}
