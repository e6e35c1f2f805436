/*
 * A graph node whose Test passes when its condition array passes, and always when none is set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

[System.Serializable]
public sealed class QuestConditionNode : QuestNode {
	public ControlFlowConditionArray conditions;
	
	public override Type type => Type.Condition;

	public override bool Test(QuestContext context) {
		if (conditions != null) {
			return conditions.Test(context);
		}
		return true;
	}
}
