/*
 * Lists the condition types offered for quests and defines the quest-specific conditions.
 * QuestCondition takes ControlFlowCondition.AllTypes minus two excluded types and caches the
 * result. It derives three arrays from it in the same order, so index i of Names, IDs and
 * FrontFacingNames all describe Types[i]. Each condition is initialised with a slot index into
 * context.locals and then tested repeatedly. The kill and collect conditions store a baseline in
 * that slot, so in local scope only counts gained after Initialise are compared.
 */
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Framework;
using WebSocketSharp;

public static class QuestCondition {
	private static Type[] types;
	
	private static string[] names;
	
	private static string[] ids;
	
	private static string[] frontFacingNames;

	/// <summary>
	/// These two types are left out of every list built below.
	/// </summary>
	private readonly static Type[] conditionsToExclude = new Type[2] {
		typeof(TestOwnerCondition),
		typeof(CompareCondition)
	};

	public static Type[] Types {
		get {
			// The array is cached only once AllTypes is non-null; a null result is not stored, so
			// later reads try again.
			if (types == null) {
				Type[] allTypes = ControlFlowCondition.AllTypes;
				if (allTypes != null) {
					types = allTypes.Except(conditionsToExclude).ToArray();
				}
			}
			return types;
		}
	}

	public static string[] Names {
		get {
			if (names == null) {
				Type[] types = Types;
				if (types != null) {
					names = types.Select(delegate(Type t) {
						return t.Name;
					}).ToArray();
				}
			}
			return names;
		}
	}

	public static string[] IDs {
		get {
			if (ids == null) {
				Type[] types = Types;
				if (types != null) {
					ids = types.Select(delegate(Type t) {
						object[] customAttributes = t.GetCustomAttributes(typeof(ControlFlowConditionAttribute), false);
						// Uses the attribute id when the attribute is present and the class name
						// otherwise. For QuestKillCondition this gives "kills".
						if (customAttributes.IsSetAndNonEmpty()) {
							return (customAttributes[0] as ControlFlowConditionAttribute).id;
						}
						return t.Name;
					}).ToArray();
				}
			}
			return ids;
		}
	}

	public static string[] FrontFacingNames {
		get {
			if (frontFacingNames == null) {
				Type[] types = Types;
				if (types != null) {
					frontFacingNames = types.Select(delegate(Type t) {
						object[] customAttributes = t.GetCustomAttributes(typeof(ControlFlowConditionAttribute), false);
						if (customAttributes.IsSetAndNonEmpty()) {
							// Same fallback as IDs, but with the display name. For
							// QuestKillCondition this gives "Test Kills".
							return (customAttributes[0] as ControlFlowConditionAttribute).name;
						}
						return t.Name;
					}).ToArray();
				}
			}
			return frontFacingNames;
		}
	}
}

[ControlFlowConditionAttribute("selfInteract", "Interact Self", 1000)]
public sealed class QuestWaitSelfInteractCondition : ControlFlowCondition {
	/// <summary>
	/// Set once Test has seen the Interacting flag clear, so a flag still set from before does not
	/// count.
	/// </summary>
	private bool ack;
	
	public override void Initialise(ControlFlowContext context, int index, bool localScope) {
		// Clearing the owner's Interacting flag first means only interactions after Initialise can
		// satisfy the condition.
		context.stateProvider.ClearState(context.owner.Key, ImportantItem.State.Interacting);
		ack = false;
	}

	public override bool Test(ControlFlowContext context, int index) {
		ImportantItem.State state = context.stateProvider.GetState(context.owner.Key);
		bool flag = (state & ImportantItem.State.Interacting) != 0;
		// Trace: flag set on the first Test leaves ack false and returns false. Flag clear on the
		// next Test sets ack and returns false. Flag set after that returns true.
		if (!ack) {
			ack = !flag;
			return false;
		}
		return flag;
	}
}

[ControlFlowConditionAttribute("interact", "Interact", 1000)]
public sealed class QuestWaitInteractCondition : ControlFlowConditionWithHash {
	public string itemName;
	
	public override void Initialise(ControlFlowContext context, int index, bool localScope) {
		// Clears the Interacting flag on the named item's key, so only later interactions pass
		// Test.
		context.stateProvider.ClearState(Key(itemName), ImportantItem.State.Interacting);
	}

	public override bool Test(ControlFlowContext context, int index) {
		ImportantItem.State state = context.stateProvider.GetState(Key(itemName));
		return (state & ImportantItem.State.Interacting) != 0;
	}
}

[ControlFlowConditionAttribute("kills", "Test Kills", 1000)]
public sealed class QuestKillCondition : ControlFlowCondition {
	public enum KillType {
		Race,
		Character,
		Tag,
		Any
	}

	public int variable;
	
	public int value;
	
	[JsonConverter(typeof(StringEnumConverter))]
	public KillType filter = KillType.Character;
	
	public IntComparer comparer = IntComparer.GreaterThanOrEquals;

	public override void Initialise(ControlFlowContext context, int index, bool localScope) {
		// In local scope the baseline is the current count. For example, 7 kills at entry, with
		// value 5 and GreaterThanOrEquals, passes at 12 kills. Otherwise the baseline is 0 and the
		// whole count is compared.
		context.locals[index] = (localScope ? GetVariable(context) : 0);
	}

	public override bool Test(ControlFlowContext context, int index) {
		int num = GetVariable(context) - context.locals[index];
		return comparer.Compare(num, value);
	}

	public override int Progress(ControlFlowContext context, int index) {
		return GetVariable(context) - context.locals[index];
	}

	/// <summary>
	/// Cost is the target count itself.
	/// </summary>
	public override int Cost(ControlFlowContext context) {
		return value;
	}

	private int GetVariable(ControlFlowContext context) {
		// TryGetValue leaves 0 when the key is missing, so an unknown variable reads as zero
		// kills.
		int value;
		switch (filter) {
			case KillType.Race:
				context.statisticProvider.raceKills.TryGetValue(variable, out value);
				break;
			case KillType.Character:
				context.statisticProvider.characterKills.TryGetValue(variable, out value);
				break;
			case KillType.Tag:
				context.statisticProvider.tagKills.TryGetValue(variable, out value);
				break;
			default:
				// Any, and any other filter value, uses the total kill count cast to int.
				value = (int)context.statisticProvider.totalKills;
				break;
		}
		return value;
	}
}

[ControlFlowConditionAttribute("collect", "Test Collected Items", 1000)]
public sealed class QuestCollectCondition : ControlFlowCondition {
	public string category;
	
	/// <summary>
	/// No default is set here, unlike QuestKillCondition's GreaterThanOrEquals.
	/// </summary>
	public IntComparer comparer;
	
	public int value;

	public override void Initialise(ControlFlowContext context, int index, bool localScope) {
		// Same baseline rule as QuestKillCondition, counting collected items instead of kills.
		context.locals[index] = (localScope ? GetVariable(context) : 0);
	}

	public override bool Test(ControlFlowContext context, int index) {
		int num = GetVariable(context) - context.locals[index];
		return comparer.Compare(num, value);
	}

	public override int Progress(ControlFlowContext context, int index) {
		return GetVariable(context) - context.locals[index];
	}

	public override int Cost(ControlFlowContext context) {
		return value;
	}

	private int GetVariable(ControlFlowContext context) {
		int value;
		// A category with no entry reads as zero collected.
		context.statisticProvider.itemsCollected.TryGetValue(category, out value);
		return value;
	}
}
