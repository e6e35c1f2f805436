/// <summary>
/// Holds an array of strings that the database keeps by ID and that a task places on its context.
/// </summary>
public class ControlFlowStateMap
{
    public string[] map;
}
