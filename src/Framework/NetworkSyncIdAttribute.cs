using System;

namespace Framework
{
	/// <summary>
	/// Identifier used when syncing the class or field across the network.
	/// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class NetworkSyncIdAttribute : Attribute
    {
        /// <summary>
        /// The sync identifier for the class or field; no validation or uniqueness check is done here.
        /// </summary>
        public readonly string id;

        public NetworkSyncIdAttribute(string _id) 
		{
            id = _id;
        }
    }
}
