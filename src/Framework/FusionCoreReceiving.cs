/*
 * Reassembles incoming BLE chunks into whole packets and passes ack bytes to the send state.
 * ProcessReceivedPacket first consumes leading ack bytes, then treats the next byte as chunk
 * flags. Chunks of the expected packet index are stored until a last chunk arrives with all
 * earlier chunks present; the joined packet is then queued and acked, and the expected index
 * advances. Callers take completed packets oldest first through PacketsWaiting and
 * GetOldestPacket.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{

	public class ConnectionReceiveState {

		private ConnectionSendState sendState;
		
		private int length;
		/// <summary>
		/// Only bits 5-7 are compared, so this holds the expected packet index; its start value of
		/// zero expects packet 0.
		/// </summary>
		private int expectedFlags;
		/// <summary>
		/// Bit i is set once chunk i has been stored.
		/// </summary>
		private int chunkBits;
		private ReceivedChunk[] chunks = new ReceivedChunk[FusionCoreConnectionBluetooth.MAX_BLE_CHUNKS];
		private List<byte[]> receivedPackets = new List<byte[]>();

		public ConnectionReceiveState()
		{
		}

		public void provideConnectionProperties(ConnectionSendState sendState)
		{
			this.sendState = sendState;
		}

		public bool PacketsWaiting()
		{
			return receivedPackets.Count > 0;
		}
		
		public byte[] GetOldestPacket()
		{
			byte[] data = receivedPackets[0];
			// The List indexer throws on an empty list, so callers check PacketsWaiting first.
			receivedPackets.RemoveAt(0);
			return data;
		}

		public void ProcessReceivedPacket(byte[] data)
		{
			int byteIndex = 0;
			int firstByte = 0;
			
			while(byteIndex < data.Length)
			{
				firstByte = (int) (data[byteIndex] & 0xFF);
				byteIndex += 1;
				if ((firstByte & FusionCoreConnectionBluetooth.ACK_FLAG) == FusionCoreConnectionBluetooth.ACK_FLAG)
				{
					int ackedPacketIndex = (firstByte >> 5) & 0x07;
					// An ack for any index other than the next expected one is skipped, which also
					// covers repeated acks.
					if (!sendState.IsPacketWaitingForAck(ackedPacketIndex))
					{
						continue;
					}
					sendState.MarkPacketAsAcked(ackedPacketIndex);
				}
				else
				{
					// byteIndex already points past this flags byte, so the chunk data starts
					// there.
					break;
				}
			}
			
			
			// When every byte was an ack, nothing else is done.
			if (byteIndex < data.Length)
			{
				// At least one non-ack byte
				
				int chunkIndex = firstByte & 0x07;
				
				// A last chunk of any other packet is acked again, so a sender whose ack went
				// missing can move on.
				if (((expectedFlags ^ firstByte) >> 5 & 7) != 0)
				{
					// Not the chunk we were expecting
					if ((firstByte & FusionCoreConnectionBluetooth.LAST_CHUNK_FLAG)  != 0)
					{
						// Attempt to recover from a missed chunk by sending an ack for it
						sendState.QueueAck((byte) firstByte);
					}
				}
				else
				{
					// Get all the chunks wrapped up
					AddChunk(chunkIndex, data, byteIndex);
					// Complete when chunks 0..chunkIndex are all present: a last chunk at index 2
					// needs chunkBits 0b111 = 7.
					if ((firstByte & FusionCoreConnectionBluetooth.LAST_CHUNK_FLAG)  != 0 && GetChunkBits() == (1 << chunkIndex + 1) - 1)
					{
						// Finished joining the packet together
						sendState.QueueAck((byte) firstByte);
						byte[] joinedPacket = GetJoinedPacket();
						receivedPackets.Add(joinedPacket);
						
						// After clearing, adding 32 to the flags moves to the next packet index
						// and wraps: 0xE9 + 0x20 = 0x109, whose bits 5-7 are 0.
						ClearChunkingState();
						
						// Flags: bit 0-2 - chunk, 3 - last chunk, 5-7 - packet id
						expectedFlags = firstByte + (1 << 5);
					}
					else
					{
						// Stays on the same packet, since only its index bits matter for the next
						// comparison.
						expectedFlags = firstByte;
					}
				}
			}
			
			
			
		}

		private void AddChunk(int index, byte[] data, int offset)
		{
			if (chunks[index] != null) {
				// A repeated chunk replaces the earlier one, and its length is subtracted first,
				// so length stays the sum of the stored chunks.
				length -= chunks[index].GetLength();
			}
			// Holds a reference to the received array plus an offset rather than copying the
			// bytes.
			chunks[index] = new ReceivedChunk(data, offset);
			length += data.Length - offset;
			chunkBits |= 1 << index;
		}
		
		private int GetChunkBits()
		{
			return chunkBits;
		}
		
		private byte[] GetJoinedPacket()
		{
			byte[] joinedPacket = new byte[length];
			int pos = 0;
			// Joins in chunk-index order, whatever order the chunks arrived in.
			for (int i = 0; i < chunks.Length; i++) {
				ReceivedChunk chunk = chunks[i];
				if (chunk != null)
				{
					Array.Copy(chunk.data, chunk.startPos, joinedPacket, pos, chunk.GetLength());
					pos += chunk.GetLength();
				}
			}
			
			if (pos != length) {
				Debug.LogError("Got complete message that was not the right size: length=" + length + ", pos=" + pos + " -> " + BitConverter.ToString(joinedPacket));
			}
			
			return joinedPacket;
		}
		
		private void ClearChunkingState()
		{
			for (int i = 0; i < chunks.Length; i++) {
				chunks[i] = null;
			}
			length = 0;
			chunkBits = 0;
		}
		
	}


	/// <summary>
	/// Stores one chunk as the array it arrived in and the offset where its data begins; its length
	/// runs to the end of that array.
	/// </summary>
	internal class ReceivedChunk
	{
		
		public  byte[] data;
		public  int startPos;

		public ReceivedChunk(byte[] data, int startPos)
		{
			this.data = data;
			this.startPos = startPos;
		}

		public int GetLength()
		{
			return data.Length - startPos;
		}
		
	}
}
