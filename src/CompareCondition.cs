using UnityEngine;

/// <summary>
/// Compares two values against each other.
/// </summary>
[ControlFlowCondition("compare", "Compare", 1000)]
public sealed class CompareCondition : ControlFlowCondition
{
    public int lhs;
    public int rhs;
    public IntComparer comparer = IntComparer.Equals;

    /// <summary>
    /// Performs the comparison, in integer space.
    /// </summary>
    public override bool Test(ControlFlowContext context, int index)
    {
        // Replace any possible "parameters".
        int lhs = context.parameters != null ? context.parameters.Get(this.lhs) : this.lhs;
        int rhs = context.parameters != null ? context.parameters.Get(this.rhs) : this.rhs;

        return comparer.Compare(lhs, rhs);
    }
}
