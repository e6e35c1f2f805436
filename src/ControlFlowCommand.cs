/*
 * Base class for serialisable control-flow commands. Static properties build, by reflection,
 * lazily cached arrays of every concrete subclass, ordered by attribute priority (lower first,
 * default 1000), together with their ids and display names. Types drops five quest commands from
 * that list. The instance property type maps a command to its id by its position in AllTypes, so
 * AllTypes and AllIDs must keep the same order. Subclasses implement Execute against a
 * ControlFlowContext.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Framework;
using Newtonsoft.Json;

[Serializable]
[JsonConverter(typeof(ControlFlowCommandJsonConverter))]
public abstract class ControlFlowCommand
{
	static Type[] allTypes, types;
	static string[] ids, allIds, allNames;
	static string[] frontFacingNames;

	public string type
	{ 
		get
		{ 
			// AllIDs is projected from AllTypes in the same order, so the index found here selects
			// this type's id.
			int index = Array.IndexOf(AllTypes, GetType()); 
			return AllIDs[index]; 
		}
	}

	//--- server owned means that the server is responsible for firing/reporting on the condition,
	//    client owned means the client is, which mostly applies to states set on the client

	[JsonIgnore]
	public virtual bool serverOwned
	{
  		get { return true; }
  	}

	//-------------------------------------------------------
	// Types

	public static Type[] AllTypes
	{
		get
		{
			if (allTypes == null)
			{				
				var assembly = Assembly.GetExecutingAssembly();
				var types = assembly.GetTypes();

				// OrderBy is stable, so types with equal priority keep GetTypes order. Example:
				// StartQuestCommand (201) sorts before LoadMapCommand (900), and both come before
				// unattributed types (1000).
				allTypes = types.Where(t => t.IsSubclassOf(typeof(ControlFlowCommand)) && !t.IsAbstract)
				                .Select(t => { 
				                	var attr = t.GetCustomAttributes(typeof(ControlFlowCommandAttribute), false);
				                	// Only the first ControlFlowCommandAttribute is read, even
				                	// though the attribute allows multiple.
				                	int priority = attr.IsSetAndNonEmpty() ? (attr[0] as ControlFlowCommandAttribute).priority : ControlFlowCommandAttribute.defaultPriority;
				                return new KeyValuePair<Type, int>(t, priority); }
				                )
								.OrderBy(kvp => kvp.Value)
								.Select(kvp => kvp.Key)
								.ToArray();
			}

			return allTypes;
		}
	}

	public static string[] AllNames
	{
		get
		{
			if (allNames == null)
			{
				allNames = AllTypes?.Select(t => t.Name).ToArray();
			}

			return allNames;
		}
	}

	public static string[] AllIDs
	{
		get
		{
			if (allIds == null)
			{
				allIds = AllTypes?.Select(t =>
				{
					var attr = t.GetCustomAttributes(typeof(ControlFlowCommandAttribute), false);
					return attr.IsSetAndNonEmpty() ? (attr[0] as ControlFlowCommandAttribute).id : t.Name;
				}).ToArray();
			}

			return allIds;
		}
	}

	static Type[] commandsToExclude = new Type[]
	{
		typeof(QuestSetStateAction),
		typeof(QuestActivateItemAction),
		typeof(QuestChangeOwnerAction),
		typeof(QuestSetNavigationAction),
		typeof(QuestClearNavigationAction),
	};

	public static Type[] Types
	{
		get
		{
			if (types == null)
			{
				// Keeps AllTypes order minus the excluded types. IDs and FrontFacingNames index
				// into this array, not AllTypes.
				types = AllTypes?.Except(commandsToExclude).ToArray();
			}
			return types;
		}
	}

	public static string[] IDs
	{
		get
		{
			if (ids == null)
			{
				ids = Types?.Select(t =>
				{
					var attr = t.GetCustomAttributes(typeof(ControlFlowCommandAttribute), false);
					return attr.IsSetAndNonEmpty() ? (attr[0] as ControlFlowCommandAttribute).id : t.Name;
				}).ToArray();
			}

			return ids;
		}
	}

	public static string[] FrontFacingNames
	{
		get
		{
			if (frontFacingNames == null)
			{
				frontFacingNames = Types?.Select(t =>
				{
					var attr = t.GetCustomAttributes(typeof(ControlFlowCommandAttribute), false);
					return attr.IsSetAndNonEmpty() ? (attr[0] as ControlFlowCommandAttribute).name : t.Name;
				}).ToArray();
			}

			return frontFacingNames;
		}
	}

	//-------------------------------------------------------
	// Command

	public abstract void Execute(ControlFlowContext context);
}

//-------------------------------------------------------
// ImportantItem helper

public abstract class ControlFlowCommandWithHash : ControlFlowCommand
{
	int key = 0;

	/// <summary>
	/// Caches the hash of the first name passed, so later calls with a different name return the
	/// first hash. A hash of 0 is indistinguishable from "not cached" and is recomputed on every
	/// call.
	/// </summary>
	protected int Key(string name) { if (key == 0) key = ImportantItemState.StringToHash(name); return key; }
}
