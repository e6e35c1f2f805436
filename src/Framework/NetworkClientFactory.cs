/*
 * Creates, tracks and destroys NetworkClient instances and, every frame, makes the shared
 * NetworkEventReceiver receive pending transport events. Awake initialises NetworkTransport and
 * may load an RSA public key asynchronously; CreateNetworkClient returns null until that load
 * finishes. Each new client gets an id, the key if present, and becomes ActiveClient if none is
 * set, with the three events reporting creation, switching and destruction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace Framework {

	/// <summary>
	///	Represents an object model allowing the creation and management of network clients. 
	/// Also handles some client-independent network logic such as the receiving of network events.
	/// </summary>
	public class NetworkClientFactory : MonoSingleton<NetworkClientFactory> {

        public bool UnityNetworkingInited { get; private set; }
		public GameObject clientContainer;
		public GameObject clientPrefab;
		public IEnumerable<NetworkClient> Clients {
			get { return clientsById.Values; }
		}
		private System.Random clientIdRandomiser;
		private int clientIdCounter;
		private Dictionary<int, NetworkClient> clientsById;
        private bool ready;
        /// <summary>
        /// Null when no key is configured or the key file could not be read; clients then get no
        /// key and their encrypted sends are not made.
        /// </summary>
        private RSAParameters? publicKey;

        private readonly Logger logger = Logging.GetLogger(typeof(NetworkClientFactory));

        public NetworkClient ActiveClient { get; private set; }

        /// <summary>
        /// Raised when a call to CreateNetworkClient is completed.
        /// </summary>
        public event Action<NetworkClient> OnClientCreated;

        public bool OnClientCreatedImplemented {
            get { return OnClientCreated != null; }
        }

        /// <summary>
        /// Raised when a call to SwitchClient is completed.
        /// </summary>
        public event Action<NetworkClient> OnClientSwitched;

        public bool OnClientSwitchedImplemented {
            get { return OnClientSwitched != null; }
        }

        /// <summary>
        /// Raised when a client passed to DestroyNetworkClient has been destroyed.
        /// </summary>
        public event Action<NetworkClient> OnClientDestroyed;

        public bool OnClientDestroyedImplemented {
            get { return OnClientDestroyed != null; }
        }

        private void Awake() {
            
            NetworkTransport.Init();
            UnityNetworkingInited = true;
            
            this.clientsById = new Dictionary<int, NetworkClient>();
			// Seeded from a fresh Guid, so separate runs produce different random client ids.
			this.clientIdRandomiser = new System.Random(Guid.NewGuid().GetHashCode());
            // ready stays false until the asset loader calls back, whether or not it found the
            // key.
            if (ClientConfig.Instance.publicKeyName != null) {
                string keyPath = Path.Combine(ClientConfig.changeInProductionPath, ClientConfig.Instance.publicKeyName);
                logger.Log("Loading public RSA key from: " + keyPath);
                StreamingAssetsAsyncLoader.LoadAsset(keyPath, (keyData) => {
                    if (keyData != null) {
                        publicKey = JsonConvert.DeserializeObject<RSAParameters>(keyData);
                    }
                    ready = true;
                });
            } else {
                ready = true;
            }
            
        }

        private void Update() {
            if (UnityNetworkingInited) {
                // Receiving here is what lets linked clients' Handle methods run, through the
                // listeners they registered.
                MonoSingleton<NetworkEventReceiver>.Instance.Receive();
            }
        }

		/// <summary>
		/// Creates a new network client which is not connected, or returns null if the factory is not ready yet.
		/// </summary>
		public NetworkClient CreateNetworkClient() {

            if (!this.ready || !UnityNetworkingInited) {
                return null;
            }

            int clientId;
			// randomiseClientIds takes precedence over clientIdOverride; otherwise ids count up
			// from 1.
			if (ClientConfig.Instance.randomiseClientIds) {
				clientId = clientIdRandomiser.Next();
			} else if(ClientConfig.Instance.clientIdOverride != -1) {
				clientId = ClientConfig.Instance.clientIdOverride;
			} else {
				clientId = ++clientIdCounter;
			}
            GameObject client = Instantiate(clientPrefab);
			client.name = "Client" + clientId;
			client.transform.SetParent(clientContainer.transform);
			NetworkClient netClient = client.GetComponent<NetworkClient>();
			netClient.ClientId = clientId;
            RSAParameters? storedPublic = publicKey;
            if (storedPublic != null) {
                netClient.providePublicKey(publicKey.Value);
            }
            // Dictionary.Add throws on a repeated id, for example a second client created under
            // the same clientIdOverride, after its GameObject has already been instantiated.
            clientsById.Add(clientId, netClient);
            // The first created client becomes active; later ones need SwitchClient.
            if (ActiveClient == null) {
                ActiveClient = netClient;
            }
            if (OnClientCreated != null) {
                // Invoked before returning, so subscribers such as NetworkClientPrefabRegistry
                // configure the client before the caller sees it.
                OnClientCreated.Invoke(netClient);
            }
            return netClient;
        }

		public void DestroyNetworkClient(NetworkClient client) {
            // Destroying the active client leaves ActiveClient null rather than choosing another.
            if (client == ActiveClient) {
                ActiveClient = null;
            }
			clientsById.Remove(client.ClientId);
			if (client.IsConnected) {
				// The client's Disconnect raises OnDisconnectedFromServer synchronously, so the
				// object is destroyed and OnClientDestroyed raised before this method returns.
				client.OnDisconnectedFromServer += () => {
                    DestroyImmediate(client.gameObject);
                    if (OnClientDestroyed != null) {
                        OnClientDestroyed.Invoke(client);
                    }
				};
				client.Disconnect();
			} else {
				DestroyImmediate(client.gameObject);
                if (OnClientDestroyed != null) {
                    OnClientDestroyed.Invoke(client);
                }
			}
		}

		/// <summary>
		/// Compares by reference; returns null when no tracked client holds the connection.
		/// </summary>
		public NetworkClient GetNetworkClient(NetworkConnection connection) {
			foreach(NetworkClient netClient in clientsById.Values) {
				if (netClient.ServerConnection == connection) {
					return netClient;
				}
			}
			return null;
		}

        /// <summary>
        /// Makes the given client the client returned by NetworkClient.ActiveClient.
        /// </summary>
        public void SwitchClient(NetworkClient client) {
            if (ActiveClient == client) {
                return;
            }
            ActiveClient = client;
            if (OnClientSwitched != null) {
                OnClientSwitched.Invoke(client);
            }
        }

        public bool IsActiveClient(NetworkClient client) {
            return client == ActiveClient;
        }

    }
}
