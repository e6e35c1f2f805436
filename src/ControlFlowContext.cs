using Framework;
using UnityEngine;

/// <summary>
/// Shared state handed to every node of one running graph; each task gets its own instance, while
/// the client reuses a single one across calls.
/// </summary>
public class ControlFlowContext
{
    private const int maxLocals = 8;

    public ControlFlowStateMap stateMap; // Links states of important items.
    public IImportantItem owner; // The important item originating the control flow task.
    public ControlFlowTaskManager manager;
    public float timer; // Persistent timer used for a range of tasks.
    public ControlFlowParameters parameters; // passed parameters.
    /// <summary>
    /// Fixed at maxLocals entries; ClearLocals and SetLocals never resize it.
    /// </summary>
    public int[] locals = new int[maxLocals]; // Used for read and write access on commands.
    public int interactID; // The index of the interactable configuration on the owner, if interactable.

    public ImportantItemState stateProvider;
    public QuestManager questManager;
    public QuestVariables variablesProvider;
    public QuestStatistics statisticProvider;
    public PlayerState playerStateProvider;

    public void ClearLocals()
    {
        this.locals.Fill(0);
    }

    public void SetLocals(int[] variables)
    {
        // Copies exactly maxLocals values, so the source array must hold at least that many or
        // Array.Copy throws.
        System.Array.Copy(variables, this.locals, maxLocals);
    }
}
