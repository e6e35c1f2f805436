/*
 * Runs one graph instance over repeated Tick calls, using a private context that Initialise fills
 * from the manager. Initialise must therefore come before the first Tick. Tick executes the
 * current node, and a Complete result exits it, advances along its links and enters the next node
 * within the same call. Several instant nodes can therefore run in one tick. Running waits for the
 * next Tick. Deferred sends the node to the other side by RPC and blocks progress until the reply
 * reaches OnReply, which advances the graph.
 */
using UnityEngine;

/// <summary>
/// Represents an instance of a control flow task.
/// </summary>
public class ControlFlowTask
{
    public IImportantItem Owner => this.context.owner;

    public ControlFlowEntryNode graph { get; private set; }

    public ControlFlowNode currentNode { get; private set; }

    private ControlFlowContext context = new ControlFlowContext();

    /// <summary>
    /// Set when a Deferred node is sent off, and cleared only by OnReply.
    /// </summary>
    private bool waitingForClient = false;

    public void Initialise(ControlFlowEntryNode graph, IImportantItem owner, ControlFlowParameters parameters, ControlFlowTaskManager manager, int interactID = -1)
    {
        this.context.owner = owner;
        this.context.manager = manager;
        // A graph whose stateMap is 0 gets a null state map without an error being logged.
        this.context.stateMap = manager.Database.StateMap(graph.stateMap);
        this.context.parameters = parameters;
        this.context.stateProvider = manager.ItemState;
        this.context.questManager = manager.QuestManager;
        this.context.variablesProvider = manager.QuestVariables;
        this.context.statisticProvider = manager.QuestStatistics;
        this.context.playerStateProvider = manager.PlayerState;
        this.context.interactID = interactID;

        this.graph = graph;
        this.currentNode = graph;
        // The entry node is entered like any other, so its Exit pairs with this call when Tick
        // first advances.
        this.currentNode.Enter(this.context);
    } 

    /// <summary>
    /// Progresses through the next node in the control flow graph.
    /// </summary>
    /// <returns>Whether another tasks is expected to execute.</returns>
    public bool Tick()
    {
        while (this.currentNode != null)
        {
            // Once a node has been deferred, every Tick returns true here without executing it
            // again until the reply arrives.
            if (this.waitingForClient)
                return true; // If waiting for the client progress is paused until they respond..

            ControlFlowNode.Status status = this.currentNode.Execute(this.context);
            // Running and Deferred both keep the task alive. Only Deferred needs extra work before
            // returning.
            if (status != ControlFlowNode.Status.Complete)
            {
                switch (status)
                {
                    case ControlFlowNode.Status.Deferred:
                    {
                        // Dirty local states so dependent tasks remain consistent.
                        if (this.context.owner == null)
                        {
                            // No owner means an autonomous graph, so only the graph and node IDs
                            // are sent, matching ExecuteAutonomous on the client. The reply's
                            // value is ignored, and any reply advances the graph.
                            this.context.manager
                                .NetworkRPCWithReply<ControlFlowNode.Status>("ExecuteAutonomous", graph.id, this.currentNode.id)
                                .HandleReply((ControlFlowNode.Status reply) => OnReply()); 
                        }
                        else
                        {
                            this.context.manager.ItemState.states.DirtyValue(this.context.owner.Key);
                            // The Execute RPC is issued only when AfterNextSync fires, after the
                            // owner's state was marked dirty just above.
                            this.context.manager.ItemState.AfterNextSync(() =>
                            {
                                this.context.manager
                                    .NetworkRPCWithReply<ControlFlowNode.Status>("Execute", this.context.owner.key, graph.id, this.context.interactID, this.currentNode.id)
                                    .HandleReply((ControlFlowNode.Status reply) => OnReply()); 
                            });
                        }
                        // Set immediately, while the reply is still outstanding, so intervening
                        // Ticks stop at the waitingForClient check.
                        this.waitingForClient = true;
                    }
                    break;
                }
                return true;
            }

            this.currentNode.Exit(this.context);
            // A null result from Advance ends the loop, and Tick then reports that the task has
            // finished.
            this.currentNode = this.currentNode.Advance(this.graph, this.context);
            if (this.currentNode != null)
                this.currentNode.Enter(this.context);
        }

        // False tells the caller that the graph reached its end and the task can be dropped.
        return false;
    }

    private void OnReply()
    {
        this.waitingForClient = false;
        // Repeats the exit, advance and enter steps that Tick performs on Complete. The new node
        // executes on the following Tick.
        this.currentNode.Exit(context);
        this.currentNode = this.currentNode.Advance(this.graph, this.context);
        if (this.currentNode != null)
            this.currentNode.Enter(this.context);
    }
}
