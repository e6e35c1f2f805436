/*
 * Pauses the graph for a set or randomised time. Enter loads the context's shared timer, and each
 * Execute subtracts unscaled frame time until the timer reaches zero or below.
 */
using Framework;
using UnityEngine;

/// <summary>
/// Waits a period of time before progressing down the tree.
/// </summary>
public sealed class ControlFlowDelayNode : ControlFlowNode
{
    public float time;
    public float range;

    public override ControlFlowNode.Type type => ControlFlowNode.Type.Delay;

    public override void Enter(ControlFlowContext context)
    {
        // Worked example: with time 3 and range 2, the wait is drawn from 3 to 5 seconds. A range
        // near zero skips the random draw and uses time exactly.
        if (!this.range.NearZero())
            context.timer = Random.Range(this.time, this.time + this.range);
        else
            context.timer = this.time;
    }

    public override ControlFlowNode.Status Execute(ControlFlowContext context)
    {
        context.timer -= Time.unscaledDeltaTime;
        return context.timer <= 0 ? ControlFlowNode.Status.Complete : ControlFlowNode.Status.Running;
    }
}
