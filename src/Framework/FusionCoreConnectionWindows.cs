using System.Collections.Generic;
using System;
using UnityEngine;
using System.Runtime.InteropServices;


namespace Framework {
	public class FusionCoreConnectionWindows : FusionCoreConnectionBluetooth
	{
		private const int TIMEOUT_SECONDS = 5;
		private const int RECONNECTED_DELAY_SECONDS = 1;
		
		enum FusionCoreConnectionStateWindows
		{
			DISCONNECTING,
			DISCONNECTED,
			CONNECTING,
			AWAITING_DISCOVERY,
			CONNECTED,
		}

		private int peripheralId = -1;
		private Dictionary<string, int> characteristicIdMap;
		private int serviceId = -1;

		private int nextSentCharacteristic = 2;
		private int timeoutCount = 0;
		private long lastConnectionAttempt = 0;
		private FusionCoreConnectionStateWindows connectionState = FusionCoreConnectionStateWindows.DISCONNECTED;
		private bool shouldReconnect = true;
		private bool servicesDiscovered = false;
		private bool characteristicsDiscovered = false;
		private long dontDisconnectUntil = 0;

		public FusionCoreConnectionWindows(int peripheralId, FusionCoreConnection.OnMessageReceived onMessageReceived) : base(onMessageReceived)
		{
			this.peripheralId = peripheralId;
			connect();
		}

		private bool isDisconnectedState(FusionCoreConnectionStateWindows state) {
			return state == FusionCoreConnectionStateWindows.DISCONNECTING || state == FusionCoreConnectionStateWindows.DISCONNECTED;
		}
		private bool isConnectingState(FusionCoreConnectionStateWindows state) {
			return state == FusionCoreConnectionStateWindows.CONNECTING || state == FusionCoreConnectionStateWindows.AWAITING_DISCOVERY;
		}
		public override FusionCoreConnection.FusionCoreConnectionState ConnectionState {
			get {
				if (isConnectingState(connectionState))
					return FusionCoreConnection.FusionCoreConnectionState.CONNECTING;
				if (connectionState == FusionCoreConnectionStateWindows.CONNECTED)
					return FusionCoreConnection.FusionCoreConnectionState.CONNECTED;
				if (connectionState == FusionCoreConnectionStateWindows.DISCONNECTING)
					return FusionCoreConnection.FusionCoreConnectionState.DISCONNECTING;
				if (connectionState == FusionCoreConnectionStateWindows.DISCONNECTED)
					return FusionCoreConnection.FusionCoreConnectionState.DISCONNECTED;
				throw new System.InvalidProgramException("Unexpected FusionCoreConnectionStateWindows in GetConnectionState");
			}
		}
		public override void Service()
		{
			base.Service();
			
			long timeNow = DateTimeExt.UnixTimeMS();

			if (!isDisconnectedState(connectionState))
			{
				if (connectionState == FusionCoreConnectionStateWindows.CONNECTED)
				{
					float timeSincePeripheralSeen = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralNotSeenFor(peripheralId);
					if (timeSincePeripheralSeen > TIMEOUT_SECONDS)
					{
						timeoutCount++;
						disconnect(timeoutCount < 3);
						Debug.Log("FCCW: Timed out peripheral Id " + peripheralId + ". Reconnecting: " + (timeoutCount<3));
					}
				} else if (isConnectingState(connectionState)) {
					if (lastConnectionAttempt < timeNow - (TIMEOUT_SECONDS * 1000))
					{
						timeoutCount++;
						disconnect(timeoutCount < 3);
						Debug.Log("FCCW: Timed out connection attempt to peripheral Id " + peripheralId + ". Reconnecting: " + (timeoutCount<3));
					}
				} else {
					throw new System.InvalidProgramException("Invalid FusionCoreConnectionStateWindows in timeout check");
				}
			}

			if (connectionState == FusionCoreConnectionStateWindows.DISCONNECTING)
			{
				if (!FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_isPeripheralConnected(peripheralId) && dontDisconnectUntil < timeNow) {
					ResetConnectionState();
					if (shouldReconnect) {
						Debug.Log("FCCW: Peripheral Id " + peripheralId + " is now disconnected, reconnecting...");
						connect();
					} else {
						Debug.Log("FCCW: Peripheral Id " + peripheralId + " is now disconnected");
						connectionState = FusionCoreConnectionStateWindows.DISCONNECTED;
					}
				}
			} 

			if (connectionState == FusionCoreConnectionStateWindows.CONNECTING)
			{
				if (FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_isPeripheralConnected(peripheralId)) {
					Debug.Log("FCCW: Peripheral Id " + peripheralId + " is now entering discovery...");
					connectionState = FusionCoreConnectionStateWindows.AWAITING_DISCOVERY;
				}
			}

			if (connectionState == FusionCoreConnectionStateWindows.AWAITING_DISCOVERY)
			{
				if (!servicesDiscovered && FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_hasPeripheralDiscoveredServices(peripheralId)) {
					string interestingServiceUUID = FusionCoreConnectionBluetooth.getServiceUUID();

					int serviceCount = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralServices(peripheralId);
					FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_resetPeripheralServicesIterator(peripheralId);
					for (int b = 0; b < serviceCount; ++b) {
						int svcId = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getNextPeripheralServiceId(peripheralId);
						IntPtr serviceUUIDPtr = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralServiceUUID(peripheralId, svcId);
						string serviceUUID = Marshal.PtrToStringAnsi(serviceUUIDPtr);

						if (serviceUUID == interestingServiceUUID) {
							serviceId = svcId;
							servicesDiscovered = true;
							Debug.Log("FCCW: Peripheral Id " + peripheralId + " has discovered services...");
						}
					}
				}

				if (servicesDiscovered && !characteristicsDiscovered && FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_hasPeripheralDiscoveredCharacteristics(peripheralId)) {
					characteristicIdMap = new Dictionary<string, int>();
					int serviceCount = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralServices(peripheralId);
					FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_resetPeripheralServicesIterator(peripheralId);
					for (int b = 0; b < serviceCount; ++b) {
						int servicePtr = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getNextPeripheralServiceId(peripheralId);
						int characteristicCount = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralCharacteristics(peripheralId, servicePtr);
						FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_resetPeripheralCharacteristicsIterator(peripheralId, servicePtr);
						for (int c = 0; c < characteristicCount; ++c) {
							int charPtr = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getNextPeripheralCharacteristicId(peripheralId, servicePtr);
							IntPtr characteristicUUIDPtr = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralCharacteristicUUID(peripheralId, servicePtr, charPtr);
							string characteristicUUID = Marshal.PtrToStringAnsi(characteristicUUIDPtr);
							characteristicIdMap[characteristicUUID] = charPtr;
						}
					}

					bool allDiscovered = true;
					for (int iChar = 2; iChar <= 2; ++iChar) {
						int characteristicId;
						if (characteristicIdMap.TryGetValue(getCharacteristicUUID(iChar), out characteristicId)) {
							if (!FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_isPeripheralCharacteristicWritableWithoutResponse(peripheralId, serviceId, characteristicId))
							{
								throw new System.InvalidProgramException("FCCW: Characteristic wasn't writable without response :-");
							}
							FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_subscribeToPeripheralCharacteristic(peripheralId, serviceId, characteristicId);
						} else {
							allDiscovered = false;
						}
					}
					if (allDiscovered) {
						characteristicsDiscovered = true;
					}
				}

				if (characteristicsDiscovered && serviceId != -1) {
					nextSentCharacteristic = 2;
					SetupConnectionState();
					connectionState = FusionCoreConnectionStateWindows.CONNECTED;
					timeoutCount = 0;

					Debug.Log("FCCW: Peripheral Id " + peripheralId + " is now connected");
				}
			}

			if (connectionState == FusionCoreConnectionStateWindows.CONNECTED)
			{
				if (!FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_isPeripheralConnected(peripheralId)) {
					Debug.Log("FCCW: Peripheral Id " + peripheralId + " has lost connection, reconnecting...");
					connect();
				}
			}
		}

