/*
 * Defines quest-specific control-flow commands, each registered through
 * ControlFlowCommandAttribute with an id and a display name, plus attributes that mark quest
 * fields. Most commands require a QuestContext and throw InvalidCastException for any other
 * context. They then forward to the quest or its manager to change the stage, the owner or the
 * navigation target. Item activation works with any context through its state provider.
 */
using System;
using UnityEngine;

#region Quest Actions
[ControlFlowCommand("stage", "Set Stage", 102)]
public sealed class QuestSetStateAction : ControlFlowCommand
{
    public int value;
    /// <summary>
    /// Change the stage (state) of the current quest.
    /// </summary>
    public override void Execute(ControlFlowContext context)
    {
        QuestContext questContext = context as QuestContext;
        if (questContext == null) { throw new InvalidCastException(); }
        Quest quest = questContext.quest;
        // value is passed straight to UpdateProgress as the new stage.
        quest.UpdateProgress(value);
    }
}

[ControlFlowCommand("qActivate", "Set Item State", 203)]
public sealed class QuestActivateItemAction : ControlFlowCommandWithHash
{
    public string itemName;
    /// <summary>
    /// Defaults to activating the item, and false deactivates it.
    /// </summary>
    public bool active = true;
    public override void Execute(ControlFlowContext context)
    {
        context.stateProvider.Activate(Key(itemName), active);
    }
}

[ControlFlowCommand("owner", "Change Owner", 101)]
public sealed class QuestChangeOwnerAction : ControlFlowCommand
{
    public string itemName;
    public override void Execute(ControlFlowContext context)
    {
        var item = context.stateProvider.Find(itemName);
        // A missing item logs and returns before the context type is checked, so that case never
        // throws.
        if (item == null)
        {
            Debug.LogError("Can't find item '" + itemName + "'");
            return;
        }
        QuestContext questContext = context as QuestContext;
        if (questContext == null) { throw new InvalidCastException(); }
		// Moves the quest to the found item through the manager on the context.
		context.questManager.Move(questContext.quest, item);
    }
}

[ControlFlowCommand("setNav", "Set Navigation", 103)]
public sealed class QuestSetNavigationAction : ControlFlowCommand
{
    public string itemName;
    public int distance;
    public override void Execute(ControlFlowContext context)
    {
        QuestContext questContext = context as QuestContext;
        if (questContext == null) { throw new InvalidCastException(); }
        // The command itself is handed over as the navigation target, carrying itemName and
        // distance.
        questContext.questManager.SetNavTarget(questContext.quest, this);
    }
}

[ControlFlowCommand("clrNav", "Clear Navigation", 104)]
public sealed class QuestClearNavigationAction : ControlFlowCommand
{
    public override void Execute(ControlFlowContext context)
    {
        QuestContext questContext = context as QuestContext;
        if (questContext == null) { throw new InvalidCastException(); }
        // Passing null clears the quest's navigation target.
        questContext.questManager.SetNavTarget(questContext.quest, null);
    }
}
#endregion


/// <summary>
/// Macroses to mark quests in the code
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public sealed class QuestAttribute : PropertyAttribute
{
    public QuestAttribute()
    {
    }
}

/// <summary>
/// Macroses to mark quest conditions in the code
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class QuestConditionArrayGUIAttribute : PropertyAttribute
{
    public bool questMode;
    public bool whileMode;
    /// <summary>
    /// Both flags are stored unchanged for whatever reads this attribute.
    /// </summary>
    public QuestConditionArrayGUIAttribute(bool questMode, bool whileMode)
    {
        this.questMode = questMode;
        this.whileMode = whileMode;
    }
}

/// <summary>
/// Macroses to mark quest objectives in the code
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public sealed class QuestObjectiveAttribute : PropertyAttribute
{
    public QuestObjectiveAttribute()
    {
    }
}
