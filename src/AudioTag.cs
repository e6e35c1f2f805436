/// <summary>
/// Audio definition ids with a fixed meaning.
/// </summary>
public static class AudioTag
{
	/// <summary>
	/// No sound: the audio database answers no definition for id 0.
	/// </summary>
	public const int NONE = 0;
}
