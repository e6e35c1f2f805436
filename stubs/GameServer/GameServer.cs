// Stand-in for the game server. It listens on 127.0.0.1 through the engine stand-in's transport and
// speaks the wire protocol of src/Framework with the project's own writer, reader and Sync classes in
// server mode: it decrypts the RSA login with the private half of the login key (privatekey.json; the
// public half is src/StreamingAssets/Client/ChangeInProduction/loginkey.json), answers LoginReply,
// creates, updates and destroys network entities, and delivers RPCs both ways with their replies.
// It holds no game rules: what it answers to a login and to each RPC is set by whoever starts it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Framework;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using NetworkReader = Framework.NetworkReader;
using NetworkWriter = Framework.NetworkWriter;

public class LoginRequest
{
    public string AccessToken;
    public string ClientVersion;
    public string DeviceId;
    public string DeviceKey;
    public AuthConflictResolution AuthConflictResolution;
    public bool OrphanUserOnly;
    public ThirdPartyAuthData ThirdPartyAuthData;
    public DeviceDetails DeviceDetails;
}

public class GameServer : NetworkEventListener, NetworkMessageSender, NetworkEntityContainer
{
    const byte LoginMessageType = 1;
    const byte LoginReplyMessageType = 2;
    const byte CreatePlayerMessageType = 10;
    const byte CreateNetworkEntityMessageType = 11;
    const byte UpdateNetworkEntityMessageType = 12;
    const byte DestroyNetworkEntityMessageType = 13;
    const byte RpcMessageType = 20;
    const byte RpcReplyMessageType = 21;
    const byte GameMessageType = 30;

    class RpcHandler
    {
        public Func<NetworkConnection, NetworkReader, object> handler;
        public Type returnType;
    }

    readonly RSACryptoServiceProvider m_Rsa = new RSACryptoServiceProvider();
    readonly GameObject m_Root = EngineHost.NewPrefab("GameServer");
    readonly Dictionary<int, NetworkConnection> m_Connections = new Dictionary<int, NetworkConnection>();
    readonly Dictionary<int, NetworkEntity> m_Entities = new Dictionary<int, NetworkEntity>();
    readonly Dictionary<int, RpcHandler> m_RpcHandlers = new Dictionary<int, RpcHandler>();
    readonly Dictionary<int, Action<NetworkReader>> m_PendingReplies = new Dictionary<int, Action<NetworkReader>>();
    int m_SocketId = -1;
    int m_LoginChannelId;
    int m_NextNetworkId = 1;
    bool m_SendingRpc;

    /// <summary>Decides the answer to each login; by default every login succeeds.</summary>
    public Func<LoginRequest, LoginResultCode> OnLogin = request => LoginResultCode.SUCCEEDED;

    /// <summary>Spawned as the player entity of a connection whose login succeeded, when set.</summary>
    public GameObject PlayerPrefab;

    /// <summary>Called for the new player entity before its initial state is written.</summary>
    public Action<NetworkConnection, NetworkEntity> OnPlayerCreated;

    /// <summary>Called once a login has succeeded and the connection's player entity is sent.</summary>
    public Action<NetworkConnection> OnLoggedIn;

    public readonly List<LoginRequest> Logins = new List<LoginRequest>();

    public int Port { get; private set; }
    public IEnumerable<NetworkConnection> Connections { get { return m_Connections.OrderBy(pair => pair.Key).Select(pair => pair.Value); } }

    public GameServer()
    {
        var keyFile = Path.Combine(AppContext.BaseDirectory, "privatekey.json");
        m_Rsa.ImportParameters(JsonConvert.DeserializeObject<RSAParameters>(File.ReadAllText(keyFile)));
    }

    /// <summary>Starts listening on 127.0.0.1 at the port.</summary>
    public void Start(int port)
    {
        var config = new ConnectionConfig();
        config.AddChannel(QosType.ReliableSequenced);
        m_LoginChannelId = config.AddChannel(QosType.ReliableFragmented);
        m_SocketId = NetworkTransport.AddHost(new HostTopology(config, 16), port, "127.0.0.1");
        if (m_SocketId == -1) throw new IOException("GameServer: port " + port + " can't be bound");
        Port = port;
        MonoSingleton<NetworkEventReceiver>.Instance.RegisterNetworkEventListener(m_SocketId, this);
    }

    public void Stop()
    {
        if (m_SocketId == -1) return;
        MonoSingleton<NetworkEventReceiver>.Instance.UnregisterNetworkEventListener(m_SocketId, this);
        NetworkTransport.RemoveHost(m_SocketId);
        m_SocketId = -1;
        m_Connections.Clear();
    }

