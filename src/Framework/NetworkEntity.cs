/*
 * A Unity component that, on Awake, collects the NetworkBehaviours in its hierarchy, indexes them
 * by sync id, sorts them by the shared sync order and indexes their RPC methods by name hash.
 * Plain messages, RPCs and RPC replies arrive from NetworkConnection and go to registered
 * handlers, and RPCs or replies not found here are searched for depth-first in child entities.
 * Notifications, requests and RPCs go out through Connection, which falls back to the parent
 * entity's connection. A request or RPC that expects a reply is stored under the returned sequence
 * id until that reply comes back, and is then removed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Framework
{
    public class NetworkEntity : MonoBehaviour
    {
        [System.Flags]
        public enum NetworkEntityType
        {
            Server = 1,
            Client = 2,
            /// <summary>
            /// Flags enum: ServerAndClient has the value 3, with both bits set.
            /// </summary>
            ServerAndClient = Server | Client
        }

        public enum NetworkAuthority
        {
            Server,
            Client
        }

        public readonly static Logger logger = Logging.GetLogger(typeof(NetworkEntity));

        public NetworkEntityType entityType;
        public NetworkEntity parentEntity;

        public NetworkAuthority Authority { get; set; }

        public string clientNetworkTypeId;
        public string clientProxyNetworkTypeId;
        public float defaultRebuildObserverFrequency;
        public float rebuildObserverFrequency;

        /// <summary>
        /// Reading this has side effects. A root entity returns true at most once per interval and
        /// schedules the next one. Example: with rebuildObserverFrequency 0 and
        /// defaultRebuildObserverFrequency 4 the delay is 0.25 s, so a read at 10.1 s sets the next
        /// time to 10.35 s. A child instead copies its parent's per-frame flag, so the parent must
        /// be read earlier in the same frame for the child to see true.
        /// </summary>
        public bool RequiresObserverRebuild
        {
            get
            {
                if (parentEntity != null)
                {
                    observerListRebuiltThisFrame = parentEntity.observerListRebuiltThisFrame;
                    return observerListRebuiltThisFrame;
                }

                if (Time.unscaledTime > nextObserverRebuildTime)
                {
                    float rebuildFrequency = rebuildObserverFrequency != 0
                        ? rebuildObserverFrequency
                        : defaultRebuildObserverFrequency;
                    float delay = 1f / rebuildFrequency;
                    nextObserverRebuildTime = Time.unscaledTime + delay;

                    observerListRebuiltThisFrame = true;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Starts at 0, so the first read after unscaled time passes zero returns true.
        /// </summary>
        private float nextObserverRebuildTime;
        /// <summary>
        /// Set when a rebuild is granted and cleared in LateUpdate, so it means a rebuild was
        /// granted this frame.
        /// </summary>
        private bool observerListRebuiltThisFrame;
        private NetworkVisibilityChecker visibilityChecker;

        /// <summary>
        /// Uses this entity's own connection first, then walks up the parent chain; it is null when
        /// no entity in the chain has one.
        /// </summary>
        public NetworkConnection Connection
        {
            get
            {
                if (_connection != null) return _connection;
                if (parentEntity != null) return parentEntity.Connection;

                return null;
            }
            set { _connection = value; }
        }

        /// <summary>
        /// An entity with no connection counts as server-side, and IsClient is then false.
        /// </summary>
        public bool IsServer
        {
            get
            {
                if (Connection == null) return true;

                return Connection.IsServer;
            }
        }

        public bool IsClient
        {
            get
            {
                if (Connection == null) return false;

                return Connection.IsClient;
            }
        }

        public bool IsConnected
        {
            get { return Connection != null; }
        }

        public string networkTypeId;
        public int networkId;
        
        private NetworkConnection _connection;
        /// <summary>
        /// Total events ever recorded; the ring slot is this count modulo the ring size.
        /// </summary>
        private int eventsCount = 0;

        /// <summary>
        /// Keyed by SyncId; Awake uses Add, so two behaviours with the same SyncId throw.
        /// </summary>
        private Dictionary<int, NetworkBehaviour> netBehaviours = new Dictionary<int, NetworkBehaviour>();
        private List<NetworkBehaviour> netBehavioursInSyncOrder = new List<NetworkBehaviour>();

        // For RPCs
        private Dictionary<int, NetworkRPC> rpcMessageHandlers = new Dictionary<int, NetworkRPC>();

        // For NetworkConnectionMessages
        private Dictionary<int, System.Action<NetworkMessage>> messageHandlers =
            new Dictionary<int, System.Action<NetworkMessage>>();

        /// <summary>
        /// One-shot reply handlers keyed by the sequence id SendRequest gets back; RouteMessage
        /// looks them up by the reply's MsgTypeId.
        /// </summary>
        private Dictionary<int, System.Action<NetworkMessage>> callbacks =
            new Dictionary<int, System.Action<NetworkMessage>>();

        /// <summary>
        /// Pending RPCReply objects keyed by RPC sequence id, removed once their reply arrives.
        /// </summary>
        private Dictionary<int, IRPCReply> rpcCallbacks = new Dictionary<int, IRPCReply>();
        /// <summary>
        /// Counts calls per RPC name sent from this entity.
        /// </summary>
        private Dictionary<string, RPCStat> sentRPCStatistics = new Dictionary<string, RPCStat>();

        private List<NetworkEventStat> recentlyEvents = new List<NetworkEventStat>();

        protected void Awake()
        {
            var syncOrder = NetworkBehaviourSyncOrder.Instance;

            // GetComponentsInChildren covers this object and its active descendants, so behaviours
            // on child entities are also registered here.
            foreach (NetworkBehaviour netBehaviour in GetComponentsInChildren<NetworkBehaviour>())
            {
                netBehaviours.Add(netBehaviour.SyncId, netBehaviour);
                netBehavioursInSyncOrder.Add(netBehaviour);

                // Find and add all RPC methods
                foreach (NetworkRPC netRpc in netBehaviour.ListRPCs())
                {
                    // Add throws if two RPC methods in the hierarchy share a MethodHash.
                    rpcMessageHandlers.Add(netRpc.MethodHash, netRpc);
                }
            }
            // Sorts in ascending sync order; List.Sort is unstable, so behaviours with equal order
            // have no fixed relative position.
            netBehavioursInSyncOrder.Sort((nb1, nb2) =>
            {
                int order1 = syncOrder.GetSyncOrder(nb1);
                int order2 = syncOrder.GetSyncOrder(nb2);
                if (order1 > order2) return 1;
                if (order1 < order2) return -1;
                return 0;
            });

            // Preallocates the 100 slots that the event ring overwrites in place.
            for (int i = 0; i < 100; i++)
            {
                recentlyEvents.Add(new NetworkEventStat());
            }
        }

        /// <summary>
        /// Runs after every Update in the frame, so the flag lasts until the end of the frame in
        /// which the rebuild was granted.
        /// </summary>
        private void LateUpdate()
        {
            observerListRebuiltThisFrame = false;
        }

        public bool TryGetNetworkBehaviour(int nameHash, out NetworkBehaviour netBehaviour)
        {
            return netBehaviours.TryGetValue(nameHash, out netBehaviour);
        }

        /// <summary>
        /// Caches only a checker found on this object; otherwise every call retries GetComponent
        /// and then asks the parent.
        /// </summary>
        public NetworkVisibilityChecker GetVisibilityChecker()
        {
            if (visibilityChecker != null)
            {
                return visibilityChecker;
            }

            visibilityChecker = GetComponent<NetworkVisibilityChecker>();

            if (visibilityChecker == null && parentEntity != null)
            {
                return parentEntity.GetVisibilityChecker();
            }

            return visibilityChecker;
        }

        /// <summary>
        /// Only one handler is allowed per message type, so a second registration for the same T
        /// throws. The wrapper deserialises the body as T before calling the handler.
        /// </summary>
        public void RegisterMessageHandler<T>(System.Action<T> msgHandler) where T : MessageBody, new()
        {
            messageHandlers.Add(
                MessageBody.GetMessageId<T>(), delegate(NetworkMessage msg)
                {
                    T msgBody = msg.ReadMessage<T>();
                    msgHandler.Invoke(msgBody);
                }
            );
        }

        public void RouteMessage(NetworkMessage message)
        {
            // Reply handlers are removed after they run, so a second reply with the same id is
            // logged as missing.
            if (message.IsReply)
            {
                if (!callbacks.TryGetValue(message.MsgTypeId, out System.Action<NetworkMessage> replyHandler))
                {
                    logger.LogError("Missing handler for incoming reply with type " + message.MsgTypeId);
                    return;
                }

                replyHandler(message);
                callbacks.Remove(message.MsgTypeId);
            }
            else
            {
                if (!messageHandlers.TryGetValue(message.MsgTypeId, out System.Action<NetworkMessage> messageHandler))
                {
                    logger.LogError("Missing handler for incoming message with type " + message.MsgTypeId);
                    return;
                }

                messageHandler(message);
            }
        }

        public void RouteRPC(int msgSeqId, NetworkReader reader)
        {
            var rpcNameHash = reader.ReadInt32();

            if (!RouteRPC(msgSeqId, rpcNameHash, reader))
            {
                logger.LogWarning("Failed to route RPC with hash " + rpcNameHash);
            }
        }

        /// <summary>
        /// Checks this entity's handlers first, then recurses depth-first into direct children and
        /// stops at the first one that handles the hash. The reply delegate sends the result back
        /// through Connection with the caller's sequence id.
        /// </summary>
        private bool RouteRPC(int msgSeqId, int rpcNameHash, NetworkReader reader)
        {
            if (rpcMessageHandlers.TryGetValue(rpcNameHash, out NetworkRPC rpcMethod))
            {
                rpcMethod.Statistics.callCount++; // Statistics
                
                rpcMethod.Invoke(this, reader, delegate(object result, System.Type resultType)
                {
                    logger.Log("Sent reply from RPC " + rpcMethod.MethodName);
                    Connection.SendNetworkRPCReply(msgSeqId, result, resultType);
                });
                return true;
            }
            else
            {
                foreach (Transform child in transform)
                {
                    NetworkEntity childEntity = child.GetComponent<NetworkEntity>();
                    if (childEntity != null)
                    {
                        if (childEntity.RouteRPC(msgSeqId, rpcNameHash, reader))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Invokes a local handler directly, with no network traffic and no search of children; an
        /// unknown name does nothing.
        /// </summary>
        public void RouteRPCDirect(string rpcName, params object[] arguments)
        {
            int rpcNameHash = rpcName.GetHashCode();
            if (rpcMessageHandlers.TryGetValue(rpcNameHash, out NetworkRPC rpcMethod))
            {
                rpcMethod.InvokeDirect(arguments);
            }
        }

        public void RouteRPCReply(NetworkReader reader)
        {
            int msgSeqId = reader.ReadInt32();

            if (!RouteRPCReply(msgSeqId, reader))
            {
                logger.Log("Failed to route reply with id " + msgSeqId);
            }
        }

        /// <summary>
        /// Same depth-first search as RouteRPC, but over pending replies; a matched entry is
        /// removed once SetReply returns.
        /// </summary>
        private bool RouteRPCReply(int rpcReplyId, NetworkReader reader)
        {
            if (rpcCallbacks.TryGetValue(rpcReplyId, out IRPCReply msg))
            {
                msg.SetReply(reader);
                rpcCallbacks.Remove(rpcReplyId);
                return true;
            }
            else
            {
                foreach (Transform child in transform)
                {
                    NetworkEntity childEntity = child.GetComponent<NetworkEntity>();
                    if (childEntity != null)
                    {
                        if (childEntity.RouteRPCReply(rpcReplyId, reader))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public void SendNotification(MessageBody msgBody)
        {
            // Entities under server authority may not be messaged from the client side;
            // SendRequest and NetworkRPCInternal repeat this check.
            if (Authority == NetworkAuthority.Server && IsClient)
            {
                logger.LogError("NetworkEntity: Tried to send notification to Server authority network entity. Discarding.");
                return;
            }

            Connection.SendNetworkMessage(msgBody);
        }
        
        public void SendRequest<T>(MessageBody msgBody, System.Action<T> onReply) where T : MessageBody, new()
        {
            if (Authority == NetworkAuthority.Server && IsClient)
            {
                logger.LogError("Tried to send request to Server authority network entity. Discarding.");
                return;
            }

            // The callback is stored after the send, under the returned id; Add throws if that id
            // is already pending.
            int msgSequenceId = Connection.SendNetworkMessage(msgBody);

            callbacks.Add(
                msgSequenceId, delegate(NetworkMessage __reply)
                {
                    onReply.Invoke(__reply.ReadMessage<T>());
                }
            );
        }

        public void NetworkRPC(string rpcName, params object[] parameters)
        {
            NetworkRPCInternal<object>(rpcName, false, parameters);
        }

        public RPCReply<T> NetworkRPCWithReply<T>(string rpcName, params object[] parameters)
        {
            return NetworkRPCInternal<T>(rpcName, true, parameters);
        }

        /// <summary>
        /// Returns null both when the call is discarded and when no reply is expected, so
        /// NetworkRPCWithReply callers must handle null.
        /// </summary>
        private RPCReply<T> NetworkRPCInternal<T>(string rpcName, bool expectsReply, params object[] parameters)
        {
            if (Authority == NetworkAuthority.Server && IsClient)
            {
                logger.LogError("Tried to send RPC to Server authority network entity. Discarding.");
                return null;
            }

            if (!sentRPCStatistics.TryGetValue(rpcName, out RPCStat rpcStat))
            {
                rpcStat = new RPCStat();
                sentRPCStatistics.Add(rpcName, rpcStat);
            }
            rpcStat.callCount++;
            
            int rpcReplyId = Connection.SendNetworkRPC(this, rpcName, parameters);
            logger.Log("Sent RPC " + rpcName);
            
            RPCReply<T> reply = null;
            if (expectsReply)
            {
                reply = new RPCReply<T>(rpcName);
                rpcCallbacks.Add(rpcReplyId, reply);
            }

            return reply;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed, argument
        /// evaluation included, when UNITY_EDITOR is not defined.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void RecordOutgoingNetworkEvent(NetworkInternal.InternalMessageType eventType, string description, int dataSize)
        {
            // Example: with 105 events already recorded this writes slot 5, overwriting the event
            // recorded 100 calls earlier.
            var stat = recentlyEvents[eventsCount % recentlyEvents.Count];
            stat.incoming = false;
            stat.eventType = eventType;
            stat.description = description;
            stat.dataSize = dataSize;
            stat.frameOcurred = Time.frameCount;
            eventsCount++;
        }

        [Conditional("UNITY_EDITOR")]
        public void RecordIncomingNetworkEvent(NetworkInternal.InternalMessageType eventType, string description, int dataSize)
        {
            var stat = recentlyEvents[eventsCount % recentlyEvents.Count];
            stat.incoming = true;
            stat.eventType = eventType;
            stat.description = description;
            stat.dataSize = dataSize;
            stat.frameOcurred = Time.frameCount;
            eventsCount++;
        }

        public IEnumerable<NetworkBehaviour> AllNetBehaviours
        {
            get { return netBehaviours.Values; }
        }

        public IEnumerable<NetworkBehaviour> AllNetBehavioursInSyncOrder
        {
            get { return netBehavioursInSyncOrder; }
        }

        public IEnumerable<NetworkRPC> AllRPCHandlers
        {
            get { return rpcMessageHandlers.Values; }
        }

        public IEnumerable<KeyValuePair<string, RPCStat>> SentRPCStatistics
        {
            get { return sentRPCStatistics; }
        }

        /// <summary>
        /// Lazily yields the last windowSize events, oldest first. Example: eventsCount 250 and
        /// windowSize 10 visit indices 240 to 249, which are slots 40 to 49. Slots are read during
        /// enumeration, so events recorded before or during iteration change what it yields.
        /// </summary>
        public IEnumerable<NetworkEventStat> GetRecentEventWindow(int windowSize)
        {
            int maxEvents = recentlyEvents.Count;
            int startOffset = eventsCount >= windowSize ? eventsCount - windowSize : 0;
            for (int i = startOffset; i < eventsCount; i++)
            {
                yield return recentlyEvents[i % maxEvents];
            }
        }
    }
}
