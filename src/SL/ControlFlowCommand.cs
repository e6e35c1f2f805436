/*
 * Defines the commands a control-flow graph can run. Each is a serializable class whose Execute
 * reads its fields and acts through the ControlFlowContext it is given. Most commands first pass
 * each field through context.parameters when that is non-null, so a graph run with parameters can
 * substitute values; otherwise they use the stored field. The context's providers do the work:
 * variablesProvider for integer variables, stateProvider for named items and their state flags,
 * playerStateProvider for loot, inventory and toy hardware, statisticProvider for collection
 * counts, and manager for tasks, UI and player actions. Several commands inherit from another only
 * to reuse its fields, and override Execute entirely.
 */
using System.Reflection;
using UnityEngine;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Newtonsoft.Json.Converters;

namespace SL
{
[ControlFlowCommand("log", "Debug Log", 901)]
public sealed class DebugLogCommand : ControlFlowCommand
{
    public string text;
    /// <summary>
    /// Overridden to false here; the same override recurs on the animation, UI, game-log, teleport,
    /// module and toy commands below.
    /// </summary>
    public override bool serverOwned{get{return false;}}
    public override void Execute(ControlFlowContext context)
    {
        var modified = context.parameters != null ? context.parameters.Get(text) : text;
        UnityEngine.Debug.Log(modified);
    }
}
[ControlFlowCommand("setVar", "Set Variable", 100)]
public sealed class SetVariableCommand : ControlFlowCommand
{
    [QuestObjective]
    public int variable;
    public int value;
    public IntOperator operation = IntOperator.Equals;

    public override void Execute(ControlFlowContext context)
    {
        var modifiedvariable = context.parameters != null ? context.parameters.Get(variable) : variable;
        var modifiedvalue    = context.parameters != null ? context.parameters.Get(value) : value;
        // This is a read-modify-write: the current value is fetched, combined with the operand by
        // the chosen operator, and stored back under the same, possibly substituted, variable id.
        var intvalue = context.variablesProvider.GetVariable (modifiedvariable);
        intvalue = operation.Execute(intvalue, modifiedvalue);
        context.variablesProvider.SetVariable(modifiedvariable, intvalue);
    }
}
[ControlFlowCommand("setBits", "Set Variable Bits", 100)]
public sealed class SetVariableBitsCommand : ControlFlowCommand
{
    [QuestObjective]
    public int variable;
    public int value;
    public FlagOperator operation = FlagOperator.Equals;

