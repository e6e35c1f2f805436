/*
 * Holds the networked table that maps each item's hashed key to its State flags, plus a
 * client-side registry of the items themselves. The abstract base offers string and int overloads
 * that hash names the same way the item handlers do. The client changes flags only by sending
 * RPCs. Changes come back through the synced dictionary's callbacks, which activate or deactivate
 * the matching registered item when its Active bit flips. A static Instance, set while the client
 * component is enabled, backs the static helpers used across the game.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

[Framework.NetworkSyncId("itemState")]
public abstract class ImportantItemState : NetworkBehaviour {

    [Serializable]
    public class StateDictionary : SyncDictionary<int, ImportantItem.State> {
        public StateDictionary(bool isServer) : base(isServer, NetworkTypeNameHandling.Auto, true) {
        }
    }

    [SyncAuto]
    public StateDictionary states;

    public abstract void Register(IImportantItem item);
    public abstract void UnRegister(IImportantItem item);
    public abstract IImportantItem Find(int key);

    public abstract void SetState(int key, ImportantItem.State state);
    public abstract void ClearState(int key, ImportantItem.State state);

    protected void Initialise(bool isServer) {
        states = new StateDictionary(isServer);
    }

    public IImportantItem Find(string key) {
        return Find(StringToHash(key));
    }

    public ImportantItem.State GetState(string key) {
        return GetState(StringToHash(key));
    }

    /// <summary>
    /// A missing key yields no flags, because TryGetValue leaves the out value at its default.
    /// </summary>
    public ImportantItem.State GetState(int key) {
        ImportantItem.State state;
        states.TryGetValue(key, out state);
        return state;
    }

    public void Activate(string key, bool active) {
        Activate(StringToHash(key), active);
    }

    /// <summary>
    /// Activation maps to setting or clearing just the Active flag.
    /// </summary>
    public void Activate(int key, bool active) {
        if (active) {
            SetState(key, ImportantItem.State.Active);
        } else {
            ClearState(key, ImportantItem.State.Active);
        }
    }

    public void SetState(string key, ImportantItem.State state) {
        SetState(StringToHash(key), state);
    }

    public void ClearState(string key, ImportantItem.State state) {
        ClearState(StringToHash(key), state);
    }

    /// <summary>
    /// Uses Animator's string hash, so a key here equals ImportantItemHandler.Key for an object of
    /// the same name.
    /// </summary>
    public static int StringToHash(string key) {
        return Animator.StringToHash(key);
    }
}

public sealed class ImportantItemStateClient : ImportantItemState {
    /// <summary>
    /// Set on enable and cleared on disable. The static helpers below check it for null and then do
    /// nothing or return no flags.
    /// </summary>
    public static ImportantItemStateClient Instance { get; private set; }

    private Dictionary<int, IImportantItem> allItems = new Dictionary<int, IImportantItem>();
    private Dictionary<Type, Dictionary<int, IImportantItem>> categorisedItems = new Dictionary<Type, Dictionary<int, IImportantItem>>();

    void OnEnable() {
        Instance = this;
    }

    void OnDisable() {
        Instance = null;
    }

    /// <summary>
    /// The client builds its dictionary as non-server and hooks the add and replace callbacks that
    /// drive item activation.
    /// </summary>
    public override void NetworkInitialise() {
        Initialise(false);
        states.OnEntryAdded = OnStateAdded;
        states.OnEntryReplaced = OnStateChanged;
        states.OnInitialSync = OnFirstSync;
    }

    public override void Register(IImportantItem item) {
        // Items are indexed by key both overall and by runtime type; a second item with the same
        // key replaces the first in both maps.
        allItems[item.Key] = item;

        var type = item.GetType();
        Dictionary<int, IImportantItem> dictionary;
        if (categorisedItems.TryGetValue(type, out dictionary) == false) {
            dictionary = new Dictionary<int, IImportantItem>();
            categorisedItems.Add(type, dictionary);
        }
        dictionary[item.Key] = item;
    }

    public override void UnRegister(IImportantItem item) {
        allItems.Remove(item.Key);

        var type = item.GetType();
        Dictionary<int, IImportantItem> dictionary;
        // An item whose type was never registered is reported and left alone; its entry in
        // allItems has already been removed.
        if (categorisedItems.TryGetValue(type, out dictionary) == false) {
            Debug.LogError("Important item dictionary '" + type + "' does not exist.");
            return;
        }

        dictionary.Remove(item.Key);
    }

    public override IImportantItem Find(int key) {
        IImportantItem item;
        allItems.TryGetValue(key, out item);
        return item;
    }

    public void Reset() {
        allItems = new Dictionary<int, IImportantItem>();
        categorisedItems = new Dictionary<Type, Dictionary<int, IImportantItem>>();
    }

    public static IImportantItem FindItem(string key) {
        var itemsState = ImportantItemStateClient.Instance;
        if (itemsState != null) {
            return itemsState.Find(key);
        }
        return null;
    }

    public static ImportantItem.State GetItemState(string key) {
        return GetItemState(StringToHash(key));
    }

    public static ImportantItem.State GetItemState(int key) {
        var itemsState = ImportantItemStateClient.Instance;
        if (itemsState != null) {
            return itemsState.GetState(key);
        }
        return 0;
    }

    public static void SetItemState(string key, ImportantItem.State state) {
        SetItemState(StringToHash(key), state);
    }

    public static void SetItemState(int key, ImportantItem.State state) {
        var itemsState = ImportantItemStateClient.Instance;
        if (itemsState != null) {
            itemsState.SetState(key, state);
        }
    }

    public static void ClearItemState(string key, ImportantItem.State state) {
        ClearItemState(StringToHash(key), state);
    }

    public static void ClearItemState(int key, ImportantItem.State state) {
        var itemsState = ImportantItemStateClient.Instance;
        if (itemsState != null) {
            itemsState.ClearState(key, state);
        }
    }

    /// <summary>
    /// No local write happens here; the flags change once the synced dictionary reports the update.
    /// </summary>
    public override void SetState(int key, ImportantItem.State state) {
        NetworkRPC("SetState", key, state);
    }

    public override void ClearState(int key, ImportantItem.State state) {
        NetworkRPC("ClearState", key, state);
    }

    /// <summary>
    /// Callable over the network to run the scene-wide registration and activation pass.
    /// </summary>
    [NetworkRPC]
    public void InitialiseItems() {
        ImportantItem.Initialise();
    }

    private void OnFirstSync() {
    }

    /// <summary>
    /// A new entry is treated as a change from no flags, so an entry that arrives already Active
    /// activates its item.
    /// </summary>
    private void OnStateAdded(int key, ImportantItem.State newState) {
        OnStateChanged(key, 0, newState);
    }

    private void OnStateChanged(int key, ImportantItem.State oldState, ImportantItem.State newState) {
        var newActive = newState & ImportantItem.State.Active;
        var oldActive = oldState & ImportantItem.State.Active;
        // Only a flip of the Active bit matters. For example, Active|Visited to Visited calls
        // OnDeactivate, while Visited to Visited|Visiting does nothing. Keys with no registered
        // item are skipped.
        if (newActive != oldActive) {
            var item = Find(key);
            if (item != null) {
                if (newActive == ImportantItem.State.Active) {
                    item.OnActivate();
                } else {
                    item.OnDeactivate();
                }
            }
        }
    }
}
