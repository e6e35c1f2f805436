using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

/// <summary>
/// Compares the number of an item type held by the player, against a value.
/// </summary>
[ControlFlowCondition("invType", "Test Inventory Item Type", 1000)]
public sealed class TestInventoryItemTypeCondition : ControlFlowCondition
{
    /// <summary>
    /// Stored as the enum name in the data file, so renaming an ItemType member breaks graphs saved
    /// with the old name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ItemType item; // By editor convention you should always include the "item" argument first, so that the GUI builder makes sense.
    public int value; // By editor convention you should always include the "value" argument second, so that the GUI builder makes sense.
    public IntComparer comparer = IntComparer.Equals; // By editor convention you should always include the "comparer" argument last, so the GUI builder makes sense..

    /// <summary>
    /// Performs the comparison, in integer space.
    /// </summary>
    public override bool Test(ControlFlowContext context, int index)
    {
        // Replace any possible "parameters".
        ItemType target = this.item;
        int value = context.parameters != null ? context.parameters.Get(this.value) : this.value;

        // Get and compare value.
        int current = context.playerStateProvider.Inventory.ItemCountOfType(target);
        // Current count goes on the left, so e.g. LessThan with value 3 passes while the player
        // holds 0, 1 or 2 of that type.
        return comparer.Compare(current, value);
    }
}
