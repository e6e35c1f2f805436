/*
 * Holds the networked quest state that client and server managers share: a synced array of entries
 * for quests in progress, a synced set of completed quest ids, and a local list of Quest objects
 * built from graphs. The synced fields exist only after a subclass calls Initialise, so that call
 * must come first. Lookups use two keys: Find searches local quests by GraphID, while active.Find
 * searches synced entries by id. The navigation helpers join the two by resolving the node id
 * stored in an entry through the quest's graph to a navigation command, and then to a named item.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using Newtonsoft.Json;

[NetworkSyncId( "quest" )]
public abstract class QuestManager : NetworkBehaviour, IQuestManager
{
    // PROPERTIES ---------------------------------------------------------------------------------

    public ControlFlowTaskManager ControlFlowManager { get; protected set; }
    public ImportantItemState ItemState { get; protected set; }
    public QuestVariables QuestVariables { get; protected set; }
    public QuestStatistics QuestStatistics { get; protected set; }
    public PlayerState PlayerState { get; protected set; }

    public QuestManager Manager
    {
        get { return this; }
    }

    // METHODS ------------------------------------------------------------------------------------

    protected void Initialise( bool isServer )
    {
        // Both synced containers are created here with the server flag; until this runs, active
        // and completed are null and IsActive, IsComplete and CurrentStage would throw.
        active = new SyncQuestArray( isServer );
        completed = new SyncSetInt( isServer );
    }

    void OnDisable()
    {
        // Drops the references to the shared state components when the behaviour is disabled;
        // ControlFlowManager is left as it is.
        ItemState = null;
        QuestVariables = null;
        QuestStatistics = null;
        PlayerState = null;
    }

    /// <summary>
    /// Linear search of the local list by graph id; returns null when no local Quest exists for the
    /// id, even if a synced entry for it does.
    /// </summary>
    protected Quest Find( int questID )
    {
        for ( int n = 0; n < quests.Count; ++n )
        {
            if ( quests[n].GraphID == questID )
                return quests[n];
        }

        return null;
    }

    public bool IsActive( int questID )
    {
        return active.Find( questID ) != null;
    }

    public bool IsComplete( int questID )
    {
        return completed.Contains( questID );
    }

    /// <summary>
    /// Returns 0 when the quest has no synced entry, so an inactive quest reads the same as one at
    /// stage 0; a new SyncableQuest holds -1 until a stage is set.
    /// </summary>
    public int CurrentStage( int questID )
    {
        SyncableQuest syncQuest = active.Find( questID );
        return syncQuest != null ? syncQuest.stage : 0;
    }

    public virtual void Move( Quest quest, IImportantItem newOwner )
    {
        quest.Move( newOwner );
    }

    /// <summary>
    /// Returns null when there is no entry, navTarget is 0, the node isn't an action node, or its
    /// command isn't a navigation action.
    /// </summary>
    protected QuestSetNavigationAction GetNavTargetCommand( Quest quest )
    {
        SyncableQuest syncQuest = active.Find( quest.GraphID );
        if ( syncQuest != null && syncQuest.navTarget != 0 )
        {
            QuestNode graphNavTarget = quest.Graph.Find( syncQuest.navTarget );
            QuestActionNode command = graphNavTarget as QuestActionNode;
            if ( command != null )
                return command.command as QuestSetNavigationAction;
        }

        return null;
    }

    /// <summary>
    /// Stores the id of the action node running the command as the quest's navTarget; a null
    /// command clears it to 0.
    /// </summary>
    public void SetNavTarget( Quest quest, QuestSetNavigationAction navCommand )
    {
        SyncableQuest syncQuest = active.Find( quest.GraphID );
        if ( syncQuest != null )
        {
            // Reads CurrentNode, so it has to be called while the navigation action's node is the
            // quest's current node.
            syncQuest.navTarget = navCommand != null ? quest.CurrentNode.id : 0;
            active.Dirty( syncQuest );
        }
    }

    /// <summary>
    /// Only the server creates quests from a graph; the client builds its quests from the synced
    /// entries.
    /// </summary>
    public virtual void CreateQuest( int questID, IImportantItem owner )
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Turns the navigation command into an item by its name; null when any link in the chain is
    /// missing.
    /// </summary>
    protected IImportantItem GetNavTarget( Quest quest )
    {
        QuestSetNavigationAction navCommand = GetNavTargetCommand( quest );
        if ( navCommand != null )
            return ImportantItem.Find( navCommand.itemName );

        return null;
    }

    // SUBCLASSES ---------------------------------------------------------------------------------

    [System.Serializable]
    public class SyncableQuest : NetworkSerialisable
    {
        /// <summary>
        /// -1 marks "no stage yet"; ShouldSerializestage leaves it out of JSON while it keeps that
        /// default.
        /// </summary>
        public int stage = -1;
        public int navTarget = 0;
        /// <summary>
        /// active is part of the network format only and is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool active = false;
        public int id;
        public string owner;
        public int node;
        public int[] variables;
        public int difficultyOffset = int.MaxValue;

        /// <summary>
        /// Writes the active flag and, only when it is true, id, owner, stage and navTarget in that
        /// order; Deserialise must read them back in the same order. node, variables and
        /// difficultyOffset are not sent this way.
        /// </summary>
        public void Serialise( NetworkWriter writer )
        {
            writer.Write( active );
            if ( active )
            {
                writer.Write( id );
                writer.Write( owner );
                writer.Write( stage );
                writer.Write( navTarget );
            }
        }

        public void Deserialise( NetworkReader reader )
        {
            active = reader.ReadBoolean();
            if ( active )
            {
                id = reader.ReadInt32();
                owner = reader.ReadString();
                stage = reader.ReadInt32();
                navTarget = reader.ReadInt32();
            }
        }

        /// <summary>
        /// These methods follow the Json.NET ShouldSerialize naming pattern, so each field is left
        /// out of JSON while it holds its default: stage -1, navTarget 0, variables null or all
        /// zeros, difficultyOffset int.MaxValue.
        /// </summary>
        public bool ShouldSerializestage()
        {
            return stage != -1;
        }

        public bool ShouldSerializenavTarget()
        {
            return navTarget != 0;
        }

        public bool ShouldSerializevariables()
        {
            return variables != null && variables.Any( n => n != 0 );
        }

        public bool ShouldSerializedifficultyOffset()
        {
            return difficultyOffset != int.MaxValue;
        }
    }

    [System.Serializable]
    public class SyncQuestArray : SyncArray<SyncableQuest>
    {
        public SyncQuestArray( bool isServer )
            : base( isServer, 0, false )
        {
        }

        /// <summary>
        /// Returns the first entry with the id, or null.
        /// </summary>
        public SyncableQuest Find( int questID )
        {
            for ( int n = 0; n < Count; ++n )
            {
                if ( this[n].id == questID )
                    return this[n];
            }

            return null;
        }

        public void Dirty( SyncableQuest quest )
        {
            // IndexOf gives -1 for an entry not in the array, and then nothing is marked.
            int index = IndexOf( quest );
            if ( index != -1 )
                DirtyElement( index );
        }

        public void Dirty( Quest quest )
        {
            SyncableQuest syncQuest = Find( quest.GraphID );
            int index = IndexOf( syncQuest );
            if ( index != -1 )
                DirtyElement( index );
        }
    }

    // VARIABLES ----------------------------------------------------------------------------------

    // Serialised and Networked variables
    [SyncAuto] public SyncQuestArray active;
    /// <summary>
    /// Ids of finished quests; active above holds the entries for quests still in progress.
    /// </summary>
    [SyncAuto] protected SyncSetInt completed;

    // protected variables, usable by subclasses 
    protected List<Quest> quests = new List<Quest>();
}
