/*
 * One line of a conversation. QuestDialogTreeNode offers its text and speaker as a choice only
 * when Test passes its conditions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

[System.Serializable]
public sealed class QuestDialogNode : QuestNode {
	public ControlFlowConditionArray conditions;
	
	[Text]
	public int text;
	
	[JsonConverter(typeof(StringEnumConverter))]
	public QuestSpeaker speaker;
	
	public override Type type => Type.Dialog;

	public override bool Test(QuestContext context) {
		if (conditions != null) {
			return conditions.Test(context);
		}
		return true;
	}
}
