/// <summary>
/// Overlay Animation States.
/// </summary>
public enum OverlayAnimationStates
{
    /// <summary>
    /// Explicit values keep any stored or serialized numbers stable.
    /// </summary>
    None = 0,
    FadeIn = 1,
    FadeOut = 2
}
