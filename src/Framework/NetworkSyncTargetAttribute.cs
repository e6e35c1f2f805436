using System;

namespace Framework
{
    /// <summary>
    /// Marks a class or field with the direction in which it is synced. Which side is allowed to write it is
    /// up to the code that reads this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class NetworkSyncTargetAttribute : Attribute
    {
        public readonly NetworkSyncTarget syncTarget;

        public NetworkSyncTargetAttribute(NetworkSyncTarget _syncTarget) 
		{
            syncTarget = _syncTarget;
        }
    }
}
