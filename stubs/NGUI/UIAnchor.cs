// Stand-in for the NGUI UI library's layout and effect scripts (UIAnchor, UISpriteAnimation, SpinWithMouse); no NGUI on this machine.
using UnityEngine;

/// <summary>
/// Keeps its object at a side of the screen; with nothing drawn it only keeps its settings.
/// </summary>
public class UIAnchor : MonoBehaviour
{
    public enum Side
    {
        Top,
        Bottom,
        Center,
    }

    public Camera uiCamera;
    public Side side = Side.Center;
    public Vector2 relativeOffset = Vector2.zero;
}

/// <summary>
/// Plays a sprite's frames; with nothing drawn it has nothing to do.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
}

/// <summary>
/// Turns its target as the mouse drags; there is no dragging, so it only keeps its target.
/// </summary>
public class SpinWithMouse : MonoBehaviour
{
    public Transform target;
}
