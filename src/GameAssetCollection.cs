using System;
using System.Collections.Generic;

/// <summary>
/// A group of GameAssets keyed by id, as stored in the GameAssets database.
/// </summary>
[Serializable]
public class GameAssetCollection
{
	public Dictionary<int, GameAsset> assets = new Dictionary<int, GameAsset>();
}
