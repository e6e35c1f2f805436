using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One entry of the GameAssets database. Load looks the id up in the registered asset refs (scene
/// local ones first) and otherwise loads the asset by name from Resources.
/// </summary>
[Serializable]
public class GameAsset
{
	public int id;
	public string name;
	public string exposedName;
	public string bundleName;

	private static List<GameAssetRefs> m_AssetRefs = new List<GameAssetRefs>();
	private static List<LocalGameAssetRefs> m_LocalAssetRefs = new List<LocalGameAssetRefs>();

	public static void Add(GameAssetRefs assetRefs)
	{
		if (assetRefs != null)
			m_AssetRefs.Add(assetRefs);
	}

	public static void Remove(GameAssetRefs assetRefs)
	{
		m_AssetRefs.Remove(assetRefs);
	}

	public static void Add(LocalGameAssetRefs assetRefs)
	{
		m_LocalAssetRefs.Add(assetRefs);
	}

	public static void Remove(LocalGameAssetRefs assetRefs)
	{
		m_LocalAssetRefs.Remove(assetRefs);
	}

	public T Load<T>() where T : UnityEngine.Object
	{
		foreach (var assetRefs in m_LocalAssetRefs)
		{
			var asset = assetRefs.Find(id) as T;
			if (asset != null)
				return asset;
		}
		foreach (var assetRefs in m_AssetRefs)
		{
			var asset = assetRefs.Find(id) as T;
			if (asset != null)
				return asset;
		}
		return Resources.Load<T>(name);
	}
}