		private void disconnect(bool reconnect)
		{
			shouldReconnect = reconnect;
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_disconnectPeripheral(peripheralId);
			connectionState = FusionCoreConnectionStateWindows.DISCONNECTING;
			dontDisconnectUntil = DateTimeExt.UnixTimeMS() + ((uint)RECONNECTED_DELAY_SECONDS * 1000);
		}

		private void connect()
		{
			connectionState = FusionCoreConnectionStateWindows.CONNECTING;
			servicesDiscovered = false;
			serviceId = -1;
			characteristicsDiscovered = false;
			lastConnectionAttempt = DateTimeExt.UnixTimeMS();
			
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_connectToPeripheral(peripheralId);
		}

		public override void RequestRssiUpdate() 
		{
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_maintainConnection(peripheralId);
		}

		public override int GetLastRssi()
		{
#if UNITY_STANDALONE_WIN
			return (int)FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralRSSI(peripheralId);
#else
			return 0;
#endif
		}
		
		public override long GetLastPacketSentTime()
		{
#if UNITY_STANDALONE_WIN
			return FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getLastPacketSentTime(peripheralId);
#else
			return 0;
#endif
		}
		public override void NotifyEndOfPacketQueued() {
#if UNITY_STANDALONE_WIN
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_notifyEndOfPacket(peripheralId);
#endif
		}
		public override void SendToNextCharacteristic(byte[] data) {
			string characteristic = getCharacteristicUUID(nextSentCharacteristic);
			nextSentCharacteristic++;
			if (nextSentCharacteristic > 2) {
				nextSentCharacteristic = 2;
			}
#if UNITY_STANDALONE_WIN
			FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_writePacketToPeripheral(peripheralId, serviceId, characteristicIdMap[characteristic], data, data.Length);
#endif
		}
		public override int GetGattOperationQueueSize() {
			return 0;
		}

		public override void ReadIncomingPackets(ConnectionReceiveState receiveState) {
			for (int iChar = 2; iChar <= 2; ++iChar) {
				int numCharacteristic = FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getPeripheralWaitingPackets(peripheralId, serviceId, characteristicIdMap[getCharacteristicUUID(iChar)]);

				while (numCharacteristic > 0) {
					int characteristicId = characteristicIdMap[getCharacteristicUUID(iChar)];
					System.IntPtr characteristicPeripheralReadData = System.IntPtr.Zero;
					int characteristicPeripheralReadDataSize = 0;


#if UNITY_STANDALONE_WIN
					FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_getOldestPeripheralWaitingPacket(peripheralId, serviceId, characteristicId, ref characteristicPeripheralReadData, ref characteristicPeripheralReadDataSize);
#endif

					byte[] data = new byte[characteristicPeripheralReadDataSize];
					if (characteristicPeripheralReadData != System.IntPtr.Zero) {
						System.Runtime.InteropServices.Marshal.Copy(characteristicPeripheralReadData, data, 0, characteristicPeripheralReadDataSize);
					}

					receiveState.ProcessReceivedPacket(data);
#if UNITY_STANDALONE_WIN
					FusionCoreWindowsNativeInterface.zalvatro_fusioncoreble_windows_discardOldestPeripheralWaitingPacket(peripheralId, serviceId, characteristicId);
#endif
					numCharacteristic--;
				}
			}
		}

		public override bool Reconnect()
		{
			disconnect(true);
			return true;
		}

		public override void Disconnect()
		{
			disconnect(false);
		}
	}
}
