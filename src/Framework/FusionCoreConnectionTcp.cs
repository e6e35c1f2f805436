/*
 * Carries the device protocol over a TCP socket. The constructor and Reconnect start the Connect
 * coroutine, which posts the first receive once connected; ReceiveDataCallback copies each
 * received chunk into incomingMsgQueue under a lock, and Service drains that queue through
 * ReadByte, a three-state parser that finds the magic word, reads four routing bytes, then reads
 * the padded payload and checksum and passes each frame whose checksum matches to
 * onMessageReceived. Nothing is delivered unless Service is called repeatedly. SendMessage builds
 * the same frame format and sends it asynchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;

using UnityEngine;

namespace Framework
{
	public class FusionCoreConnectionTcp : FusionCoreConnection
	{
		public enum TcpConnectionState
		{
			Disconnected,
			Connecting,
			Connected,
			Disconnecting
		}

		private TcpConnectionState connectionState;

		private TcpClient tcpClient;

		/// <summary>
		/// Expected first four bytes of every frame, assembled little-endian; SendMessage writes
		/// them as EF BE 89 44.
		/// </summary>
		private const uint MAGIC = 0x4489BEEF;
		private const int HEADER_LENGTH = 8;
		/// <summary>
		/// Both directions fold each 32-bit word into the checksum as checksum *
		/// CHECKSUM_MULTIPLIER + word, wrapping modulo 2^32.
		/// </summary>
		private const uint CHECKSUM_MULTIPLIER = 747796405;

		private readonly string host;
		private readonly int port;

		#region Message parsing support
		/// <summary>
		/// One receive buffer for every BeginReceive; the next receive is posted only after the
		/// chunk has been copied out of it.
		/// </summary>
		byte[] dataBuffer = new byte[255];

		Queue<byte[]> incomingMsgQueue = new Queue<byte[]>();

		/// <summary>
		/// The four routing bytes read as one word; it seeds the receive checksum.
		/// </summary>
		private UInt32 rxHeader;
		private byte rxRouting;
		private byte rxCommand;
		private byte rxLength;
		private byte rxPacketId;


		private enum MessageParseState
		{
			ReadingHeader,
			ReadingRoutingData,
			ReadingMessage
		};

		private MessageParseState parseState = MessageParseState.ReadingHeader;
		/// <summary>
		/// Bytes held in messageBuffer for the current parse state; reset to 0 on each change of
		/// state.
		/// </summary>
		private int messageBufferPtr = 0;
		byte[] messageBuffer = new byte[255];
		#endregion

		public FusionCoreConnectionTcp(OnMessageReceived _onMessageReceived, string _host, int _port) : base(_onMessageReceived)
		{
			host = _host;
			port = _port;

			Async.Instance.StartCoroutine(Connect(host, port));
		}

		public override FusionCoreConnectionState ConnectionState
		{
			get
			{
				switch (connectionState)
				{
					case TcpConnectionState.Connected:
						return FusionCoreConnectionState.CONNECTED;
					case TcpConnectionState.Connecting:
						return FusionCoreConnectionState.CONNECTING;
					case TcpConnectionState.Disconnected:
						return FusionCoreConnectionState.DISCONNECTED;
					case TcpConnectionState.Disconnecting:
						return FusionCoreConnectionState.DISCONNECTING;
					default:
						throw new Exception("Unexpected state: " + connectionState);
				}
			}
		}

		public override int OutgoingQueueSize
		{
			get
			{
				// Sends go straight to the socket, so nothing waits in a queue here.
				return 0;
			}
		}

		public override bool RequiresNotificationEnabling
		{
			get
			{
				return false;
			}
		}

		public override void SendMessage(byte dest, byte channel, byte commandCode, byte[] payload, Action<FusionCoreMessageStatusChange> onStatusChanged)
		{
			int packetLength = HEADER_LENGTH + payload.Length;
			// Pads header plus payload up to a multiple of 4; e.g. a 5-byte payload gives 13,
			// rounded to 16, and a 20-byte buffer once the checksum is added.
			if ((packetLength & 3) != 0) packetLength += (4 - (packetLength & 3));

			byte[] packetBuffer = new byte[packetLength + 4];

			packetBuffer[0] = 0xEF;
			packetBuffer[1] = 0xBE;
			packetBuffer[2] = 0x89;
			packetBuffer[3] = 0x44;

			byte streamFlags = 3;
			// Routing byte: 3 in bits 0–1, dest in bits 2–3 and channel in bits 4–7, so dest must
			// be below 4 and channel below 16.
			packetBuffer[4] = (byte)(streamFlags | (dest << 2) | (channel << 4));
			packetBuffer[5] = commandCode;
			packetBuffer[6] = (byte)(payload.Length - 1); //Packet length will always be 1 less than the length of packetBufferSize
			// The id is drawn before the connection check, so a send that fails still advances the
			// counter.
			packetBuffer[7] = GetAndIncrementPacketId(channel, commandCode);

			Array.Copy(payload, 0, packetBuffer, HEADER_LENGTH, payload.Length);

			for (int i = (HEADER_LENGTH + payload.Length); i < packetLength; i++)
			{
				packetBuffer[i] = 0xFF;
			}

			UInt32 checksum = 0;

			// Covers every word from the routing byte through the padding, starting at offset 4 so
			// the magic is left out; with a 5-byte payload that is offsets 4, 8 and 12.
			for (int i = 4; i < packetLength; i += 4)
			{
				UInt32 value = FusionCoreMessageUtil.ReadUInt(packetBuffer, i);
				checksum = ((checksum * CHECKSUM_MULTIPLIER) + value) & 0xFFFFFFFF;
			}

			packetBuffer[packetLength + 0] = (byte)checksum;
			packetBuffer[packetLength + 1] = (byte)(checksum >> 8);
			packetBuffer[packetLength + 2] = (byte)(checksum >> 16);
			packetBuffer[packetLength + 3] = (byte)(checksum >> 24);

			if (connectionState != TcpConnectionState.Connected)
			{
				if (onStatusChanged != null) { onStatusChanged(FusionCoreMessageStatusChange.FAILED); }
				return;
			}

			tcpClient.Client.BeginSend(packetBuffer, 0, packetBuffer.Length, 0, new AsyncCallback(SendMessageCallback), tcpClient.Client);

			// Both statuses are reported as soon as BeginSend is posted, not when
			// SendMessageCallback completes.
			if (onStatusChanged != null)
			{
				onStatusChanged(FusionCoreMessageStatusChange.SENT);
				onStatusChanged(FusionCoreMessageStatusChange.ACKED);
			}
		}

		private void SendMessageCallback(IAsyncResult result)
		{
			Socket client = (Socket)result.AsyncState;

			try
			{
				client.EndSend(result);
			}
			catch (SocketException e)
			{
				Debug.LogException(e);
			}
		}

		public override bool Reconnect()
		{
			Async.Instance.StartCoroutine(Connect(host, port));
			// Always true; whether the connection came up shows later in ConnectionState.
			return true;
		}

		public override void Disconnect()
		{
			connectionState = TcpConnectionState.Disconnected;
			tcpClient.Close();
		}

		public override void Service()
		{
			if (connectionState == TcpConnectionState.Connected)
			{
				while (true)
				{
					byte[] rxData = null;

					// ReadByte, and with it onMessageReceived, runs while this lock is held, so
					// ReceiveDataCallback waits to enqueue until each chunk is parsed.
					lock (incomingMsgQueue)
					{
						if (incomingMsgQueue.Count != 0)
						{
							rxData = incomingMsgQueue.Dequeue();

							foreach (byte b in rxData)
							{
								ReadByte(b);
							}
						}
					}

					if (rxData == null)
					{
						break;
					}
				}
			}
		}

        private void ReadByte(byte dataByte)
        {
            messageBuffer[messageBufferPtr++] = dataByte;

            switch (parseState)
            {
                case MessageParseState.ReadingHeader:
                    if (messageBufferPtr == 4)
                    {
                        int header = (messageBuffer[0]) | (messageBuffer[1] << 8) | (messageBuffer[2] << 16) | (messageBuffer[3] << 24);

                        if (header != MAGIC)
                        {
                            // No match: drop the oldest byte and keep the other three, so the
                            // magic is found at any byte offset in the stream.
                            Array.Copy(messageBuffer, 1, messageBuffer, 0, messageBuffer.Length - 1);
                            messageBufferPtr = 3;
                        }
                        else
                        {
                            parseState = MessageParseState.ReadingRoutingData;
                            messageBufferPtr = 0;
                        }
                    }
                    break;

                case MessageParseState.ReadingRoutingData:
                    if (messageBufferPtr == 4)
                    {
                        rxHeader = FusionCoreMessageUtil.ReadUInt(messageBuffer, 0);
                        rxRouting = messageBuffer[0];
                        rxCommand = messageBuffer[1];
                        // Undoes the minus-one encoding of the length byte.
                        rxLength = (byte)(messageBuffer[2] + 1);
                        rxPacketId = messageBuffer[3];

                        parseState = MessageParseState.ReadingMessage;
                        messageBufferPtr = 0;

                        // Rejecting lengths above 128 caps the rest of a frame at ((128 + 7) / 4)
                        // * 4 = 132 bytes, inside the 255-byte messageBuffer; parsing then goes
                        // back to the header search.
                        if (rxLength > FusionCoreConnection.MAX_PACKET_SIZE)
                        {
                            Debug.LogError("TCPFusionCoreBridge Error: Message > MTU " + rxLength);

                            parseState = MessageParseState.ReadingHeader;
                            messageBufferPtr = 0;
                        }
                    }
                    break;

                case MessageParseState.ReadingMessage:
                    // Payload rounded up to a multiple of 4, plus the 4 checksum bytes; e.g.
                    // rxLength 5 waits for 12 bytes and rxLength 4 for 8.
                    if (messageBufferPtr == (((rxLength + 7) / 4) * 4))
                    {
                        try
                        {

                            uint rxChecksum = FusionCoreMessageUtil.ReadUInt(messageBuffer, messageBufferPtr - 4);
                            // Starting from the routing word matches SendMessage, whose checksum
                            // equals that word after its first step from zero.
                            uint ourChecksum = rxHeader;

                            for (int idx = 0; idx < messageBufferPtr - 4; idx += 4)
                            {
                                UInt32 value = FusionCoreMessageUtil.ReadUInt(messageBuffer, idx);
                                ourChecksum = (ourChecksum * CHECKSUM_MULTIPLIER + value) & 0xFFFFFFFF;
                            }

                            if (rxChecksum == ourChecksum)
                            {

                                // The delivered array keeps the 0xFF padding, so a 5-byte payload
                                // arrives as 8 bytes.
                                byte[] newMessage = new byte[messageBufferPtr - 4];

                                Array.Copy(messageBuffer, 0, newMessage, 0, newMessage.Length);

                                onMessageReceived(rxRouting, rxCommand, rxPacketId, newMessage);
                            }
                        }
                        finally
                        {
                            // Runs whether the checksum matched, failed, or the handler threw, so
                            // a bad frame is dropped and the next header search begins.
                            parseState = MessageParseState.ReadingHeader;
                            messageBufferPtr = 0;
                        }
                    }
                    break;
            }
        }

		/// <summary>
		/// Coroutine that polls the async connect once per frame. It moves to Connected and starts
		/// receiving only when the socket is actually connected, and to Disconnected otherwise.
		/// </summary>
		private IEnumerator Connect(string host, int port)
		{
			// Each attempt makes a fresh TcpClient and replaces the field, so callbacks of an
			// earlier socket can tell that they are stale.
			tcpClient = new TcpClient();

			//Keep the connection alive
			tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
			connectionState = TcpConnectionState.Connecting;

			IAsyncResult result;

			try
			{
				Debug.Log("Connecting to " + host + ":" + port);

				// ConnectCallback only ends the connect and logs a SocketException; the outcome is
				// read from tcpClient.Connected below.
				result = tcpClient.BeginConnect(host, port, new AsyncCallback(ConnectCallback), tcpClient);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				connectionState = TcpConnectionState.Disconnected;
				yield break;
			}

			while (!result.IsCompleted)
			{
				yield return null;
			}

			if (tcpClient.Connected)
			{
				Debug.Log("Connected to " + tcpClient.Client.RemoteEndPoint);
				connectionState = TcpConnectionState.Connected;
				// This first receive starts the ReceiveDataCallback chain, which posts the next
				// receive after each non-empty read.
				tcpClient.Client.BeginReceive(dataBuffer, 0, dataBuffer.Length, 0, new AsyncCallback(ReceiveDataCallback), tcpClient.Client);
			}
			else
			{
				connectionState = TcpConnectionState.Disconnected;
			}
		}

		private void ConnectCallback(IAsyncResult result)
		{
			TcpClient client = (TcpClient)result.AsyncState;

			try
			{
				client.EndConnect(result);
			}
			catch (SocketException e)
			{
				Debug.LogException(e);
			}
		}

		private void ReceiveDataCallback(IAsyncResult result)
		{
			Socket client = (Socket)result.AsyncState;

			// A zero-length read means the peer closed; a failed one, that the peer reset the socket or
			// this side closed it. No further receive is posted after either.
			int dataLen = 0;
			try
			{
				dataLen = client.EndReceive(result);
			}
			catch (Exception)
			{
			}

			if (dataLen != 0)
			{
				lock (incomingMsgQueue)
				{
					byte[] data = new byte[dataLen];
					Array.Copy(dataBuffer, 0, data, 0, dataLen);
					incomingMsgQueue.Enqueue(data);
				}

				client.BeginReceive(dataBuffer, 0, dataBuffer.Length, 0, new AsyncCallback(ReceiveDataCallback), client);
			}
			else if (client == tcpClient.Client)
			{
				// A socket that Reconnect has since replaced leaves the new connection's state alone.
				connectionState = TcpConnectionState.Disconnected;
			}
		}
	}
}
