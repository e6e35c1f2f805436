/*
 * Runs its command only when the command's serverOwned flag matches this manager's IsServer.
 * Otherwise it returns Deferred so the task can hand the step to the other side. A null command
 * completes at once.
 */
using UnityEngine;

/// <summary>
/// Represents the node containing an executable command.
/// </summary>
public sealed class ControlFlowCommandNode : ControlFlowNode
{
    public ControlFlowCommand command;

    public override Type type => Type.Command;

    public override Status Execute(ControlFlowContext context)
    {
        if (this.command != null)
        {
            if (this.command.serverOwned == context.manager.IsServer)
            {
                this.command.Execute(context);
            }
            else
            {
                return Status.Deferred;
            }
        }
        return Status.Complete;
    }
}
