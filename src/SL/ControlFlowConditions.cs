/*
 * Implements the concrete conditions that graphs test: integer variables and their bits, random
 * chance, the owner's identity and graphs, player level, difficulty, character, combat, toy
 * connection, wielded weapons, quest state and stage, and item state flags. Each Test reads from
 * the ControlFlowContext's providers and returns a bool, and many first pass their fields through
 * context.parameters when that is present. The boolean comparer fields decide the polarity: the
 * test passes when the observed fact equals comparer.
 */
using UnityEngine;
using Framework;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SL
{
[ControlFlowCondition("var", "Test Variable", 1000)]
public sealed class TestVariableCondition : ControlFlowCondition
{
    [QuestObjective]
    public int variable;
    public IntComparer comparer;
    public int value;
    public override bool Test(ControlFlowContext context, int index)
    {
        // The variable id and the operand may both be substituted; the comparer receives the
        // stored variable's value first and the operand second.
        var modifiedvariable = context.parameters != null ? context.parameters.Get(variable) : variable;
        var modifiedvalue    = context.parameters != null ? context.parameters.Get(value) : value;
        var intvalue = context.variablesProvider.GetVariable (modifiedvariable);
        return comparer.Compare(intvalue, modifiedvalue);
    }
}
[ControlFlowCondition("testBits", "Test Variable Bits", 1000)]
public sealed class TestVariableBitsCondition : ControlFlowCondition
{
    [QuestObjective]
    public int variable;
    public int value;
    public FlagComparer comparer = FlagComparer.Equals;
    public override bool Test(ControlFlowContext context, int index)
    {
        var modifiedvariable = context.parameters != null ? context.parameters.Get(variable) : variable;
        var modifiedvalue    = context.parameters != null ? context.parameters.Get(value) : value;
        var intvalue = context.variablesProvider.GetVariable (modifiedvariable);
        return comparer.Compare(intvalue, modifiedvalue);
    }
}
[ControlFlowCondition("rand", "Random Chance", 1000)]
public sealed class RandomChanceCondition : ControlFlowCondition
{
    public int chance;
    public override bool Test(ControlFlowContext context, int index)
    {
        // Range(0,101) gives 0 to 100 inclusive, so chance 30 passes on 31 of the 101 outcomes,
        // chance 100 or more always passes, and chance 0 still passes when 0 is drawn.
        int random = UnityEngine.Random.Range(0,101);
        return random <= chance;
    }
}
#region Game conditions
[ControlFlowCondition("owner", "Test Owner", 1000)]
public sealed class TestOwnerCondition : ControlFlowCondition
{
    public string itemName;
    public bool comparer;
    public override bool Test(ControlFlowContext context, int index)
    {
        // With no owner the test fails, whatever comparer says.
        if (context.owner == null)
        {
            return false;
        }
        var name = context.parameters != null ? context.parameters.Get(itemName) : itemName;
        // This is an ordinal, case-sensitive match on the owner's key: comparer true requires a
        // match, and false requires a mismatch.
        var result = context.owner.key.Equals(name, System.StringComparison.Ordinal);
        return result == comparer;
    }
}
[ControlFlowCondition("graph", "Test Graph On Self", 1000)]
public sealed class TestGraphCondition : ControlFlowCondition
{
    [ControlFlowGraph]
    public int graph;
    public bool comparer;
    public override bool Test(ControlFlowContext context, int index)
    {
        var modifiedgraph = context.parameters != null ? context.parameters.Get(graph) : graph;
        // Asks whether the graph is running on this owner; the owner is passed on even when null.
        bool res = context.manager.IsActive(modifiedgraph, context.owner);
        return res == comparer;
    }
}
[ControlFlowCondition("level", "Test Level", 1000)]
public class TestLevelCondition : ControlFlowCondition
{
    public IntComparer comparer;
    public int value;
    public override bool Test(ControlFlowContext context, int index)
    {
        int level = context.playerStateProvider.PlayerLevel;
        // value is used as stored, without parameter substitution.
        return comparer.Compare(level, value);
    }
}
[ControlFlowCondition("difficulty", "Test Difficulty", 1000)]
public sealed class TestDifficultyCondition : TestLevelCondition
{
    public override bool Test(ControlFlowContext context, int index)
    {
        // Reuses comparer and value from TestLevelCondition; only the measured quantity differs.
        int difficulty = context.playerStateProvider.m_CurrentDifficulty.Value;
        return comparer.Compare(difficulty, value);
    }
}

[ControlFlowCondition("character", "Test Character", 1000)]
public sealed class TestCharacterCondition : TestLevelCondition
{
    public override bool Test(ControlFlowContext context, int index)
    {
        // Unlike the level and difficulty tests, the operand here may be substituted.
        var modifiedvalue = context.parameters != null ? context.parameters.Get(value) : value;
        int characterId = context.playerStateProvider.CharacterID();
        return comparer.Compare(characterId, modifiedvalue);
    }
}
[ControlFlowCondition("combat", "In Combat", 1000)]
public sealed class TestCombatCondition : ControlFlowCondition
{
    public bool comparer;
    public override bool Test(ControlFlowContext context, int index)
    {
        bool res = context.manager.InCombat;
        return res == comparer;
    }
}
[ControlFlowCondition("toy", "Test Toy Connection", 1000)]
public sealed class TestToyCondition : ControlFlowCondition
{
    public bool comparer;

    public override bool Test(ControlFlowContext context, int index)
    {
        bool res = context.playerStateProvider.IsToyConnected;
        return comparer == res;
    }
}
[ControlFlowCondition("weapon", "Test Weapon", 1000)]
public sealed class TestWeaponCondition : TestLevelCondition
{
    public override bool Test(ControlFlowContext context, int index)
    {
        var modifiedvalue = context.parameters != null ? context.parameters.Get(value) : value;
        var inventory = context.playerStateProvider.Inventory;
        if (inventory != null)
        {
            // Treats value as a weapon id, so the inherited comparer is ignored; a missing
            // inventory fails the test.
            return inventory.IsWielding(modifiedvalue);
        }
        return false;
    }
}
[ControlFlowCondition("weaponType", "Test Weapon Type", 1000)]
public sealed class TestWeaponTypeCondition : ControlFlowCondition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public ConditionalData.WieldType weapon;
    public override bool Test(ControlFlowContext context, int index)
    {
        var inventory = context.playerStateProvider.Inventory;
        if (inventory != null)
        {
            // The test passes for any result other than -1.
            return inventory.IsWielding(weapon, true) != -1;
        }
        return false;
    }
}
[ControlFlowCondition("quest", "Test Quest State", 1000)]
public sealed class TestQuestCondition : ControlFlowCondition
{
    [Quest]
    public int variable;
    public IntComparer comparer = IntComparer.NotEquals;
    [JsonConverter(typeof(StringEnumConverter))]
    public Quest.State value = Quest.State.Complete;
    public override bool Test(ControlFlowContext context, int index)
    {
        var modifiedvariable = context.parameters != null ? context.parameters.Get(variable) : variable;
        var questmanager = context.questManager;
        // Active is checked before complete, and a quest that is neither counts as Pending. With
        // the defaults NotEquals and Complete, the test passes while the quest is pending or
        // active.
        var state = (Quest.State)(questmanager.IsActive(modifiedvariable) ? Quest.State.Active :
                        (questmanager.IsComplete(modifiedvariable) ? Quest.State.Complete : Quest.State.Pending));
        return comparer.Compare((int)state, (int)value);
    }
}
[ControlFlowCondition("stage", "Test Quest Stage", 1000)]
public sealed class TestQuestStageCondition : ControlFlowCondition
{
    [Quest]
    public int quest;
    public int value;
    public IntComparer comparer = IntComparer.NotEquals;
    public override bool Test(ControlFlowContext context, int index)
    {
        var modifiedquest = context.parameters != null ? context.parameters.Get(quest) : quest;
        // The stage is compared as returned, and value is not substituted.
        var progess = context.questManager.CurrentStage(modifiedquest);
        return comparer.Compare(progess, value);
    }
}
[ControlFlowCondition("item", "Test Item State", 1000)]
public sealed class TestItemStateCondition : ControlFlowCondition
{
    public string name;
    public IntComparer comparer = IntComparer.Equals;
    [JsonConverter(typeof(StringEnumConverter))]
    public ImportantItem.State state = ImportantItem.State.Interacted;
    public override bool Test(ControlFlowContext context, int index)
    {
        var modifiedname = context.parameters != null ? context.parameters.Get(name) : name;
        var itemstate = context.stateProvider.GetState(modifiedname);

        // Masks the item's flags with the chosen ones and compares the result with the chosen
        // ones, so Equals passes only when every chosen bit is set. For example, chosen 0b011 and
        // item 0b001 give 0b001, which fails. NotEquals passes when at least one chosen bit is
        // clear.
        return comparer.Compare((int)state & (int)itemstate, (int)state);
    }
}
[ControlFlowCondition("self", "Test Self State", 1000)]
public sealed class TestSelfStateCondition : ControlFlowCondition
{
    public IntComparer comparer = IntComparer.Equals;
    [JsonConverter(typeof(StringEnumConverter))]
    public ImportantItem.State state = ImportantItem.State.Interacted;
    public override bool Test(ControlFlowContext context, int index)
    {
        if (context.owner == null)
        {
            return false;
        }
        var itemstate = context.stateProvider.GetState(context.owner.Key);
        // The same mask test as TestItemStateCondition, applied to the owner's own state.
        return comparer.Compare((int)state & (int)itemstate, (int)state);
    }
}
#endregion Game conditions
}
