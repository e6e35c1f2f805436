/*
 * Command "startQuest", priority 201, which creates a quest for the context's owner.
 */
using UnityEngine;
using Framework;

[ControlFlowCommand("startQuest", "Start Quest", 201)]
public sealed class StartQuestCommand : ControlFlowCommand
{
	[Quest]
	public int quest;

	//----------------------------------------------------------------

	public override void Execute(ControlFlowContext context)
	{
		// When the context carries parameters, the configured quest id is passed through
		// parameters.Get before use.
		var questId = context.parameters != null ? context.parameters.Get(quest) : quest;
		context.questManager.CreateQuest(questId, context.owner);
	}
}
