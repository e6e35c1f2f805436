/*
 * Looks up a sync order number for a NetworkBehaviour by its type name, from name and order
 * entries held in a ScriptableObject that is loaded once from Resources.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace Framework
{
	public class NetworkBehaviourSyncOrder : ScriptableObject
	{
        private static NetworkBehaviourSyncOrder _instance;

		[Serializable]
		public class NetworkBehaviorSyncOrderEntry
        {
			public string netBehaviour;
			public int syncOrder;
		}

		public List<NetworkBehaviorSyncOrderEntry> syncEntries = new List<NetworkBehaviorSyncOrderEntry>();

		public static NetworkBehaviourSyncOrder Instance
		{
			get
            {
				if (_instance == null)
                {
					_instance = Resources.Load("NetworkBehaviourSyncOrder") as NetworkBehaviourSyncOrder;

					// When no such asset is found, an empty instance is used, so every lookup then
					// returns 0.
					if (_instance == null)
                    {
						_instance = ScriptableObject.CreateInstance<NetworkBehaviourSyncOrder>();
					}
				}
				
				return _instance;
			}
		}

		/// <summary>
		/// Matches on the short type Name, so same-named types in different namespaces share an
		/// entry. The first matching entry wins, and types that are not listed get 0.
		/// </summary>
		public int GetSyncOrder(NetworkBehaviour behaviour)
        {
			var behaviorName = behaviour.GetType().Name;
			foreach (var entry in syncEntries)
            {
				if (behaviorName == entry.netBehaviour)
                {
					return entry.syncOrder;
				}
			}
			return 0;
		}
	}
}
