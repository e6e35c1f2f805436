/*
 * Advance walks through chains of condition nodes. From each node it follows the first linked
 * condition that passes and returns the first linked non-condition node it reaches. It returns
 * null when a node has no links or no link qualifies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Framework;

[System.Serializable]
public sealed class QuestSelectorNode : QuestNode {
	public override Type type => Type.Selector;

	public override QuestNode Advance(QuestEntryNode graph, QuestContext context) {
		QuestNode questNode = this;
		while (questNode != null) {
			QuestNode questNode2 = null;
			if (questNode.links.IsNullOrEmpty()) {
				return null;
			}
			for (int i = 0; i < questNode.links.Count; i++) {
				QuestNode questNode3 = graph.Find(questNode.links[i]);
				if (questNode3 != null) {
					// Non-condition nodes are returned without calling their Test; failing
					// conditions are skipped.
					if (questNode3.type != Type.Condition) {
						return questNode3;
					}
					if (questNode3.Test(context)) {
						questNode2 = questNode3;
						break;
					}
				}
			}
			questNode = questNode2;
		}
		return null;
	}
}
