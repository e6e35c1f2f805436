/*
 * The root of a quest graph. It holds the quest's text ids and flags, plus every other node keyed
 * by id, and gates the first step on its own conditions. QuestEntryNodeExt turns its text ids into
 * strings through the client text database.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

[System.Serializable]
public sealed class QuestEntryNode : QuestNode {
	public ControlFlowConditionArray conditions;
	
	[Text]
	public int playerFacingName;
	
	[Text]
	public int summary;
	
	public int[] stageText = new int[0];
	
	public int[] characters = new int[0];
	
	public int[] scores;
	
	[BitMask(typeof(QuestFlag))]
	[JsonConverter(typeof(StringEnumConverter))]
	public QuestFlag flags = QuestFlag.ShowInLog;
	
	[JsonConverter(typeof(StringEnumConverter))]
	public AchievementCategory category;
	
	public Dictionary<int, QuestNode> nodes = new Dictionary<int, QuestNode>();

	public override Type type => Type.Entry;

	public override QuestNode Advance(QuestEntryNode graph, QuestContext context) {
		// With no conditions, or when they pass, the first passing link is next; otherwise the
		// quest cannot advance from here.
		if (conditions.IsNullOrEmpty() || conditions.Test(context)) {
			return base.Advance(graph, context);
		}
		return null;
	}

	public QuestNode Find(int id) {
		// nodes holds only the other nodes, so the entry's own id is matched here. An unknown id
		// gives null.
		if (this.id == id) {
			return this;
		}
		nodes.TryGetValue(id, out var value);
		return value;
	}
}

public static class QuestEntryNodeExt {
	public static string Title(this QuestEntryNode graph) {
        // Text id 0 means there is no text, so an empty string is returned without touching the
        // database.
        if (graph.playerFacingName == 0) {
			return string.Empty;
		}
		var db = GameCoreClient.TextDatabase;
		return db.Text(graph.playerFacingName);
	}

	public static string Summary(this QuestEntryNode graph) {
		if (graph.summary == 0) {
			return string.Empty;
		}
		var db = GameCoreClient.TextDatabase;
		return db.Text(graph.summary);
	}
}
