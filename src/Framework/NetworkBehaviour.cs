using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Framework.UnityPort;
namespace Framework
{
	public class NetworkBehaviour : MonoBehaviour
	{
		private static Logger logger = Logging.GetLogger(typeof(NetworkBehaviour));

        /// <summary>
        /// Turns on additional debug logging to show frame counts for syncs.
        /// </summary>
		public bool DebugLogging { get; set; }

        //-------------------------------------------------------------------
        // Networking Properties
	
        /// <summary>
        /// The network entity containing this behaviour.
        /// </summary>
		public NetworkEntity NetworkEntity 
		{
			get 
			{
				if (_networkEntity == null) 
				{
					_networkEntity = GetComponentInParent<NetworkEntity>();
				}
				return _networkEntity;
			}
		}
        private NetworkEntity _networkEntity;

        /// <summary>
        /// Unique identifier for the type of this NetworkBehaviour.
        /// 
        /// Must be constant across all instances of the type.
        /// </summary>
		public int SyncId 
        {
		    get 
            {	
			    if (_syncId != 0) 
                {
				    return _syncId;
			    }
			
			    var attributes = GetType().GetCustomAttributes(typeof(Framework.NetworkSyncIdAttribute), true);
			    if (attributes.Length > 0) 
                {
				    var syncIdAttribute = (Framework.NetworkSyncIdAttribute)attributes[0];
                    // The attribute's id string is hashed rather than used directly, so every type
                    // sharing an id string gets the same SyncId. A zero hash is indistinguishable
                    // from "not yet computed" and is recomputed on each call.
                    _syncId = syncIdAttribute.id.GetHashCode();
			    }
			    else 
                {
                    // Without the attribute the hash comes from the short type name, so two
                    // behaviour types with the same name in different namespaces share a SyncId.
                    _syncId = GetType().Name.GetHashCode();
			    }
            	return _syncId;
		    }
	    }
        private int _syncId = 0;		

        /// <summary>
        /// Controls which clients will receive full state synchronisation when it occurs.
        /// 
        /// This doesn't describe on which clients the NetworkBehaviour will be instantiated because
        /// that is controlled by the NetworkEntity or the server. This option controls whether the synced data
        /// (for example AutoSyncable fields) will be sent across the network.
        /// 
        /// In the default of OwnerAndOthers all fields that are flagged with dirty will be sent each sync. If a SyncAuto
        /// field is flagged with a more limited target then it will only be sent to that target. For example you could have
        /// all clients receive a sync of a common fields, but owner clients may receive an additional update with extra fields.
		/// </summary>
		public NetworkSyncTarget SyncTarget 
        {
		    get 
            {	
                // A nullable backing field lets the attribute lookup run once, since every enum
                // value, including zero, is a valid cached result.
                if (_syncTarget != null) 
                {
				    return (NetworkSyncTarget)_syncTarget;
			    }
			
			    var attributes = GetType().GetCustomAttributes(typeof(Framework.NetworkSyncTargetAttribute), true);
			    if (attributes.Length > 0) 
                {
				    var syncTargetAttrib = (Framework.NetworkSyncTargetAttribute)attributes[0];
                    _syncTarget = syncTargetAttrib.syncTarget;
			    }
			    else 
                {
                    _syncTarget = NetworkSyncTarget.OwnerAndOthers;
			    }
            	return (NetworkSyncTarget)_syncTarget;
		    }
	    }
        private NetworkSyncTarget? _syncTarget = null;	

        /// <summary>
        /// Indicates whether this behaviour has AutoSyncable fields or overrides SerialiseState.
        /// </summary>
        public bool HasSyncableState
        {
            get 
            {
                if (_hasSyncableState != null) 
                {
                    return (bool)_hasSyncableState;
                }

                AutoSyncableInitialise();

                if (autoSyncableFields.Count > 0) 
                {
                    _hasSyncableState = true;
                }
                else if (GetType().GetMethod("SerialiseState").DeclaringType != typeof(NetworkBehaviour)) 
                {
                    _hasSyncableState = true;
                }
                else 
                {
                    _hasSyncableState = false;
                }

                return (bool)_hasSyncableState;
            }
        }
        private bool? _hasSyncableState = null;

        /// <summary>
        /// All the AutoSyncable fields registered by this behaviour.
        /// </summary>
        public IEnumerable<Framework.AutoSyncable> AutoSyncableFields 
        {
            get 
            {
                AutoSyncableInitialise();
                return autoSyncableFieldsInSyncOrder;
            }
        }

