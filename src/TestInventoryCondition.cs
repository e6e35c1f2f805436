using UnityEngine;

/// <summary>
/// Compares the number of an item held by the player, against a value.
/// </summary>
[ControlFlowCondition("invQuery", "Test Inventory", 1000)]
public sealed class TestInventoryCondition : ControlFlowCondition
{
    /// <summary>
    /// Values below zero are parameter keys and are swapped for a passed parameter in Test; zero
    /// and above are used as given.
    /// </summary>
    [Item] // By editor convention you should always include the "item" argument first, so that the GUI builder makes sense.
    public int item;
    public int value; // By editor convention you should always include the "value" argument second, so that the GUI builder makes sense.
    public IntComparer comparer = IntComparer.Equals; // By editor convention you should always include the "comparer" argument last, so the GUI builder makes sense..

    /// <summary>
    /// Performs the comparison, in integer space.
    /// </summary>
    public override bool Test(ControlFlowContext context, int index)
    {
        // Replace any possible "parameters".
        int target = context.parameters != null ? context.parameters.Get(this.item) : this.item;
        // The item and the value are each resolved on their own, so either one, both or neither
        // may be parameterised.
        int value = context.parameters != null ? context.parameters.Get(this.value) : this.value;

        // Get and compare value.
        int current = context.playerStateProvider.Inventory.ItemCount(target);
        // Current count goes on the left, so GreaterThan means "holds more than value".
        return comparer.Compare(current, value);
    }
}
