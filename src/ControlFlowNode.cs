using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

/// <summary>
/// The base class for all Control Flow Nodes.
/// </summary>
[System.Serializable]
[JsonConverter(typeof(ControlFlowNodeNodeJsonConverter))]
public abstract class ControlFlowNode
{
	public int id;

    [JsonConverter(typeof(StringEnumConverter))]
	public abstract Type type { get; }

    /// <summary>
    /// Link order is priority: Advance takes the first linked node whose Test passes.
    /// </summary>
    public List<int> links = new List<int>(); // Each link will have a condition node attached.

	public enum Status
	{
        Complete,
		Running,
        /// <summary>
        /// Deferred means the node belongs to the other side of the network and must be run there.
        /// </summary>
        Deferred,
    }

	/// <summary>
	/// This defines the call order of a node. This function allows repeated execution of the control flow branch.
	/// </summary>
	/// <param name="context">The control flow context for the current node.</param>
	public abstract Status Execute(ControlFlowContext context);

    public enum Type
    {
        Entry = 1,
        Command = 2,
        Delay = 3,
        While = 4,
        Selector = 5,
        Condition = 6,
    }

    /// <summary>
    /// Called when the node is entered. E.g. initialize things here!
    /// </summary>
    /// <param name="context">The control flow context for the current node.</param>
    public virtual void Enter(ControlFlowContext context)
	{

	}

    /// <summary>
    /// Called when the node is exited.
    /// </summary>
    /// <param name="context">The control flow context for the current node.</param>
    public virtual void Exit(ControlFlowContext context)
	{

	}

	/// <summary>
	/// Identifies the next node using the context of the running instance (and possibly the global instance too!).
	/// The determination of which node to process is made within overriddable function as the logic to be applied depends on
	/// the node type.
	/// </summary>
	/// <returns>The next node to be now running. Or NULL.</returns>
	public virtual ControlFlowNode Advance(ControlFlowEntryNode graph, ControlFlowContext context)
	{
		if (!this.links.IsNullOrEmpty())
		{
			for (int i = 0; i < this.links.Count; i++)
			{
				// IDs that are not found are skipped instead of ending the search.
				var node = graph.Find(this.links[i]);
				if (node != null && node.Test(context))
					return node;
			}
		}
		// No links, or no passing link, ends the task.
		return null;
	}

    /// <summary>
    /// This function is called in relation to the parent nodes logic.
    /// When called it should confirm that this node should be executed next within the graph.
    /// As such, subclasses are free to resolve conditions like "has the player finished this dialog or not".
    /// </summary>
    public virtual bool Test(ControlFlowContext context)
	{
		return true;
	}
}
