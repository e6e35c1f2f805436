/// <summary>
/// An NPCControl subclass that adds no members of its own.
/// </summary>
public class CombatNPCControl : NPCControl
{
}