        /// <summary>
        /// Indicates whether the behaviour has been created on the server.
        /// </summary>
        public bool IsServer 
        {
            get 
            {
                return NetworkEntity.IsServer;
            }
        }

        /// <summary>
        /// Indicates whether the behaviour has been created on a client.
        /// </summary>
        public bool IsClient 
        {
            get 
            {
                return NetworkEntity.IsClient;
            }
        }

        /// <summary>
        /// Getter indicates whether any of the AutoSyncable properties (plus ManualStateDirty)
        /// have values different to those that were last synchronised with the server.
        /// 
        /// Setter to false stops this behaviour and all AutoSyncables from being synchronised to the server.
        /// </summary>
		public bool IsDirty 
        {
            get 
            {
				AutoSyncableInitialise();
                // AutoSyncables registered later through RegisterAutoSyncables or
                // RegisterAutoSyncable are included, because they share the same dictionary.
                return IsManualStateDirty || autoSyncableFields.Values.Any(syncable => syncable.IsDirty);
			}
			
			set 
            {
				// Setting true does nothing. Only clearing resets the fields, the manual flag and
				// the pending callback.
				if (!value) 
				{
					AutoSyncableInitialise();
                    foreach (var syncable in autoSyncableFields.Values) 
                    {
                        syncable.IsDirty = false;
                    }
					
					IsManualStateDirty = false;
					// The callback runs once, after the sync has been consumed, and is then
					// dropped. An exception is logged and does not stop the clear.
					if (onNextSyncCallback != null) 
					{
						try 
						{
							onNextSyncCallback();
						}
						catch (Exception ex) 
						{
							logger.LogException(ex);
						}
						onNextSyncCallback = null;
					}
				}
			}
		}

        /// <summary>
        /// Whether the custom SerialiseState method is considered dirty and should be included in the next state synchronisation.
        /// </summary>
		public virtual bool IsManualStateDirty
        {
            get 
            {
                return _isManualStateDirty;
            }

            set 
            {
                _isManualStateDirty = value;
            }
        }
        private bool _isManualStateDirty = false;

		/// <summary>
		/// Marking manual state dirty forces a sync to happen, so the queued action runs on the
		/// next clear of IsDirty. Several calls before that sync are combined into one delegate.
		/// </summary>
		public void AfterNextSync(Action action) 
		{
			IsManualStateDirty = true;
			onNextSyncCallback += action;
		}
        private Action onNextSyncCallback = null;

        private Dictionary<int, AutoSyncable> autoSyncableFields;
        private List<AutoSyncable> autoSyncableFieldsInSyncOrder;

        /// <summary>
        /// Collect all AutoSyncables registered in the NetworkBehaviour.
        /// </summary>
		void AutoSyncableInitialise() 
		{
            // The dictionary and the ordered list are created together. Checking one guards both,
            // and scanning happens only once per instance.
            if (autoSyncableFields == null) 
			{
                autoSyncableFields = new Dictionary<int, AutoSyncable>();
				autoSyncableFieldsInSyncOrder = new List<AutoSyncable>();
				FindAutoSyncables(this);
			}
		}

        /// <summary>
        /// For use in pure common classes that have nested classes that can't reference NetworkBehaviour.
        /// </summary>
        public void RegisterAutoSyncables(object asyncableContainer) 
		{
			AutoSyncableInitialise();
			FindAutoSyncables(asyncableContainer);
		}

		void FindAutoSyncables(object asyncableContainer) 
		{
			// This scans private fields of base classes too. Registration order follows reflection
			// order, which becomes the order fields are written on the wire.
			var fieldInfos = asyncableContainer.GetType().GetFieldsIncludingInheritedPrivate();   
			foreach (var fieldInfo in fieldInfos) 
			{ 
				if (typeof(AutoSyncable).IsAssignableFrom(fieldInfo.FieldType)) 
				{
					// Fields must already hold an instance when scanning first happens. A field
					// assigned later is never registered.
					var asyncableField = (AutoSyncable)fieldInfo.GetValue(asyncableContainer);
				    if (asyncableField == null) 
				    { 
				    	logger.LogError("AutoSyncable '" + fieldInfo.Name + "' registration failed as field is null."); 
				    	continue; 
				    }
				    
			    	var syncAutoAttribute = (SyncAutoAttribute)fieldInfo.GetCustomAttributes(typeof(SyncAutoAttribute), true).FirstOrDefault();
			    	
			    	string syncId = null;
			    	if (syncAutoAttribute != null && syncAutoAttribute.syncId != null) 
			    	{	
			    		syncId = syncAutoAttribute.syncId;
			    	}
			    	else 
			    	{
			    		syncId = fieldInfo.Name;
                    }
			    	
			    	NetworkSyncTarget syncTarget;
			    	if (syncAutoAttribute != null) 
			    	{
                        syncTarget = syncAutoAttribute.target;
			    	}
			    	else
			    	{
                        syncTarget = NetworkSyncTarget.OwnerAndOthers;
			    	}

                    // The hash of the sync id is the wire key. Two fields with the same id, or
                    // with colliding hashes, make Dictionary.Add throw, and that aborts the rest
                    // of the scan.
                    var syncIdHash = syncId.GetHashCode();
					asyncableField.syncableInfo.syncIdHash = syncIdHash;
					asyncableField.syncableInfo.syncIdString = syncId;
					asyncableField.syncableInfo.syncContainer = asyncableContainer.GetType().Name;
					asyncableField.syncableInfo.syncTarget = syncTarget;
				    autoSyncableFields.Add(syncIdHash, asyncableField);
				    autoSyncableFieldsInSyncOrder.Add(asyncableField);
				}
			}
		}
		
