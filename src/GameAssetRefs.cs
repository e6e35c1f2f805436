/*
 * Keeps an id-to-object map on a ScriptableObject. Unity cannot serialize a Dictionary, so the map
 * is copied into assetList before serialization and rebuilt from that list after deserialization.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class GameAssetRef
{
	public int id;
	public Object asset;
}

public class GameAssetRefs : ScriptableObject, ISerializationCallbackReceiver
{
	public Dictionary<int, Object> assets = new Dictionary<int, Object>();
	public List<GameAssetRef> assetList = new List<GameAssetRef>();

	public void Add(int id, Object asset)
	{
		// Overwrites any object already stored under the same id.
		assets[id] = asset;
	}

	public Object Find(int id)
	{
		Object asset;
		if (assets.TryGetValue(id, out asset))
		{
			return asset;
		}
		return null;
	}

	public void OnBeforeSerialize()
	{
		assetList.Clear();

		foreach (var asset in assets)
		{
			assetList.Add(new GameAssetRef{ id = asset.Key, asset = asset.Value });
		}
	}

	public void OnAfterDeserialize()
	{
		assets = new Dictionary<int, Object>();

		foreach (var asset in assetList)
		{
			// Add throws on a repeated id. A list written by OnBeforeSerialize has unique ids,
			// because it comes from dictionary keys.
			assets.Add(asset.id, asset.asset);
		}
	}
}
