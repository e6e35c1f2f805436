/*
 * Client side of the achievement state. It publishes itself as the static Instance when enabled,
 * and builds the synced fields in non-server mode on network initialisation. It shows an unlock
 * popup when the Complete RPC arrives, and turns quest database entries into id lists and display
 * text for the UI. Every lookup goes through GameCore.QuestDatabase.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using UnityEngine;

public sealed class AchievementManagerClient : AchievementManager
{
    /// <summary>
    /// Set by whichever instance was enabled last and never cleared on disable, so it can still
    /// refer to a disabled component.
    /// </summary>
    public static AchievementManagerClient Instance { get; private set; }
    
    private void OnEnable()
    {
        Instance = this;
    }

    public override void NetworkInitialise()
    {
        Initialise(false);
    }
    
    /// <summary>
    /// Invoked over the network; the popup appears only when the quest database is loaded and knows
    /// the id, otherwise the call does nothing.
    /// </summary>
    [NetworkRPC]
    private void Complete(int id)
    {
        if (GameCore.QuestDatabase != null)
        {
            var quest = GameCore.QuestDatabase.Quest(id);
            if (quest != null)
            {
                var textDatabase = GameCoreClient.TextDatabase;
                UIFlourishPopup.ShowQuestCompleteFlourish(
                    "Achievement Unlocked\r\n" + 
                    textDatabase.Text(quest.playerFacingName));
            }
        }
    }
    
    /// <summary>
    /// Clears results and then appends, in database order, every achievement id whose quest has the
    /// given category; ids with no quest are skipped. Passing a reused list avoids a fresh
    /// allocation.
    /// </summary>
    public void Achievements(AchievementCategory filter, List<int> results)
    {
        results.Clear();
        var ids = GameCore.QuestDatabase.Achievements;
        for (int n = 0; n < ids.Count; ++n)
        {
            var id = ids[n];
            var quest = GameCore.QuestDatabase.Quest(id);
            if (quest != null && quest.category == filter)
            {
                results.Add(id);
            }
        }
    }

    /// <summary>
    /// Allocating convenience form of the overload above, returning a new array each call.
    /// </summary>
    public int[] Achievements(AchievementCategory filter)
    {
        var results = new List<int>();
        Achievements(filter, results);
        return results.ToArray();
    }
    
    // Everything client side that the unity UI can use to construct an achievements panel.
    public struct AchievementUIInfo
    {
        // Name to show
        public string title;
        // Extended description
        public string summary;
    }

    /// <summary>
    /// Returns null for an id the quest database does not know, so callers must check HasValue.
    /// </summary>
    public AchievementUIInfo? Info(int id)
    {
        var quest = GameCore.QuestDatabase.Quest(id);
        if (quest == null)
        {
            return null;
        }
        return new AchievementUIInfo
        {
            title = quest.Title(),
            summary = quest.Summary()
        };
    }
}