    /// <summary>Sets what the server answers to the client RPC of that name.</summary>
    public void OnRPC(string rpcName, Func<NetworkConnection, NetworkReader, object> handler, Type returnType = null)
    {
        m_RpcHandlers[rpcName.GetHashCode()] = new RpcHandler { handler = handler, returnType = returnType };
    }

    // NetworkEventListener

    public string DebugName { get { return "GameServer"; } }
    public bool IsServer { get { return true; } }
    public bool IsClient { get { return false; } }

    public void HandleConnectionEvent(int connectionId, NetworkError error)
    {
        if (error == NetworkError.Ok) m_Connections[connectionId] = new NetworkConnection(this, this, connectionId, "127.0.0.1", Port);
    }

    public void HandleDataError(int connectionId, NetworkError error)
    {
        Debug.LogWarning("GameServer: data error " + error + " from connection " + connectionId);
    }

    public void HandleDataEvent(int connectionId, int channelId, byte[] data, int dataSize)
    {
        NetworkConnection connection;
        if (!m_Connections.TryGetValue(connectionId, out connection)) return;
        connection.RecordMessageReceived(dataSize);
        if (channelId == m_LoginChannelId)
        {
            HandleLogin(connection, Decrypt(data, dataSize));
            return;
        }
        var reader = new NetworkReader(data, dataSize);
        reader.NetworkEntityContext = this;
        switch (reader.ReadByte())
        {
            case RpcMessageType:
            {
                int seqId = reader.ReadInt32();
                RpcHandler rpc;
                if (!m_RpcHandlers.TryGetValue(reader.ReadInt32(), out rpc))
                {
                    Debug.LogWarning("GameServer: no handler for an RPC");
                    return;
                }
                object result = rpc.handler(connection, reader);
                if (rpc.returnType != null) connection.SendNetworkRPCReply(seqId, result, rpc.returnType);
                break;
            }
            case RpcReplyMessageType:
            {
                int seqId = reader.ReadInt32();
                Action<NetworkReader> onReply;
                if (m_PendingReplies.TryGetValue(seqId, out onReply))
                {
                    m_PendingReplies.Remove(seqId);
                    onReply(reader);
                }
                break;
            }
        }
    }

    public void HandleDisconnectionEvent(int connectionId, NetworkError error)
    {
        NetworkConnection connection;
        if (!m_Connections.TryGetValue(connectionId, out connection)) return;
        m_Connections.Remove(connectionId);
        connection.IsConnected = false;
        foreach (var entity in m_Entities.Values.Where(e => e.Connection == connection).ToList())
        {
            m_Entities.Remove(entity.networkId);
        }
        if (connection.networkEntity != null) UnityEngine.Object.DestroyImmediate(connection.networkEntity.gameObject);
    }

    /// <summary>Drops the connection; the client sees it as a disconnection by the server.</summary>
    public void Disconnect(NetworkConnection connection)
    {
        byte error;
        NetworkTransport.Disconnect(m_SocketId, connection.ConnectionId, out error);
        HandleDisconnectionEvent(connection.ConnectionId, NetworkError.Ok);
    }

    // Login

    byte[] Decrypt(byte[] data, int dataSize)
    {
        var plain = new List<byte>();
        int ptr = 0;
        while (ptr + 2 <= dataSize)
        {
            int length = data[ptr] | (data[ptr + 1] << 8);
            ptr += 2;
            if (length == 0) break;
            var block = new byte[length];
            Array.Copy(data, ptr, block, 0, length);
            ptr += length;
            // Each block starts with an 8-byte nonce.
            plain.AddRange(m_Rsa.Decrypt(block, false).Skip(8));
        }
        return plain.ToArray();
    }

