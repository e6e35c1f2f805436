/// <summary>
/// A graph node that does nothing when executed. Its Test gates entry through its condition array
/// and passes when no array is set.
/// </summary>
public sealed class ControlFlowConditionNode : ControlFlowNode
{
    public ControlFlowConditionArray conditions;
    public override Type type => Type.Condition;
    public override Status Execute(ControlFlowContext context) => ControlFlowNode.Status.Complete;
    public override bool Test(ControlFlowContext context)
    {
        if (conditions != null)
            return conditions.Test(context);
        return true;
    }
}