		public void RegisterAutoSyncable(string syncId, AutoSyncable autoSyncable)
		{
			AutoSyncableInitialise();

            // This overload leaves syncContainer and syncTarget unset, unlike fields found by
            // reflection.
            var syncIdHash = syncId.GetHashCode();
			autoSyncable.syncableInfo.syncIdHash = syncIdHash;
			autoSyncable.syncableInfo.syncIdString = syncId;
		    autoSyncableFields.Add(syncIdHash, autoSyncable);
		    autoSyncableFieldsInSyncOrder.Add(autoSyncable);
		}

        // State Synchronisation
        public void SerialiseAll(NetworkWriter writer, bool isInitial, NetworkSyncTarget syncTarget) 
		{
		    AutoSyncableInitialise();
		    if (isInitial && DebugLogging) 
			{ 
				logger.LogError("Writing initial state for " + GetType() + " " + Time.frameCount); 
			}
			
			SerialiseAutoSyncableFields(writer, isInitial, syncTarget);
			// A boolean always follows the field list so the reader knows whether custom state
			// follows. Initial syncs always include the custom state.
			if (isInitial || IsManualStateDirty) 
			{
				writer.Write(true);
				SerialiseState(writer, isInitial);
			}
			else 
			{
				writer.Write(false);
			}
		}

		public void DeserialiseAll(NetworkReader reader) 
		{ 
		    AutoSyncableInitialise();

			DeserialiseAutoSyncableFields(reader);
			if (reader.ReadBoolean()) 
			{ 
				DeserialiseState(reader); 
			}
		}
		
		void SerialiseAutoSyncableFields(NetworkWriter writer, bool isInitial, NetworkSyncTarget syncTarget) 
		{
            foreach (var field in autoSyncableFieldsInSyncOrder)
		    {
		    	if (field == null) 
		    	{ 
		    		logger.LogError("NetworkBehaviour: AutoSyncable is null, not serialising."); 
		    		continue;
		    	}
		    	
				// The target is treated as bit flags. A field is written only when it shares at
				// least one bit with the target requested for this write.
				var behaviourSyncTargetVal = (int)syncTarget;
		    	var autoSyncTargetVal = (int)field.syncableInfo.syncTarget;
				if ((behaviourSyncTargetVal & autoSyncTargetVal) == 0) 
		    		continue;
		    	
		    	if (field.IsDirty || isInitial) 
		    	{
		    		if (DebugLogging) 
		    		{
		    			if (field.IsDirty) 
		    			{
		    				logger.Log("AutoSyncable " + field.syncableInfo.syncContainer + "." + field.syncableInfo.syncIdString + " isDirty: " + field.IsDirty);
		    			}
		    			else 
		    			{
		    				logger.LogError("Writing AutoSyncable " + field.syncableInfo.syncContainer + "." + field.syncableInfo.syncIdString + 
		    					" initial state. SyncHash: " + field.syncableInfo.syncIdHash);
		    			}
		    		}
		    		// Each entry on the wire is the id hash followed by the field's payload. Only
		    		// dirty fields are written, or every matching field on an initial sync.
		    		writer.Write(field.syncableInfo.syncIdHash);
		    		field.SerialiseState(writer, isInitial);
		    	}
		    }
		    
		    // sentinel value to end bitset.
		    writer.Write(-1);
	    }
		
