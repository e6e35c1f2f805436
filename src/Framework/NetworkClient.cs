/*
 * Runs one client-side connection to a server over Unity's low-level NetworkTransport and mirrors
 * the server's network entities locally. Connect links a transport host if needed, resolves the
 * host name off-thread and opens the connection from Update. The NetworkEventReceiver then calls
 * back into HandleConnectionEvent, HandleDataEvent and HandleDisconnectionEvent. Incoming data is
 * a message type byte followed by a body that spawns, updates or destroys entities kept in
 * knownEntities, or is handed to the server NetworkConnection as game messages and RPCs. Outgoing
 * data goes plain on one channel or RSA-encrypted on a second, and every disconnection, local or
 * remote, ends in HandleDisconnectionEvent, which resets the connection state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Text;
using Framework.UnityPort;

namespace Framework {
    public class NetworkClient : MonoBehaviour, NetworkEventListener, NetworkMessageSender, NetworkEntityContainer {

        /// <summary>
        /// Returns null while the bootstrap reports the client side disabled; otherwise defers to
        /// the factory's ActiveClient, which is itself null until a client has been created.
        /// </summary>
        public static NetworkClient ActiveClient {
            get {
                NetworkBootstrap bootstrap = NetworkBootstrap.BootstrapNetwork();
                if (!bootstrap.IsClientEnabled) {
                    return null;
                }
                return MonoSingleton<NetworkClientFactory>.Instance.ActiveClient;
            }
        }

        /// <summary>
        /// Hands Async.Wait a condition that holds once there is an active client with a player
        /// entity, and a continuation that passes that entity to callback; ActiveClient is read
        /// again when the continuation runs.
        /// </summary>
        public static void OnPlayerNetworkEntityCreated(Action<NetworkEntity> callback) {
            MonoSingleton<Async>.Instance.Wait(() => ActiveClient != null && ActiveClient.PlayerNetworkEntity != null, () => callback(ActiveClient.PlayerNetworkEntity));
        }

        /// <summary>
        /// Set only when the transport reports a successful connection and cleared on
        /// disconnection; IsConnected, sending and message handling all depend on it being
        /// non-null.
        /// </summary>
        public NetworkConnection ServerConnection {
            get { return serverConnection; }
        }

        /// <summary>
        /// The id of this client.
        /// </summary>
        public int ClientId { get; set; }

        private NetworkEventReceiver netEventReceiver;
        /// <summary>
        /// Source of the random nonce put in front of each RSA block in
        /// SendEncryptedNetworkMessage.
        /// </summary>
        private RNGCryptoServiceProvider secureRandom = new RNGCryptoServiceProvider();
        private NetworkConnection serverConnection;
        //The prefab for the client's player character
        public GameObject playerPrefab;
        //The prefab for other client's player character's
        public GameObject proxyPlayerPrefab;
        /// <summary>
        /// Null until providePublicKey is called; while it is null, encrypted sends, including
        /// Login, are logged and not sent.
        /// </summary>
        private RSACryptoServiceProvider rsaCrypto;
        /// <summary>
        /// Shared output buffer reused by every encrypted send, holding the length-prefixed RSA
        /// blocks plus a two-byte zero terminator.
        /// </summary>
        private byte[] encryptedMessageBuffer = new byte[5000];
        /// <summary>
        /// Channel ids returned by AddChannel in LinkToNetworkTransport; incoming data is accepted
        /// only on the unencrypted channel.
        /// </summary>
        private int unencryptedChannelId;
        private int encryptedChannelId;
        /// <summary>
        /// -1 when not connected; it is assigned from NetworkTransport.Connect before the server
        /// confirms the connection, which is why IsConnected also checks serverConnection.
        /// </summary>
        private int connectionId;
        private string connectedHostname;
        private int socketId = -1;
        /// <summary>
        /// Maps a NetworkEntity networkTypeId to the prefab instantiated when the server announces
        /// an entity of that type.
        /// </summary>
        private Dictionary<string, GameObject> registeredPrefabs;
        /// <summary>
        /// Pending result callback from Connect; every path that invokes it sets it to null
        /// afterwards, so it fires at most once per attempt.
        /// </summary>
        private Action<NetworkError, NetworkConnection> onConnectionResult;
        public NetworkEntity PlayerNetworkEntity;
        /// <summary>
        /// Local entities by server-assigned networkId, filled by CreatePlayer and
        /// CreateNetworkEntity messages and emptied on disconnection; Dictionary.Add throws if an
        /// id arrives that is still present.
        /// </summary>
        private Dictionary<int, NetworkEntity> knownEntities;
        private readonly Logger logger = Logging.GetLogger(typeof(NetworkClient));
        //Can't do network stuff in the DNS lookup thread, so queue up the callback
        private Action dnsLookupCallback;

        /// <summary>
        /// checkConnectionCtr is the id a CheckConnection reply must carry to cancel
        /// checkConnectionTimer, a realtimeSinceStartup deadline after which Update disconnects and
        /// unlinks.
        /// </summary>
        private int checkConnectionCtr;
        private float? checkConnectionTimer;

        /// <summary>
        /// Replaces any earlier key; the factory calls this on each new client once it has loaded a
        /// public key.
        /// </summary>
        public void providePublicKey(RSAParameters publicKey) {
            rsaCrypto = new RSACryptoServiceProvider();
            rsaCrypto.ImportParameters(publicKey);
        }

        public ConnectionConfig NetworkConfig { get; private set; }

        /// <summary>
        /// The id of the underlying-unity-networking host this client is linked to, or -1 if the transport isn't linked.
        /// </summary>
        public int SocketId { get { return socketId; } }

        /// <summary>
        /// The id of the connection to the server, or -1 if not connected.
        /// </summary>
        public int ConnectionId { get { return connectionId; } }

        /// <summary>
        /// False between Connect and the transport's connect event, because connectionId is already
        /// set but serverConnection is not yet created.
        /// </summary>
        public bool IsConnected {
            get { return ConnectionId != -1 && ServerConnection != null; }
        }

        public string ConnectedHostname {
            get { return connectedHostname; }
        }

        public bool IsServer {
            get { return false; }
        }

        public bool IsClient {
            get { return true; }
        }

        /// <summary>
        /// Raised when this client instance starts.
        /// </summary>
        public event Action OnClientStarted;

        /// <summary>
        /// Raised when this client receives a new player entity to be controlled by the local player.
        /// </summary>
        public event Action<NetworkEntity> OnPlayerCreated;

        /// <summary>
        /// Raised when the local player's entity is removed on disconnection.
        /// </summary>
        public event Action<NetworkEntity> OnPlayerDestroyed;

        /// <summary>
        /// Raised when this client disconnects from its server, for any reason.
        /// </summary>
        public event Action OnDisconnectedFromServer;

        /// <summary>
        /// Set by Login and invoked by a LoginReply message with the reader positioned just after
        /// the type byte; cleared on disconnection.
        /// </summary>
        public event Action<NetworkReader> onLoginResult;

        public string DebugName {
            get { return name; }
        }

        public IEnumerable<KeyValuePair<string, GameObject>> RegisteredPrefabs {
            get { return registeredPrefabs; }
        }

        /// <summary>
        /// Registering the proxy prefab lets other players' entities be spawned by type id; the
        /// local player's prefab is instantiated directly in CreatePlayer instead. connectionId
        /// starts at -1 so Disconnect and IsConnected treat a fresh client as unconnected.
        /// </summary>
        private void Awake() {
            registeredPrefabs = new Dictionary<string, GameObject>();
            if (proxyPlayerPrefab != null) {
                RegisterPrefab(proxyPlayerPrefab);
            }
            knownEntities = new Dictionary<int, NetworkEntity>();
            connectionId = -1;
        }

        /// <summary>
        /// Only handlers attached before Unity calls Start see OnClientStarted.
        /// </summary>
        private void Start() {
            if (OnClientStarted != null) {
                OnClientStarted();
            }
        }

        /// <summary>
        /// Registers a prefab for spawning on the local client.
        /// </summary>
        public void RegisterPrefab(GameObject toRegister) {
            // Dictionary.Add throws if a prefab with the same networkTypeId is already registered,
            // including the proxy prefab added in Awake.
            NetworkEntity networkEntity = toRegister.GetComponent<NetworkEntity>();
            registeredPrefabs.Add(networkEntity.networkTypeId, toRegister);
        }

        /// <summary>
        /// Initiates a outgoing connection to the specified host and port.
        /// </summary>
        public void Connect(string host, int port,
            Action<NetworkError, NetworkConnection> _onConnectionResult) {

            // Linking is lazy, so a client can connect without calling LinkToNetworkTransport
            // first; an already linked client reuses its host.
            if (!IsNetworkTransportLinked()) {
                LinkToNetworkTransport();
            }

            logger.Log("(" + ClientId + "): Client with socket id " + socketId + " connecting to " + host + ":" + port);

            this.connectedHostname = host;
            this.onConnectionResult = _onConnectionResult;

            //Do a DNS lookup off-thread; the connection itself is made from Update
            Dns.BeginGetHostAddresses(host, (IAsyncResult asyncResult) => {
                // A failed lookup surfaces as a SocketException from EndGetHostAddresses and
                // becomes a null address list, which the queued callback reports as DNSFailure.
                IPAddress[] addresses;
                try {
                    addresses = Dns.EndGetHostAddresses(asyncResult);
                } catch (SocketException) {
                    addresses = null;
                }
                // Only the latest lookup's closure is kept; Update runs it once on the main thread
                // and then clears it.
                dnsLookupCallback = () => {
                    if (addresses != null && addresses.Length > 0) {
                        // Only the first resolved address is tried.
                        string ipAddress = addresses[0].ToString();
                        logger.Log("(" + ClientId + "): Got DNS entry: " + ipAddress);
                        byte connectionError;
                        ClientConfig clientConfig = ClientConfig.Instance;
                        if (Debug.isDebugBuild && clientConfig.useSimulator) {
                            // The simulator takes a minimum and an average delay per direction:
                            // with minOutDelay 40 and maxOutDelay 120 the outgoing average passed
                            // is 80.
                            UnityEngine.Networking.ConnectionSimulatorConfig config = new UnityEngine.Networking.ConnectionSimulatorConfig(
                                clientConfig.minOutDelay, (clientConfig.minOutDelay + clientConfig.maxOutDelay) / 2,
                                clientConfig.minInDelay, (clientConfig.minInDelay + clientConfig.maxInDelay) / 2,
                                clientConfig.packetLossPercentage
                            );
                            this.connectionId = NetworkTransport.ConnectWithSimulator(socketId, ipAddress, port, 0, out connectionError, config);
                        } else {
                            this.connectionId = NetworkTransport.Connect(socketId, ipAddress, port, 0, out connectionError);
                        }
                        // Only an immediate failure is reported here; a successful Connect just
                        // starts the handshake, and its result arrives later through
                        // HandleConnectionEvent.
                        NetworkError connectError = (NetworkError) connectionError;
                        if (connectError != UnityEngine.Networking.NetworkError.Ok) {
                            LoggerExt.LogWarning(logger, "(" + ClientId + "): Client Connect errored with code " + (UnityEngine.Networking.NetworkError) connectionError);
                            this.onConnectionResult(connectError, null);
                            this.onConnectionResult = null;
                        }
                    } else {
                        logger.Log("(" + ClientId + "): Failed to look up DNS for " + host);
                        this.onConnectionResult(NetworkError.DNSFailure, null);
                        this.onConnectionResult = null;
                    }
                };
                

            }, this);
        }

        public void Update() {

            // Running the queued DNS continuation here keeps the NetworkTransport calls on Unity's
            // main thread.
            if (dnsLookupCallback != null) {
                dnsLookupCallback();
                dnsLookupCallback = null;
            }

            // When a connection check deadline passes without a matching CheckConnection reply
            // clearing it, the client disconnects, raising the disconnection events, and then
            // releases its transport host.
            if(checkConnectionTimer != null && Time.realtimeSinceStartup > checkConnectionTimer.Value) {
                Disconnect();
                UnlinkFromNetworkTransport();
            }
        }

        /// <summary>
        /// Causes this client to receive network events from UnityNetworking, can trigger
        /// connection callbacks.
        /// </summary>
        public void LinkToNetworkTransport() {
            // Only one transport host per client is allowed; UnlinkFromNetworkTransport must run
            // before linking again.
            if (socketId != -1) {
                throw new InvalidOperationException("Cannot call LinkToNetworkTransport whilst already linked");
            }

            ClientConfig clientConfig = ClientConfig.Instance;

            NetworkConfig = new ConnectionConfig();
            NetworkConfig.MaxConnectionAttempt = 5;
            NetworkConfig.DisconnectTimeout = SharedConfig.Instance.disconnectTimeout;
            NetworkConfig.PingTimeout = SharedConfig.Instance.pingTimeout;
            NetworkConfig.NetworkDropThreshold = SharedConfig.Instance.networkDropThreshold;
            NetworkConfig.OverflowDropThreshold = SharedConfig.Instance.overflowDropThreshold;
            // Plain messages use a reliable sequenced channel; the encrypted stream, which grows
            // by a whole RSA block plus two bytes per chunk, uses a reliable fragmented one.
            unencryptedChannelId = NetworkConfig.AddChannel(QosType.ReliableSequenced);
            encryptedChannelId = NetworkConfig.AddChannel(QosType.ReliableFragmented);

            //Only allow one outgoing connection from this client
            HostTopology topology = new HostTopology(NetworkConfig, 1);

            if (Debug.isDebugBuild && clientConfig.useSimulator) {
                // The simulated host spans the widest delay range of both directions: inbound 20
                // to 80 and outbound 40 to 120 give a host range of 20 to 120.
                socketId = NetworkTransport.AddHostWithSimulator(topology, Math.Min(clientConfig.minInDelay, clientConfig.minOutDelay), Math.Max(clientConfig.maxInDelay, clientConfig.maxOutDelay));
            } else {
                socketId = NetworkTransport.AddHost(topology);
            }

            if (netEventReceiver == null) {
                netEventReceiver = MonoSingleton<NetworkEventReceiver>.Instance;
            }
            // Registration is keyed by socketId, which is how transport events for this host reach
            // the Handle methods below.
            netEventReceiver.RegisterNetworkEventListener(socketId, this);
        }

        /// <summary>
        /// Causes this client to cancel/end its client connection. IsConnected MUST be false when this is called.
        /// </summary>
        public void UnlinkFromNetworkTransport() {
            // The host is removed and the listener unregistered under the current socketId before
            // it is reset to -1, since unregistering is keyed by that id.
            NetworkTransport.RemoveHost(socketId);
            if (netEventReceiver == null) {
                netEventReceiver = MonoSingleton<NetworkEventReceiver>.Instance;
            }
            netEventReceiver.UnregisterNetworkEventListener(socketId, this);
            socketId = -1;
        }

        public bool IsNetworkTransportLinked() {
            return socketId != -1;
        }

        /// <summary>
        /// Sends the Login type byte followed by whatever loginDataWriter writes, through the RSA
        /// path; it needs serverConnection from a completed connection, and without a public key
        /// the send is only logged.
        /// </summary>
        public void Login(Action<NetworkWriter> loginDataWriter, Action<NetworkReader> onResult) {
            this.onLoginResult = onResult;
            using(PooledNetworkWriter writer = PooledNetworkWriter.Get()) {
                writer.Write((byte) NetworkInternal.InternalMessageType.Login);
                loginDataWriter(writer);
                SendEncryptedNetworkMessage(serverConnection, writer.AsArray(), writer.Position);
            }
        }

        /// <summary>
        /// Expects the callback stored by Connect. On success the client passes itself as both
        /// message sender and entity container for the new NetworkConnection.
        /// </summary>
        public void HandleConnectionEvent(int connectionId, NetworkError error) {
            if (error != NetworkError.Ok) {
                logger.Log("(" + ClientId + "): Connection error from server: " + error);
                onConnectionResult(error, null);
                onConnectionResult = null;
            } else {
                logger.Log("(" + ClientId + "): Connected to server with connectionId " + connectionId);
                serverConnection = new NetworkConnection(this, this, connectionId, string.Empty, 0);
                onConnectionResult(NetworkError.Ok, serverConnection);
                onConnectionResult = null;
            }
        }

        /// <summary>
        /// Data errors are only logged; the connection state is left unchanged.
        /// </summary>
        public void HandleDataError(int connectionId, NetworkError error) {
            LoggerExt.LogError(logger, "(" + ClientId + "): Data error from server: " + error);
        }

        public void HandleDataEvent(int connectionId, int channelId, byte[] data, int dataSize) {

            // Data is dropped unless it comes from the current server connection on the
            // unencrypted channel.
            if (serverConnection == null) {
                LoggerExt.LogError(logger, "(" + ClientId + "): Received data event for missing connection");
				return;
			}
			if (serverConnection.ConnectionId != connectionId) {
				LoggerExt.LogError(logger, "(" + ClientId + "): Received data event for mismatched connection " + connectionId + " expected " + this.serverConnection.ConnectionId);
				return;
			}
			if (channelId != unencryptedChannelId) {
				LoggerExt.LogError(logger, "(" + ClientId + "): Received data event for mismatched channelId " + channelId + " expected " + unencryptedChannelId);
				return;
			}
			// Counted only after the checks above, so rejected data does not appear in the
			// connection's received statistics.
			serverConnection.RecordMessageReceived(dataSize);

			NetworkReader netReader = new NetworkReader(data, dataSize);
			netReader.NetworkEntityContext = this;

			// Every message starts with one InternalMessageType byte; each case reads the rest of
			// its own body, and a type with no case is ignored.
			NetworkInternal.InternalMessageType messageType = (NetworkInternal.InternalMessageType) netReader.ReadByte();
			logger.Log("(" + ClientId + "): Received data of type " + messageType);
			switch (messageType) {
				case NetworkInternal.InternalMessageType.LoginReply: {
					logger.Log("(" + ClientId + "): Received login reply");
                    // Invoked without a null check, so a LoginReply is expected only after Login
                    // has stored a handler.
                    onLoginResult(netReader);
					break;
				}
				// Body is the player's networkId, then behaviour positions with their state,
				// ending in -1. The entity gets client authority and is linked to the server
				// connection.
				case NetworkInternal.InternalMessageType.CreatePlayer: {
					logger.Log("(" + ClientId + "): Creating client user for connection " + connectionId);
                    GameObject thisPlayer = Instantiate(playerPrefab);
					thisPlayer.name = "ClientUser" + connectionId;
					thisPlayer.transform.SetParent(transform);

					NetworkEntity netEntity = thisPlayer.GetComponent<NetworkEntity>();
					netEntity.networkId = netReader.ReadInt32();
					netEntity.Authority = NetworkEntity.NetworkAuthority.Client;
					serverConnection.LinkGameObject(netEntity);
					
					//Initialise network behaviours for the first time
					foreach (NetworkBehaviour networkBehaviour in netEntity.AllNetBehavioursInSyncOrder) {
						// Every behaviour is initialised before any state is applied, so
						// DeserialiseAll only runs on initialised behaviours.
						networkBehaviour.NetworkInitialise();
					}

					//Deserialize update to initial state
					int netBehaviourPos;
					// Each entry is a behaviour position followed by its full state, and -1 ends
					// the list; for example 0, state, 2, state, -1 fills behaviours 0 and 2.
					while ((netBehaviourPos = netReader.ReadInt32()) != -1) {
						
						NetworkBehaviour netBehaviour;
						if (netEntity.TryGetNetworkBehaviour(netBehaviourPos, out netBehaviour)) {
							netBehaviour.DeserialiseAll(netReader);
						} else {
							LoggerExt.LogError(logger, "Failed to find client NetworkBehaviour with id " + netBehaviourPos);
							// An unknown position stops reading the remaining states, but the
							// player is still registered and announced below.
							break;
						}
					}
					// Adding before OnPlayerCreated means handlers can already look the player up
					// by id.
					knownEntities.Add(netEntity.networkId, netEntity);
					PlayerNetworkEntity = netEntity;
					if (OnPlayerCreated != null) {
						OnPlayerCreated(netEntity);
					}
					break;
				}
				// Body is a -1 terminated list; each entry holds networkId, parent networkId (-1
				// for none) and type id string, then the same -1 terminated behaviour state list
				// as CreatePlayer.
				case NetworkInternal.InternalMessageType.CreateNetworkEntity: {
					//Read array of created network entities
					int networkEntityPos;
					while ((networkEntityPos = netReader.ReadInt32()) != -1) {
						//Read header information for this network entity
						int parentNetworkEntityId = netReader.ReadInt32();
						string typeId = netReader.ReadString();

						GameObject networkEntityPrefab;
						//Instantiate prefab and serialize initial data for this network entity
						if (registeredPrefabs.TryGetValue(typeId, out networkEntityPrefab)) {
							logger.Log("(" + ClientId + "): Received spawn message for network id " + networkEntityPos + " of type " + typeId);
							GameObject thisNetworkEntity = Instantiate(networkEntityPrefab);
							// Removes the 7-character "(Clone)" suffix Unity adds to instantiated
							// objects and appends the connection id.
							thisNetworkEntity.name = thisNetworkEntity.name.Substring(0, thisNetworkEntity.name.Length - 7) + connectionId;
							NetworkEntity netEntity = thisNetworkEntity.GetComponent<NetworkEntity>();
							netEntity.networkId = networkEntityPos;
							netEntity.Connection = serverConnection;

							//Determine transform parenting of this network entity
							if (parentNetworkEntityId == -1) {
								//Server objects which aren't owned by any network entity on the client are marked as server-owned
								//and parented to this NetworkClient (this is weird, but it might make sense for other client objects to 
								//use the server's position etc)
								netEntity.Authority = NetworkEntity.NetworkAuthority.Server;
								thisNetworkEntity.transform.SetParent(transform);
							} else {
								//If there is a parent entity, set the transform parent and inherit authority from the parent
								NetworkEntity parentEntity;
								// A parent id not found in knownEntities leaves authority and
								// transform parent unset here, so a parent has to be created in an
								// earlier entry or message.
								if (knownEntities.TryGetValue(parentNetworkEntityId, out parentEntity)) {
									netEntity.parentEntity = parentEntity;
									netEntity.Authority = parentEntity.Authority;
                                    thisNetworkEntity.transform.SetParent(parentEntity.transform);
								}
							}
							
							//Initialise network behaviours for the first time
							foreach (NetworkBehaviour networkBehaviour in netEntity.AllNetBehavioursInSyncOrder) {
								networkBehaviour.NetworkInitialise();
							}

							//Deserialize update to initial state
							int netBehaviourPos;
							while ((netBehaviourPos = netReader.ReadInt32()) != -1) {
								
								NetworkBehaviour netBehaviour;
								if (netEntity.TryGetNetworkBehaviour(netBehaviourPos, out netBehaviour)) {
									netBehaviour.DeserialiseAll(netReader);
								} else {
									LoggerExt.LogError(logger, "Failed to find client NetworkBehaviour with id " + netBehaviourPos);
									// Unlike CreatePlayer this returns from the whole handler: the
									// remaining entries are not read and this already instantiated
									// entity is not added to knownEntities.
									return;
								}
							}
							// Registered only after its state is read, so later entries in the
							// same message can name it as their parent.
							knownEntities.Add(netEntity.networkId, netEntity);
						} else {
							LoggerExt.LogError(logger, "(" + ClientId + "): Received spawn message for network id " + networkEntityPos + " of type " + typeId + ", but no prefab is registered for this type");
							// An unregistered type ends the loop; later entries in this message
							// are not read.
							break;
						}
					}
					break;
				}
				// Body is a -1 terminated list of networkIds, each followed by its own -1
				// terminated list of behaviour positions and state.
				case NetworkInternal.InternalMessageType.UpdateNetworkEntity: {
					//Read array of updated network entities
					int networkEntityId;
					while ((networkEntityId = netReader.ReadInt32()) != -1) {
						NetworkEntity networkEntity;
						// An unknown entity id or behaviour position abandons the rest of the
						// message.
						if (knownEntities.TryGetValue(networkEntityId, out networkEntity)) {
							//Read & apply updates of network behaviour
							int netBehaviourPos;
							while ((netBehaviourPos = netReader.ReadInt32()) != -1) {	
								NetworkBehaviour netBehaviour;
								if (networkEntity.TryGetNetworkBehaviour(netBehaviourPos, out netBehaviour)) {
									netBehaviour.DeserialiseAll(netReader);
								} else {
									LoggerExt.LogError(logger, "Failed to find client NetworkBehaviour with id " + netBehaviourPos);
									return;
								}
							}
						} else {
							LoggerExt.LogError(logger, "(" + ClientId + "): Received update for unknown network id " + networkEntityId);
							return;
						}
					}
					break;
				}
				case NetworkInternal.InternalMessageType.DestroyNetworkEntity: {
					//Read array of destroyed network entities
					int networkEntityId;
					// Unknown ids are skipped; DestroyImmediate removes the object and its
					// children within this call, before the next id is read.
					while ((networkEntityId = netReader.ReadInt32()) != -1) {

						NetworkEntity networkEntity;
						if (knownEntities.TryGetValue(networkEntityId, out networkEntity)) {
							knownEntities.Remove(networkEntityId);
							DestroyImmediate(networkEntity.gameObject);
						}
					}
					break;
				}
				case NetworkInternal.InternalMessageType.GameMessage: {
					// The callback lets the handler answer: the reply carries the GameMessageReply
					// type, a fresh sequence id, the id of the message being answered, then the
					// reply body, sent unencrypted.
					NetworkMessage message = new NetworkMessage(netReader, (seqId, msg) => {
						using(PooledNetworkWriter writer = PooledNetworkWriter.Get()) {
							writer.Write((byte) NetworkInternal.InternalMessageType.GameMessageReply);
							writer.Write(serverConnection.NextMsgSequenceId);
							writer.Write(seqId);
							msg.Serialize(writer);
							SendNetworkMessage(serverConnection, writer.AsArray(), writer.Position);
						}
					});
					serverConnection.HandleMessage(message);
					break;
				}
				case NetworkInternal.InternalMessageType.GameMessageReply: {
					// Replies get no callback, so a reply cannot itself be answered.
					NetworkMessage message = new NetworkMessage(netReader, null);
					serverConnection.HandleMessage(message);
					break;
				}
				case NetworkInternal.InternalMessageType.RPC: {
					serverConnection.HandleRPC(netReader);
					break;
				}
				case NetworkInternal.InternalMessageType.RPCReply: {
					serverConnection.HandleRPCReply(netReader);
					break;
				}
				case NetworkInternal.InternalMessageType.DestroyPlayer: {
					break;
				}
				case NetworkInternal.InternalMessageType.CheckConnection: {
					int checkId = netReader.ReadInt32();
					// Only a reply carrying the current counter value cancels the deadline; stale
					// replies are ignored.
					if(checkId == checkConnectionCtr) {
						checkConnectionTimer = null;
					}
					break;
				}
			}
        }

        /// <summary>
        /// Events for other connection ids are ignored, logging an error only while this client has
        /// a connection id; Disconnect also calls this directly for local disconnects.
        /// </summary>
        public void HandleDisconnectionEvent(int _connectionId, NetworkError error) {

            if (_connectionId != connectionId) {
                if (connectionId != -1) {
                    LoggerExt.LogError(logger, "Received mismatched disconnection event for connectionId " + _connectionId);
                }
                return;
            }

            logger.Log("(" + ClientId + "): Disconnected from server: " + error);

            // A pending Connect callback receives the error, so a connection that drops before
            // completing still reports its result.
            if (onConnectionResult != null) {
                onConnectionResult(error, null);
                onConnectionResult = null;
            }

            if (onLoginResult != null) {
                onLoginResult = null;
            }

            // Raised even when no player was created, in which case handlers receive null.
            if (OnPlayerDestroyed != null) {
                OnPlayerDestroyed.Invoke(PlayerNetworkEntity);
            }
            PlayerNetworkEntity = null;
            
            // Destroys the local player and server-owned entities parented under this transform;
            // entities parented to another entity go with their parent. Unity defers Destroy to
            // the end of the frame.
            foreach (Transform child in transform) {
                Destroy(child.gameObject);
            }
            knownEntities.Clear();
            
			// Clearing serverConnection is what WhenDisconnected waits for.
			if (serverConnection != null) {
				serverConnection.IsConnected = false;
				serverConnection = null;
			}
			connectionId = -1;
            checkConnectionTimer = null;

			// Raised last, after all state is reset, so handlers such as the factory's destroy
			// logic see an unconnected client.
			if (OnDisconnectedFromServer != null) {
				OnDisconnectedFromServer();
			}
        }

        /// <summary>
        /// Sends a game-level network message to the server.
        /// </summary>
		public void SendNetworkMessageToServer(MessageBody msgBody) {
			SendNetworkMessage(serverConnection, msgBody);
		}

		/// <summary>
		/// Sends a game-level network message to the specified client containing the serialized messageBody.
		/// </summary>
		public int SendNetworkMessage(NetworkConnection connection, MessageBody msgBody) {
			// Layout is GameMessage type byte, sequence id, message type id, then the body; the
			// sequence id is taken once and returned, and a GameMessageReply to this message
			// carries it back.
			using(PooledNetworkWriter writer = PooledNetworkWriter.Get()) {
				int msgSeqId = connection.NextMsgSequenceId;
				writer.Write((byte) NetworkInternal.InternalMessageType.GameMessage);
				writer.Write(msgSeqId);
				writer.Write(msgBody.MsgTypeId);
				msgBody.Serialize(writer);
				SendNetworkMessage(connection, writer.AsArray(), writer.Position);
				return msgSeqId;
			}
		}

        /// <summary>
        /// See NetworkClient.SendNetworkMessage.
        /// </summary>
        public bool SendNetworkMessage(byte[] dataToSend, uint length) {
            return SendNetworkMessage(serverConnection, dataToSend, length);
        }

        /// <summary>
        /// NetworkClient's implementation of the NetworkMessageSender interface. Sends the data
        /// immediately on the unencrypted channel.
        /// </summary>
        public bool SendNetworkMessage(NetworkConnection connection, byte[] dataToSend, uint length) {
            
            // Guarded by serverConnection rather than the connection argument; a client without a
            // server connection sends nothing and returns false.
            if(serverConnection == null) {
                return false;
            }

            // Keeps only the low 16 bits of length, so 70000 becomes 4464.
            length = (ushort)length;
            byte error;
            NetworkTransport.Send(socketId, connection.ConnectionId, unencryptedChannelId, dataToSend, (int)length, out error);
            NetworkError clientSendError = (NetworkError)error;
            // Statistics are recorded on the server connection even when the send fails.
            serverConnection.RecordMessageSent((int)length);
            if (clientSendError != UnityEngine.Networking.NetworkError.Ok) {
                LoggerExt.LogWarning(logger, "(" + ClientId + "): Client Send errored with code " + clientSendError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits the data into chunks that each fit one RSA block, prefixes each with an 8-byte
        /// random nonce, and writes each ciphertext after a two-byte little-endian length, ending
        /// with a zero length.
        /// </summary>
        public void SendEncryptedNetworkMessage(NetworkConnection connection, byte[] dataToSend, uint length) {

            if (rsaCrypto == null) {
                logger.Log("(" + ClientId + "): Tried to send encrypted message, but crypto keys have not been setup");
                return;
            }

            //Largest packet that fits in one RSA block with PKCS#1 v1.5 padding
            int dataSize = (rsaCrypto.KeySize - 384) / 8 + 37;

            // With a 2048-bit key dataSize is (2048 - 384) / 8 + 37 = 245, which is 256 - 11; each
            // block then carries 8 nonce bytes and up to 237 data bytes.
            int srcPtr = 0;
            int dstPtr = 0;
            byte[] nonce = new byte[8];

            // For 300 bytes the first block takes 237 data bytes and the second the remaining 63
            // (71 with the nonce); each encrypts to 256 bytes, giving 2 + 256 + 2 + 256 + 2 = 518
            // bytes to send.
            while (srcPtr < length) {
                //Fill remaining bytes available in the data packet
                int available = (int) length - srcPtr + 8;
                if (available > dataSize) {
                    available = dataSize;
                }
                byte[] packet = new byte[available];
                //Random nonce to make hashing harder
                secureRandom.GetBytes(nonce);
                Array.Copy(nonce, packet, 8);
                //Serialize data into packet
                Array.Copy(dataToSend, srcPtr, packet, 8, available - 8);
                // false selects PKCS#1 v1.5 padding, which the dataSize bound assumes.
                byte[] encryptedPayload = rsaCrypto.Encrypt(packet, false);
                //Write packet length prefix
                encryptedMessageBuffer[dstPtr++] = (byte)(encryptedPayload.Length & 0xff);
                encryptedMessageBuffer[dstPtr++] = (byte)((encryptedPayload.Length >> 8) & 0xff);
                //Write encrypted payload
                Array.Copy(encryptedPayload, 0, encryptedMessageBuffer, dstPtr, encryptedPayload.Length);
                //Update ptrs
                srcPtr += available - 8;
                dstPtr += encryptedPayload.Length;
            }
            //Write terminating zero
            encryptedMessageBuffer[dstPtr++] = 0;
            encryptedMessageBuffer[dstPtr++] = 0;

            byte error;
            // The whole stream goes out as one message on the fragmented channel; a send failure
            // is only logged and not reported to the caller.
            NetworkTransport.Send(socketId, connection.ConnectionId, encryptedChannelId, encryptedMessageBuffer, dstPtr, out error);
            serverConnection.RecordMessageSent(dstPtr);
            if ((NetworkError)error != NetworkError.Ok) {
				LoggerExt.LogWarning(logger, "(" + ClientId + "): Client Send errored with code " + (NetworkError)error);
            }
            
        }

        /// <summary>
        /// Disconnects this client from any current server.
        /// </summary>
        public void Disconnect() {
			Disconnect(connectionId);
		}

		/// <summary>
		/// Disconnects this client from any current server.
		/// </summary>
		public void Disconnect(NetworkConnection connection) {
			if (connection != null) {
				Disconnect(connection.ConnectionId);
			}
		}

		/// <summary>
		/// -1 means no connection, so disconnecting an unconnected client does nothing.
		/// </summary>
		private void Disconnect(int _connectionId) {
			if (_connectionId == -1) {
				return;
			}

			//Must disconnect before shutting down, otherwise issues
			byte error;
            // The transport's error code, Ok on success, becomes the reason passed to the
            // disconnection handlers.
            NetworkTransport.Disconnect(socketId, _connectionId, out error);
            if ((NetworkError)error != NetworkError.Ok) {
				this.logger.Log("(" + ClientId + "): Client disconnect errored with code " + (NetworkError)error);
            }

            //Raise the disconnection locally, as no disconnect event arrives for a local disconnect
            HandleDisconnectionEvent(_connectionId, (NetworkError) error);
        }


		/// <summary>
		/// Runs the action now if there is no server connection, otherwise once
		/// HandleDisconnectionEvent has cleared it.
		/// </summary>
		public void WhenDisconnected(Action whenDisconnected) {
			if (serverConnection == null) {
				whenDisconnected();
			} else {
                MonoSingleton<Async>.Instance.Wait(() => {
						return serverConnection == null;
                    }, whenDisconnected
                );
			}
		}

        public bool TryGetNetworkEntityById(int networkEntityId, out NetworkEntity netEntity) {
			return knownEntities.TryGetValue(networkEntityId, out netEntity);
        }

        public IEnumerable<T> GetNetworkEntitiesOfType<T>() where T : NetworkBehaviour {
            foreach(NetworkEntity entity in knownEntities.Values) {
                // Skips the entity linked to the server connection and dereferences
                // serverConnection, so an active connection is expected. Enumeration is lazy over
                // the live dictionary, which throws if entities are added or removed
                // mid-iteration.
                if(serverConnection.networkEntity == entity) {
                    continue;
                }
                T typedComponent = entity.GetComponent<T>();
                // The cast makes the comparison use Unity's overloaded null check, which also
                // treats destroyed components as null.
                if((UnityEngine.Object)typedComponent != null) {
                    yield return typedComponent;
                }
            }
        }
    }
}
