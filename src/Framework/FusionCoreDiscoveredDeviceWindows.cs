/*
 * Windows-backed discovered device: each query reads the native Bluetooth layer by peripheral id
 * and copies names and manufacturer bytes into managed memory. Connect hands the same id to a new
 * Windows connection.
 */
using System;
using System.Runtime.InteropServices;

namespace Framework {
	public class FusionCoreDiscoveredDeviceWindows : FusionCoreDiscoveredDeviceBluetooth
	{
		int peripheralId = 0;

		public FusionCoreDiscoveredDeviceWindows(int peripheralId)
		{
			this.peripheralId = peripheralId;
		}

		public void Service() 
		{

		}

		public override int GetRssi() 
		{
			return (int)FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralRSSI(peripheralId);
		}

		public override byte[] GetManufacturerSpecificData() 
		{
			IntPtr bytesPtr = IntPtr.Zero;
			int bytesLength = 0;
			// The native call fills in a pointer and a length. A zero pointer leaves the array as
			// zeros of the reported length.
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralManufacturerData(peripheralId, ref bytesPtr, ref bytesLength);
			byte [] bytes = new byte[bytesLength];
			if (bytesPtr != IntPtr.Zero) {
				Marshal.Copy(bytesPtr, bytes, 0, bytesLength);
			}
			return bytes;
		}

		public override FusionCoreConnection Connect(FusionCoreConnection.OnMessageReceived onMessageReceived)
		{
			return new FusionCoreConnectionWindows(peripheralId, onMessageReceived);
		}
		
		public override long GetLastSeen() 
		{
			float seenSecondsAgo = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralNotSeenFor(peripheralId);
			// Turns seconds since last seen into absolute Unix milliseconds: 2.5 s ago at 10,000
			// ms gives 7,500.
			return DateTimeExt.UnixTimeMS() - (int)(seenSecondsAgo*1000);
		}
		public override string GetName()
		{
			IntPtr serviceNamePtr = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralName(peripheralId);
			return Marshal.PtrToStringAnsi(serviceNamePtr);
		}
	}
}
