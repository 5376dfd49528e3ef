/// <summary>
/// Fader states: None is 0, followed by fading in and fading out.
/// </summary>
public enum FaderModes
{
    None = 0,
    FadeIn,
    FadeOut
}
