/*
 * Registers its asset refs with GameAsset while it exists and removes them when it is destroyed.
 */
using UnityEngine;

public class GlobalAssetLoader : MonoBehaviour
{
	public GameAssetRefs assetRefs;

	private void Awake()
	{
		GameAsset.Add(assetRefs);
	}

	private void OnDestroy()
	{
		GameAsset.Remove(assetRefs);
	}
}
