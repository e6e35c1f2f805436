/// <summary>
/// GameAsset ids with a fixed meaning.
/// </summary>
public static class AssetIndex
{
	/// <summary>
	/// No asset: GameAssetDatabase treats id 0 as unset.
	/// </summary>
	public const int NONE = 0;
}
