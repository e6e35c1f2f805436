/*
 * Drives one native iOS peripheral, known by an integer id, through a state machine polled from
 * Service. Connect asks the native bridge to connect, and later calls move CONNECTING to
 * AWAITING_DISCOVERY once the peripheral reports connected. They then move to CONNECTED once the
 * service with the shared base UUID and every required characteristic have been found, checked and
 * subscribed. Timeouts while connected or connecting lead to DISCONNECTING, and once the native
 * side reports the link gone the send and receive state is reset and the connection either starts
 * over or rests in DISCONNECTED. While connected, the base class pumps data through
 * SendToNextCharacteristic and ReadIncomingPackets, both of which use the characteristic map built
 * during discovery.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Framework
{
	public class FusionCoreConnectionApple : FusionCoreConnectionBluetooth {

		/// <summary>
		/// AWAITING_DISCOVERY covers the time between a native connection and finished discovery.
		/// </summary>
		private enum FusionCoreConnectionStateApple {
			DISCONNECTING,
			DISCONNECTED,
			CONNECTING,
			AWAITING_DISCOVERY,
			CONNECTED
		};
		
		private int peripheralId = -1;
		private int serviceId = -1;
		
		/// <summary>
		/// Applies both to a connected peripheral not seen for this many seconds and to a
		/// connection attempt, discovery included.
		/// </summary>
		private const int TIMEOUT_SECONDS = 5;
		
		/// <summary>
		/// Maps characteristic UUID to native characteristic id; it is rebuilt during discovery and
		/// read on every write and read.
		/// </summary>
		private Dictionary<string, int> characteristicIdMap;
		
		/// <summary>
		/// Round-robin position over CHARACTERISTIC_START..CHARACTERISTIC_END; with both set to 2
		/// it always points at characteristic 2.
		/// </summary>
		private int nextSentCharacteristic = 2;
		
		private FusionCoreConnectionStateApple connectionState = FusionCoreConnectionStateApple.DISCONNECTED;
		/// <summary>
		/// Counts consecutive timeouts and is cleared only when a connection completes.
		/// </summary>
		private int timeoutCount;
		/// <summary>
		/// Set by Connect, so one five-second budget spans both CONNECTING and AWAITING_DISCOVERY.
		/// </summary>
		private long lastConnectionAttempt;
		/// <summary>
		/// Read when DISCONNECTING finishes, to choose between Connect and DISCONNECTED.
		/// </summary>
		private bool shouldReconnect = true;
		private bool servicesDiscovered = false;
		private bool characteristicsDiscovered = false;
		
		public FusionCoreConnectionApple(int peripheralId, OnMessageReceived onMessageReceived) : base(onMessageReceived) {
			this.peripheralId = peripheralId;
			// Connecting starts as soon as the object is built, so callers see CONNECTING right
			// away.
			Connect();
		}
		
		private bool isDisconnectedState(FusionCoreConnectionStateApple state) {
			return state == FusionCoreConnectionStateApple.DISCONNECTING || state == FusionCoreConnectionStateApple.DISCONNECTED;
		}
		
		private bool isConnectingState(FusionCoreConnectionStateApple state) {
			return state == FusionCoreConnectionStateApple.CONNECTING || state == FusionCoreConnectionStateApple.AWAITING_DISCOVERY;
		}
		
		/// <summary>
		/// Maps the five internal states onto the four public ones, reporting AWAITING_DISCOVERY as
		/// CONNECTING.
		/// </summary>
		public override FusionCoreConnectionState ConnectionState {
			get {
				if (isConnectingState(connectionState))
				{
					return FusionCoreConnectionState.CONNECTING;
				}
				else if (connectionState == FusionCoreConnectionStateApple.CONNECTED)
				{
					return FusionCoreConnectionState.CONNECTED;
				}
				else if (connectionState == FusionCoreConnectionStateApple.DISCONNECTING)
				{
					return FusionCoreConnectionState.DISCONNECTING;
				}
				else if (connectionState == FusionCoreConnectionStateApple.DISCONNECTED)
				{
					return FusionCoreConnectionState.DISCONNECTED;
				}
				else
				{
					throw new System.InvalidProgramException("Unexpected FusionCoreConnectionStateApple in GetConnectionState");
				}
			}
		
		}
		
		public override void Service() {
			// Base Service runs first, so traffic is pumped using the state left by the previous
			// call, before this call's transitions.
			base.Service();
			// Check for timeouts:
			long now = DateTimeExt.UnixTimeMS();
			
			if (!isDisconnectedState(connectionState))
			{
				if (connectionState == FusionCoreConnectionStateApple.CONNECTED)
				{
					float lastSeenS = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralNotSeenFor(peripheralId);
					if (lastSeenS > (float)TIMEOUT_SECONDS)
					{
						timeoutCount = timeoutCount+1;
						
						// The third timeout in a row stops reconnecting. Only a completed
						// connection zeroes timeoutCount, so reconnects that time out add up.
						Disconnect(timeoutCount < 3);
						FusionCoreConnection.logger.Log("FCCA: Timed out peripheral Id " + peripheralId + ". Reconnecting: " + (timeoutCount < 3));
					}
				}
				else if (isConnectingState(connectionState))
				{
					// For example, an attempt started at t=1000 ms times out on the first call
					// after t=6000 ms.
					if (lastConnectionAttempt < now - (TIMEOUT_SECONDS * 1000))
					{
						timeoutCount = timeoutCount+1;

						Disconnect(timeoutCount < 3);
						FusionCoreConnection.logger.Log("FCCA: Timed out connection attempt to peripheral Id " + peripheralId + ". Reconnecting: " + (timeoutCount < 3));
					}
				}
				else throw new System.InvalidProgramException("Invalid FusionCoreConnectionStateApple in timeout check");
			}
			
			// Waits for the native side to confirm the peripheral is gone, and a timeout set just
			// above can finish here in the same call. ResetConnectionState fails queued and
			// unacked messages before any new attempt.
			if (connectionState == FusionCoreConnectionStateApple.DISCONNECTING && !FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_isPeripheralConnected(peripheralId))
			{
				ResetConnectionState();
				
				if (shouldReconnect)
				{
					FusionCoreConnection.logger.Log("FCCA: Peripheral Id " + peripheralId + " is now disconnected, reconnecting...");
					Connect();
				}
				else
				{
					FusionCoreConnection.logger.Log("FCCA: Peripheral Id " + peripheralId + " is now disconnected");
					connectionState = FusionCoreConnectionStateApple.DISCONNECTED;
				}
				
			} 
			
			// Checked after the disconnect branch, so a fresh Connect made there can also enter
			// discovery in this call if the native side is already connected.
			if (connectionState == FusionCoreConnectionStateApple.CONNECTING && FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_isPeripheralConnected(peripheralId))
			{
				FusionCoreConnection.logger.Log("FCCA: Peripheral Id " + peripheralId + " is now entering discovery...");
				connectionState = FusionCoreConnectionStateApple.AWAITING_DISCOVERY;
			}


			if (connectionState == FusionCoreConnectionStateApple.AWAITING_DISCOVERY)
			{
				// If the services aren't discovered yet, see if they are now
				if (servicesDiscovered == false && FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_hasPeripheralDiscoveredServices(peripheralId))
				{
					string serviceUUID = getServiceUUID();
					
					// Each walk takes the count and then resets the native iterator before
					// stepping through ids.
					int numServices = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralServices(peripheralId);
					FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_resetPeripheralServicesIterator(peripheralId);
					
					for (int i = 0; i < numServices; i++)
					{
						int curServiceId = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getNextPeripheralServiceId(peripheralId);
						string curServiceUUID = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralServiceUUID(peripheralId, curServiceId);				
						// Uses an exact string comparison, so UUID case must match what the native
						// side returns.
						if (curServiceUUID == serviceUUID)
						{
							serviceId = curServiceId;
							servicesDiscovered = true;
						}
					}
				}
				
				// If the characteristics haven't been discovered yet, see if they have been now
				if (servicesDiscovered && characteristicsDiscovered == false && FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_hasPeripheralDiscoveredCharacteristics(peripheralId))
				{
					// BUILD UP CHARACTERISTIC ID MAP
					
					characteristicIdMap = new Dictionary<string, int>();
					
					// The map covers the characteristics of every service; a UUID seen twice keeps
					// the id found last.
					int numServices = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralServices(peripheralId);
					FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_resetPeripheralServicesIterator(peripheralId);
					
					for (int i = 0; i < numServices; i++)
					{
						int curServiceId = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getNextPeripheralServiceId(peripheralId);
						int numChars = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralCharacteristics(peripheralId, curServiceId);
						FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_resetPeripheralCharacteristicsIterator(peripheralId, curServiceId);

						for (int x = 0; x < numChars; x++) 
						{
							int curCharId = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getNextPeripheralCharacteristicId(peripheralId, curServiceId);
							string curCharUUID = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralCharacteristicUUID(peripheralId, curServiceId, curCharId);
							characteristicIdMap[curCharUUID] = curCharId;
						}
					}
					

					bool foundAllChars = true;

					// Every required characteristic must be writable without response, or an
					// exception is thrown. If any is missing the flag stays false, and the next
					// call rebuilds the map and subscribes the found ones again.
					for (int charIndex = CHARACTERISTIC_START; charIndex <= CHARACTERISTIC_END; charIndex++)
					{
						int characteristicId;
						if (characteristicIdMap.TryGetValue(getCharacteristicUUID(charIndex), out characteristicId))
						{
							if (!FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_isPeripheralCharacteristicWritableWithoutResponse(peripheralId, serviceId, characteristicId)) 
							{
								throw new InvalidProgramException("FCCA: Characteristic wasn't writable without response :-");
							}
							FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_subscribeToPeripheralCharacteristic(peripheralId, serviceId, characteristicId);
						}
						else
						{
							foundAllChars = false;
						}
					}
					
					if (foundAllChars) {
						characteristicsDiscovered = true;
					}
				}
				
				// If everything has been discovered, consider the connection to be established!
				if (characteristicsDiscovered == true && serviceId != -1)
				{
					// The send and receive state is created only here, so the base Service pumps
					// data only from this point on.
					nextSentCharacteristic = CHARACTERISTIC_START;
					SetupConnectionState();
					connectionState = FusionCoreConnectionStateApple.CONNECTED;
					timeoutCount = 0;
					FusionCoreConnection.logger.Log("FCCA: Peripheral Id " + peripheralId + " is now connected");
					
				}
				

			}
			
			
			// A link dropped while connected goes straight to Connect without passing through
			// DISCONNECTING.
			if (connectionState == FusionCoreConnectionStateApple.CONNECTED && !FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_isPeripheralConnected(peripheralId))
			{
				FusionCoreConnection.logger.Log("FCCA: Peripheral Id " + peripheralId + " has lost connection, reconnecting...");
				Connect();
			}
		}
		
		/// <summary>
		/// Only issues the native disconnect; the reset happens in Service once the native side
		/// confirms it.
		/// </summary>
		private void Disconnect(bool reconnect)
		{
			shouldReconnect = reconnect;
			
			FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_disconnectPeripheral(peripheralId);
			connectionState = FusionCoreConnectionStateApple.DISCONNECTING;
			FusionCoreConnection.logger.Log("FCCA: Peripheral Id " + peripheralId + " is disconnecting...");
		}
		
		/// <summary>
		/// Clears discovery results so they are found again for the new link, but leaves
		/// timeoutCount, so repeated failing attempts add up.
		/// </summary>
		private void Connect() {
			connectionState = FusionCoreConnectionStateApple.CONNECTING;
			FusionCoreConnection.logger.Log("FCCA: Peripheral Id " + peripheralId + " is connecting...");
			
			servicesDiscovered = false;
			serviceId = -1;

			characteristicsDiscovered = false;
			lastConnectionAttempt = DateTimeExt.UnixTimeMS();
			FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_connectToPeripheral(peripheralId);
		}
		
		public override void RequestRssiUpdate()
		{
			FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_maintainConnection(peripheralId);
		
		}
		
		public override int GetLastRssi() {
			return (int) FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralRSSI(peripheralId);
		}
		
		public override long GetLastPacketSentTime() {
			// Returns the send state's own queued time, so in RetransmitIfNeeded the two times are
			// equal and only the timeout decides.
			return sendState.GetLastPacketQueuedTime();
		}
		
		public override void NotifyEndOfPacketQueued() {
			// iOS doesn't need to do anything
		}
		
		public override void SendToNextCharacteristic(byte[] data) {
			// Needs the characteristic map from discovery; the base class writes only while
			// CONNECTED.
			string characteristicUUID = getCharacteristicUUID(nextSentCharacteristic);
			nextSentCharacteristic += 1; 
			if (nextSentCharacteristic > CHARACTERISTIC_END)
			{
				nextSentCharacteristic = CHARACTERISTIC_START;
			}
			FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_writePacketToPeripheral(peripheralId, serviceId, characteristicIdMap[characteristicUUID], data, data.Length);
		}
		
		
		public override int GetGattOperationQueueSize()
		{
			// We don't need iOS to manage any back-off here
			return 0;
		}
		
		public override void ReadIncomingPackets(ConnectionReceiveState receiveState)
		{
			for (int charIndex = CHARACTERISTIC_START; charIndex <= CHARACTERISTIC_END; charIndex++)
			{
				// The waiting count is read once per characteristic, so packets arriving during
				// the loop wait for the next call.
				int numWaitingPackets = FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getPeripheralWaitingPackets(peripheralId, serviceId, characteristicIdMap[getCharacteristicUUID(charIndex)]);
				while(numWaitingPackets > 0)
				{ 
					int charId = characteristicIdMap[getCharacteristicUUID(charIndex)];
					IntPtr dataBytesPtr = IntPtr.Zero;
					int length = 0;
					// Pointer and length come back through ref arguments; a zero pointer leaves a
					// zero-filled array of the given length.
					FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_getOldestPeripheralWaitingPacket(peripheralId, serviceId, charId, ref dataBytesPtr, ref length);
					
					byte[] unmanagedData = new byte[length];
					if (dataBytesPtr != IntPtr.Zero) {
          				Marshal.Copy(dataBytesPtr, unmanagedData, 0, length);
					}
					
					// The bytes are already in a managed array and processed before the discard
					// call removes that packet on the native side.
					receiveState.ProcessReceivedPacket(unmanagedData);
					
					FusionCoreAppleNativeInterface.zalvatro_fusioncoreble_apple_discardOldestPeripheralWaitingPacket(peripheralId, serviceId, charId);
					
					numWaitingPackets--;
				}
				
			}
			
		}
		
		public override bool Reconnect()
		{
			// Reconnect is requested for when the native side reports the link gone; true is
			// always returned.
			Disconnect(true);
			return true;
		}
		
		public override void Disconnect()
		{
			// Ends in DISCONNECTED with no further attempts.
			Disconnect(false);
		}

		
	}
	
}
