/// <summary>
/// Four aspect-ratio choices, numbered 0 to 3 starting from two-to-three.
/// </summary>
public enum DesiredAspectRatio
{
    TwoToThree = 0,
    ThreeToTwo,
    SixteenToTen,
    TenToSixteen
}
