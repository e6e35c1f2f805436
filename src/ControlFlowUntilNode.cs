/// <summary>
/// Holds the graph, returning Running on each tick until its conditions pass. With no conditions
/// set, it completes at once.
/// </summary>
public sealed class ControlFlowUntilNode : ControlFlowNode
{
    public ControlFlowConditionArray conditions;

    public override Type type => Type.While;

    public override Status Execute(ControlFlowContext context)
    {
        if (conditions != null)
            return conditions.Test(context) ? Status.Complete : Status.Running;
        return Status.Complete;
    }
}
