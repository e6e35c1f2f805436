/// <summary>
/// Gives access to a QuestManager and a ControlFlowTaskManager together.
/// </summary>
public interface IQuestManager
{
    QuestManager Manager { get; }
    ControlFlowTaskManager ControlFlowManager { get; }
}
