namespace Framework
{
	public abstract class FusionCoreApiBluetooth : FusionCoreApi
	{
		
		public static readonly string BLUETOOTH_PREF_ENABLE_KEY = "com.zalvatro.ble.enable";
		
		protected FusionCoreApiBluetooth()
		{
		}
		
		/// <summary>
		/// Assumes the base UUID lacks its leading hex digits. "0" plus the id fills them in, so it
		/// only works for ids 0-9.
		/// </summary>
		public abstract bool IsBluetoothLESupported(); //can call this before Initialise
		public abstract void Initialise(bool requestEnableBluetooth);
		public abstract bool IsBluetoothEnabled(); // call this after Initialise and before Service
		public abstract void Service();

	}
}
