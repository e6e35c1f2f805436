using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Framework {
/// <summary>
/// FusionCore Table that holds all FusionCore instances that are discovered and can be interacted with.
/// Only one FusionCore table should exist within the game itself and can be retrieved via MonoSingleton&lt;FusionCoreBootStrap&gt;.Instance.FusionCoreTable
/// </summary>
public class FusionCoreTable : MonoBehaviour {
    #region Member variables

    /// <summary>
    /// Shared by every table instance; messages here are prefixed with the class name, and the
    /// lost-core message is not.
    /// </summary>
    private static readonly Logger logger = Logging.GetLogger(typeof(FusionCoreTable));

    private FusionCoreApiBluetooth fusionCoreApiBluetooth;
    private List<FusionCoreApi> fusionCoreApis = new List<FusionCoreApi>();

    /// <summary>
    /// Run-time instances of FusionCores will live in here and this dictionary is the primary store for them
    /// </summary>
    private Dictionary<uint, FusionCore> fusionCoresByUniqueId = new Dictionary<uint, FusionCore>();

    private bool bluetoothInitialised;
    private bool bluetoothAvailable;
    private bool scanningEnabled;

    /// <summary>
    /// Dictionary containing coroutines that handle scanning
    /// </summary>
    private Dictionary<FusionCoreApi, Coroutine> scanCoroutines = new Dictionary<FusionCoreApi, Coroutine>();

    /// <summary>
    /// Backing field for the custom event accessor below, so adding a handler can replay cores that
    /// are already known.
    /// </summary>
    private FusionCoreStateEvent _onFusionCoreDiscovered;

    #endregion Member variables

    #region Settings
    /// <summary>
    /// Defaults applied in Awake; both are in milliseconds.
    /// </summary>
    private static int DEFAULT_SCAN_LENGTH_MS = 5000;
    private static int DEFAULT_SCAN_INTERVAL_MS = 5000;

    /// <summary>
    /// Gets/Sets the length of time that a scan should last
    /// This is the time that we will ask bluetooth to look for nearby FusionCores
    /// </summary>
    [Expose("BLE Scan")]
    public static int ScanDuration
    {
        get
        {
            var api = MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.fusionCoreApiBluetooth;
            return api != null ? (int) api.ScanDuration : DEFAULT_SCAN_LENGTH_MS;
        }
        set
        {
            // Values of 1000 ms or less are ignored silently, so the previous duration stays in
            // effect.
            if (value <= 1000) return;

            // Writes go to the Bluetooth API of the singleton's table, not to this instance, and
            // fail if Bluetooth was unsupported in Awake.
            MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.fusionCoreApiBluetooth.ScanDuration = value;
        }
    }

    /// <summary>
    /// Gets/Sets the time interval between scans
    /// We will give bluetooth this much space to perform any other actions before scanning again
    /// </summary>
    [Expose("BLE Scan")]
    public static int ScanInterval
    {
        get
        {
            var api = MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.fusionCoreApiBluetooth;
            return api != null ? (int) api.ScanInterval : DEFAULT_SCAN_INTERVAL_MS;
        }
        set
        {
            // Same 1000 ms floor as ScanDuration; smaller intervals are dropped without notice.
            if (value <= 1000) return;

            MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.fusionCoreApiBluetooth.ScanInterval = value;
        }
    }
    #endregion Settings

    #region Public interface

    /// <summary>
    /// Returns an unordered list of all the FusionCores the table knows about
    /// </summary>
    public IEnumerable<FusionCore> AllFusionCores => fusionCoresByUniqueId.Values;

    /// <summary>
    /// Tries to get a FusionCore object by Id.
    /// </summary>
    /// <returns>
    /// True if a core with a matching id is found. Otherwise false.
    /// </returns>
    /// <param name="id">Identifier. </param>
    /// <param name="core">Core. </param>
    public bool TryGetFusionCoresByUniqueId(uint id, out FusionCore core) => fusionCoresByUniqueId.TryGetValue(id, out core);

    /// <summary>
    /// Event fired when a new  FusionCore is seen and we can start to interact with it.
    /// </summary>
    public event FusionCoreStateEvent OnFusionCoreDiscovered
    {
        // Immediately invoke the delegate if it is added externally
        add
        {
            // A new subscriber is called once for every core already known, so subscribing late
            // still sees all current cores.
            _onFusionCoreDiscovered += value;
            foreach(var fusionCore in fusionCoresByUniqueId.Values) {
                // This runs synchronously inside the subscribe call, so the handler must not
                // change the table of cores.
                value(fusionCore);
            }
        }
        remove => _onFusionCoreDiscovered -= value;
    }

    /// <summary>
    /// Event fired when an already discovered FusionCore has gone out of range.
    /// </summary>
    public event FusionCoreStateEvent OnFusionCoreLost;

    /// <summary>
    /// A delegate that will be invoked whenever a FusionCore attempts to perform an action that will result in a loss of a fusable.
    /// This delegate can then return whether or not this loss should be permitted.
    /// If this delegate returns false for a particular fusable, it will not be destroyed and the FusionCore cannot be disconnected.
    /// </summary>
    private FusableVerificationAction fusableVerificationAction;
    public FusableVerificationAction FusableVerificationAction
    {
        get => fusableVerificationAction;
        set
        {
            // Cores created later get this delegate through CreateFusionCore; existing cores are
            // updated in the loop below.
            fusableVerificationAction = value;
            // Propagate delegate change to all currently discovered cores
            foreach(var fusionCore in AllFusionCores) {
                fusionCore.FusableVerificationAction = fusableVerificationAction;
            }
        }
    }

    #endregion Public interface

    #region Lifecycle

    private void Awake() {
        // The API is set to null when BLE is unsupported, and every other member treats null as
        // "no Bluetooth".
        fusionCoreApiBluetooth = new FusionCoreApiAndroid();

        if (fusionCoreApiBluetooth != null) {
            fusionCoreApiBluetooth.ScanDuration = DEFAULT_SCAN_LENGTH_MS;
            fusionCoreApiBluetooth.ScanInterval = DEFAULT_SCAN_INTERVAL_MS;

            // Defaults are set before the support check, so they are simply discarded when BLE is
            // missing.
            if (!fusionCoreApiBluetooth.IsBluetoothLESupported()) {
                fusionCoreApiBluetooth = null;
            }
        }
    }

    /// <summary>
    /// Adds a FusionCoreApi. We start scanning devices via that API
    /// </summary>
    /// <param name="fusionCoreApi"></param>
    public void AddFusionCoreApi(FusionCoreApi fusionCoreApi) {
        fusionCoreApis.Add(fusionCoreApi);
        // Dictionary.Add throws if the same API is added twice, after it was already appended to
        // the list.
        scanCoroutines.Add(fusionCoreApi, StartCoroutine(PerformScan(fusionCoreApi)));
    }

    /// <summary>
    /// Removes a FusionCoreApi. Discovered devices are lost.
    /// </summary>
    /// <param name="fusionCoreApi"></param>
    public void RemoveFusionCoreApi(FusionCoreApi fusionCoreApi) {
        // Connected cores stay in the table, because FusionCoreLostIfNotConnected skips them.
        fusionCoreApis.Remove(fusionCoreApi);

        // Perform lost - but only if not connected as FusionCoreTable is the only object that can create a FusionCore.
        for (int i = 0; i < fusionCoreApi.GetNumberOfDevicesDiscovered(); ++i) {
            var device = fusionCoreApi.GetDiscoveredDevice(i);
            FusionCoreLostIfNotConnected(device);
        }

        // Clearing the API's list means a later re-add starts from index 0, matching PerformScan's
        // counter restarting at 0.
        fusionCoreApi.ClearDiscoveredDevices();

        // The coroutine is stopped after the devices are handled, so a scan in progress cannot
        // re-discover them first.
        if (scanCoroutines.TryGetValue(fusionCoreApi, out Coroutine scanCoroutine)) {
            StopCoroutine(scanCoroutine);
            scanCoroutines.Remove(fusionCoreApi);
        }
    }

    public bool IsBluetoothSupported() => fusionCoreApiBluetooth != null;
    public bool IsBluetoothEnabled() => fusionCoreApiBluetooth != null ? fusionCoreApiBluetooth.IsBluetoothEnabled() : false;

    private void Update() {
        // Runs only after RequestInitialiseBluetooth, and polls the adapter every frame so
        // switching Bluetooth off and on removes and re-adds the API.
        if (fusionCoreApiBluetooth != null && bluetoothInitialised) {
            bool enabled = fusionCoreApiBluetooth.IsBluetoothEnabled();

            if (bluetoothAvailable && !enabled) {
                RemoveFusionCoreApi(fusionCoreApiBluetooth);
                bluetoothAvailable = false;
            } else if (!bluetoothAvailable && enabled) {
                AddFusionCoreApi(fusionCoreApiBluetooth);
                bluetoothAvailable = true;
            }

            // Service runs every frame while initialised, even when Bluetooth is switched off.
            fusionCoreApiBluetooth.Service();
        }

        // Every core is serviced each frame, whichever API found it.
        foreach (var fc in fusionCoresByUniqueId.Values) {
            fc.Service();
        }
    }

    public void OnDisable() {
        foreach (var fc in fusionCoresByUniqueId.Values) {
            // A null argument goes to Disconnect for each core; the cores stay in the table.
            fc.Disconnect(null);
        }
    }

    public void OnDestroy() {
        foreach (var api in fusionCoreApis) {
            api.Shutdown();
        }
        // APIs are shut down before their scan coroutines stop.
        StopAllCoroutines();
    }

    #endregion Lifecycle

    public void RequestInitialiseBluetooth() {
        if (fusionCoreApiBluetooth != null) {
            // The flag is set only when an API exists, so Update never polls a null API.
            fusionCoreApiBluetooth.Initialise(true);
            bluetoothInitialised = true;
        }
    }

    /// <summary>
    /// Adds new discovered FusionCores to our Dictionary
    /// </summary>
    /// <param name="fusionCoreApi">the FusionCoreApi associated with this scan</param>
    /// <param name="previouslyFoundDevices">the number of devices we found the last time we ran this method</param>
    /// <returns></returns>
    private int AddNewDiscoveredDevices(FusionCoreApi fusionCoreApi, int previouslyFoundDevices) {

        // This assumes the API only adds to the end of its discovered list between calls, so
        // indices below previouslyFoundDevices were handled before.
        int totalDevicesFound = fusionCoreApi.GetNumberOfDevicesDiscovered();

        // Any devices that we have been newly discovered.
        for (int i = previouslyFoundDevices; i < totalDevicesFound; ++i) {
            FusionCoreDiscoveredDevice newDevice = fusionCoreApi.GetDiscoveredDevice(i);
            FusionCoreDiscovered(newDevice);
        }

        return totalDevicesFound;
    }

    private IEnumerator PerformScan(FusionCoreApi fusionCoreApi) {

        int previouslyFoundDevices = 0;

        while (true) {
            // Taken before each scan; the lost checks below compare last-seen times against it.
            long scanStartTimeMS = DateTimeExt.UnixTimeMS();

            if (scanningEnabled) {
                // Trigger a new scan
                fusionCoreApi.ScanForDevices(fusionCoreApi.ScanDuration);

                // Wait until the current scan finishes
                while (fusionCoreApi.IsScanningForDevices()) {

                    // We might have discovered new cores while scanning. So add them as soon as possible.
                    for (int i = 0; i < fusionCoreApi.GetNumberOfDevicesDiscovered(); ++i) {
                        FusionCoreDiscoveredDevice device = fusionCoreApi.GetDiscoveredDevice(i);

                        // Check if we've already found this device this scan.
                        if (!device.IsValidFusionCore() ||
                            device.GetLastSeen() < scanStartTimeMS ||
                            fusionCoresByUniqueId.TryGetValue(device.GetUniqueId(), out FusionCore threadCore)) {
                            continue;
                        }

                        FusionCoreDiscovered(device);
                    }

                    yield return null;
                }

                // Scanning has finished - new devices will have been added to our lists

                // Mark a finish time
                long scanEndTimeMS = DateTimeExt.UnixTimeMS();

                // Check to see if the devices we are interested List is still valid before clearing newly discovered devices
                previouslyFoundDevices = AddNewDiscoveredDevices(fusionCoreApi, previouslyFoundDevices);

                // Need to check all known devices for those that have been lost (Or checked for discovery in case of multiple APIs in use)
                for (int i = 0; i < previouslyFoundDevices; ++i) {

                    // Get the device
                    FusionCoreDiscoveredDevice device = fusionCoreApi.GetDiscoveredDevice(i);

                    // Check to see if we aren't interested 
                    if (!device.IsValidFusionCore()) {
                        continue;
                    }

                    // Get the time that the device was last seen
                    if (device.GetLastSeen() < scanStartTimeMS && device.GetLastSeen() < (scanEndTimeMS - (fusionCoreApi.ScanDuration + fusionCoreApi.ScanInterval))) {
                        FusionCoreLostIfNotConnected(device);
                    }
                    else {
                        // Check to see if this is a new FusionCore or an existing one as this loop is used to check both
                        if (!fusionCoresByUniqueId.TryGetValue(device.GetUniqueId(), out FusionCore core)) {
                            FusionCoreDiscovered(device);
                        }
                    }
                }

                // The interval is in milliseconds and converted to seconds; real time is used, so
                // it does not depend on Time.timeScale.
                yield return new WaitForSecondsRealtime(fusionCoreApi.ScanInterval / 1000.0f);
            }
            else {
                // Clear any unused FusionCores
                for (int i = 0; i < previouslyFoundDevices; ++i) {

                    FusionCoreDiscoveredDevice device = fusionCoreApi.GetDiscoveredDevice(i);

                    // Check to see if we aren't interested 
                    if (!device.IsValidFusionCore()) {
                        continue;
                    }

                    // Check to see if the last seen time is long enough ago that we care
                    if (device.GetLastSeen() < (scanStartTimeMS - (fusionCoreApi.ScanDuration + fusionCoreApi.ScanInterval))) {
                        // With the 5000 ms defaults, a core not seen for more than 10000 ms before
                        // this pass is lost, unless it is connected.
                        FusionCoreLostIfNotConnected(device);
                    }
                }
            }

            // Idle for one frame to ensure Unity main thread doesn't get locked
            yield return null;
        }
    }

    /// <summary>
    /// Instructs the underless <see cref="FusionCoreApi" />s to start scanning for devices.
    /// </summary>
    public void StartScanning() {
        // Only takes effect at the next pass of each PerformScan loop; no scan starts here.
        scanningEnabled = true;
    }

    /// <summary>
    /// Instructs the underlying <see cref="FusionCoreApi" />s to stop scanning for devices.
    /// </summary>
    /// <remarks>
    /// This API does not guarentee ceasing of scanning immediately upon calling. 
    /// <see cref="isScanningInProgress" />should be used to ascertain the state of scanning
    /// </remarks>
    public void StopScanning() {
        scanningEnabled = false;
        foreach (var api in fusionCoreApis) {
            // Cancels any scan in progress right away; PerformScan sees the disabled flag on its
            // next pass.
            api.CancelScanForDevices();
        }
    }

    /// <summary>
    /// Indicates whether or not any underlying <see cref="FusionCoreApi" /> is scanning for devices.
    /// </summary>
    /// <returns>
    /// True if the device is scanning. False otherwise.
    /// </returns>
    public bool isScanningInProgress() {
        foreach (var api in fusionCoreApis) {
            if (api.IsScanningForDevices()) {
                return true;
            }
        }
        return false;
    }

    public void FusionCoreDiscovered(FusionCoreDiscoveredDevice discoveredDevice) {
        // Duplicates by unique id are ignored, so it is harmless to call this from both the scan
        // loop and the post-scan check.
        if (discoveredDevice.IsValidFusionCore() && !fusionCoresByUniqueId.TryGetValue(discoveredDevice.GetUniqueId(), out FusionCore fusionCore)) {
            fusionCore = FusionCore.CreateFusionCore(discoveredDevice, FusableVerificationAction);

            // A null result from CreateFusionCore is logged and not stored, so the same device is
            // tried again on later scans.
            if (fusionCore == null) {
                logger.LogError($"FusionCoreTable: Discovered invalid FusionCore id {discoveredDevice.GetUniqueId()}");
                return;
            }

            logger.Log("FusionCoreTable: FusionCore discovered " + discoveredDevice.GetUniqueId());

            // The core is added before subscribers are told, so handlers can already find it with
            // TryGetFusionCoresByUniqueId.
            fusionCoresByUniqueId.Add(discoveredDevice.GetUniqueId(), fusionCore);

            if (_onFusionCoreDiscovered != null) {
                _onFusionCoreDiscovered(fusionCore);
            }
        }
    }

    public void FusionCoreLostIfNotConnected(FusionCoreDiscoveredDevice device) {
        if (device.IsValidFusionCore() &&
            fusionCoresByUniqueId.TryGetValue(device.GetUniqueId(), out FusionCore fusionCore) &&
            !fusionCore.IsConnected) {

            // The core is removed before Lost and the event, so handlers no longer find it in the
            // table.
            fusionCoresByUniqueId.Remove(device.GetUniqueId());
            fusionCore.Lost();
            if (OnFusionCoreLost != null) {
                OnFusionCoreLost(fusionCore);
            }
            logger.Log("FusionCore Lost " + device.GetUniqueId());
        }
    }
}
}
