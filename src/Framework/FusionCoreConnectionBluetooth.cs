/*
 * Common base for BLE connections. It frames outgoing messages with a three-byte header, and each
 * Service call, while connected, runs the receive and send states in a fixed order before handing
 * completed packets to the message callback. Subclasses supply the transport through the abstract
 * methods, calling SetupConnectionState when a link is ready and ResetConnectionState when it is
 * lost. Bytes sent and received are also counted in one-second buckets to give throughput
 * averages.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
	public abstract class FusionCoreConnectionBluetooth : FusionCoreConnection {
		
		
		private ConnectionReceiveState receiveState;
		protected ConnectionSendState sendState;
		
		/// <summary>
		/// Defaults to 30 ms; ConnectionSendState uses ten times this as its retransmit timeout.
		/// </summary>
		private int connectionIntervalMS;
		
		private long lastRssiUpdate = 0;
		/// <summary>
		/// Start of the current one-second bucket; it is zero until the first Service call.
		/// </summary>
		private long currentProfileSecondStart = 0;
		
		protected const string SERVICE_AND_CHARACTERISTIC_BASE_UUID = "448944-FECA-EFBE-ADDE-B915F0B915F0";
		
		// All connection classes are assumed to use this service, with the characteristics starting
		// at CHARACTERISTIC_START and ending at CHARACTERISTIC_END (inclusive)
		public const int SERVICE_ID = 0x01;
		// Technically we only need one characteristic, since writes are chunked and retransmitted
		// in our own system.
		public const int CHARACTERISTIC_START = 0x02;
		public const int CHARACTERISTIC_END = 0x02;
		
		/// <summary>
		/// Bytes per chunk write, counting any ack and flags bytes.
		/// </summary>
		public const int GATT_DATA_SIZE = 20;
		/// <summary>
		/// Both the size of the send ring and the number of chunk slots per packet, matching the
		/// three-bit index fields.
		/// </summary>
		public const int MAX_BLE_CHUNKS = 8;
		
		/// <summary>
		/// Chunk flags byte: bits 0-2 chunk index, bit 3 last chunk, bit 4 ack, bits 5-7 packet
		/// index.
		/// </summary>
		public const int LAST_CHUNK_FLAG = (1 << 3);
		public const int ACK_FLAG = (1 << 4);
		
		public const int PACKET_INDEX_SHIFT = 5;
		public const int PACKET_INDEX_MASK = 0x07;
		
		public const int MAX_RECONNECT_ATTEMPTS = 3;
		
		private const long RSSI_REQUEST_INTERVAL = 2 * 1000; // 2 seconds
		
		public abstract void RequestRssiUpdate();
		public abstract int GetLastRssi();
		public abstract void ReadIncomingPackets(ConnectionReceiveState receiveState);
		public abstract long GetLastPacketSentTime();
		public abstract void NotifyEndOfPacketQueued();
		public abstract void SendToNextCharacteristic(byte[] data);
		public abstract int GetGattOperationQueueSize();

		/// <summary>
		/// Index 0 is the current second and older seconds follow, with at most six entries.
		/// </summary>
		private List<int> sendBPS = new List<int>();
		private List<int> receiveBPS = new List<int>();
		
		public FusionCoreConnectionBluetooth(OnMessageReceived _onMessageReceived) : base(_onMessageReceived)
		{
			connectionIntervalMS = 30;
		}
		
		public override int OutgoingQueueSize {
			get {
				if (sendState == null) return 0;
				return sendState.GetOutgoingQueueSize();
			}
		}
		
		public override bool RequiresNotificationEnabling {
			get {
				return true;
			}
		}
		
		public override void SendMessage(byte dest, byte channel, byte commandCode, byte[] payload, Action<FusionCoreMessageStatusChange> onStatusChanged) {
			// The packet id is taken before the state check, so a failed send still uses one up.
			byte packetId = GetAndIncrementPacketId(channel, commandCode);
			if(ConnectionState != FusionCoreConnectionState.CONNECTED) {
				if(onStatusChanged != null) {onStatusChanged(FusionCoreMessageStatusChange.FAILED);}
				return;
			}
			int totalPacketSize = HEADER_SIZE + payload.Length;

			
			byte[] generatedPacket = new byte[totalPacketSize];
			
			byte firstAndThreeByte = 0x2;
			// For example dest 1 and channel 3 give 0x02 | 0x04 | 0x30 = 0x36; the byte cast drops
			// any bits above 7.
			firstAndThreeByte |=  (byte) ((dest << 2) | (channel << 4));
			
			generatedPacket[0] = firstAndThreeByte;
			generatedPacket[1] = commandCode; 
			generatedPacket[2] = packetId;
			Array.Copy(payload, 0, generatedPacket, HEADER_SIZE, payload.Length);
			SendMessage(generatedPacket, onStatusChanged);
		}
		
		public override void Service() {
			long now = DateTimeExt.UnixTimeMS();
			// The very first call creates bucket 0, which AddBytesSent writes into.
			if (currentProfileSecondStart == 0)
			{
				currentProfileSecondStart = now;
				sendBPS.Add(0);
				receiveBPS.Add(0);
			}
			else if (currentProfileSecondStart < now - 1000)
			{
				// After more than a second, a new zero bucket is pushed to the front and any
				// seventh entry is dropped.
				currentProfileSecondStart = now;
				sendBPS.Insert(0, 0);
				receiveBPS.Insert(0, 0);
			        
				if (sendBPS.Count > 6)
				{
					sendBPS.RemoveAt(6);
					receiveBPS.RemoveAt(6);
			        	
				}
			}
			
			// Reading comes first so incoming acks are handled and new acks are queued, letting
			// the send step carry them on its first chunk; any acks still left are flushed alone
			// afterwards.
			if (ConnectionState == FusionCoreConnectionState.CONNECTED)
			{
				
				if (lastRssiUpdate < now - RSSI_REQUEST_INTERVAL)
				{
					RequestRssiUpdate();
					lastRssiUpdate = now;
				}
				
				
				// Step 1) Read incoming messages, send acks
				ReadIncomingPackets(receiveState );
				
				// Step 2) Send queued packets
				sendState.ProcessMessageQueue();
				
				
				//Resending
				sendState.RetransmitIfNeeded();
				sendState.SendPendingAcks();
				
				while (HasData())
				{
				    byte[] data = Receive();
				    // Received counts cover whole reassembled packets, while sent counts cover raw
				    // chunks including ack bytes.
				    receiveBPS[0] += data.Length;
				    // Packets shorter than the header are counted but not delivered.
				    if (data.Length < HEADER_SIZE)
				    {
				        continue;
				    }
				    byte[] message = new byte[data.Length - HEADER_SIZE];
				    Array.Copy(data, HEADER_SIZE, message, 0, message.Length);
				    onMessageReceived(data[0 /*NMP_POS_DEST*/], data[1/*NMP_POS_CHANNEL*/], data[2/*NMP_POS_CMD*/], message);
				}
			}
		}
		
		public void SendMessage(byte[] message, Action<FusionCoreMessageStatusChange> onStatusChanged)
		{
			sendState.SendMessage(message, onStatusChanged);
		}
		
		public bool HasData()
		{
			return receiveState.PacketsWaiting();
		}
		
		public byte[] Receive()
		{
			return receiveState.GetOldestPacket();
		}

		public void ResetConnectionState()
		{
			// Pending callbacks get FAILED before both states are dropped.
			if (sendState != null) {
				sendState.FailAllMessages();
				sendState = null;
			}
			receiveState = null;
		}
		
		public void SetupConnectionState()
		{
			receiveState = new ConnectionReceiveState();
			sendState = new ConnectionSendState();
			// The receive state reports acks to the send state, which writes through this
			// connection.
			receiveState.provideConnectionProperties(sendState);
			sendState.provideConnectionProperties(this);
		}
		
		public void AddBytesSent(int byteCount) {
			sendBPS[0] += byteCount;
		}
		
		public int GetSentBPSAverage() {
			return GetBPSAverage(sendBPS);
		}
		
		public int GetReceivedBPSAverage() {
			return GetBPSAverage(receiveBPS);
		}
		
		private int GetBPSAverage(List<int> samples) {
			int total = 0;
			int numSamples = 0;
			// Skips bucket 0 because the current second is incomplete; for example [120, 400, 600,
			// 500] gives 1500 / 3 = 500, and a single bucket gives 0.
			for (int i = 1; i < samples.Count; i++)
			{
				total += samples[i];
				numSamples++;
			}
			if (numSamples > 0) {
				return total / (numSamples);
			} else {
				return 0;
			}
		}
		
		public int GetConnectionIntervalMS() {
			return connectionIntervalMS;
		}
		
		public void SetConnectionIntervalMS(int _connectionIntervalMS) {
			connectionIntervalMS = _connectionIntervalMS;
		}
		
		public static string getServiceUUID() {
			// Prefixes "0" and the decimal number, so service 1 gives "01" before the base string,
			// and characteristic 2 gives "02".
			return "0" + SERVICE_ID + SERVICE_AND_CHARACTERISTIC_BASE_UUID;
		}
		
		public static string getCharacteristicUUID(int index) {
			return "0" + index + SERVICE_AND_CHARACTERISTIC_BASE_UUID;
		}
	}
}
