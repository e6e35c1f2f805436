using System;
using System.Collections;
using System.IO;
using System.Text;
using Framework;
using UnityEngine;

/// <summary>
/// Provides methods to load textual and raw assets from Unity's StreamingAssets folder on all platforms.
/// </summary>
public class StreamingAssetsAsyncLoader : MonoSingleton<StreamingAssetsAsyncLoader>
{
    private static Logger logger = Logging.GetLogger(typeof(StreamingAssetsAsyncLoader));

    /// <summary>
    /// Asynchronously load a textual asset from streaming asset folder.
    /// </summary>
    /// <param name="assetPath">The relative path of the asset, ex: Path.Combine(StreamingAssetsPath, "test.json").</param>
    /// <param name="onAssetLoaded">The action called when the asset is fully loaded.</param>
    public static void LoadAsset(string assetPath, Action<string> onAssetLoaded)
    {
        // Defaults: log on error, and read synchronously in the editor.
        LoadAsset(assetPath, true, true, onAssetLoaded);
    }

    /// <summary>
    /// Asynchronously load a textual asset from streaming asset folder.
    /// </summary>
    /// <param name="assetPath">The relative path of the asset, ex: Path.Combine(StreamingAssetsPath, "test.json").</param>
    /// <param name="errorIfMissing">Shows logging if the path specified does not exist.</param>
    /// <param name="syncLoadIfEditor">Set to true to synchronously load the file in editor for faster iteration.</param>
    /// <param name="onAssetLoaded">The action called when the asset is fully loaded.</param>
    public static void LoadAsset(string assetPath, bool errorIfMissing, bool syncLoadIfEditor, Action<string> onAssetLoaded)
    {
        // In the editor this reads the file directly and calls back before returning. A missing
        // file gives null with no log, whatever errorIfMissing is.
        if (Application.isEditor && syncLoadIfEditor)
        {
            if (!File.Exists(assetPath))
            {
                onAssetLoaded(null);
                return;
            }

            string fileContents = File.ReadAllText(assetPath);
            onAssetLoaded(fileContents);
            return;
        }

        // Otherwise the callback runs later, from a coroutine on the singleton instance.
        Instance.StartCoroutine(Instance.LoadAssetCoroutine(assetPath, errorIfMissing, onAssetLoaded));
    }

    private IEnumerator LoadAssetCoroutine(string assetPath, bool errorIfMissing, Action<string> onAssetLoaded)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            assetPath = "file:///" + assetPath;
        }
        using (WWW assetLoader = new WWW(assetPath))
        {
            yield return assetLoader;
            // On any load error the callback still runs, with null. Callers must handle null.
            if (assetLoader.error != null)
            {
                if (errorIfMissing)
                {
                    logger.LogError("StreamingAssetsAsyncLoader: Error loading textual asset at " + assetPath + ": " + assetLoader.error);
                }
                onAssetLoaded(null);
                yield break;
            }
            // The bytes are decoded as UTF-8.
            onAssetLoaded(Encoding.UTF8.GetString(assetLoader.bytes));
        }
    }

    /// <summary>
    /// Asynchronously load a binary asset from streaming asset folder.
    /// </summary>
    /// <param name="assetPath">The relative path of the asset, ex: Path.Combine(StreamingAssetsPath, "test.png").</param>
    /// <param name="onAssetLoaded">The action called when the asset is fully loaded.</param>
    public static void LoadBinaryAsset(string assetPath, Action<byte[]> onAssetLoaded)
    {
        // The same defaults as LoadAsset.
        LoadBinaryAsset(assetPath, true, true, onAssetLoaded);
    }

    /// <summary>
    /// Asynchronously load a binary asset from streaming asset folder.
    /// </summary>
    /// <param name="assetPath">The relative path of the asset, ex: Path.Combine(StreamingAssetsPath, "test.png").</param>
    /// <param name="errorIfMissing">Shows logging if the path specified does not exist.</param>
    /// <param name="syncLoadIfEditor">Set to true to synchronously load the file in editor for faster iteration.</param>
    /// <param name="onAssetLoaded">The action called when the asset is fully loaded.</param>
    public static void LoadBinaryAsset(string assetPath, bool errorIfMissing, bool syncLoadIfEditor, Action<byte[]> onAssetLoaded)
    {
        // In the editor this is synchronous, like LoadAsset. A missing file gives null.
        if (Application.isEditor && syncLoadIfEditor)
        {
            if (!File.Exists(assetPath))
            {
                onAssetLoaded(null);
                return;
            }

            byte[] fileContents = File.ReadAllBytes(assetPath);
            onAssetLoaded(fileContents);
            return;
        }

        Instance.StartCoroutine(Instance.LoadBinaryAssetCoroutine(assetPath, errorIfMissing, onAssetLoaded));
    }

    private IEnumerator LoadBinaryAssetCoroutine(string assetPath, bool errorIfMissing, Action<byte[]> onAssetLoaded)
    {
        // The same file URL prefix rule as the textual loader.
        if (Application.platform != RuntimePlatform.Android)
        {
            assetPath = "file:///" + assetPath;
        }
        using (WWW assetLoader = new WWW(assetPath))
        {
            yield return assetLoader;
            // On error the callback is called with null.
            if (assetLoader.error != null)
            {
                if (errorIfMissing)
                {
                    logger.LogError("StreamingAssetsAsyncLoader: Error loading binary asset at " + assetPath + ": " + assetLoader.error);
                }
                onAssetLoaded(null);
                yield break;
            }
            onAssetLoaded(assetLoader.bytes);
            assetLoader.Dispose();
        }
    }
}
