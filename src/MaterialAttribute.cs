/// <summary>
/// Holds shader property names as constants for the effect code. The private constructor keeps the
/// class from being instantiated.
/// </summary>
public class MaterialAttribute
{
	public const string mainColor = "_Color";

	public const string ambientColor = "_AmbientColor";

	public const string tintColor = "_TintColor";

	public const string flashColor = "_FlashColor";

	public const string mainTexture = "_MainTex";

	public const string subTexture1 = "_Texture2";

	public const string blendFactor = "_Blend";

	public const string brightness = "_Brightness";

	private MaterialAttribute()
	{
	}
}
