/*
 * Base for the side-specific managers. It holds the database and the quest, item and player
 * providers that tasks copy into their contexts. It also holds a network-synced array of running
 * graphs, matched by graph ID and owner key. Subclasses supply task creation and stopping, call
 * Initialise with their side to build that array, and override the player, UI and map hooks, each
 * of which throws NotImplementedException here.
 */
using Framework;

/// <summary>
/// Performs and maintains all ControlFlow activities.
/// </summary>
[NetworkSyncId("controlFlow")]
public abstract class ControlFlowTaskManager : NetworkBehaviour
{
    [System.Serializable]
    public class SyncableGraph : NetworkSerialisable
    {
        public int id;
        /// <summary>
        /// Holds the owning item's key string, which Find and IsActive compare against.
        /// </summary>
        public string owner;

        /// <summary>
        /// Deserialise reads in the same order this writes: id, then owner. Changing one side alone
        /// breaks the sync.
        /// </summary>
        public void Serialise(NetworkWriter writer)
        {
            writer.Write(this.id);
            writer.Write(this.owner);
        }

        public void Deserialise(NetworkReader reader)
        {
            this.id = reader.ReadInt32();
            this.owner = reader.ReadString();
        }
    }

    [System.Serializable]
    public class SyncGraphArray : SyncArray<SyncableGraph>
    {
        public SyncGraphArray(bool isServer)
            : base(isServer, 0, false)
        {
        }

        public SyncableGraph Find(int graphID, string owner)
        {
            // Linear scan that returns the first entry with the same graph ID and owner key, or
            // null.
            for (int i = 0; i < this.Count; i++)
            {
                // Owner keys are compared with Equals; an entry with a null owner is skipped.
                if (this[i].id == graphID && this[i].owner != null && this[i].owner.Equals(owner))
                    return this[i];
            }
            return null;
        }
    }

    [SyncAuto]
    public SyncGraphArray graphs;

    public ControlFlowDatabase Database { get; private set; }

    public QuestManager QuestManager { get; protected set; }

    public QuestVariables QuestVariables { get; protected set; }

    public QuestStatistics QuestStatistics { get; protected set; }

    public ImportantItemState ItemState { get; protected set; }

    public PlayerState PlayerState { get; protected set; }

    public abstract bool CreateTask(int id, IImportantItem owner, ControlFlowParameters parameters);

    public abstract bool CreateTask(int graphID, IImportantItem owner);

    public abstract bool CreateTask(int graphID, string ownerKey);

    public abstract bool CreateTask(IImportantItem owner, int interactID);

    public abstract bool CreateTask(string ownerKey, int interactID);

    public abstract bool CreateAutonomousTask(int graphID);

    public abstract bool Stop(int id);

    protected virtual void OnEnable()
    {
        // The database is taken when the manager is enabled and is not cleared on disable, unlike
        // the providers below.
        this.Database = GameCore.ControlFlowDatabase;
    }

    protected virtual void OnDisable()
    {
        this.QuestManager = null;
        this.QuestVariables = null;
        this.QuestStatistics = null;
        this.ItemState = null;
        this.PlayerState = null;
    }

    protected void Initialise(bool isServer)
    {
        this.graphs = new SyncGraphArray(isServer);
    }

    public bool IsActive(int graphID, IImportantItem owner)
    {
        // A null owner never matches, and entries with a null owner are skipped below.
        if (owner == null)
            return false;
        for (int i = 0; i < this.graphs.Count; i++)
        {
            SyncableGraph graph = this.graphs[i];
            if (graph.id == graphID && graph.owner != null && graph.owner.Equals(owner.key))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Each hook below throws on this base class, so calling one on a manager that does not
    /// override it raises NotImplementedException.
    /// </summary>
    public virtual void PlayerAnimaion(string animation)
    {
        throw new System.NotImplementedException();
    }

    public virtual void AddPlayerModule(int moduleID)
    {
        throw new System.NotImplementedException();
    }

    public virtual void TeleportPlayer(IImportantItem item)
    {
        throw new System.NotImplementedException();
    }

    public virtual void ShowModalUI(ModalUICommand.DialogType type, int parameter)
    {
        throw new System.NotImplementedException();
    }

    public virtual void SendToGameLog(int textID)
    {
        throw new System.NotImplementedException();
    }

    public virtual void LoadMap(int mapID, string zoneEntryPoint)
    {
        throw new System.NotImplementedException();
    }

    public virtual bool InCombat => throw new System.NotImplementedException();

    public virtual void BI(string message)
    {
        throw new System.NotImplementedException();
    }
}