    public override void Execute(ControlFlowContext context)
    {
        var modifiedvariable = context.parameters != null ? context.parameters.Get(variable) : variable;
        var modifiedvalue    = context.parameters != null ? context.parameters.Get(value) : value;
        var intvalue = context.variablesProvider.GetVariable (modifiedvariable);
        // FlagOperator works on unsigned values, so both operands are cast to uint and the result
        // back to int; in the default unchecked context these casts keep the bit pattern, so -1
        // travels as 0xFFFFFFFF and comes back as -1.
        intvalue = (int) operation.Execute((uint)intvalue, (uint)modifiedvalue);
        context.variablesProvider.SetVariable(modifiedvariable, intvalue);
    }
}
[ControlFlowCommand("randVar", "Randomise Variable", 100)]
public sealed class RandomiseVariableCommand : ControlFlowCommand
{
    [QuestObjective]
    public int variable;
    public int min;
    public int max;
    public override void Execute(ControlFlowContext context)
    {
        var modifiedvariable = context.parameters != null ? context.parameters.Get(variable) : variable;
        var modifiedmin      = context.parameters != null ? context.parameters.Get(min) : min;
        var modifiedmax      = context.parameters != null ? context.parameters.Get(max) : max;
        // Random.Range with int arguments excludes its upper bound, so one is added to make max
        // inclusive: min 1 and max 6 yield 1 to 6.
        var randomised       = UnityEngine.Random.Range(modifiedmin, modifiedmax + 1);
        // The variable is overwritten, not combined with its previous value.
        context.variablesProvider.SetVariable(modifiedvariable, randomised);
    }
}
[ControlFlowCommand("activate", "Activate Item", 202)]
public class ActivateItemCommand : ControlFlowCommand
{
    public string itemName;
    public override void Execute(ControlFlowContext context)
    {
        var name = context.parameters != null ? context.parameters.Get(itemName) : itemName;
        // True makes the named item active; DeactivateItemCommand calls the same method with
        // false.
        context.stateProvider.Activate(name, true);
    }
}
/// <summary>
/// Inherits itemName from ActivateItemCommand and differs only in the flag passed to Activate.
/// </summary>
[ControlFlowCommand("deactivate", "Deactivate Item", 203)]
public sealed class DeactivateItemCommand : ActivateItemCommand
{
    public override void Execute(ControlFlowContext context)
    {
        var name = context.parameters != null ? context.parameters.Get(itemName) : itemName;
        context.stateProvider.Activate(name, false);
    }
}
[ControlFlowCommand("deactivateSelf", "Deactivate Self", 102)]
public class DeactivateSelfCommand : ControlFlowCommand
{
    public override void Execute(ControlFlowContext context)
    {
        // Acts on the item that owns the running graph, identified by its Key, so it needs a
        // non-null owner.
        context.stateProvider.Activate(context.owner.Key, false);
    }
}
/// <summary>
/// Derives from DeactivateSelfCommand but replaces Execute completely, so nothing is deactivated;
/// it only sets the Interacted flag on the owner.
/// </summary>
[ControlFlowCommand("interactSelf", "Set Interacted On Self", 103)]
public sealed class InteractSelfCommand : DeactivateSelfCommand
{
    public override void Execute(ControlFlowContext context)
    {
        context.stateProvider.SetState(context.owner.Key, ImportantItem.State.Interacted);
    }
}
/// <summary>
/// Undoes InteractSelfCommand by clearing the owner's Interacted flag; as with that class, the base
/// deactivation is not run.
/// </summary>
[ControlFlowCommand("clearInteractSelf", "Clear Interacted On Self", 104)]
public sealed class ClearInteractSelfCommand : DeactivateSelfCommand
{
    public override void Execute(ControlFlowContext context)
    {
        context.stateProvider.ClearState(context.owner.Key, ImportantItem.State.Interacted);
    }
}
[ControlFlowCommand("clearState", "Clear Item State", 204)]
public sealed class ClearItemStateCommand : ControlFlowCommand
{
    public string itemName;
    [JsonConverter(typeof(StringEnumConverter))]
    public ImportantItem.State state = ImportantItem.State.Interacted;
    public override void Execute(ControlFlowContext context)
    {
        var name = context.parameters != null ? context.parameters.Get(itemName) : itemName;
        context.stateProvider.ClearState(name, state);
    }
}
[ControlFlowCommand("jump", "Jump To Graph", 101)]
public sealed class JumpToGraphCommand : ControlFlowCommand
{
    [ControlFlowGraph]
    public int graph;
    public override void Execute(ControlFlowContext context)
    {
        var modifiedgraph = context.parameters != null ? context.parameters.Get(graph) : graph;
        // The new task keeps this graph's owner and parameters, so substituted values carry into
        // the next graph.
        context.manager.CreateTask(modifiedgraph, context.owner, context.parameters);
    }
}
[ControlFlowCommand("runGraph", "Run Graph On Item", 200)]
public sealed class RunGraphCommand : ControlFlowCommand
{
    [ControlFlowGraph]
    public int graph;
    public string itemName;

