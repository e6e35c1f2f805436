using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Framework;

/// <summary>
/// Contains all the control flow instructions built in the editor.
/// </summary>
[System.Serializable]
public class ControlFlowDatabase
{
    /// <summary>
    /// Name of the data file the database is loaded from.
    /// </summary>
    public const string filename = "ControlFlow";

    /// <summary>
    /// Passed to DataHelper.Load with the file; bump it when the saved layout changes.
    /// </summary>
    private const int version = 1;

    [JsonProperty]
    private Dictionary<int, ControlFlowNode> graphs = new Dictionary<int, ControlFlowNode>();

    [JsonProperty]
    private Dictionary<int, ControlFlowStateMap> stateMaps = new Dictionary<int, ControlFlowStateMap>();

    /// <summary>
    /// Returns the control flow graph matching the specified ID. Or NULL if the ID is 0.
    /// Will log error if an ID is specified but not found.
    /// </summary>
    public ControlFlowNode ControlFlow(int id)
    {
        // ID 0 means "no graph" and returns null without logging; any other missing ID logs an
        // error and still returns null.
        ControlFlowNode controlFlow;
        if (!this.graphs.TryGetValue(id, out controlFlow) && id != 0)
        {
            Debug.LogError("Failed to find control flow graph: " + id);
        }
        return controlFlow;
    }

    /// <summary>
    /// Returns the control flow graph state map matching the specified ID. Or NULL if the ID is 0.
    /// Will log error if an ID is specified but not found.
    /// </summary>
    public ControlFlowStateMap StateMap(int id)
    {
        // Same rule as ControlFlow: 0 gives null quietly, an unknown ID gives null and an error.
        ControlFlowStateMap stateMap;
        if (!this.stateMaps.TryGetValue(id, out stateMap) && id != 0)
        {
            Debug.LogError("Failed to find control state map: " + id);
        }
        return stateMap;
    }

    public static ControlFlowDatabase CreateFrom(string filename)
    {
        return DataHelper.Load<ControlFlowDatabase>(filename, version);
    }
}
