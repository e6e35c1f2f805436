/*
 * Wraps a discovered-device Java object so the shared device API can read its name, signal,
 * last-seen time and manufacturer data, and open a connection.
 */
using UnityEngine;

namespace Framework
{
    // Interface to Fusion Core's native Android class
    public class FusionCoreDiscoveredDeviceAndroid : FusionCoreDiscoveredDeviceBluetooth
    {
        AndroidJavaObject discoveredDevice;

        public FusionCoreDiscoveredDeviceAndroid(AndroidJavaObject _discoveredDevice)
        {
            discoveredDevice = _discoveredDevice;
        }

        public override FusionCoreConnection Connect(FusionCoreConnection.OnMessageReceived _onMessageReceived)
        {
            // A null result from Java is passed on as a null connection; otherwise the Java
            // connection is wrapped together with the message callback.
            AndroidJavaObject connection = discoveredDevice.Call<AndroidJavaObject>("connect");

            if (connection == null)
                return null;

            return new FusionCoreConnectionAndroid(_onMessageReceived, connection);
        }

        public override int GetRssi()
        {
            return discoveredDevice.Call<int>("getRssi");
        }

        public override long GetLastSeen()
        {
            return discoveredDevice.Call<long>("getLastSeen");
        }

        public override string GetName()
        {
            return discoveredDevice.Call<string>("getName");
        }

        public override byte[] GetManufacturerSpecificData()
        {
            return discoveredDevice.Call<byte[]>("getManufacturerSpecificData");
        }
    };
}