    public override void Execute(ControlFlowContext context)
    {
        var name = context.parameters != null ? context.parameters.Get(itemName) : itemName;
        // A null or empty name, or a name that finds no item, makes the command do nothing and log
        // nothing.
        if (!name.IsNullOrEmpty())
        {
            var item = context.stateProvider.Find (name);
            if (item != null)
            {
                var modifiedgraph = context.parameters != null ? context.parameters.Get(graph) : graph;
                // The found item becomes the owner and parameters are null, so the started graph
                // sees its stored values rather than this graph's substitutions.
                context.manager.CreateTask(modifiedgraph, item, null);
            }
        }
    }
}
[ControlFlowCommand("setUserState", "Set User State", 106)]
public class SetUserStateCommand : ControlFlowCommand
{
    public int state;
    public override void Execute(ControlFlowContext context)
    {
        // The user state number is moved into the upper 16 bits of the state flags: state 3
        // becomes 3<<16 = 196608 (0x30000). Bits of state above bit 15 are shifted out, and state
        // is not passed through the parameters.
        var intstate = state<<16;
        context.stateProvider.SetState(context.owner.Key, (ImportantItem.State)intstate);
    }
}
[ControlFlowCommand("clrUserState", "Clear User State", 107)]
public sealed class ClearUserStateCommand : SetUserStateCommand
{
    public override void Execute(ControlFlowContext context)
    {
        var intstate = state<<16;
        // Uses the same shift as SetUserStateCommand, so giving the same state number here clears
        // what that command set.
        context.stateProvider.ClearState(context.owner.Key, (ImportantItem.State)intstate);
    }
}
[ControlFlowCommand("playAnim", "Set Animation Parameter", 105)]
public sealed class SetAnimationParameterCommand : ControlFlowCommand
{
    public int parameter;
    public bool value;
    public override bool serverOwned{get{return false;}}
    public override void Execute(ControlFlowContext context)
    {
        // parameter is an index into the context's state map, not a parameter-substituted value.
        context.owner.SetAnimatorProperty(context.stateMap.map[parameter], value);
    }
}
[ControlFlowCommand("playerAnim", "Player Animation", 500)]
public sealed class PlayerAnimationCommand : ControlFlowCommand
{
    public string animation;
    public override bool serverOwned{get{return false;}}
    public override void Execute(ControlFlowContext context)
    {
        var modified = context.parameters != null ? context.parameters.Get(animation) : animation;
        context.manager.PlayerAnimaion(modified);
    }
}
[ControlFlowCommand("collect", "Collect Item", 600)]
public sealed class CollectItemCommand : ControlFlowCommand
{
    public string category;
    public override void Execute(ControlFlowContext context)
    {
        var modified = context.parameters != null ? context.parameters.Get(category) : category;
        context.statisticProvider.CollectItem(modified);
    }
}
[ControlFlowCommand("addPlayerModule", "Add Player Module", 501)]
public sealed class AddPlayerModuleCommand : ControlFlowCommand
{
    [Module]
    public int id;
    public override bool serverOwned{get{return false;}}
    public override void Execute(ControlFlowContext context)
    {
        var modified = context.parameters != null ? context.parameters.Get(id) : id;
        context.manager.AddPlayerModule(modified);
    }
}
[ControlFlowCommand("teleportPlayer", "Teleport Player", 502)]
public sealed class TeleportPlayerCommand : ActivateItemCommand
{
    public override bool serverOwned { get {return false;}
    }
    public override void Execute(ControlFlowContext context)
    {
        var name = context.parameters != null ? context.parameters.Get(itemName) : itemName;
        var item = context.stateProvider.Find (name);
        if (item == null)
        {
            UnityEngine.Debug.LogError("Teleport failed : '" + name + "' not found!");
        }
        else
        {
            context.manager.TeleportPlayer(item);
        }
    }
}
[ControlFlowCommand("ui", "Display Modal UI", 800)]
public sealed class ModalUICommand : ControlFlowCommand
{
    public enum DialogType
    {
        Tutorial,
        Shop,
        Dungeon
    }
    [JsonConverter(typeof(StringEnumConverter))]
    public DialogType dialogType;
    public int id;
    public override bool serverOwned { get {return false;}
    }
    public override void Execute(ControlFlowContext context)
    {
        var modified = context.parameters != null ? context.parameters.Get(id) : id;
        // Only id may be substituted; dialogType is stored and serialized by enum name.
        context.manager.ShowModalUI(dialogType, modified);
    }
}
[ControlFlowCommand("gameLog", "Game Log", 801)]
public sealed class GameLogCommand : ControlFlowCommand
{
    [Text]
    public int text;
    public override bool serverOwned{get{return false;}}
    public override void Execute(ControlFlowContext context)
    {
        var modified = context.parameters != null ? context.parameters.Get(text) : text;
        context.manager.SendToGameLog(modified);
    }
}
[ControlFlowCommand("invAdd", "Spawn Loot", 601)]
public sealed class InventoryAddCommand : ControlFlowCommand
{
    [DropTable]
    public int dropTable;
    public bool spawnAtPlayer = true;

