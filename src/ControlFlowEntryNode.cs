/*
 * Root of a graph. It names the graph's state map and stores every other node by ID so that links
 * can be resolved through Find.
 */
using System.Collections.Generic;

public sealed class ControlFlowEntryNode : ControlFlowNode
{
    [ControlFlowStateMap]
    public int stateMap;
    public Dictionary<int, ControlFlowNode> nodes = new Dictionary<int, ControlFlowNode>();

    public override Type type => Type.Entry;

    /// <summary>
    /// The entry's own ID returns the entry itself. Any other ID comes from the dictionary, and an
    /// unknown ID gives null.
    /// </summary>
    public ControlFlowNode Find(int id)
    {
        if (this.id == id)
            return this;
        ControlFlowNode result;
        this.nodes.TryGetValue(id, out result);
        return result;
    }

    public override Status Execute(ControlFlowContext context) => Status.Complete;
}
