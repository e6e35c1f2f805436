namespace Framework
{
	public class FusionCoreApiTcp : FusionCoreApi
	{
		private long scanEndTimeMS = 0;

		private bool gotDevice;
		private FusionCoreDiscoveredDevice fakeFusionCore = new FusionCoreDiscoveredDeviceTcp("127.0.0.1", 8080);

		public FusionCoreApiTcp()
		{

		}

		public override bool IsScanningForDevices()
		{
			return scanEndTimeMS > DateTimeExt.UnixTimeMS();
		}

		public override void ScanForDevices(long scanLengthMS)
		{
			scanEndTimeMS = DateTimeExt.UnixTimeMS() + scanLengthMS;
			gotDevice = true;
		}

		public override void CancelScanForDevices()
		{
			// Clears only the timer; the device stays listed.
			scanEndTimeMS = 0;
		}

		public override int GetNumberOfDevicesDiscovered()
		{
			return gotDevice ? 1 : 0;
		}

		public override FusionCoreDiscoveredDevice GetDiscoveredDevice(int index)
		{
			return (gotDevice && index == 0) ? fakeFusionCore : null;
		}

		public override void ClearDiscoveredDevices()
		{
			gotDevice = false;
		}

		public override void Shutdown()
		{

		}
	}
}
