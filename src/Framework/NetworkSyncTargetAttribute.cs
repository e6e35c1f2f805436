using System;

namespace Framework
{
	/// <summary>
	/// Targets for syncing network objects.
	/// </summary>
	public enum NetworkSyncTarget
	{
		/// <summary>
		/// Sync from server to clients.
		/// </summary>
		ServerToClients,
		/// <summary>
		/// Sync from clients to server.
		/// </summary>
		ClientsToServer
	};

    /// <summary>
    /// Marks a field with the direction in which it is synced. Which side is allowed to write it is
    /// up to the code that reads this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NetworkSyncTargetAttribute : Attribute
    {
        public readonly NetworkSyncTarget syncTarget;

        public NetworkSyncTargetAttribute(NetworkSyncTarget _syncTarget) 
		{
            syncTarget = _syncTarget;
        }
    }
}
