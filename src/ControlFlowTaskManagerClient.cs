/*
 * Client side of control flow. Task creation calls become RPCs and always return true once sent.
 * Execute and ExecuteAutonomous run a single node named by the server's task and return its status
 * as the reply. Both reuse the one shared context from the Context property, rewriting its state
 * map, owner and parameters before each run. The player, UI, log and map hooks are carried out
 * through client singletons. OnEnable registers the static Instance and OnDisable clears it.
 */
using System;
using UnityEngine;
using Framework;

/// <summary>
/// Handles execution of ControlFlow tasks for the client.
/// </summary>
public sealed class ControlFlowTaskManagerClient : ControlFlowTaskManager
{
    /// <summary>
    /// Null while this component is disabled.
    /// </summary>
    public static ControlFlowTaskManagerClient Instance { get; private set; }

    /// <summary>
    /// Built on first use and reused after that; every Execute call overwrites stateMap, owner and
    /// parameters on this one shared context. The providers live on the character, which can come
    /// after the first use, so they are read on every use.
    /// </summary>
    public ControlFlowContext Context
    {
        get
        {
            if (this.context == null)
            {
                this.context = new ControlFlowContext();
                this.context.manager = this;
            }
            this.context.stateProvider = ImportantItemStateClient.Instance;
            this.context.questManager = QuestManagerClient.Instance;
            this.context.variablesProvider = QuestVariablesClient.Instance;
            this.context.statisticProvider = QuestStatisticsClient.Instance;
            this.context.playerStateProvider = PlayerStateClient.Instance;
            return this.context;
        }
    }

    /// <summary>
    /// Stays null until the first Context read creates it.
    /// </summary>
    private ControlFlowContext context;

    protected override void OnEnable()
    {
        base.OnEnable();
        Instance = this;
        // Only the quest manager is assigned on this manager. The other provider properties stay
        // unset, and node execution here gets its providers through Context instead.
        this.QuestManager = QuestManagerClient.Instance;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Instance = null;
    }

    public override void NetworkInitialise()
    {
        // False builds the sync array in its client mode.
        this.Initialise(false);
    }

    public override bool CreateTask(int id, IImportantItem owner, ControlFlowParameters parameters)
    {
        // Parameterised task creation is not available on the client and throws.
        throw new System.NotImplementedException();
    }

    public override bool CreateTask(int graphID, IImportantItem owner)
    {
        // Forwards by key, so owner must not be null.
        return this.CreateTask(graphID, owner.key);
    }

    public override bool CreateTask(int graphID, string ownerKey)
    {
        this.NetworkRPC("CreateTask", graphID, ownerKey);
        return true;
    }

    public override bool CreateTask(IImportantItem owner, int interactID)
    {
        // Uses the same RPC name as the graph overload, with the owner key first and the interact
        // ID second.
        this.NetworkRPC("CreateTask", owner.key, interactID);
        return true;
    }

    public override bool CreateTask(string ownerKey, int interactID)
    {
        this.NetworkRPC("CreateTask", ownerKey, interactID);
        return true;
    }

    public override bool CreateAutonomousTask(int graphID)
    {
        this.NetworkRPC("CreateAutonomousTask", graphID);
        return true;
    }

    public override bool Stop(int id)
    {
		// Stopping a task from the client throws.
		throw new System.NotImplementedException();
	}

