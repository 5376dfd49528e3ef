// Stand-in for the Mathfx interpolation helpers (Unify community wiki script, global namespace).
using UnityEngine;

public class Mathfx
{
    /// <summary>
    /// Eases out along a sine quarter-wave: fast at the start, slow at the end.
    /// </summary>
    public static float Sinerp(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
    }
}
