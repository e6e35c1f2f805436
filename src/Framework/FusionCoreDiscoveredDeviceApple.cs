/*
 * Wraps a peripheral id found by the native iOS scanner and reads its RSSI, name, manufacturer
 * data and last-seen time from the native bridge. Connect creates a FusionCoreConnectionApple for
 * it, which begins connecting as soon as it is built.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Framework
{
	public class FusionCoreDiscoveredDeviceApple : FusionCoreDiscoveredDeviceBluetooth {
		
		private int peripheralId;
		
		public FusionCoreDiscoveredDeviceApple(int peripheralId) {
			this.peripheralId = peripheralId;
		}
		
		public void Service() {
			
		}
		
		public override int GetRssi() {
			return (int) FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralRSSI(peripheralId);
		}
		
		public override byte[] GetManufacturerSpecificData()
		{
			IntPtr dataBytesPtr = IntPtr.Zero;
			int length = 0;
			
			FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralManufacturerData(peripheralId, ref dataBytesPtr, ref length);
			
			// A zero pointer yields a zero-filled array of the reported length, which is empty
			// when the length is zero.
			byte[] unmanagedData = new byte[length];
			if (dataBytesPtr != IntPtr.Zero) {
      			Marshal.Copy(dataBytesPtr, unmanagedData, 0, length);
			}
			return unmanagedData; 
		}
		
		public override FusionCoreConnection Connect(FusionCoreConnection.OnMessageReceived onMessageReceived)
		{
			return new FusionCoreConnectionApple(peripheralId, onMessageReceived);
		} 
		
		public override long GetLastSeen() {
			float lastSeenS = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralNotSeenFor(peripheralId);
			long now = DateTimeExt.UnixTimeMS();
			// Turns seconds since last seen into an absolute millisecond time: 2.5 s unseen gives
			// now minus 2500.
			return now - (int)(lastSeenS * 1000f);
		}
		
		public override string GetName() {
			return FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralName(peripheralId);
		}
		
	}
}
