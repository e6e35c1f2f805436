/// <summary>
/// Told when an asset it asked for has loaded (null when it could not be loaded).
/// </summary>
public interface IAssetLoader<T>
{
	void OnAssetLoaded(T asset);
}
