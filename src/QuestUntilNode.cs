/*
 * Holds the quest on this node, returning Running until its condition array passes; with no
 * conditions it completes at once. Enter initialises the conditions in local scope, so kill and
 * collect counts start from their current values. The locals they use are saved by OnSave,
 * reloaded after restore and cleared on Exit.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Framework;
using Object = UnityEngine.Object;

[System.Serializable]
public sealed class QuestUntilNode : QuestNode {
	public ControlFlowConditionArray conditions;
	
	public override Type type => Type.While;

	public override void Enter(QuestContext context) {
		if (!conditions.IsNullOrEmpty()) {
			conditions.Initialise(context, true);
		}
	}

	public override void OnRestorePostEntry(QuestContext context, int[] variables) {
		if (variables != null) {
			// A restore without saved variables clears the locals instead of keeping stale ones.
			context.SetLocals(variables);
		}
		else {
			context.ClearLocals();
		}
	}

	public override Status Execute(QuestContext context) {
		if (!conditions.IsNullOrEmpty() && !conditions.Test(context)) {
			return Status.Running;
		}
		return Status.Complete;
	}

	public override void Exit(QuestContext context) {
		if (!conditions.IsNullOrEmpty()) {
			context.ClearLocals();
		}
	}

	public override int[] OnSave(QuestContext context) {
		return context.locals;
	}
}
