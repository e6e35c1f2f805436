/*
 * Pooled component that stores its asset ID and, on pool reset, reparents itself under the shared
 * instance root.
 */
using Framework;
using UnityEngine;

public class PooledItemHandler : MonoBehaviour, IObjectPoolItem
{
    public int AssetID { get; set; }

    public virtual void PoolReset()
    {
        transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
    }
}
