/*
 * Sends outgoing messages over BLE as numbered packets split into 20-byte chunks, keeping at most
 * seven unacknowledged packets in an eight-slot ring indexed by packet count modulo 8. SendMessage
 * places a message in the ring at once when it can and otherwise queues it for
 * ProcessMessageQueue. Each placed packet is written chunk by chunk through the connection given
 * to provideConnectionProperties, which must be set before anything is sent. Acks arrive through
 * MarkPacketAsAcked in strict order and free their slots, while RetransmitIfNeeded resends every
 * occupied slot after a timeout. Acks for received packets gathered by QueueAck ride at the front
 * of the next first chunk or go out alone through SendPendingAcks.
 */
using System;
using System.Collections.Generic;

namespace Framework
{
	public class ConnectionSendState {
		
		private FusionCoreConnectionBluetooth fusionCoreConnection;
		
		private class PendingMessage { 
			public byte[] data;
			public Action<FusionCoreConnection.FusionCoreMessageStatusChange> onStatusChanged;
			
			public PendingMessage(byte[] _data, Action<FusionCoreConnection.FusionCoreMessageStatusChange> _onStatusChanged) {
				data = _data;
				onStatusChanged = _onStatusChanged;
			}
		}
		
		/// <summary>
		/// Total packets placed in the ring; its low three bits are both the slot and the packet
		/// index carried on the wire.
		/// </summary>
		private int sentPacketCount = 0;
		/// <summary>
		/// Millisecond time of the last final chunk written, on first send or on retransmission
		/// alike.
		/// </summary>
		private long lastPacketQueuedTime = 0;
		private List<PendingMessage> pendingSentMessages = new List<PendingMessage>();
		
		/// <summary>
		/// Slot i holds the unacked message whose packet count modulo 8 is i; null means the slot
		/// is free.
		/// </summary>
		private PendingMessage[] sentPacketHistory = new PendingMessage[FusionCoreConnectionBluetooth.MAX_BLE_CHUNKS];
		
		/// <summary>
		/// Count of the last acked packet; starting at -1 makes packet 0 the first one expected.
		/// </summary>
		private int ackedPacketCount = -1;
		
		/// <summary>
		/// Ack bytes waiting to go out, each already reduced to packet index bits plus ACK_FLAG.
		/// </summary>
		private List<byte> pendingAcks = new List<byte>();

		public ConnectionSendState()
		{
		}

		public void provideConnectionProperties(FusionCoreConnectionBluetooth fusionCoreConnection)
		{
			this.fusionCoreConnection = fusionCoreConnection;
		}
		
		public int GetOutgoingQueueSize()
		{
			// Counts only messages waiting outside the ring, not those sent but still unacked.
			return pendingSentMessages.Count;
		}

		/// <summary>
		/// Data over 131 bytes is rejected, and the callback hears FAILED before the exception is
		/// thrown.
		/// </summary>
		public void SendMessage(byte[] data, Action<FusionCoreConnection.FusionCoreMessageStatusChange> onStatusChanged)
		{
			PendingMessage message = new PendingMessage(data, onStatusChanged);
			
			if (message.data.Length > 131)
			{
				// Fail message
				if (onStatusChanged != null) onStatusChanged(FusionCoreConnection.FusionCoreMessageStatusChange.FAILED);
				// We have to fail somewhere, so throw an exception
				throw new InvalidProgramException("Bluetooth packet too long: " + message.data.Length);
			}
			else
			{
				// A message goes straight into the ring when a slot is free; only when the ring is
				// full is it appended to the queue.
				if (!TrySendMessage(message))
				{
					pendingSentMessages.Add(message);
				}
			}
		}
		
		public void ProcessMessageQueue()
		{
			// Sends from the head in order and stops at the first refusal, so queued messages keep
			// their order.
			while (pendingSentMessages.Count > 0)
			{
				if (!TrySendMessage(pendingSentMessages[0]))
				{
					break;
				}
				else
				{
					pendingSentMessages.RemoveAt(0);
				}
			}
		}
		
