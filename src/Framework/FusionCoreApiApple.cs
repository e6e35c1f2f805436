/*
 * Keeps a managed list of the peripherals that the native Apple library has reported while
 * scanning, and exposes them by index to the shared Bluetooth API. Initialise creates the native
 * instance, and ScanForDevices starts a timed native scan. Each Service call polls the native scan
 * results, wraps each new peripheral id once, and then services every wrapper. Until Service runs
 * after a scan, GetNumberOfDevicesDiscovered stays 0 and GetDiscoveredDevice has nothing to
 * return. Shutdown destroys the native instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    // Interface to Fusion Core's iOS/OSX DLL
    public class FusionCoreApiApple : FusionCoreApiBluetooth
    {
        static readonly Logger logger = Logging.GetLogger(typeof(FusionCoreApiApple));

        /// <summary>
        /// Keyed by native peripheral id, so a peripheral that shows up again in later scans does
        /// not get a second wrapper.
        /// </summary>
        Dictionary<int, FusionCoreDiscoveredDeviceApple> discoveredDevices = new Dictionary<int, FusionCoreDiscoveredDeviceApple>();
        /// <summary>
        /// Holds the same wrappers in first-seen order, which gives GetDiscoveredDevice a stable
        /// index that Dictionary enumeration order does not promise.
        /// </summary>
        List<FusionCoreDiscoveredDeviceApple> discoveredDeviceList = new List<FusionCoreDiscoveredDeviceApple>();

        public override bool IsBluetoothLESupported()
        {
            return true;
        }

        public override void Initialise(bool requestEnableBluetooth)
        {
            logger.Log("FusionCoreApiApple: Initialising...");
            FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_create(requestEnableBluetooth);
        }

        public override bool IsBluetoothEnabled()
        {
            return FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_isBluetoothAvailable();
        }

        public override void Service()
        {
            // The count is read first and the iterator is then reset, so the loop starts at the
            // first scanned peripheral and calls next exactly that many times.
            int numPeripheralsScanned = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralsScanned();
            FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_resetScannedPeripheralIterator();

            for (int p = 0; p < numPeripheralsScanned; p++)
            {
                int peripheralId = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getNextScannedPeripheralId();

                // Create new discovered device if not already present
                if (!discoveredDevices.ContainsKey(peripheralId))
                {
                    // The dictionary and the list get the same instance, which keeps
                    // discoveredDevices.Count equal to the list length that GetDiscoveredDevice
                    // indexes.
                    discoveredDevices[peripheralId] = new FusionCoreDiscoveredDeviceApple(peripheralId);
                    discoveredDeviceList.Add(discoveredDevices[peripheralId]);
                }
            }

            // Service discovered devices
            foreach (var d in discoveredDevices.Values)
            {
                // Runs on every Service call for every known wrapper, including devices found in
                // earlier scans.
                d.Service();
            }
        }

        public override bool IsScanningForDevices()
        {
            return FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_isScanning();
        }

        public override void ScanForDevices(long scanLengthMS)
        {
            // Converts milliseconds to float seconds for the native call; for example, 5000
            // becomes 5.0f and 1500 becomes 1.5f.
            FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_startScan(scanLengthMS / 1000.0f);
        }

        public override void CancelScanForDevices()
        {
        }

        public override int GetNumberOfDevicesDiscovered()
        {
            // Counts distinct ids registered by Service rather than asking the native side.
            return discoveredDevices.Count;
        }

        /// <summary>
        /// The index is a position 0..Count-1 in discovery order. An index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override FusionCoreDiscoveredDevice GetDiscoveredDevice(int index)
        {
            return discoveredDeviceList[index];
        }

        public override void ClearDiscoveredDevices()
        {
        }

        public override void Shutdown()
        {
            logger.Log("FusionCoreApiApple: Shutting down.");
            FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_destroy();
        }
    };
}
