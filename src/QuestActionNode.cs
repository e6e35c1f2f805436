using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

[System.Serializable]
public sealed class QuestActionNode : QuestNode {
	public ControlFlowCommand command;
	
	public override Type type => Type.Action;

	public override void Enter(QuestContext context) {
		// On the server, a command the client owns is handed to the quest at once instead of waiting
		// for a tick; on the client, a command the server owns is left to the server (Execute defers).
		if (command != null && !command.serverOwned && context.questManager.IsServer) {
			context.quest.Execute(context, this);
		}
	}

	public override Status Execute(QuestContext context) {
		if (command != null) {
			if (command.serverOwned == context.questManager.IsServer) {
				command.Execute(context);
			}
			else {
				// Deferred tells the caller the command belongs to the other side.
				return Status.Deferred;
			}
		}
		return Status.Complete;
	}
}
