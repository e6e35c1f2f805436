/*
 * Adds the running quest, the dialog interaction flag and reply flags to the control-flow context.
 */
using UnityEngine;

public sealed class QuestContext : ControlFlowContext {
	public Quest quest;
	
	public bool needInteract;
	
	public QuestReplyFlag replyFlags;
}
