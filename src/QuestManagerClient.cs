/*
 * Client side of the quest manager. It mirrors the server's active quest entries into pooled
 * QuestClient objects, ticks them each frame and reports finished nodes back by RPC. The synced
 * array's insert, remove and modify events, hooked in NetworkInitialise, create, free and update
 * the local quests. Per-frame work is off from OnLevelPreLoad until the LevelReady RPC arrives.
 * Navigation uses the pinned quest, or else the quest whose item is nearest the player, optionally
 * keeping the quest shown in the UI when it is only slightly farther; the chosen quest's item then
 * drives the direction indicator and the auto-nav button.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

public sealed class QuestManagerClient : QuestManager
{
	/// <summary>
	/// Map point for a quest's navigation item; clicking it starts auto-navigation only when it
	/// belongs to the quest active in the UI, and the return value tells whether it acted.
	/// </summary>
	public class QuestPOI : IPOI
	{
        public int ID { get; set; }

        public POI POIType
        {
            get { return POI.Quest; }
        }

        public Vector3 Position { get; set; }

        public int Label
        {
            get { return 0; }
        }

        public bool IsPOIActive { get; set; }

        public bool OnPOIClicked()
        {
            if ( IsPOIActive )
            {
                OnNavigate();
                return true;
            }

            return false;
        }
	}

	// PROPERTIES ---------------------------------------------------------------------------------

	public static QuestManagerClient Instance { get; private set; }
    /// <summary>
    /// Graph id of the pinned quest; 0 means none.
    /// </summary>
    public int PinnedQuest { get; private set; }

	/// <summary>
	/// Quest chosen for navigation on the last Update; comparing it with each new choice detects a
	/// change.
	/// </summary>
	private Quest ActiveInUI { get; set; }

    [Expose("QuestManager")]
    public static bool EnableTargetMassaging { get; set; }

    /// <summary>
    /// Margin, in the XZ units of DistanceFromPlayer, within which the UI quest keeps navigation
    /// over a nearer one; the static constructor sets it to 10.
    /// </summary>
    [Expose("QuestManager")]
    public static float TargetMassageDistance { get; set; }

    // MONOBEHAVIOURS -----------------------------------------------------------------------------

    static QuestManagerClient()
    {
        TargetMassageDistance = 10;
    }

    void OnEnable()
    {
        // Binds the shared state properties to whatever client instances exist when this behaviour
        // is enabled.
        Instance = this;
        ControlFlowManager = ControlFlowTaskManagerClient.Instance;
        ItemState = ImportantItemStateClient.Instance;
        QuestVariables = QuestVariablesClient.Instance;
        QuestStatistics = QuestStatisticsClient.Instance;
        PlayerState = PlayerStateClient.Instance;
    }

    // METHODS ------------------------------------------------------------------------------------

    public override void NetworkInitialise()
    {
        // Creates the synced containers as a client and then hooks the array events, so each entry
        // the server adds, removes or changes reaches OnAddQuest, OnRemoveQuest or OnQuestUpdated.
        Initialise( false );
        active.OnElementInserted += OnAddQuest;
        active.OnElementRemoved += OnRemoveQuest;
        active.OnElementModified += OnQuestUpdated;
    }

    public void Update()
    {
		// Stays false between OnLevelPreLoad and the LevelReady RPC.
		if ( !updateEnabled )
			return;

        for ( int n = 0; n < quests.Count; ++n )
        {
            Quest quest = quests[n];
            // A Complete status means the current node has finished; Advance then picks the next
            // node from the graph using the quest's context.
            if ( quest.Tick() == Quest.Status.Complete )
            {
                QuestNode nextNode = quest.CurrentNode.Advance( quest.Graph, quest.context );
                // Reports the next node of each quest whose current node has just completed; -1
                // means there is no next node.
                NetworkRPC( "QuestExecuted",
                            quest.GraphID,
                            nextNode != null ? nextNode.id : -1,
                            quest.context.replyFlags );
            }
        }

        // Determine Navigation
        Quest target = PinnedQuest != 0 ? Find( PinnedQuest ) : null;
        // With no pinned quest found and no auto-navigation running, picks the quest whose item is
        // nearest on the XZ plane; quests without an item are skipped.
        if ( target == null && !IsNavigating )
        {
            float nearestDistance = float.MaxValue;
            for ( int n = 0; n < quests.Count; ++n )
            {
                Quest quest = quests[n];
                IImportantItem item = GetNavTarget( quest );
                if ( item != null )
                {
                    float dist = DistanceFromPlayer( item );
                    if ( dist < nearestDistance )
                    {
                        nearestDistance = dist;
                        target = quest;
                    }
                }
            }

            // Target massaging: the UI quest keeps the target when its item is less than
            // TargetMassageDistance farther than the nearest one. Example: nearest 30, UI quest 38
            // and a margin of 10 give 8 < 10, so the UI quest stays.
            if ( EnableTargetMassaging && target != null && !IsActiveInUI( target ) && ActiveInUI != null )
            {
                IImportantItem item = GetNavTarget( ActiveInUI );
                if ( item != null )
                {
                    float dist = DistanceFromPlayer( item );
                    if ( (dist - nearestDistance) < TargetMassageDistance )
                        target = ActiveInUI;
                }
            }
        }

        // While auto-navigation runs, the target is set back to the UI quest, which is null when
        // no quest is active in the UI.
        if ( !IsActiveInUI( target ) && IsNavigating )
            target = ActiveInUI;

        if ( target != null )
        {
            // The indicator is updated only when the quest tab has nothing pending and is showing
            // this quest; otherwise the navigation state is left as it is.
            if ( !UIQuestTab.HasPending && UIQuestTab.IsDisplaying( target.GraphID ) )
            {
                SyncableQuest syncQuest = active.Find( target.GraphID );
                if ( syncQuest != null && syncQuest.navTarget != 0 )
                    UpdateNavTarget( target, syncQuest );
                else
                    DisableNavigation();
            }
        }
        else
        {
            DisableNavigation();
        }

        // When the chosen quest changes, its UI pushes its current stage text to the tab; this
        // happens before ActiveInUI takes the new value.
        if ( target != ActiveInUI && target != null )
        {
            QuestUIClient ui = target.UI as QuestUIClient;
            ui.ForceUpdateProgress();
        }

        ActiveInUI = target;
    }

    private void OnAddQuest( int index, SyncableQuest syncQuest )
    {
        CreateQuest( syncQuest );
    }

    private void OnRemoveQuest( int index, SyncableQuest syncQuest )
    {
        // A quest freed before a level load, or never created locally, leaves nothing to free.
        QuestClient quest = Find( syncQuest.id ) as QuestClient;
        if ( quest == null )
            return;

        // The dialog lock is released and the UI completed before the pin and UI selection are
        // cleared and the object returns to the pool.
        quest.UI.TryUnlockDialog();
        quest.UI.Complete();

        if ( IsPinned( quest ) )
            PinnedQuest = 0;

        if ( IsActiveInUI( quest ) )
            ActiveInUI = null;

        // Taken out of the list before it is freed, so Update no longer ticks the pooled object.
        quests.Remove( quest );
        questPool.Free( quest );
    }

    private void OnQuestUpdated( int index, SyncableQuest syncQuest )
    {
        Quest quest = Find( syncQuest.id );
        if ( quest == null )
        {
            // Quest is active on server but we don't have one of that type.
            quest = CreateQuest( syncQuest );
        }
        else if ( quest.Owner != null && !quest.Owner.key.Equals( syncQuest.owner ) )
        {
            // Quest owner has changed.
            IImportantItem newOwner = ImportantItemStateClient.FindItem( syncQuest.owner );
            Move( quest, newOwner );
        }
        
        // CreateQuest returns null when the database or graph is missing, and then no progress is
        // applied.
        if ( quest != null )
            quest.UpdateProgress( syncQuest.stage ); 
    }

    /// <summary>
    /// Builds a local quest from the graph with the synced id and an owner looked up by key;
    /// returns null and adds nothing when the quest database or the graph is missing.
    /// </summary>
    private QuestClient CreateQuest( SyncableQuest syncQuest )
    {
        if ( GameCore.QuestDatabase == null )
            return null;

        QuestEntryNode graph = GameCore.QuestDatabase.Quest( syncQuest.id );
        if ( graph == null )
            return null;

        IImportantItem owner = ImportantItemStateClient.FindItem( syncQuest.owner );
        QuestClient quest = questPool.Allocate();
        quest.Initialise( graph, owner, this );
        quests.Add( quest );
        return quest;
    }

    /// <summary>
    /// Runs one node with the quest's context and answers 0 while it is still running, -1
    /// otherwise; an unknown quest or node id throws.
    /// </summary>
    [NetworkRPC]
    private int ExecuteQuestNode( string itemKey, int questID, int nodeID )
    {
        Quest quest = Find( questID );
        if ( quest == null )
            throw new NullReferenceException( "quest" );

        QuestNode graphNode = quest.Graph.Find( nodeID );
        if ( graphNode == null )
            throw new NullReferenceException( "node" );
        
        return graphNode.Execute( quest.context ) == QuestNode.Status.Running ? 0 : -1;
    }

    [NetworkRPC]
    private void ExecuteQuest( string itemKey, int questID, int nodeID )
    {
        Quest quest = Find( questID );
        if ( quest == null )
            throw new NullReferenceException( "quest" );

        QuestNode graphNode = quest.Graph.Find( nodeID );
        if ( graphNode == null )
            throw new NullReferenceException( "node" );

        // The reply flags are set to Success before the quest runs from the given node; Update
        // later sends whatever flags the context holds with QuestExecuted.
        quest.context.replyFlags = QuestReplyFlag.Success;
        quest.Execute( quest.context, graphNode );
    }

    [NetworkRPC]
    private void UpdateProgress( int questID, int oldStage, int newStage )
    {
        Quest quest = Find( questID );
        if ( quest == null )
            throw new NullReferenceException( "Failed to update progress on quest: " + questID );

        // Applies the new stage to the quest first, then lets its UI compare the old and new
        // stages to refresh the tab.
        quest.UpdateProgress( newStage );
        quest.UI.UpdateProgress( oldStage, newStage );
    }

    [NetworkRPC]
    private void LevelReady( int pinnedQuest )
    {
        // A pinned id of 0 keeps the current PinnedQuest; setting updateEnabled resumes the work
        // in Update.
        if ( pinnedQuest != 0 )
            PinnedQuest = pinnedQuest;

        updateEnabled = true;
    }

    /// <summary>
    /// Returns every local quest to the pool, clears the shared dialog state and stops Update until
    /// LevelReady; the synced entries are left untouched.
    /// </summary>
    public void OnLevelPreLoad()
    {
        for ( int n = 0; n < quests.Count; ++n )
            questPool.Free( quests[n] as QuestClient );

        quests.Clear();
        QuestUIClient.Reset();
        updateEnabled = false;
    }

	public void OnLevelLoaded()
    {
        // Clears the pin and the UI selection and registers OnNavigate as the quest tab's
        // navigation button callback.
        PinnedQuest = 0;
        ActiveInUI = null;
		UIQuestTab.ShowAutoNavButton( false );
        UIQuestTab.RegisterNavbuttonCallback( OnNavigate );
	}

    /// <summary>
    /// Static so it can act as the button callback; it uses the target and stop distance that
    /// UpdateNavTarget last stored on Instance.
    /// </summary>
    private static void OnNavigate()
    {
        PlayerBase player = PlayerBase.Player;
        if ( player == null )
            return;

        IImportantItem item = Instance.navigationTarget;
		if ( item != null )
			player.AutoNavigator().InitialiseNavToTarget( Instance.navigationTarget.GameObject, Instance.navigationDistance );
    }

    private void DisableNavigation()
    {
        // Hides the indicator and the button and forgets the target, so OnNavigate and
        // HasNavigationTarget see no target.
        PlayerBase player = PlayerBase.Player;
        if ( player != null )
            player.HideDirectionIndicator();
        UIQuestTab.ShowAutoNavButton( false );
        navigationTarget = null;
    }

    private bool IsNavigating
    {
        get
        {
            PlayerBase player = PlayerBase.Player;
            return player != null && player.AutoNavigator().IsActive();
        }
    }

    private float DistanceFromPlayer( IImportantItem item )
    {
        // Measures on the XZ plane only; with no player it returns float.MaxValue, so no item can
        // beat the starting nearestDistance.
        PlayerBase player = PlayerBase.Player;
        if ( player != null )
            return ( item.Position - player.transform.position ).MagnitudeXZ();

        return float.MaxValue;
    }

    private void UpdateNavTarget( Quest quest, SyncableQuest syncQuest )
    {
        // The indicator and button are shown only when the item lies farther away than the
        // command's distance; within that distance, or with no item or no player, both are hidden
        // and the target is cleared.
        bool hasTarget = false;
        PlayerBase player = PlayerBase.Player;
        if ( player != null )
        {
            IImportantItem item;
            float distance;
		    if ( TryGetNavTarget( quest, out item, out distance ) ) 
            {
                Transform pTransform = player.transform;
                Vector3 questWorldDir = item.Position - pTransform.position;
                Vector3 questDirection = questWorldDir.WithY( 0 );
				float questMag = questDirection.MagnitudeXZ();
    
                if ( questMag > distance )
                {
                    // Rotates the flat direction by the player's negative yaw into player-relative
                    // space; Atan2(x, z) then gives degrees from the player's forward. Example:
                    // player facing +Z and item along +X gives 90.
                    questDirection = Quaternion.Euler( new Vector3( 0, -pTransform.rotation.eulerAngles.y, 0 ) ) * questDirection.normalized;
                    float angle = Mathf.Atan2( questDirection.x, questDirection.z ) * Mathf.Rad2Deg;
                    player.ShowDirectionIndicator( angle );
		            UIQuestTab.ShowAutoNavButton( true );
                    navigationTarget = item;
					navigationDistance = distance;
                    hasTarget = true;
                }

            }

            if ( !hasTarget )
                player.HideDirectionIndicator();
        }

        if ( !hasTarget )
        {
            UIQuestTab.ShowAutoNavButton( false );
            navigationTarget = null;
        }
    }

    /// <summary>
    /// Same lookup as GetNavTarget, plus the command's stop distance; the outputs are null and 0
    /// when it fails.
    /// </summary>
    private bool TryGetNavTarget( Quest quest, out IImportantItem item, out float distance )
    {
        QuestSetNavigationAction navCommand = GetNavTargetCommand( quest );
        if ( navCommand != null )
        {
            item = ImportantItem.Find( navCommand.itemName );
            if ( item != null )
            {
                distance = navCommand.distance;
                return true;
            }
        }

        item = null;
        distance = 0;
        return false;
    }

	public bool IsActiveInUI( Quest quest )
    {
		return quest == ActiveInUI;
	}

    public bool IsPinned( Quest quest )
    {
        // A null quest is never pinned, even while PinnedQuest is 0.
        return quest != null && quest.GraphID == PinnedQuest;
    }

    public void PinQuest( int questID )
    {
        // Pins only ids that have a local quest. For the UI quest, passing the same stage as old
        // and new rewrites the current stage text with the new pin flag and without marking it
        // pending; the server is then told.
        QuestClient quest = Find( questID ) as QuestClient;
        if ( quest != null )
        {
            PinnedQuest = questID;

            if ( IsActiveInUI( quest ) )
            {
                QuestUIClient ui = quest.UI as QuestUIClient;
                ui.UpdateProgress( quest.CurrentStage, quest.CurrentStage );
            }

            NetworkRPC( "QuestPinned", questID );
        }
    }

    public int[] GetQuests( QuestFlag filter )
    {
        List<int> results = new List<int>();
        GetQuests( filter, results );
        return results.ToArray();
    }

    public void GetQuests( QuestFlag filter, List<int> results )
    {
        // Keeps quests whose Epic and Achievement bits exactly equal filter; other flags are
        // ignored. Example: filter Epic matches Epic|ShowInLog but not Epic|Achievement, and
        // filter 0 matches quests with neither bit.
        results.Clear();
        const QuestFlag typeMask = QuestFlag.Epic | QuestFlag.Achievement;
        for ( int n = 0; n < quests.Count; ++n )
        {
            if ( (quests[n].Graph.flags & typeMask) == filter )
                results.Add( quests[n].GraphID );
        }
    }

    public string Name( int id )
    {
        Quest quest = Find( id );
        return quest != null ? quest.Graph.Title() : string.Empty;
    }

    public string SummaryText( int id )
    {
        Quest quest = Find( id );
        return quest != null ? quest.Graph.Summary() : string.Empty;
    }

    public int Owner( int id )
    {
        Quest quest = Find( id );
        if ( quest != null )
            return ( quest.UI as QuestUIClient ).OwnerID;

        // Falls back to the local player's character id when the id has no local quest.
        return PlayerBase.Player.m_CharacterConfig.id;
    }

    public QuestStageInfo[] StageInfo( int id )
    {
        List<QuestStageInfo> results = new List<QuestStageInfo>();
        StageInfo( id, results );
        return results.ToArray();
    }

    public void StageInfo( int id, List<QuestStageInfo> results )
    {
        results.Clear();
        Quest quest = Find( id );
        if ( quest != null )
        {
            QuestUIClient ui = quest.UI as QuestUIClient;
            if ( ui != null )
            {
                List<string> texts = ui.StageText;
                // Clamping the stage into 0..Count means every stage below it is marked complete.
                // Example: with 4 texts, stage 2 marks the first two; stage -1 or 0 marks none;
                // stage 9 marks all four.
                int currentStage = Mathf.Clamp( quest.CurrentStage, 0, texts.Count );
                
                for ( int n = 0; n < texts.Count; ++n )
                {
                    results.Add( new QuestStageInfo()
                        {
                            name = texts[n],
                            complete = ( n < currentStage )
                        } );
                }
            }
        }
    }

    public bool HasNavigationTarget
    {
        get { return navigationTarget != null; }
    }

    public Vector3 NavigationTargetPosition
    {
        get
        {
            if ( navigationTarget != null )
                return navigationTarget.Position;
        
            return Vector3.zero;
        }
    }

    public QuestRewardsInfo RewardsInfo( int id )
    {
        return new QuestRewardsInfo()
            {
                xp = 25,
                gold = 100,
                currency = (int)Currency.Favours,
                items = new int[] { }
            };
    }

    /// <summary>
    /// Builds a new list on each get, with one POI per quest that has a resolvable item; only the
    /// UI quest's POI is active.
    /// </summary>
    public List<IPOI> QuestPOIs
    {
        get
        {
            List<IPOI> results = new List<IPOI>();
            for ( int n = 0; n < quests.Count; ++n )
            {
                Quest quest = quests[n];
                IImportantItem item = GetNavTarget( quest );
                if ( item != null )
                {
                    results.Add( new QuestManagerClient.QuestPOI()
                        {
                            ID = quest.GraphID,
                            Position = item.Position,
                            IsPOIActive = IsActiveInUI( quest )
                        } );
                }
            }

            return results;
        }
    }

    /// <summary>
    /// QuestClient objects are allocated from this pool when entries arrive and freed back to it
    /// when they are removed or a level unloads.
    /// </summary>
    private BaseObjectPool<QuestClient> questPool = new BaseObjectPool<QuestClient>( () => { return new QuestClient(); }, 256 );

    /// <summary>
    /// Item and stop distance last stored by UpdateNavTarget and read by OnNavigate and the
    /// navigation properties.
    /// </summary>
    private IImportantItem navigationTarget;
	private float navigationDistance;
	private bool updateEnabled;
}
