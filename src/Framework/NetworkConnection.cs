/*
 * Represents one open transport connection: the listener says whether this side is server or
 * client and performs disconnects, the sender transmits bytes, and counters track traffic.
 * Incoming messages, RPCs and RPC replies go straight to the linked NetworkEntity, so
 * LinkGameObject must run before any Handle call. Outgoing RPC frames are built in a pooled writer
 * as a type byte, a sequence id from this connection's counter, the RPC name hash and the
 * serialised parameters, and replies echo the sequence id back.
 */
using System;

namespace Framework
{
    public class NetworkConnection
    {
        private const byte RpcMessageType = 20;
        private const byte RpcReplyMessageType = 21;

        public NetworkEntity networkEntity;
        /// <summary>
        /// Starts at 0 and advances only through NextMsgSequenceId, so ids count per connection:
        /// the first RPC sent gets 0, the next gets 1.
        /// </summary>
        private int msgSequenceIdGenerator;

        public NetworkConnection(NetworkEventListener _netListener, NetworkMessageSender _netSender, int _connectionId, string _ipAddress, int _port)
        {
            NetListener = _netListener;
            NetSender = _netSender;
            ConnectionId = _connectionId;
            IpAddress = _ipAddress;
            Port = _port;
            IsConnected = true;
        }

        private NetworkEventListener NetListener { get; set; }
        private NetworkMessageSender NetSender { get; set; }

        public int ConnectionId { get; private set; }
        public string IpAddress { get; private set; }
        public int Port { get; private set; }

        /// <summary>
        /// Each read hands out the current value and advances the counter, so reading it without
        /// sending skips an id.
        /// </summary>
        public int NextMsgSequenceId
        {
            get { return msgSequenceIdGenerator++; }
        }

        public int TotalMessagesReceived { get; private set; }
        public int TotalBytesReceived { get; private set; }
        public int TotalMessagesSent { get; private set; }
        public int TotalBytesSent { get; private set; }
        public int MaxMessageSizeSent { get; private set; }
        public int MaxMessageSizeReceived { get; private set; }

        public bool IsServer
        {
            get { return NetListener.IsServer; }
        }

        public bool IsClient
        {
            get { return NetListener.IsClient; }
        }

        public bool IsConnected { get; set; }

        /// <summary>
        /// Casting both sides to object forces a reference comparison and bypasses any == overload
        /// on the listener type.
        /// </summary>
        public bool OnListener(NetworkEventListener listener)
        {
            return (object) listener == (object) NetListener;
        }

        public void Disconnect()
        {
            NetListener.Disconnect(this);
        }

        public void HandleMessage(NetworkMessage message)
        {
            networkEntity.RouteMessage(message);
        }

        /// <summary>
        /// The reader must sit just past the type byte, because the sequence id comes next in the
        /// frame SendNetworkRPC writes; the entity then reads the name hash.
        /// </summary>
        public void HandleRPC(NetworkReader reader)
        {
            int msgSeqId = reader.ReadInt32();
            networkEntity.RouteRPC(msgSeqId, reader);
        }

        public void HandleRPCReply(NetworkReader reader)
        {
            networkEntity.RouteRPCReply(reader);
        }

        /// <summary>
        /// NetworkEntity.SendRequest stores its reply callback under the value returned here.
        /// </summary>
        public int SendNetworkMessage(MessageBody msgBody)
        {
            return NetSender.SendNetworkMessage(this, msgBody);
        }

        public int SendNetworkRPC(NetworkEntity sendingEntity, string rpcName, params object[] parameters)
        {
            using (PooledNetworkWriter writer = PooledNetworkWriter.Get())
            {
                int msgSequenceId = NextMsgSequenceId;
                writer.Write(RpcMessageType);
                writer.Write(msgSequenceId);
                // The receiver finds the method by matching this hash against
                // NetworkRPC.MethodHash, so both sides must hash the name the same way.
                writer.Write(rpcName.GetHashCode());

                // Serialise parameters
                foreach (object param in parameters)
                {
                    NetworkInternal.SerialiseObject(param, writer);
                }

                // Send writer contents
                NetSender.SendNetworkMessage(this, writer.AsArray(), writer.Position);
                // This id is the key NetworkEntity uses to match the reply in RouteRPCReply.
                return msgSequenceId;
            }
        }

        public void SendNetworkRPCReply(int msgSeqId, object returnVal, Type returnType)
        {
            using (PooledNetworkWriter writer = PooledNetworkWriter.Get())
            {
                writer.Write(RpcReplyMessageType);
                writer.Write(msgSeqId);

                NetworkInternal.SerialiseObject(returnVal, writer, returnType, NetworkTypeNameHandling.Auto);

                // Send writer contents
                NetSender.SendNetworkMessage(this, writer.AsArray(), writer.Position);
            }
        }

        /// <summary>
        /// Links both ways: the entity gets this connection's traffic and sends through it via its
        /// Connection property.
        /// </summary>
        public void LinkGameObject(NetworkEntity networkEntityToLink)
        {
            networkEntity = networkEntityToLink;
            networkEntity.Connection = this;
        }

        /// <summary>
        /// Example: sends of 100 and 300 bytes leave TotalMessagesSent at 2, TotalBytesSent at 400
        /// and MaxMessageSizeSent at 300.
        /// </summary>
        public void RecordMessageSent(int msgLength)
        {
            TotalMessagesSent++;
            TotalBytesSent += msgLength;

            if (msgLength > MaxMessageSizeSent)
            {
                MaxMessageSizeSent = msgLength;
            }
        }

        public void RecordMessageReceived(int msgLength)
        {
            TotalMessagesReceived++;
            TotalBytesReceived += msgLength;

            if (msgLength > MaxMessageSizeReceived)
            {
                MaxMessageSizeReceived = msgLength;
            }
        }
    }
}
