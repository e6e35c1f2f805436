/*
 * The ending node. Execute passes its xp to the quest's Complete and reports Complete.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

[System.Serializable]
public sealed class QuestExitNode : QuestNode {
	public float xp;
	
	public override Type type => Type.Exit;

	public override Status Execute(QuestContext context) {
		context.quest.Complete(xp);
		return Status.Complete;
	}
}
