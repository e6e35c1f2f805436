/*
 * Declares the P/Invoke entry points of the native BLE library that FusionCoreApiApple and the
 * Apple device wrappers call. Peripherals, services and characteristics are addressed by integer
 * ids, and a characteristic is named by its full triple of peripheral, service and characteristic
 * id. Each collection is walked with a triple of calls: a count, a reset of the iterator, and then
 * "next" once per counted item, which is the order FusionCoreApiApple.Service follows for scanned
 * peripherals. FusionCoreApiApple calls create in Initialise and destroy in Shutdown.
 */
using System;
using System.Runtime.InteropServices;

namespace Framework
{
    // Interface to Fusion Core's iOS/OSX DLL
    public class FusionCoreAppleNativeInterface
    {
        /// <summary>
        /// Every declaration in this class binds to the library of this name, resolved by the
        /// runtime's usual native library lookup.
        /// </summary>
        public const string nativeLibraryName = "fusioncoreble-osx";

        /// <summary>
        /// FusionCoreApiApple.Initialise passes its requestEnableBluetooth flag here and ignores
        /// the int result.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_create(bool requestEnable);

        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_destroy();

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_isBluetoothAvailable();

        /// <summary>
        /// Takes seconds as a float; ScanForDevices converts its millisecond argument before
        /// calling.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_startScan(float scanDurationSeconds);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_isScanning();

        /// <summary>
        /// This count, then the reset, then one next call per peripheral forms the iteration
        /// sequence for scan results.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_getPeripheralsScanned();

        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_resetScannedPeripheralIterator();

        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_getNextScannedPeripheralId();

        /// <summary>
        /// The returned native string is converted to a managed string by default interop
        /// marshalling.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern string zalvatro_fusioncoreble_apple_getPeripheralName(int peripheralId);

        /// <summary>
        /// The native side fills a pointer and a byte length through the two ref parameters; the
        /// bytes stay in native memory, so using them as a byte[] needs a copy, for example with
        /// Marshal.Copy.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_getPeripheralManufacturerData(int peripheralId, ref IntPtr manufacturerData, ref int manufacturerDataLength);

        [DllImport(nativeLibraryName)]
        public static extern float zalvatro_fusioncoreble_apple_getPeripheralNotSeenFor(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern float zalvatro_fusioncoreble_apple_getPeripheralRSSI(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_connectToPeripheral(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_isPeripheralConnected(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_maintainConnection(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_disconnectPeripheral(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_hasPeripheralDiscoveredServices(int peripheralId);

        /// <summary>
        /// Services follow the same count, reset, next pattern, scoped to one peripheral id.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_getPeripheralServices(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_resetPeripheralServicesIterator(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_getNextPeripheralServiceId(int peripheralId);

        [DllImport(nativeLibraryName)]
        public static extern string zalvatro_fusioncoreble_apple_getPeripheralServiceUUID(int peripheralId, int serviceId);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_hasPeripheralDiscoveredCharacteristics(int peripheralId);

        /// <summary>
        /// Characteristic iteration is scoped to a peripheral and service pair, so the iterator is
        /// reset per service.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_getPeripheralCharacteristics(int peripheralId, int serviceId);

        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_resetPeripheralCharacteristicsIterator(int peripheralId, int serviceId);

        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_getNextPeripheralCharacteristicId(int peripheralId, int serviceId);

        [DllImport(nativeLibraryName)]
        public static extern string zalvatro_fusioncoreble_apple_getPeripheralCharacteristicUUID(int peripheralId, int serviceId, int characteristicId);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_isPeripheralCharacteristicWritable(int peripheralId, int serviceId, int characteristicId);

        [DllImport(nativeLibraryName)]
        public static extern bool zalvatro_fusioncoreble_apple_isPeripheralCharacteristicWritableWithoutResponse(int peripheralId, int serviceId, int characteristicId);

        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_subscribeToPeripheralCharacteristic(int peripheralId, int serviceId, int characteristicId);

        /// <summary>
        /// Waiting packets are handled as a queue: this count, then the oldest packet read through
        /// a ref pointer and length, then a separate discard call to move past it.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern int zalvatro_fusioncoreble_apple_getPeripheralWaitingPackets(int peripheralId, int serviceId, int characteristicId);

        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_getOldestPeripheralWaitingPacket(int peripheralId, int serviceId, int characteristicId, ref IntPtr packetData, ref int packetLength);

        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_discardOldestPeripheralWaitingPacket(int peripheralId, int serviceId, int characteristicId);

        /// <summary>
        /// The managed array is marshalled as a pointer for the duration of the call, and
        /// packetLength is passed separately from the array's own length.
        /// </summary>
        [DllImport(nativeLibraryName)]
        public static extern void zalvatro_fusioncoreble_apple_writePacketToPeripheral(int peripheralId, int serviceId, int characteristicId, byte[] packetData, int packetLength);
    }
}
