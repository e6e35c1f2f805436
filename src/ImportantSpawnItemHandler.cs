/*
 * Activation spawns a configured game asset as a child and builds interaction UI on it.
 * Deactivation destroys the spawned object and its UI and hides this one.
 */
using Framework;
using UnityEngine;

public sealed class ImportantSpawnItemHandler : ImportantItemHandler {
    [GameAsset]
    public int asset;
    private GameObject item;

    public override void OnActivate() {
        Enable();
        item = GameCoreClient.GameAssetDatabase.Instantiate(asset) as GameObject;
        // If the asset does not instantiate as a GameObject, the item is enabled without any UI.
        if (item != null) {
            item.transform.SetParent(gameObject.transform, false);
            CreateInteractionUI(item);
        }
    }

    public override void OnDeactivate() {
        if (item != null) {
            Destroy(item);
        }

        DestroyInteractIconUI();
        gameObject.SetActive(false);
    }
}
