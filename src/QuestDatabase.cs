/*
 * Holds the quest graphs keyed by id, loaded from JSON through DataHelper. CreateFrom also records
 * the ids of graphs flagged as achievements.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class QuestDatabase {
	public const string filename = "Quests";
	
	private const int version = 1;
	
	[JsonProperty]
	private Dictionary<int, QuestNode> quests = new Dictionary<int, QuestNode>();
	
	[JsonIgnore]
	public List<int> Achievements { get; private set; }

	public QuestEntryNode Quest(int id) {
		// A missing id 0 returns null without logging; any other missing id logs an error and
		// returns null. A stored node that is not an entry node also returns null.
		if (!quests.TryGetValue(id, out var value) && id != 0) {
			Debug.LogError($"Failed to find quest: {id}");
		}
		return value as QuestEntryNode;
	}
	
	public static QuestDatabase CreateFrom(string filename) {
		QuestDatabase questDatabase = DataHelper.Load<QuestDatabase>(filename, 1);
		if (questDatabase != null) {
			var achievements = new List<int>();
			foreach (var q in questDatabase.quests) {
				var g = q.Value as QuestEntryNode;
				// Achievement is a bit in the flags mask, so a graph can carry it alongside other
				// flags.
				if ((g.flags & QuestFlag.Achievement) != 0) {
					achievements.Add(g.id);
				}
            }
			questDatabase.Achievements = achievements;
		}
		return questDatabase;
	}
}