		public void QueueAck(byte flags) {
			// Keeps only bits 5-7 (packet index) and sets bit 4; for example flags 0x6A (packet 3,
			// last chunk, chunk 2) become 0x70. Duplicates are dropped, so one packet is acked
			// once per flush.
			flags = (byte)((flags & (FusionCoreConnectionBluetooth.PACKET_INDEX_MASK << FusionCoreConnectionBluetooth.PACKET_INDEX_SHIFT)) | FusionCoreConnectionBluetooth.ACK_FLAG);
			if(pendingAcks.Contains(flags)) {
				return;
			}
			pendingAcks.Add((byte)flags);
		}
		
		public bool IsPacketWaitingForAck(int packetIndex)
		{
			// Acks must come in order: with ackedPacketCount 4 only index 5 is accepted, and the
			// mask wraps count 7 into index 0.
			return packetIndex == (ackedPacketCount + 1 & 7);
		}
		
		public void MarkPacketAsAcked(int packetIndex)
		{
			if (!IsPacketWaitingForAck(packetIndex))
			{
				throw new Exception("Illegal state: ackedPacketCount = " + ackedPacketCount + ", packetIndex = " + packetIndex);
			}
			
			// The ACKED callback runs before the slot is cleared and the count advanced.
			PendingMessage ackedPacket = sentPacketHistory[packetIndex & 0x07];
			if (ackedPacket != null && ackedPacket.onStatusChanged != null) ackedPacket.onStatusChanged(FusionCoreConnection.FusionCoreMessageStatusChange.ACKED);
			sentPacketHistory[packetIndex & 0x07] = null;
			
			ackedPacketCount += 1;
		}
		
		private bool TrySendMessage(PendingMessage message)
		{
			int packetIndex = sentPacketCount & 0x07;
			// The slot after the new one must be empty: with sentPacketCount 7 the new index is 7
			// and slot 0 must be free, so packet 0 must be acked before packet 7 goes out, which
			// limits the window to seven.
			int oldestStoredIndex = packetIndex + 1 & 0x07;
			if (sentPacketHistory[oldestStoredIndex] != null)
			{
				return false;
			}
			
			sentPacketHistory[packetIndex & 0x07] = message;
			
			// The unmasked count is passed; SendChunks masks it both for the slot lookup and for
			// the flags byte.
			SendChunks(sentPacketCount);
			
			sentPacketCount += 1;
			
			return true;
		}
		
		private void RetransmitMessage(int retransmitIndex)
		{
			SendChunks(retransmitIndex);
		}
		
		private void RetransmitUnackedMessages()
		{
			for (int i = 0; i < sentPacketHistory.Length; ++i)
			{
				// Starts at the last acked count, whose slot is already null, so packets are
				// resent oldest first; with ackedPacketCount -1 the mask turns -1 into slot 7.
				int trueSentIndex = ackedPacketCount + i;
				if (sentPacketHistory[trueSentIndex & 0x07] != null)
				{
					RetransmitMessage(trueSentIndex);
				}
			}
		}
		
