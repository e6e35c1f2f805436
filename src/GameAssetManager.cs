/*
 * Starts asset loads as LoadOp objects that the caller polls through IsDone and Asset. Bundled
 * assets finish when BundleManager calls OnAssetLoaded. Unbundled assets load synchronously inside
 * the constructor.
 */
using System;
using UnityEngine;
using Framework;

public class GameAssetManager : MonoSingleton<GameAssetManager>
{
	public LoadOp LoadAsync(int assetID)
	{
		return LoadAsync(GameCoreClient.GameAssetDatabase.Asset(assetID));
	}

	public LoadOp LoadAsync(GameAsset gameAsset)
	{
		return new LoadOp(gameAsset);
	}

	public class LoadOp : IAssetLoader<BundleManager.LoadAssetOp>
	{
		public LoadOp(GameAsset gameAsset)
		{
			// The bundle path leaves IsDone false until OnAssetLoaded calls back with the loaded
			// asset.
			if (!gameAsset.bundleName.IsNullOrEmpty())
			{
				BundleManager.LoadBundledAssetAsync(gameAsset.bundleName, gameAsset.name, this);
			}
			else
			{
				Asset = gameAsset.Load<UnityEngine.Object>();
				IsDone = true;
			}
		}

		public UnityEngine.Object Asset { get; protected set; }
		public bool IsDone { get; protected set; }

		public void OnAssetLoaded(BundleManager.LoadAssetOp bundle)
		{
			Asset = bundle.Asset;
			IsDone = true;
		}
	}
}
