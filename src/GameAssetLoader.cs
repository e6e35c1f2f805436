/*
 * Registers its asset refs with GameAsset in Awake. In Start it tunes render scale and texture
 * quality for the device, then starts loading scene index 1 asynchronously.
 */
using UnityEngine;
using Framework;
using UnityEngine.SceneManagement;

public class GameAssetLoader : MonoSingleton<GameAssetLoader>
{
	public GameAssetRefs assetRefs;

	private void Awake()
	{
		GameAsset.Add(assetRefs);
	}

	private void Start()
	{
	    Resolution UserResolution = Screen.currentResolution;
	    int MaxDimension = Mathf.Max(UserResolution.width, UserResolution.height);

        // On a 1920x1080 display the larger side is 1920, which is at least 1024, so the saved
        // "screenScale" is used, or 2/3 if none is saved.
        if (MaxDimension >= 1024)
        {
            GraphicsUtil.ScreenScale = PlayerPrefs.GetFloat("screenScale", 2.0f / 3.0f);
        }

	    // systemMemorySize is in megabytes. Devices with 1024 MB or less drop the top mip level,
	    // which halves texture resolution.
	    Texture.masterTextureLimit = SystemInfo.systemMemorySize > 1024 ? 0 : 1;

		SceneManager.LoadSceneAsync(1);
	}
}