    /// <summary>
    /// Executes the CONTROL FLOW requested by the server.
    /// </summary>
    [NetworkRPC]
    public ControlFlowNode.Status Execute(string itemKey, int graphID, int interactID, int nodeID)
    {
        // Before the character exists no item is registered either.
        IImportantItem item = ImportantItemStateClient.Instance != null ? ImportantItemStateClient.Instance.Find(itemKey) : null;
        // An unknown key, or a missing item state instance, skips straight to the final Complete.
        if (item != null)
        {
            // If the interact is -1, start the task from the main graph.
            if (interactID == -1)
            {
                // The database returns null for an unknown ID and logs unless the ID is 0. The as
                // cast also yields null if the stored root is not an entry node.
                ControlFlowEntryNode controlFlow = (ControlFlowNode)this.Database.ControlFlow(graphID) as ControlFlowEntryNode;
                if (controlFlow != null)
                {
                    ControlFlowNode node = controlFlow.Find(nodeID);
                    if (node != null)
                    {
                        // Each Context read runs the getter again, refreshing the providers before
                        // these fields are overwritten.
                        this.Context.stateMap = this.Database.StateMap(controlFlow.stateMap);
                        this.Context.owner = item;
                        // The main graph runs without parameters, so negative placeholder keys in
                        // its fields are not substituted.
                        this.Context.parameters = null;
                        // The node runs once, right away, and its status goes back to the server
                        // as the RPC reply.
                        return node.Execute(this.Context);
                    }
                }
            }

            {
                // Otherwise start a configuration graph.
                ImportantItemHandler handler = item as ImportantItemHandler;
                // Only ImportantItemHandler items carry interact configurations, and any other
                // item ends in Complete.
                if (handler != null)
                {
                    InteractableConfiguration config = handler.InteractConfig;
                    if (config != null)
                    {
                        // The interact ID selects one element, and that element's graph field
                        // names the graph to look up.
                        InteractableElementConfiguration element = config.ElementAt(interactID);
                        if (element != null)
                        {
                            ControlFlowEntryNode controlFlow = (ControlFlowNode)this.Database.ControlFlow(element.graph) as ControlFlowEntryNode;
                            if (controlFlow != null)
                            {
                                ControlFlowNode node = controlFlow.Find(nodeID);
                                if (node != null)
                                {
                                    this.Context.stateMap = this.Database.StateMap(controlFlow.stateMap);
                                    this.Context.owner = item;
                                    // The element's own parameters let the same graph resolve
                                    // placeholders differently for each element.
                                    this.Context.parameters = element.parameters;
                                    return node.Execute(this.Context);
                                }
                            }
                        }
                    }
                }
            }
        }

        // If all else fails just Complete - botched controlflows shouldnt hang the system.
        return ControlFlowNode.Status.Complete;
    }

    /// <summary>
    /// Executes the CONTROL FLOW requested by the server.
    /// </summary>
    [NetworkRPC]
    public ControlFlowNode.Status ExecuteAutonomous(int graphID, int nodeID)
    {
        // An autonomous graph has no owner and no parameters, so only the graph and node IDs are
        // needed.
        ControlFlowEntryNode controlFlow = (ControlFlowNode)this.Database.ControlFlow(graphID) as ControlFlowEntryNode;
        if (controlFlow != null)
        {
            ControlFlowNode node = controlFlow.Find(nodeID);
            if (node != null)
            {
                this.Context.stateMap = this.Database.StateMap(controlFlow.stateMap);
                this.Context.owner = null;
                this.Context.parameters = null;
                return node.Execute(this.Context);
            }
        }

        // As in Execute, a missing graph or node reports Complete.
        return ControlFlowNode.Status.Complete;
    }

    public override void PlayerAnimaion(string animation)
    {
        // Assumes PlayerBase.Player is set when a graph calls this.
        PlayerBase.Player.GraphPlayAnim(animation);
    }

    public override void AddPlayerModule(int moduleID)
    {
        PlayerBase.Player.GraphAddModule(moduleID);
    }

    public override void TeleportPlayer(IImportantItem item)
    {
        PlayerBase.Player.GraphTeleport(item.Position, item.Rotation);
    }

    public override void ShowModalUI(ModalUICommand.DialogType type, int parameter)
    {
        // How parameter is used depends on the dialog type. Shop passes it to the shop dialog,
        // Dungeon ignores it, and every other type passes it to the tutorial.
        switch (type)
        {
            case ModalUICommand.DialogType.Shop:
                UIShop.ShowShopDialog(parameter);
                break;
            case ModalUICommand.DialogType.Dungeon:
                MapDefinition mapDefinition = GameCoreClient.Instance.currentMap as MapDefinition;
                // The exit dialog opens only when the current map is a MapDefinition that reports
                // being a dungeon. Otherwise nothing is shown.
                if (mapDefinition != null && mapDefinition.IsDungeon())
                    UIDungeonDialog.ShowDungeonExitDialog(null);
                break;
            default:
                UITutorialController.ShowTutorial(parameter);
                break;
        }
    }

    public override void SendToGameLog(int textID)
    {
        string entry = GameCoreClient.TextDatabase.Text(textID);
        UIGameLog.AddMessage(entry, false);
    }

    public override void LoadMap(int mapID, string zoneEntryPoint)
    {
        BaseMapDefinition map = GameCore.MapDatabase.Definition(mapID);
        // Minigame maps are loaded by ID alone. Every other map transitions with zoneEntryPoint.
        if (map is MiniGameDefinition)
        {
            GameCoreClient.LoadMinigame(mapID);
        }
        else
        {
            GameCoreClient.TransitionToZone(mapID, zoneEntryPoint);
        }
    }

    /// <summary>
    /// Reads the local player's combat state on every access.
    /// </summary>
    public override bool InCombat => PlayerBase.Player.CombatHandler().IsInCombat();
}
