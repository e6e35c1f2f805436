/*
 * Loads a database of game assets grouped into collections, then flattens them into lookup indexes
 * by id and by exposed name. CreateFrom is the normal entry point: it deserializes the collections
 * through DataHelper and then runs Rebuild. Every Load and Instantiate overload follows the same
 * chain: Asset lookup, then GameAsset.Load<T>, then UnityEngine.Object.Instantiate. Each step
 * returns null if the step before produced nothing. A database made only with the constructor has
 * an empty id index and no name index until Rebuild runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class GameAssetDatabase
{
    public const string filename = "GameAssets";

	const int version = 1;

	/// <summary>
	/// Id index filled by Rebuild. It is not serialized, because it is private and has no
	/// JsonProperty.
	/// </summary>
	Dictionary<int, GameAsset> assets;
	/// <summary>
	/// Name index for assets with a non-empty exposedName. It stays null until Rebuild runs, so
	/// Asset(string) throws before then.
	/// </summary>
	Dictionary<string, GameAsset> exposedAssets;

	/// <summary>
	/// Collections are the only persisted state; both indexes are derived from them.
	/// </summary>
	[JsonProperty]
	Dictionary<int, GameAssetCollection> collections = new Dictionary<int, GameAssetCollection>();

	public GameAssetDatabase()
	{
		assets = new Dictionary<int, GameAsset>();
	}

	public GameAsset Asset(int id)
	{
		GameAsset result;
		// Id 0 counts as "no asset": it returns null without logging an error.
		if (!assets.TryGetValue(id, out result) && id != 0)
		{
			Debug.LogError("Failed to find GameAsset: " + id);
		}
		return result;
	}

	public GameAsset Asset(string name)
	{
		GameAsset result;
		// Any unknown name logs an error and returns null; a null name throws from
		// Dictionary.TryGetValue.
		if (!exposedAssets.TryGetValue(name, out result))
		{
			Debug.LogError("Failed to find GameAsset: " + name);
		}
		return result;
	}

	public UnityEngine.Object Load(int id)
	{
		GameAsset asset = Asset(id);
		return asset != null ? asset.Load<UnityEngine.Object>() :  null;
	}

	public UnityEngine.Object Load(string name)
	{
		GameAsset asset = Asset(name);
		return asset != null ? asset.Load<UnityEngine.Object>() :  null;
	}

	public T Load<T>(int id)
		where T : UnityEngine.Object
	{
		GameAsset asset = Asset(id);
		return asset != null ? asset.Load<T>() :  null;
	}

	public T Load<T>(string id)
		where T : UnityEngine.Object
	{
		GameAsset asset = Asset(id);
		return asset != null ? asset.Load<T>() :  null;
	}

	public T Instantiate<T>(int id) where T : UnityEngine.Object
	{
		T obj = Load<T>(id);
		// The clone is cast back with as, so it comes back null if Instantiate returns another
		// type.
		return obj != null ? UnityEngine.Object.Instantiate(obj) as T: null;
	}

	public T Instantiate<T>(string id) where T : UnityEngine.Object
	{
		T obj = Load<T>(id);
		return obj != null ? UnityEngine.Object.Instantiate(obj) as T: null;
	}

	public UnityEngine.Object Instantiate(int id)
	{
		UnityEngine.Object obj = Load<UnityEngine.Object>(id);
		return obj != null ? UnityEngine.Object.Instantiate(obj) : null;
	}

	public UnityEngine.Object Instantiate(int id, Transform parent, bool WorldPositionStays = true)
	{
		UnityEngine.Object obj = Load<UnityEngine.Object>(id);
		return obj != null ? UnityEngine.Object.Instantiate(obj, parent, WorldPositionStays) : null;
	}

	public UnityEngine.Object Instantiate(string id)
	{
		UnityEngine.Object obj = Load<UnityEngine.Object>(id);
		return obj != null ? UnityEngine.Object.Instantiate(obj) : null;
	}

	public UnityEngine.Object Instantiate(string id, Transform parent)
	{
		UnityEngine.Object obj = Load<UnityEngine.Object>(id);
		// Passes true for worldPositionStays, matching the default of the int overload.
		return obj != null ? UnityEngine.Object.Instantiate(obj, parent, true) : null;
	}

    public UnityEngine.Object Instantiate(int id, Vector3 position, Quaternion rotation)
    {
        UnityEngine.Object obj = Load<UnityEngine.Object>(id);
        return obj != null ? UnityEngine.Object.Instantiate(obj, position, rotation) : null;
    }

	public UnityEngine.Object Instantiate(string id, Vector3 position, Quaternion rotation)
    {
        UnityEngine.Object obj = Load<UnityEngine.Object>(id);
        return obj != null ? UnityEngine.Object.Instantiate(obj, position, rotation) : null;
    }

    public void Rebuild()
	{
		assets = new Dictionary<int, GameAsset>();

		foreach (var collection in collections.Values)
		{
			foreach (var asset in collection.assets.Values)
			{
				// Dictionary.Add throws on an id repeated across collections, which stops Rebuild
				// before the name index is rebuilt.
				assets.Add(asset.id, asset);
			}
		}

		exposedAssets = new Dictionary<string, GameAsset>();

		// Walks the flattened index, so exposed names are unique across all collections; a
		// repeated name throws the same way.
		foreach (var asset in assets)
		{
			if (!string.IsNullOrEmpty(asset.Value.exposedName))
			{
				exposedAssets.Add(asset.Value.exposedName, asset.Value);
			}
		}
	}

    public static GameAssetDatabase CreateFrom(string filename)
	{
		var result = DataHelper.Load<GameAssetDatabase>(filename, typeof(GameAssetDatabase).Name, null, version);
		
		// Rebuild runs only on a loaded database; a null result is passed back to the caller
		// unchanged.
		if (result != null)
		{
			result.Rebuild();
		}

		return result;
	}	
}
