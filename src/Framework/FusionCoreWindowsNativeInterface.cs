/*
 * Declares the entry points of a native Windows Bluetooth Low Energy library through P/Invoke. In
 * these signatures, peripherals, services and characteristics are Int32 handles that come from
 * get-next calls and are passed back into later calls, while strings and packet data come back as
 * native pointers. No CallingConvention or MarshalAs is given, so the platform defaults apply: the
 * library file is looked up with a .dll extension, and each bool crosses the boundary as a 4-byte
 * Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace Framework
{
	public class FusionCoreWindowsNativeInterface
	{
		public const string nativeLibraryName = "FusionCoreBLE-Windows";

		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_create(bool requestEnable);
		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_destroy();

		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_isBluetoothSupported();
		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_isBluetoothAvailable();

		/// <summary>
		/// Takes seconds as a float, while FusionCoreApi.ScanForDevices takes milliseconds as a
		/// long, so a caller bridging the two divides by 1000.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_startScan(float scanDurationSeconds);
		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_isScanning();
		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_getPeripheralsScanned();
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_resetScannedPeripheralIterator();
		/// <summary>
		/// The returned Int32 is the same kind of handle that the calls below take as peripheralId.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_getNextScannedPeripheralId();
		/// <summary>
		/// Returns a native pointer, not a string; the caller has to convert it to a managed string
		/// itself.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern IntPtr zalvatro_fusioncoreble_windows_getPeripheralName(int peripheralId);
		/// <summary>
		/// Both arguments are ref, so the library writes back a pointer to native bytes and their
		/// count; copying those bytes into a managed array is left to the caller.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_getPeripheralManufacturerData(Int32 peripheralId, ref IntPtr manufacturerData, ref Int32 manufacturerDataLength);
		[DllImport(nativeLibraryName)] public static extern float zalvatro_fusioncoreble_windows_getPeripheralNotSeenFor(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern float zalvatro_fusioncoreble_windows_getPeripheralRSSI(Int32 peripheralId);

		/// <summary>
		/// Returns void, so whether the connection came up has to be read from
		/// isPeripheralConnected.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_connectToPeripheral(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_isPeripheralConnected(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_maintainConnection(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_disconnectPeripheral(Int32 peripheralId);

		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_hasPeripheralDiscoveredServices(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_getPeripheralServices(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_resetPeripheralServicesIterator(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_getNextPeripheralServiceId(Int32 peripheralId);
		/// <summary>
		/// UUIDs also come back as native pointers for the caller to convert.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern IntPtr zalvatro_fusioncoreble_windows_getPeripheralServiceUUID(Int32 peripheralId, Int32 serviceId);

		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_hasPeripheralDiscoveredCharacteristics(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_getPeripheralCharacteristics(Int32 peripheralId, Int32 serviceId);
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_resetPeripheralCharacteristicsIterator(Int32 peripheralId, Int32 serviceId);
		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_getNextPeripheralCharacteristicId(Int32 peripheralId, Int32 serviceId);
		[DllImport(nativeLibraryName)] public static extern IntPtr zalvatro_fusioncoreble_windows_getPeripheralCharacteristicUUID(Int32 peripheralId, Int32 serviceId, Int32 characteristicId);
		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_isPeripheralCharacteristicWritable(Int32 peripheralId, Int32 serviceId, Int32 characteristicId);
		[DllImport(nativeLibraryName)] public static extern bool zalvatro_fusioncoreble_windows_isPeripheralCharacteristicWritableWithoutResponse(Int32 peripheralId, Int32 serviceId, Int32 characteristicId);
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_subscribeToPeripheralCharacteristic(Int32 peripheralId, Int32 serviceId, Int32 characteristicId);

		[DllImport(nativeLibraryName)] public static extern Int32 zalvatro_fusioncoreble_windows_getPeripheralWaitingPackets(Int32 peripheralId, Int32 serviceId, Int32 characteristicId);
		/// <summary>
		/// Same pointer-and-length pattern as the manufacturer data, addressed by peripheral,
		/// service and characteristic handles.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_getOldestPeripheralWaitingPacket(Int32 peripheralId, Int32 serviceId, Int32 characteristicId, ref IntPtr packetData, ref Int32 packetLength);
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_discardOldestPeripheralWaitingPacket(Int32 peripheralId, Int32 serviceId, Int32 characteristicId);

		/// <summary>
		/// The managed array is passed as a pointer to its first byte for the length of the call,
		/// so packetLength must not exceed packetData.Length.
		/// </summary>
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_writePacketToPeripheral(Int32 peripheralId, Int32 serviceId, Int32 characteristicId, byte[] packetData, Int32 packetLength);
		[DllImport(nativeLibraryName)] public static extern void zalvatro_fusioncoreble_windows_notifyEndOfPacket(Int32 peripheralId);
		[DllImport(nativeLibraryName)] public static extern Int64 zalvatro_fusioncoreble_windows_getLastPacketSentTime(Int32 peripheralId);
	}
}
