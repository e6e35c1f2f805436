/*
 * A location item that shows an area label on entry, runs its configured graphs on entering and
 * leaving when it has no interact UI, and records the Visited and Visiting flags. Its flags decide
 * whether activation builds interaction UI and registers it as a point of interest. They also
 * decide whether clicking that point loads a map or teleports the player.
 */
using Framework;
using UnityEngine;

public sealed class ImportantLocationItemHandler : ImportantItemHandler, IPOI {
    [System.Flags]
    public enum LocationFlags {
        AlwaysShowLabel = 1 << 0,
        ShowInteractUI = 1 << 1,
        ShowPOI = 1 << 2,
        LoadMap = 1 << 3,
    }

    [BitMask(typeof(LocationFlags))]
    public LocationFlags locationFlags;
    [Text]
    [Tooltip("An optional label to display when entering this location.")]
    public int label;

    [SerializeField]
    [Map]
    private int map;
    [SerializeField]
    private string zoneEntryPoint;
    [SerializeField]
    private POI poi = POI.Location;

    void OnDisable() {
        // Disabling clears Visiting, as OnTriggerExit would, and withdraws the point of interest
        // registered in OnActivate.
        this.ClearState(ImportantItem.State.Visiting);
        if ((locationFlags & LocationFlags.ShowPOI) != 0) {
            PointsOfInterest.UnRegister(this);
        }
    }

    public override void OnActivate() {
        Enable();
        if ((locationFlags & LocationFlags.ShowInteractUI) != 0) {
            CreateInteractionUI(gameObject);
        }
        if ((locationFlags & LocationFlags.ShowPOI) != 0) {
            PointsOfInterest.Register(this);
        }
    }

    public void OnTriggerEnter(Collider collider) {
        if (label != 0) {
            // The Visited check reads the flags before this method sets them. Without
            // AlwaysShowLabel, the label therefore shows on each entry until a Visited flag has
            // come back from the network.
            if ((locationFlags & LocationFlags.AlwaysShowLabel) != 0
            || (this.GetState() & ImportantItem.State.Visited) == 0) {
                var text = GameCoreClient.TextDatabase;
                UIProxy._ShowAreaText(text.Text(label));
            }
        }

        // Without interact UI, entering runs element 0's graph and leaving runs element 1's, each
        // only if that many elements exist.
        if (InteractConfig != null && (locationFlags & LocationFlags.ShowInteractUI) == 0) {
            InteractConfig.AutoRun(this, 0);
        }

        this.SetState(ImportantItem.State.Visited | ImportantItem.State.Visiting);
    }

    public void OnTriggerExit(Collider collider) {
        if (InteractConfig != null && (locationFlags & LocationFlags.ShowInteractUI) == 0) {
            InteractConfig.AutoRun(this, 1);
        }

        this.ClearState(ImportantItem.State.Visiting);
    }

    public POI POIType {
        get {
            return poi;
        }
    }

    public int Label {
        get {
            return label;
        }
    }

    /// <summary>
    /// The point counts as active once the location has been visited.
    /// </summary>
    public bool IsPOIActive {
        get {
            var state = ImportantItemStateClient.GetItemState(key);
            return (state & ImportantItem.State.Visited) != 0;
        }
    }

    /// <summary>
    /// The click is always reported as handled.
    /// </summary>
    public bool OnPOIClicked() {
        if ((locationFlags & LocationFlags.LoadMap) != 0) {
            GameCoreClient.TransitionToZone(map, zoneEntryPoint);
        } else {
            PlayerBase.Player.GraphTeleport(Position, Rotation);
        }
        return true;
    }
}
