/*
 * Component that registers itself with GameAsset while alive and serves an id-to-object map. After
 * deserialization the map is rebuilt from assetList and then autoAssetList, and the first object
 * for each id wins. OnBeforeSerialize is empty, so objects added at runtime through Add are never
 * written back into either list.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalGameAssetRefs : MonoBehaviour, ISerializationCallbackReceiver
{
	public int[] collections = new int[0];
	public Dictionary<int, Object> assets = new Dictionary<int, Object>();
	public List<GameAssetRef> assetList = new List<GameAssetRef>();
	public List<GameAssetRef> autoAssetList = new List<GameAssetRef>();

	private void Awake()
	{
		GameAsset.Add(this);
	}

	private void OnDestroy()
	{
		GameAsset.Remove(this);
	}

	public void Add(int id, Object asset)
	{
		// Overwrites any object already stored under the same id, at runtime only.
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
	}

	public void OnAfterDeserialize()
	{
		assets = new Dictionary<int, Object>();

		foreach (var asset in assetList)
		{
			// Duplicates are skipped. If id 7 appears in both lists, the object from assetList is
			// kept.
			if (!assets.ContainsKey(asset.id))
				assets.Add(asset.id, asset.asset);
		}
		foreach (var asset in autoAssetList)
		{
			if (!assets.ContainsKey(asset.id))
				assets.Add(asset.id, asset.asset);
		}
	}
}