		void DeserialiseAutoSyncableFields(NetworkReader reader) 
		{
			int syncHashCode;
			// -1 ends the list, so a field whose id hash equals -1 would cut reading short.
			while((syncHashCode = reader.ReadInt32()) != -1) 
			{
                if (DebugLogging) 
				{ 
					logger.LogError(GetType().Name + ": Reading AutoSyncable " + syncHashCode); 
				}
			    
			    AutoSyncable field;
			    if(autoSyncableFields.TryGetValue(syncHashCode, out field)) 
			    {
			    	if (field == null) 
			    	{ 
			    		logger.LogError("AutoSyncable is null, not deserialising."); 
			    	}
			    	
				    // Reaching here with a null field still calls DeserialiseState after logging.
				    field.DeserialiseState(reader);
			    }
			    else 
				{
					logger.LogError("Could not find AutoSyncable. NetworkBehaviour: " + GetType().Name + ". AutoSyncable Id: " + syncHashCode + " Not deserialising.");
			    	// Field payloads carry no length, so an unknown id leaves the reader at an
			    	// unknown position. Reading stops here, and the caller still reads the
			    	// manual-state boolean from wherever the reader now points.
			    	break; // Corrupted message, or behaviours have different syncIds
			    }
			}
		}

		private void OnValidate()
		{
			if (autoSyncableFields != null)
			{
				foreach (var field in autoSyncableFields.Values)
				{
					// Changing values in the inspector forces every registered field to resend its
					// full state.
					field.DirtyForFullResync();
				}
			}
		}

		public SyncArray<T> CreateSyncArray<T>() where T: NetworkSerialisable 
		{
			return CreateSyncArray<T>(0);
		}

		public SyncArray<T> CreateSyncArray<T>(int initialSize) where T : NetworkSerialisable 
		{
			// Don't need to resync whole list each time, and resyncing whole list should be rare for big lists.
			return new SyncArray<T>(IsServer, NetworkTypeNameHandling.Auto, initialSize);
		}

        /// <summary>
        /// Returns all NetworkRPCs declared with NetworkRPCAttribute on this NetworkBehaviour.
        /// </summary>
        public IEnumerable<NetworkRPC> ListRPCs() 
        {
            // RPCs are discovered once per instance and cached. Public and non-public instance
            // methods, including inherited ones, are scanned.
            if (rpcMessageHandlers == null) 
            {
                rpcMessageHandlers = new List<NetworkRPC>();
                var methods = GetType().GetMethods(BindingFlags.NonPublic 
                    | BindingFlags.Public | BindingFlags.Instance);
                foreach (var method in methods) 
                {   
                    if (method.GetCustomAttributes(typeof(NetworkRPCAttribute), true).Length > 0) 
                    {
                        var rpc = CreateRPC(method);
						if (rpc != null) 
						{
							rpcMessageHandlers.Add(rpc);
						}
                    }
                }
            }
            return rpcMessageHandlers;                
        }

        private NetworkRPC CreateRPC(MethodInfo methodInfo) 
        {
        	// The RPC id is the hash of the bare method name, so overloads of the same name get
        	// the same id.
        	var rpcId = methodInfo.Name.GetHashCode();
            var parameters = methodInfo.GetParameters();
            var rpc = new NetworkRPC(rpcId, methodInfo, this, parameters);
			return rpc;
        }

        private List<NetworkRPC> rpcMessageHandlers = null;

		#region Pass Through Methods
		
		/// <summary>
		/// All pass-through methods resolve NetworkEntity from a parent. With no NetworkEntity
		/// above this object they throw a NullReferenceException.
		/// </summary>
		public void RegisterMessageHandler<T>(Action<T> msgHandler) where T : MessageBody, new() 
		{
			NetworkEntity.RegisterMessageHandler(msgHandler);
		}

		public void SendNotification(MessageBody msgBody) 
		{
			NetworkEntity.SendNotification(msgBody);
		}

		/// <summary>
		/// Used to send a request that the server will reply to, or a client will recieve a reply to.
		/// </summary>
		public void SendRequest<T>(MessageBody msgBody, Action<T> onReply) where T : MessageBody, new() 
		{
		    NetworkEntity.SendRequest(msgBody, onReply);
		}

        public void NetworkRPC(string rpcName, params object[] parameters) 
        {
            NetworkEntity.NetworkRPC(rpcName, parameters);
        }		

        public RPCReply<T> NetworkRPCWithReply<T>(string rpcName, params object[] parameters) 
        {
			return NetworkEntity.NetworkRPCWithReply<T>(rpcName, parameters);
        }   			

		#endregion
		
	    #region Virtual Methods

	    public virtual void NetworkInitialise()
	    {
	    }
        public virtual void SerialiseState(NetworkWriter writer, bool isInitial)
	    {
	    }
        public virtual void DeserialiseState(NetworkReader reader)
	    {
		}
	    #endregion

	}
}
