/*
 * Picks a branch by walking links. The first linked node that is not a condition is returned at
 * once. A condition node that passes becomes the new position, and its own links are scanned the
 * same way. This means condition nodes are passed through and never become the task's current
 * node. A node with no links, or a scan where nothing qualifies, ends the graph with null.
 */
using Framework;
using UnityEngine;

public sealed class ControlFlowSelectorNode : ControlFlowNode
{
    public override Type type => Type.Selector;

    public override Status Execute(ControlFlowContext context) => Status.Complete;

    public override ControlFlowNode Advance(ControlFlowEntryNode graph, ControlFlowContext context)
    {
        ControlFlowNode node = this;
        while (node != null)
        {
            ControlFlowNode nextNode = null; // If NULL at the end of the loop exit.
            if (node.links.IsNullOrEmpty())
                return null;
            for (int i = 0; i < node.links.Count; i++)
            {
                var child = graph.Find(node.links[i]);
                if (child != null)
                {
                    // Link order decides. A non-condition child listed before a passing condition
                    // wins, even without any test.
                    if (child.type != ControlFlowNode.Type.Condition)
                        return child; // Nodes other than conditions are to be processed directly.
                    else if (child.Test(context))
                    {
                        nextNode = child;
                        break;
                    }
                }
            }
            node = nextNode;
        }

        return null;
    }
}