    void HandleLogin(NetworkConnection connection, byte[] plain)
    {
        var reader = new NetworkReader(plain, plain.Length);
        LoginResultCode result;
        try
        {
            if (reader.ReadByte() != LoginMessageType) throw new IOException("not a login");
            var request = new LoginRequest
            {
                AccessToken = reader.ReadString(),
                ClientVersion = reader.ReadString(),
                DeviceId = reader.ReadString(),
                DeviceKey = reader.ReadString(),
                AuthConflictResolution = reader.ReadEnum<AuthConflictResolution>(),
                OrphanUserOnly = reader.ReadBoolean(),
                ThirdPartyAuthData = ThirdPartyAuthData.Deserialise(reader, "", "", ""),
                DeviceDetails = new DeviceDetails(reader)
            };
            Logins.Add(request);
            result = OnLogin(request);
        }
        catch (Exception e)
        {
            Debug.LogWarning("GameServer: unreadable login: " + e.Message);
            result = LoginResultCode.FAILED_UNKNOWN_ERROR;
        }
        using (var writer = PooledNetworkWriter.Get())
        {
            writer.Write(LoginReplyMessageType);
            writer.WriteEnum(result);
            SendNetworkMessage(connection, writer.AsArray(), writer.Position);
        }
        if (result == LoginResultCode.SUCCEEDED && PlayerPrefab != null) CreatePlayer(connection, PlayerPrefab);
        if (result == LoginResultCode.SUCCEEDED && OnLoggedIn != null) OnLoggedIn(connection);
    }

    // Entities

    NetworkEntity Spawn(GameObject template, NetworkEntity parent)
    {
        var go = (GameObject)UnityEngine.Object.Instantiate(template, parent != null ? parent.transform : m_Root.transform);
        var entity = go.GetComponent<NetworkEntity>();
        entity.networkId = m_NextNetworkId++;
        entity.parentEntity = parent;
        m_Entities[entity.networkId] = entity;
        // The server's entities live under an asset root, where the engine sends no messages: the
        // entity is woken by hand.
        typeof(NetworkEntity).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(entity, null);
        return entity;
    }

    static void WriteStates(NetworkWriter writer, NetworkEntity entity, bool isInitial)
    {
        foreach (var behaviour in entity.AllNetBehavioursInSyncOrder)
        {
            if (!behaviour.HasSyncableState || !(isInitial || behaviour.IsDirty)) continue;
            writer.Write(behaviour.SyncId);
            behaviour.SerialiseAll(writer, isInitial, NetworkSyncTarget.Owner);
        }
        writer.Write(-1);
    }

    static void ClearDirty(NetworkEntity entity)
    {
        foreach (var behaviour in entity.AllNetBehavioursInSyncOrder) behaviour.IsDirty = false;
    }

    /// <summary>The template is the client's prefab: once its behaviours are initialised, their synced
    /// fields are rebuilt in server mode, so that changes to them are tracked and sent as deltas.</summary>
    static void Initialise(NetworkEntity entity)
    {
        foreach (var behaviour in entity.AllNetBehavioursInSyncOrder)
        {
            behaviour.NetworkInitialise();
            foreach (var field in behaviour.GetType().GetFieldsIncludingInheritedPrivate())
            {
                if (!typeof(AutoSyncable).IsAssignableFrom(field.FieldType)) continue;
                var constructor = field.FieldType.GetConstructors().FirstOrDefault(c => c.GetParameters().Length > 0 && c.GetParameters()[0].Name == "isServer"
                    && c.GetParameters()[0].ParameterType == typeof(bool) && c.GetParameters().Skip(1).All(p => p.HasDefaultValue));
                if (constructor != null)
                    field.SetValue(behaviour, constructor.Invoke(new object[] { true }.Concat(constructor.GetParameters().Skip(1).Select(p => p.DefaultValue)).ToArray()));
            }
        }
    }

    /// <summary>Spawns the connection's player entity from the template and sends CreatePlayer.</summary>
    public NetworkEntity CreatePlayer(NetworkConnection connection, GameObject template)
    {
        var entity = Spawn(template, null);
        connection.LinkGameObject(entity);
        Initialise(entity);
        if (OnPlayerCreated != null) OnPlayerCreated(connection, entity);
        // What was set before the first write is committed: the initial state sends committed values.
        ClearDirty(entity);
        using (var writer = PooledNetworkWriter.Get())
        {
            writer.Write(CreatePlayerMessageType);
            writer.Write(entity.networkId);
            WriteStates(writer, entity, true);
            SendNetworkMessage(connection, writer.AsArray(), writer.Position);
        }
        return entity;
    }

    /// <summary>Spawns an entity of the client type id from the template, under the parent entity if
    /// one is given, sets it up and sends CreateNetworkEntity.</summary>
    public NetworkEntity CreateEntity(NetworkConnection connection, GameObject template, string networkTypeId, NetworkEntity parent, Action<NetworkEntity> setup = null)
    {
        var entity = Spawn(template, parent);
        if (parent == null) entity.Connection = connection;
        Initialise(entity);
        if (setup != null) setup(entity);
        ClearDirty(entity);
        using (var writer = PooledNetworkWriter.Get())
        {
            writer.Write(CreateNetworkEntityMessageType);
            writer.Write(entity.networkId);
            writer.Write(parent != null ? parent.networkId : -1);
            writer.Write(networkTypeId);
            WriteStates(writer, entity, true);
            writer.Write(-1);
            SendNetworkMessage(connection, writer.AsArray(), writer.Position);
        }
        return entity;
    }

