/*
 * Base for device links over some transport: subclasses report state and queue size, send
 * commands, and call the delegate given to the constructor for each received message. It also
 * keeps the packet ids, one counter per channel and command, that subclasses draw from when
 * building outgoing packets.
 */
using System;
using UnityEngine;

namespace Framework
{
    public abstract class FusionCoreConnection
    {
        public enum FusionCoreMessageStatusChange
        {
            FAILED, SENT, ACKED
        }

        public enum FusionCoreConnectionState
        {
            DISCONNECTED, CONNECTING, CONNECTED, DISCONNECTING
        }

        protected static readonly Logger logger = Logging.GetLogger(typeof(FusionCoreConnectionBluetooth));

        public const int HEADER_SIZE = 3;
        public const int MAX_PACKET_SIZE = 128;

        public delegate void OnMessageReceived(int routing, int command, int packetId, byte[] message);
        protected FusionCoreConnection.OnMessageReceived onMessageReceived;

        /// <summary>
        /// Indexed by channel, which must be 0 to 15; each channel's 256 counters, one per command
        /// byte, are allocated on first use.
        /// </summary>
        private byte[][] packetSequences = new byte[16][];

        public FusionCoreConnection(OnMessageReceived _onMessageReceived)
        {
            this.onMessageReceived = _onMessageReceived;
        }

        public abstract FusionCoreConnectionState ConnectionState { get; }
        public abstract int OutgoingQueueSize { get; }
        public abstract bool RequiresNotificationEnabling { get; }

        public abstract void SendMessage(byte dest, byte channel, byte commandCode, byte[] payload, Action<FusionCoreMessageStatusChange> onStatusChange = null);
        public abstract bool Reconnect();
        public abstract void Disconnect();
        public abstract void Service();

        protected byte GetAndIncrementPacketId(byte channel, byte command)
        {
            if (packetSequences[channel] == null)
            {
                packetSequences[channel] = new byte[256];
            }

            // Returns the current id and stores the next, wrapping from 255 to 0.
            return packetSequences[channel][command]++;
        }

        public byte PeekNextPacketId(byte channel, byte command)
        {
            if (packetSequences[channel] == null)
            {
                // A channel not used yet reports 0, the id its first packet will get.
                return 0;
            }
            
            return packetSequences[channel][command];
        }
    }
}
