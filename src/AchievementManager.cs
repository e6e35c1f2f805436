/*
 * Keeps each player's achievement state in three networked fields: the active achievements with
 * their current stage, the set of completed ids, and a score. A subclass must call Initialise to
 * create these fields before any query runs, and it passes in whether this side is the server.
 * IsActive, IsComplete and CurrentStage are read-only lookups by achievement id. Active entries
 * are found by a linear scan of the synced array.
 */
using System.Linq;
using Framework;
using UnityEngine;

[NetworkSyncId("achievement")]
public abstract class AchievementManager : NetworkBehaviour
{
    [SyncAuto]
    public SyncAchievementArray active;
    [SyncAuto]
    public SyncSetInt completed;
    [SyncAuto]
    public SyncValueInt score;

    [System.Serializable]
    public class SyncableAchievement : NetworkSerialisable
    {
        public int id = 0;
        public int stage = 0;
        public int node = 0;
        public int[] variables = null;
    
        /// <summary>
        /// Follows the ShouldSerialize{member} naming convention, so serialisers that honour it
        /// leave stage out while it still has its default of zero.
        /// </summary>
        public bool ShouldSerializestage()
        {
            return stage != 0;
        }
        
        /// <summary>
        /// Leaves variables out when the array is null or holds only zeros. For example, {0, 0} is
        /// skipped and {0, 3} is written.
        /// </summary>
        public bool ShouldSerializevariables()
        {
            return variables != null &&
                   variables.Any(n => n != 0);
        }

        #region Serialisation
        /// <summary>
        /// The network form carries only id and stage, in that order. Node and variables are not
        /// sent, so Deserialise leaves whatever those fields already held.
        /// </summary>
        public void Serialise(NetworkWriter writer)
        {
            writer.Write(id);
            writer.Write(stage);
        }
        public void Deserialise(NetworkReader reader)
        {
            id = reader.ReadInt32();
            stage = reader.ReadInt32();
        }
        #endregion
    }

    [System.Serializable]
    public class SyncAchievementArray : SyncArray<SyncableAchievement> {
        public SyncAchievementArray(bool isServer) : base(isServer) {}
        /// <summary>
        /// Returns the first element whose id matches, or null when none does; cost grows with the
        /// number of active achievements.
        /// </summary>
        public SyncableAchievement Find(int id)
        {
            for (int n = 0; n < Count; ++n)
            {
                if (this[n].id == id)
                {
                    return this[n];
                }
            }
            return null;
        }

        public bool Contains(int id)
        {
            return Find(id) != null;
        }

        /// <summary>
        /// Marks the element dirty only when IndexOf finds the item in this array; an item that is
        /// not found is ignored silently.
        /// </summary>
        public void Dirty(SyncableAchievement item)
        {
            int index = IndexOf(item);
            if (index != -1) DirtyElement(index);
        }
    }

    /// <summary>
    /// Replaces any existing collections with empty ones; this must run before IsActive, IsComplete
    /// or CurrentStage dereference them.
    /// </summary>
    protected void Initialise(bool isServer)
    {
        active = new SyncAchievementArray(isServer);
        completed = new SyncSetInt(isServer);
        score = new SyncValueInt();
    }
    
    public bool IsActive(int id)
    {
        return active.Find(id) != null;
    }
    
    public bool IsComplete(int id)
    {
        return completed.Contains(id);
    }

    /// <summary>
    /// Returns 0 both for an id that is not active and for an active one at stage zero, so this
    /// value alone cannot tell those cases apart.
    /// </summary>
    public int CurrentStage(int id)
    {
        var active = this.active.Find(id);
        return (active != null) ? active.stage : 0;
    }
}
