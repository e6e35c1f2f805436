// Stand-in for the Unity engine: NetworkTransport (the old LLAPI) carried over TCP. A message is one frame
// [u32 LE payload length][u8 channel][payload]. Socket reads run on background threads and queue the
// Connect/Data/Disconnect events that Receive hands out (on the main thread). Host and connection ids are
// never reused, so events left over from a closed connection or a removed host cannot reach a new one.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
        BroadcastEvent = 4
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        BadMessage = 5,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        VersionMismatch = 9,
        CRCMismatch = 10,
        DNSFailure = 11
    }

    public static class NetworkTransport
    {
        class Host { public int id; public HostTopology topology; public TcpListener listener; public int nextConnectionId = 1; public readonly Dictionary<int, Connection> connections = new Dictionary<int, Connection>(); }
        class Connection { public Host host; public int id; public TcpClient client; public Stream stream; public bool closed; public readonly object writeLock = new object(); }
        class Event { public NetworkEventType type; public int hostId, connectionId, channelId; public byte[] data; public NetworkError error; }

        const int k_HeaderSize = 5;

        // Guards the hosts, their connections and the event queue.
        static readonly object s_Lock = new object();
        static readonly Dictionary<int, Host> s_Hosts = new Dictionary<int, Host>();
        static readonly Queue<Event> s_Events = new Queue<Event>();
        static int s_NextHostId;

        /// <summary>
        /// Init has an empty body in this stub, so nothing needs to happen before AddHost, unlike
        /// Unity, where the transport must be initialized before hosts are added.
        /// </summary>
        public static void Init() { }

        /// <summary>Port 0 makes a host that only connects out; a port above 0 also listens (on 127.0.0.1 unless ip is given).</summary>
        public static int AddHost(HostTopology topology, int port = 0, string ip = null)
        {
            TcpListener listener = null;
            // In Unity a port of 0 lets the operating system choose a port to bind, and the host
            // still accepts peers; in this stub it leaves the host with no listener at all.
            if (port > 0)
            {
                listener = new TcpListener(ip == null ? IPAddress.Loopback : IPAddress.Parse(ip), port);
                try { listener.Start(); }
                catch (SocketException) { return -1; }
            }
            Host host;
            lock (s_Lock)
            {
                host = new Host { id = s_NextHostId++, topology = topology, listener = listener };
                s_Hosts.Add(host.id, host);
            }
            if (listener != null) new Thread(() => AcceptLoop(host)) { IsBackground = true, Name = "NetworkTransport accept " + port }.Start();
            return host.id;
        }

        public static int AddHostWithSimulator(HostTopology topology, int minTimeout, int maxTimeout, int port = 0, string ip = null)
        {
            // In this stub minTimeout and maxTimeout are ignored and no latency is added, unlike
            // Unity, which delays traffic on such a host by a random time between the two bounds.
            return AddHost(topology, port, ip);
        }

        public static bool RemoveHost(int hostId)
        {
            Host host;
            lock (s_Lock)
            {
                if (!s_Hosts.TryGetValue(hostId, out host)) return false;
                s_Hosts.Remove(hostId);
                foreach (Connection connection in host.connections.Values)
                {
                    connection.closed = true;
                    connection.client.Close();
                }
                host.connections.Clear();
            }
            if (host.listener != null) host.listener.Stop();
            return true;
        }

        /// <summary>Returns the new connection id at once; a ConnectEvent (or a DisconnectEvent with Timeout) follows from Receive.</summary>
        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip)) { error = (byte)NetworkError.DNSFailure; return 0; }
            Connection connection;
            lock (s_Lock)
            {
                Host host;
                if (!s_Hosts.TryGetValue(hostId, out host)) { error = (byte)NetworkError.WrongHost; return 0; }
                connection = AddConnection(host, new TcpClient(ip.AddressFamily) { NoDelay = true });
            }
            Task.Run(() => ConnectInBackground(connection, ip, port));
            error = (byte)NetworkError.Ok;
            return connection.id;
        }

        public static int ConnectWithSimulator(int hostId, string address, int port, int exceptionConnectionId, out byte error, ConnectionSimulatorConfig conf)
        {
            return Connect(hostId, address, port, exceptionConnectionId, out error);
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            Connection connection;
            lock (s_Lock) error = (byte)FindConnection(hostId, connectionId, out connection);
            if (error != (byte)NetworkError.Ok) return false;
            if (channelId < 0 || channelId >= connection.host.topology.DefaultConfig.m_Channels.Count) { error = (byte)NetworkError.WrongChannel; return false; }

            // The caller may reuse its buffer as soon as Send returns, so the frame is a copy.
            byte[] frame = new byte[k_HeaderSize + size];
            BinaryPrimitives.WriteInt32LittleEndian(frame, size);
            frame[4] = (byte)channelId;
            Buffer.BlockCopy(buffer, 0, frame, k_HeaderSize, size);
            try
            {
                // In this stub the write runs on the calling thread and can block until the socket
                // has taken the whole frame, unlike Unity's Send, which only queues the message
                // for the transport to send later.
                lock (connection.writeLock) connection.stream.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            return true;
        }

        /// <summary>Closes the connection. Only the peer gets a DisconnectEvent: the local side raises its own.</summary>
        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            Connection connection;
            lock (s_Lock) error = (byte)FindConnection(hostId, connectionId, out connection, false);
            if (error != (byte)NetworkError.Ok) return false;
            Close(connection, NetworkError.Ok, false);
            return true;
        }

        /// <summary>Next queued event of any host, or Nothing. Data that does not fit bufferSize is dropped with MessageToLong.</summary>
        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            Event evt;
            lock (s_Lock)
            {
                do
                {
                    if (s_Events.Count == 0)
                    {
                        hostId = connectionId = channelId = receivedSize = 0;
                        error = (byte)NetworkError.Ok;
                        return NetworkEventType.Nothing;
                    }
                    evt = s_Events.Dequeue();
                } while (!s_Hosts.ContainsKey(evt.hostId));
            }
            hostId = evt.hostId;
            connectionId = evt.connectionId;
            channelId = evt.channelId;
            receivedSize = 0;
            error = (byte)evt.error;
            if (evt.data != null)
            {
                if (evt.data.Length > bufferSize) error = (byte)NetworkError.MessageToLong;
                else
                {
                    Buffer.BlockCopy(evt.data, 0, buffer, 0, evt.data.Length);
                    receivedSize = evt.data.Length;
                }
            }
            return evt.type;
        }

        /// <summary>Round-trip time in milliseconds; on loopback always 1.</summary>
        public static int GetCurrentRtt(int hostId, int connectionId, out byte error)
        {
            Connection connection;
            lock (s_Lock) error = (byte)FindConnection(hostId, connectionId, out connection);
            return error == (byte)NetworkError.Ok ? 1 : 0;
        }

        // Callers hold s_Lock.
        static NetworkError FindConnection(int hostId, int connectionId, out Connection connection, bool mustBeConnected = true)
        {
            connection = null;
            Host host;
            if (!s_Hosts.TryGetValue(hostId, out host)) return NetworkError.WrongHost;
            if (!host.connections.TryGetValue(connectionId, out connection)) return NetworkError.WrongConnection;
            if (mustBeConnected && connection.stream == null) return NetworkError.WrongOperation;
            return NetworkError.Ok;
        }

        // Callers hold s_Lock.
        static Connection AddConnection(Host host, TcpClient client)
        {
            var connection = new Connection { host = host, id = host.nextConnectionId++, client = client };
            host.connections.Add(connection.id, connection);
            return connection;
        }

        // Callers hold s_Lock.
        static void Enqueue(NetworkEventType type, Connection connection, int channelId, byte[] data, NetworkError error)
        {
            s_Events.Enqueue(new Event { type = type, hostId = connection.host.id, connectionId = connection.id, channelId = channelId, data = data, error = error });
        }

        static void AcceptLoop(Host host)
        {
            try
            {
                while (true)
                {
                    TcpClient client = host.listener.AcceptTcpClient();
                    client.NoDelay = true;
                    Connection connection;
                    lock (s_Lock)
                    {
                        if (!s_Hosts.ContainsKey(host.id)) { client.Close(); return; }
                        // In this stub incoming peers are accepted without limit, unlike Unity,
                        // which refuses connections beyond the maxDefaultConnections given to the
                        // host topology.
                        connection = AddConnection(host, client);
                        connection.stream = client.GetStream();
                        Enqueue(NetworkEventType.ConnectEvent, connection, 0, null, NetworkError.Ok);
                    }
                    StartReading(connection);
                }
            }
            catch (Exception)
            {
                // The listener was stopped by RemoveHost.
            }
        }

        static async Task ConnectInBackground(Connection connection, IPAddress ip, int port)
        {
            try
            {
                await connection.client.ConnectAsync(ip, port).ConfigureAwait(false);
            }
            catch (Exception)
            {
                Close(connection, NetworkError.Timeout);
                return;
            }
            lock (s_Lock)
            {
                if (connection.closed) return;
                connection.stream = connection.client.GetStream();
                Enqueue(NetworkEventType.ConnectEvent, connection, 0, null, NetworkError.Ok);
            }
            StartReading(connection);
        }

        static void StartReading(Connection connection)
        {
            new Thread(() => ReadLoop(connection)) { IsBackground = true, Name = "NetworkTransport read " + connection.id }.Start();
        }

        static void ReadLoop(Connection connection)
        {
            try
            {
                byte[] header = new byte[k_HeaderSize];
                while (ReadFully(connection.stream, header))
                {
                    byte[] payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
                    if (!ReadFully(connection.stream, payload)) break;
                    lock (s_Lock)
                    {
                        if (connection.closed) return;
                        Enqueue(NetworkEventType.DataEvent, connection, header[4], payload, NetworkError.Ok);
                    }
                }
            }
            catch (Exception)
            {
                // Closed locally, or reset by the peer: either way the connection is over.
            }
            Close(connection, NetworkError.Ok);
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0) return false;
                read += count;
            }
            return true;
        }

        /// <summary>Closes the socket and, unless closed locally, queues the DisconnectEvent, once per connection.</summary>
        static void Close(Connection connection, NetworkError error, bool raiseEvent = true)
        {
            lock (s_Lock)
            {
                if (connection.closed) return;
                connection.closed = true;
                connection.host.connections.Remove(connection.id);
                connection.client.Close();
                if (raiseEvent) Enqueue(NetworkEventType.DisconnectEvent, connection, 0, null, error);
            }
        }
    }
}
