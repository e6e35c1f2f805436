/*
 * The base of every node in a quest graph. Enter, Execute and Exit default to doing nothing and
 * completing at once, and Test defaults to passing. Advance picks the next node from links, which
 * are ids resolved through the entry node's Find. OnSave and the restore hooks let a node keep
 * per-node variables across a save.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Framework;

[System.Serializable]
[JsonConverter(typeof(QuestNodeJsonConverter))]
public abstract class QuestNode {
	public enum Status {
		Complete,
		Running,
		Deferred
	}

	public enum Type {
		/// <summary>
		/// Values start at 1; QuestNodeJsonConverter reads this field to choose the concrete class.
		/// </summary>
		Entry = 1,
		Action = 2,
		DialogTree = 3,
		Dialog = 4,
		Exit = 5,
		While = 6,
		Selector = 7,
		Condition = 8
	}
	
	[JsonConverter(typeof(StringEnumConverter))]
	public abstract Type type { get; }
	
	public List<int> links = new List<int>();
	
	public int id;
	
	public virtual void Enter(QuestContext context) { }

	public virtual Status Execute(QuestContext context) {
		return Status.Complete;
	}

	public virtual void Exit(QuestContext context) { }

	public virtual bool Test(QuestContext context) {
		return true;
	}

	/// <summary>
	/// Returns the first linked node that exists and passes Test, in link order. It returns null
	/// when none qualifies.
	/// </summary>
	public virtual QuestNode Advance(QuestEntryNode graph, QuestContext context) {
		if (!links.IsNullOrEmpty()) {
			for (int i = 0; i < links.Count; i++) {
				QuestNode questNode = graph.Find(links[i]);
				if (questNode != null && questNode.Test(context)) {
					return questNode;
				}
			}
		}
		return null;
	}
	
	public virtual int[] OnSave(QuestContext context) {
		return null;
	}

	public virtual void OnRestorePreEntry(QuestContext context, int[] variables) { }

	public virtual void OnRestorePostEntry(QuestContext context, int[] variables) { }
}
