using UnityEngine;

/// <summary>
/// Instantiate GameAsset in this object.
/// </summary>
public class AssetInstantiator : MonoBehaviour
{
    [GameAsset]
    public int AssetID;

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start ()
    {
        var go = GameCoreClient.GameAssetDatabase.Instantiate( AssetID ) as GameObject;
        var localPos = go.transform.localPosition;
        // Setting parent keeps world position, so the prefab's local position is restored
        // afterwards.
        go.transform.parent = transform;
        go.transform.localPosition = localPos;
    }
}
