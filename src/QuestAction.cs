/*
 * Builds on first use the subset of control-flow command types allowed in quests: every type in
 * ControlFlowCommand.AllTypes except an exclusion list. It also builds two parallel arrays of
 * their IDs and display names. IDs and FrontFacingNames are derived from Types in the same order,
 * so index i in each array refers to the same command. Each array is cached in a static field
 * after its first successful build.
 */
using System;
using System.Linq;
using Framework;

/// <summary>
/// Control flow commands that are specific to quests (rather than the game flow in general).
/// </summary>
public static class QuestAction
{
    public static Type[] Types
    {
        get
        {
            // While AllTypes is null the cache stays null, and the next access tries again.
            if (types == null)
            {
                Type[] allTypes = ControlFlowCommand.AllTypes;
                if (allTypes != null)
                {
                    // Except also drops duplicate types, keeping the first-seen order.
                    types = allTypes.Except(commandsToExclude).ToArray();
                }
            }
            return types;
        }
    }

    public static string[] IDs
    {
        get
        {
            if (ids == null)
            {
                Type[] questTypes = Types;
                if (questTypes != null)
                {
                    ids = questTypes.Select(t =>
                    {
                        var attributes = t.GetCustomAttributes(typeof(ControlFlowCommandAttribute), inherit: false);
                        // Falls back to the type name when a type has no
                        // ControlFlowCommandAttribute, so such a command is listed under its class
                        // name.
                        return attributes.IsSetAndNonEmpty() ? (attributes[0] as ControlFlowCommandAttribute).id : t.Name;
                    }).ToArray();
                }
            }
            return ids;
        }
    }

    public static string[] FrontFacingNames
    {
        get
        {
            if (frontFacingNames == null)
            {
                Type[] questTypes = Types;
                if (questTypes != null)
                {
                    frontFacingNames = questTypes.Select(t =>
                    {
                        var attributes = t.GetCustomAttributes(typeof(ControlFlowCommandAttribute), inherit: false);
                        // Uses the attribute's display name, with the same fallback to the class
                        // name.
                        return attributes.IsSetAndNonEmpty() ? (attributes[0] as ControlFlowCommandAttribute).name : t.Name;
                    }).ToArray();
                }
            }
            return frontFacingNames;
        }
    }

    private static Type[] types;
    private static string[] ids;
    private static string[] frontFacingNames;

    //
    // Private Members
    //
    private static Type[] commandsToExclude = new Type[] {
        typeof(ActivateItemCommand),
        typeof(DeactivateItemCommand),
        typeof(DeactivateSelfCommand),
        typeof(InteractSelfCommand),
        typeof(ClearInteractSelfCommand),
        typeof(JumpToGraphCommand),
        typeof(SetUserStateCommand),
        typeof(ClearUserStateCommand),
        typeof(SetAnimationParameterCommand),
        typeof(PlayerAnimationCommand),
        typeof(CollectItemCommand),
        typeof(AddPlayerModuleCommand),
        typeof(TeleportPlayerCommand),
        typeof(ModalUICommand)
    };

}
