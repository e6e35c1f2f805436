//------------------------------------------------------------------------------------------------
public enum TextureOverrideMode
{
	/// <summary>
	/// Override modes numbered 0 to 3, so NONE is the default value.
	/// </summary>
	NONE,
	WHOLE_CARD,
	CARD_ART,
	CUSTOM_TEXTURE
}
