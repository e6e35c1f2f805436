using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    // Interface to Fusion Core's native Android class
    public class FusionCoreApiAndroid : FusionCoreApiBluetooth
    {
        /// <summary>
        /// Set by Initialise; every instance call below throws until Initialise has run.
        /// </summary>
        AndroidJavaObject fusionCoreAPI;
        /// <summary>
        /// Wrappers cached by index, so repeated lookups of one index reuse one wrapper. The cache
        /// is emptied by ClearDiscoveredDevices.
        /// </summary>
        readonly Dictionary<int, FusionCoreDiscoveredDeviceAndroid> discoveredDevices = new Dictionary<int, FusionCoreDiscoveredDeviceAndroid>();

        /// <summary>
        /// Attaches the calling thread to the JVM first, so the static calls work from any thread.
        /// </summary>
        static AndroidJavaClass GetAndroidClass()
        {
            AndroidJNI.AttachCurrentThread();
            return new AndroidJavaClass("com.zalvatro.fusioncore.ble.FusionCoreApi");
        }

        public override bool IsBluetoothLESupported()
        {
            return GetAndroidClass().CallStatic<bool>("isBluetoothLESupported");
        }

        /// <summary>
        /// The Java side keeps its own state, so there is nothing to poll each frame.
        /// </summary>
        public override void Service()
        {
            // Nothing to do
        }

        public override void Initialise(bool requestEnableBluetooth)
        {
            fusionCoreAPI = GetAndroidClass().CallStatic<AndroidJavaObject>("getInstance");
            if (requestEnableBluetooth)
                fusionCoreAPI.Call("requestEnableBluetooth");
        }

        public override bool IsBluetoothEnabled()
        {
            return fusionCoreAPI.Call<bool>("isBluetoothEnabled");
        }

        public override bool IsScanningForDevices()
        {
            return fusionCoreAPI.Call<bool>("isScanningForDevices");
        }

        public override void ScanForDevices(long scanLengthMS)
        {
            fusionCoreAPI.Call("scanForDevices", scanLengthMS);
        }

        public override void CancelScanForDevices()
        {
            fusionCoreAPI.Call("cancelScanForDevices");
        }

        public override int GetNumberOfDevicesDiscovered()
        {
            return fusionCoreAPI.Call<int>("getNumberOfDevicesDiscovered");
        }

        /// <summary>
        /// An index seen before returns the cached wrapper until ClearDiscoveredDevices
        /// empties the cache.
        /// </summary>
        public override FusionCoreDiscoveredDevice GetDiscoveredDevice(int index)
        {
            FusionCoreDiscoveredDeviceAndroid device;
            if (discoveredDevices.TryGetValue(index, out device))
                return device;

            device = new FusionCoreDiscoveredDeviceAndroid(fusionCoreAPI.Call<AndroidJavaObject>("getDiscoveredDevice", index));
            discoveredDevices.Add(index, device);
            return device;
        }

        /// <summary>
        /// Clears the Java list and the wrappers cached in discoveredDevices.
        /// </summary>
        public override void ClearDiscoveredDevices()
        {
            fusionCoreAPI.Call("clearDiscoveredDevices");
            discoveredDevices.Clear();
        }

        public override void Shutdown()
        {
            fusionCoreAPI.Call("shutdown");
        }
    };
}
