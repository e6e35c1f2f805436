using System;
using UnityEngine;

namespace Framework
{

    /// <summary>
    /// Collection of value type states to sync
    /// </summary>
    public abstract class AutoSyncable
    {
        /// <summary>
        /// Auto sync related info.
        /// </summary>
        public AutoSyncableInfo syncableInfo;
        
        /// <summary>
        /// It determine if this need to be syncing to other client or not.
        /// </summary>
        public abstract bool IsDirty { get; set; }
        /// <summary>
        /// Marks all state dirty so the next serialisation sends everything.
        /// </summary>
        public abstract void DirtyForFullResync();
        /// <summary>
        /// isInitial distinguishes the first full state from later updates.
        /// </summary>
        public abstract void SerialiseState(NetworkWriter writer, bool isInitial);
        public abstract void DeserialiseState(NetworkReader reader);


    }


    /// <summary>
    /// MemberAutoInfo Class contains all the data which will auto sync
    /// 
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncAutoAttribute : PropertyAttribute
    {

        /// <summary>
        /// SyncId
        /// </summary>
        public readonly string syncId;
        public readonly NetworkSyncTarget target;


        /// <summary>
        /// Defaults to no sync id and syncing to owner and others.
        /// </summary>
        public SyncAutoAttribute() : this(null, NetworkSyncTarget.OwnerAndOthers)
        {
        }
        public SyncAutoAttribute(NetworkSyncTarget _target) : this(null, _target)
        {
        }
        public SyncAutoAttribute(string _syncId, NetworkSyncTarget _target)
        {

            syncId = _syncId;
            target = _target;
        }
    }
}
