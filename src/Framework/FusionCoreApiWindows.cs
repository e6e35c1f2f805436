/*
 * Drives Windows Bluetooth LE discovery through a native interface. Support checks, start-up,
 * scanning and shut-down go straight to native calls. Service polls the native list of scanned
 * peripherals and wraps each new id in a device object. Devices are kept in a dictionary keyed by
 * peripheral id and in a list of ids in first-seen order, and the count and index lookups read
 * those two collections. New peripherals appear only as Service is called repeatedly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Framework {
	public class FusionCoreApiWindows : FusionCoreApiBluetooth {
		Dictionary<int, FusionCoreDiscoveredDeviceWindows> discoveredDevices = new Dictionary<int, FusionCoreDiscoveredDeviceWindows>();
		List<int> discoveredIds = new List<int>();

		public FusionCoreApiWindows() 
		{
			
		}

		public override bool IsBluetoothLESupported() {
			try
			{
				// Any exception thrown by the native call is logged and reported as no support
				// rather than passed on.
				return FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_isBluetoothSupported();
			} 
			catch (Exception e) {
				UnityEngine.Debug.LogError("Bluetooth support is not available on this OS. A fully updated version of Windows 10 is required.\n" + e);
				return false;
			}

		}

		public override void Initialise(bool requestEnableBluetooth)  
		{
			UnityEngine.Debug.Log("FusionCoreApiWindows: Initialising...");
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_create(requestEnableBluetooth);
		}

		public override bool IsBluetoothEnabled() 
		{
			return FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_isBluetoothAvailable();
		}
	
		public override void Service() {
			int found = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralsScanned();
			// The iterator is reset after the count is read, so the loop below reads exactly that
			// many ids from the start of the native list.
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_resetScannedPeripheralIterator();

			for (int i = 0; i < found; ++i) {
				int peripheralId = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getNextScannedPeripheralId();

				// Ids already seen are skipped, so the dictionary and the ordered id list stay the
				// same size and each peripheral gets one device object.
				if (!discoveredDevices.ContainsKey(peripheralId)) {
					discoveredDevices[peripheralId] = new FusionCoreDiscoveredDeviceWindows(peripheralId);
					discoveredIds.Add(peripheralId);
				}
			}

			foreach (var device in discoveredDevices.Values) {
				device.Service();
			}
		}

		public override bool IsScanningForDevices() 
		{
			return FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_isScanning();
		}

		public override void ScanForDevices(long scanLengthMS) 
		{
			// Milliseconds become seconds for the native call: 2500 ms is passed as 2.5.
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_startScan(scanLengthMS / 1000.0f);
		}

		public override void CancelScanForDevices() 
		{

		}

		public override int GetNumberOfDevicesDiscovered() 
		{
			return discoveredDevices.Count;
		}

		public override FusionCoreDiscoveredDevice GetDiscoveredDevice(int index) {
			// The index is a position in discovery order, mapped to its peripheral id.
			return discoveredDevices[discoveredIds[index]];
		}

		public override void ClearDiscoveredDevices() 
		{

		}


		public override void Shutdown()
		{
			UnityEngine.Debug.Log("FusionCoreApiWindows: Shutting down.");
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_destroy();
		}
	}
}