    /// <summary>Sends the changed state of the entities as one UpdateNetworkEntity.</summary>
    public void UpdateEntities(NetworkConnection connection, params NetworkEntity[] entities)
    {
        using (var writer = PooledNetworkWriter.Get())
        {
            writer.Write(UpdateNetworkEntityMessageType);
            foreach (var entity in entities)
            {
                writer.Write(entity.networkId);
                WriteStates(writer, entity, false);
                ClearDirty(entity);
            }
            writer.Write(-1);
            SendNetworkMessage(connection, writer.AsArray(), writer.Position);
        }
    }

    public void DestroyEntity(NetworkConnection connection, NetworkEntity entity)
    {
        m_Entities.Remove(entity.networkId);
        using (var writer = PooledNetworkWriter.Get())
        {
            writer.Write(DestroyNetworkEntityMessageType);
            writer.Write(entity.networkId);
            writer.Write(-1);
            SendNetworkMessage(connection, writer.AsArray(), writer.Position);
        }
        UnityEngine.Object.DestroyImmediate(entity.gameObject);
    }

    /// <summary>Calls the client's [NetworkRPC] method of that name; onReply, if given, reads its reply.</summary>
    public void SendRPC(NetworkConnection connection, NetworkEntity entity, string rpcName, Action<NetworkReader> onReply, params object[] parameters)
    {
        m_SendingRpc = true;
        int seqId = connection.SendNetworkRPC(entity, rpcName, parameters);
        m_SendingRpc = false;
        if (onReply != null) m_PendingReplies[seqId] = onReply;
    }

    // NetworkMessageSender

    public int SendNetworkMessage(NetworkConnection connection, MessageBody msgBody)
    {
        using (var writer = PooledNetworkWriter.Get())
        {
            int msgSeqId = connection.NextMsgSequenceId;
            writer.Write(GameMessageType);
            writer.Write(msgSeqId);
            writer.Write(msgBody.MsgTypeId);
            msgBody.Serialize(writer);
            SendNetworkMessage(connection, writer.AsArray(), writer.Position);
            return msgSeqId;
        }
    }

    /// <summary>Messages over the client's receive buffer are split as NetworkEventReceiver
    /// reassembles them: the first packet flags bit 7 of its first byte, each later one starts with a
    /// flag byte that is END_SPLIT_PACKET on the last.</summary>
    public bool SendNetworkMessage(NetworkConnection connection, byte[] dataToSend, uint dataToSendLength)
    {
        // The server's copies run the client's own initialisation; the calls it makes to the server
        // are not the server's to send.
        if (dataToSend[0] == RpcMessageType && !m_SendingRpc) return false;
        const int mtu = NetworkEventReceiver.NETWORK_MESSAGE_MTU;
        int length = (int)dataToSendLength;
        connection.RecordMessageSent(length);
        if (length <= mtu) return Send(connection, dataToSend, length);
        var packet = new byte[mtu];
        Array.Copy(dataToSend, packet, mtu);
        packet[0] |= NetworkEventReceiver.START_SPLIT_PACKET_MASK;
        bool sent = Send(connection, packet, mtu);
        for (int ptr = mtu; ptr < length; ptr += mtu - 1)
        {
            int chunk = Math.Min(mtu - 1, length - ptr);
            packet[0] = (byte)(ptr + chunk == length ? NetworkEventReceiver.END_SPLIT_PACKET : 0);
            Array.Copy(dataToSend, ptr, packet, 1, chunk);
            sent &= Send(connection, packet, chunk + 1);
        }
        return sent;
    }

    bool Send(NetworkConnection connection, byte[] data, int length)
    {
        byte error;
        NetworkTransport.Send(m_SocketId, connection.ConnectionId, 0, data, length, out error);
        return (NetworkError)error == NetworkError.Ok;
    }

    // NetworkEntityContainer

    public bool TryGetNetworkEntityById(int networkEntityId, out NetworkEntity netEntity)
    {
        return m_Entities.TryGetValue(networkEntityId, out netEntity);
    }

    public IEnumerable<T> GetNetworkEntitiesOfType<T>() where T : NetworkBehaviour
    {
        return m_Entities.Values.Select(e => e.GetComponent<T>()).Where(c => c != null);
    }
}