		private void SendChunks(int packetIndex)
		{
			PendingMessage message = sentPacketHistory[packetIndex & 0x07];
			if (message != null)
			{
				int dataIndex = 0;
				int chunkIndex = 0;
				
				if (message.data.Length > 131)
				{
					// We have to fail somewhere, so throw an exception
					throw new InvalidProgramException("Bluetooth packet too long: " + message.data.Length);
				}
				
				// Data of length zero writes no chunk and never reports SENT.
				while (dataIndex < message.data.Length)
				{
					
					// Need one byte for the packet flags and any pending acks
					int nAcks;
					// Only the first chunk carries pending acks, at most 20 of them.
					if (chunkIndex == 0) {
						nAcks = pendingAcks.Count;
						if (nAcks > FusionCoreConnectionBluetooth.GATT_DATA_SIZE) nAcks = FusionCoreConnectionBluetooth.GATT_DATA_SIZE;
					} else {
						nAcks = 0;
					}
					
					int nData;
					int chunkLength;
					// With 19 or 20 acks there is no room for a flags byte and a data byte, so
					// this chunk holds acks only and the data starts on the next pass, with
					// chunkIndex still advanced.
					if (nAcks <= FusionCoreConnectionBluetooth.GATT_DATA_SIZE-2)
					{
						// Need one byte for the packet flags, and enough data to fill up the packet
						nData = FusionCoreConnectionBluetooth.GATT_DATA_SIZE - nAcks - 1;
						if (nData > message.data.Length - dataIndex) nData = message.data.Length - dataIndex;
						// Layout is acks, then one flags byte at index nAcks, then data; for
						// example 3 acks leave 16 data bytes in a 20-byte chunk.
						chunkLength = nAcks + nData + 1;
					}
					else
					{
						nData = 0;
						chunkLength = nAcks;
					}
					
					byte[] remainingDataToSend = new byte[chunkLength];
					for(int i = 0; i < nAcks; i++)
					{
						remainingDataToSend[i] = pendingAcks[0];
						pendingAcks.RemoveAt(0);
					}
					
					if (nData > 0)
					{
						Array.Copy(message.data, dataIndex, remainingDataToSend, nAcks + 1, nData);
						dataIndex += nData;
						
						bool isLastChunk = dataIndex == message.data.Length;
						// Packet index goes in bits 5-7 and chunk index in bits 0-2; packet 3,
						// chunk 1 gives 0x61, and 0x69 once LAST_CHUNK_FLAG is added.
						int messageFlags = ((packetIndex & 0x07) << 5) | (chunkIndex & 0x07);
						// A retransmitted packet reaches this branch again, so SENT can be
						// reported more than once, and the retransmit timer restarts from the new
						// queued time.
						if (isLastChunk) {
							messageFlags |= FusionCoreConnectionBluetooth.LAST_CHUNK_FLAG;
							
							lastPacketQueuedTime = DateTimeExt.UnixTimeMS();
							fusionCoreConnection.NotifyEndOfPacketQueued();
							
							if (message.onStatusChanged != null) message.onStatusChanged(FusionCoreConnection.FusionCoreMessageStatusChange.SENT);
						}
						remainingDataToSend[nAcks] = (byte) messageFlags;
					}
	
					fusionCoreConnection.AddBytesSent(remainingDataToSend.Length);
					fusionCoreConnection.SendToNextCharacteristic(remainingDataToSend);
					
					chunkIndex++;
				}
			}
		}
		
		public void RetransmitIfNeeded()
		{
			long lastPacketTime = fusionCoreConnection.GetLastPacketSentTime();
			// With the default 30 ms interval the timeout is 300 ms after the last packet time.
			long retransmitTimeoutMS = 10 * fusionCoreConnection.GetConnectionIntervalMS();
			long now = DateTimeExt.UnixTimeMS();
			// Resends only when nothing was queued after the last send time and the timeout has
			// passed.
			if (lastPacketTime >= lastPacketQueuedTime && now > lastPacketTime + retransmitTimeoutMS)
			{
				RetransmitUnackedMessages();
			}
		}
		
		public long GetLastPacketQueuedTime()
		{
			return lastPacketQueuedTime;
		}
		
		public void SendPendingAcks()
		{
			int nAcks = pendingAcks.Count;
			if (nAcks > 0)
			{
				// At most 20 acks go out per call; any beyond that wait for the next call.
				if (nAcks > FusionCoreConnectionBluetooth.GATT_DATA_SIZE) nAcks = FusionCoreConnectionBluetooth.GATT_DATA_SIZE;
				byte[] remainingDataToSend = new byte[nAcks];
				
				for(int i = 0; i < nAcks; i++)
				{
					remainingDataToSend[i] = pendingAcks[0];
					pendingAcks.RemoveAt(0);
				}
	
				fusionCoreConnection.AddBytesSent(remainingDataToSend.Length);
				fusionCoreConnection.SendToNextCharacteristic(remainingDataToSend);
			}
		}
		
		public void FailAllMessages()
		{
			// Fail/cancel any queued messages
			List<PendingMessage> pendingMessages = new List<PendingMessage>(pendingSentMessages);
			// The list is cleared before callbacks run, so a callback that sends again does not
			// alter the copy being iterated.
			pendingSentMessages.Clear();
			
			foreach (PendingMessage msg in pendingMessages) {
				if (msg.onStatusChanged != null) msg.onStatusChanged(FusionCoreConnection.FusionCoreMessageStatusChange.FAILED);
			}

			// Cancel unacked messages that were sent
			for (int i = 0; i < sentPacketHistory.Length; ++i)
			{
				// Sent but unacked messages also get FAILED; their slots are left as they are.
				if (sentPacketHistory[i] != null && sentPacketHistory[i].onStatusChanged != null)
					sentPacketHistory[i].onStatusChanged(FusionCoreConnection.FusionCoreMessageStatusChange.FAILED);
			}

		}
	}
}
