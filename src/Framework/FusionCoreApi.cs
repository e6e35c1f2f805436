/*
 * Abstract device-discovery API: start, poll or cancel a timed scan, read found devices by index
 * below GetNumberOfDevicesDiscovered, clear them, and shut down.
 */
namespace Framework
{
    public abstract class FusionCoreApi
    {
		public virtual long ScanDuration { get; set; }
		public virtual long ScanInterval { get; set; }

		public abstract bool IsScanningForDevices();
		public abstract void ScanForDevices(long scanLengthMS);
		public abstract void CancelScanForDevices();
		public abstract int GetNumberOfDevicesDiscovered();
		public abstract FusionCoreDiscoveredDevice GetDiscoveredDevice(int index);
		public abstract void ClearDiscoveredDevices();
		public abstract void Shutdown();
	}
}