    public override void Execute(ControlFlowContext context)
    {
        var modifieddroptable = context.parameters != null ? context.parameters.Get(dropTable) : dropTable;
        // Loot goes to the player when asked to, or when there is no owner to place it at; it
        // spawns at the owner's key only when spawnAtPlayer is false and an owner exists.
        if (spawnAtPlayer || context.owner==null)
        {
            context.playerStateProvider.SpawnLootAtPlayer(modifieddroptable);
            return;
        }
        context.playerStateProvider.SpawnLootAtItem(modifieddroptable, context.owner.key);
    }
}
[ControlFlowCommand("invRemove", "Remove From Inventory", 602)]
public sealed class InventoryRemoveCommand : ControlFlowCommand
{
    [Item]
    public int item;
    public int quantity;
    public override void Execute(ControlFlowContext context)
    {
        var modifieditem = context.parameters != null ? context.parameters.Get(item) : item;
        var modifiedquantity = context.parameters != null ? context.parameters.Get(quantity) : quantity;
        // Both the item id and the quantity can be substituted by the parameters.
        context.playerStateProvider.RemoveInventoryItems(modifieditem, modifiedquantity);
    }
}
[ControlFlowCommand("toyAudio", "Toy Audio", 700)]
public sealed class ToyAudioCommand : ControlFlowCommand
{
    [ToyAudio]
    public int id;
    public override bool serverOwned { get {return false;}
    }
    public override void Execute(ControlFlowContext context)
    {
        // id is used as stored; unlike most commands here it is not passed through the parameters.
        context.playerStateProvider.PlayToyAudio(id);
    }
}
[ControlFlowCommand("toyLEDs", "Toy All LEDs", 701)]
public class ToyLEDsCommand : ControlFlowCommand
{
    public Color32 colour;
    public float rate = 1f;
    public override bool serverOwned { get {return false;}
    }
    public override void Execute(ControlFlowContext context)
    {
        // Applies one colour and rate to all of the figure's LEDs; the subclasses below override
        // Execute to target one channel or an accessory slot, reusing colour and rate.
        context.playerStateProvider.SetFigureLED(colour, rate);
    }
}
[ControlFlowCommand("toyLED", "Toy LED", 702)]
public class ToyLEDCommand : ToyLEDsCommand
{
    [JsonConverter(typeof(StringEnumConverter))]
    public global::Framework.Led.LedFlag channel = global::Framework.Led.LedFlag.Led1;
    public override void Execute(ControlFlowContext context)
    {
        // channel picks which single figure LED changes; it defaults to Led1.
        context.playerStateProvider.SetFigureLED(channel, colour, rate);
    }
}
[ControlFlowCommand("slotLEDs", "Toy All Accessory LEDs", 703)]
public sealed class AccessoryLEDsCommand : ToyLEDsCommand
{
    [JsonConverter(typeof(StringEnumConverter))]
    public AccessorySlot slot;
    public override void Execute(ControlFlowContext context)
    {
        // Targets all LEDs on the accessory in slot rather than those on the figure.
        context.playerStateProvider.SetAccessoryLED(slot, colour, rate);
    }
}
[ControlFlowCommand("slotLED", "Toy Accessory LED", 704)]
public sealed class AccessoryLEDCommand : ToyLEDCommand
{
    [JsonConverter(typeof(StringEnumConverter))]
    public AccessorySlot slot;
    public override void Execute(ControlFlowContext context)
    {
        // Inherits channel from ToyLEDCommand, so it addresses one LED of the accessory in slot.
        context.playerStateProvider.SetAccessoryLED(slot, channel, colour, rate);
    }
}
[ControlFlowCommand("bi", "BI Log", 802)]
public sealed class BICommand : ControlFlowCommand
{
    public string text;
    public override void Execute(ControlFlowContext context)
    {
        // text is sent without parameter substitution.
        context.manager.BI(text);
    }
}
}
