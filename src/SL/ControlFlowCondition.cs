/*
 * Provides the base for graph conditions and the array that evaluates a set of them. The base
 * class finds its concrete subclasses by reflection over the executing assembly and orders them by
 * the priority in their ControlFlowConditionAttribute. It then caches parallel arrays of types,
 * ids and display names, and the type property maps an instance back to its id through those
 * arrays. ControlFlowConditionArray runs Initialise, Test, Progress and Cost over its conditions,
 * passing each one its position, and keeps a JSON copy of them for Unity serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Framework;
using Newtonsoft.Json;
using UnityEngine;

namespace SL
{
[Serializable]
[JsonConverter(typeof(ControlFlowConditionJsonConverter))]
public abstract class ControlFlowCondition
{
    public abstract bool Test(ControlFlowContext context, int index);

    /// <summary>
    /// Finds the runtime type's position in AllTypes and returns the id at the same position in
    /// AllIDs; the two arrays stay parallel because both are built from the same ordered AllTypes.
    /// </summary>
    public string type{
        get{
            var index = System.Array.IndexOf(AllTypes, GetType());
            return AllIDs[index];
        }
    }
    private static System.Type[] allTypes;
    private static string[] allNames;
    private static string[] allIds;
    private static System.Type[] types;
    private static string[] ids;
    private static string[] frontFacingNames;
    /// <summary>
    /// These quest conditions stay in AllTypes, AllIDs and AllNames but are left out of Types, IDs
    /// and FrontFacingNames.
    /// </summary>
    private static System.Type[] conditionsToExclude = new System.Type[]
    {
        typeof(QuestWaitSelfInteractCondition), typeof(QuestWaitInteractCondition),
        typeof(QuestKillCondition), typeof(QuestCollectCondition)
    };
    /// <summary>
    /// ControlFlowConditionArray.Initialise calls this once per condition with the condition's
    /// index in the array; the base does nothing.
    /// </summary>
    public virtual void Initialise (ControlFlowContext context, int index, bool localScope)
    {
    }
    public virtual int Progress (ControlFlowContext context, int index)
    {
        return 0;
    }
    public virtual int Cost (ControlFlowContext context)
    {
        return 0;
    }

    public static System.Type[] AllTypes
    {
        get
        {
            if (allTypes == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                var alltypes = assembly.GetTypes();
                // Concrete subclasses are sorted by attribute priority, using 1000 when a type has
                // no attribute; OrderBy is stable, so equal priorities keep the order GetTypes
                // returned. The result is computed once and cached in a static field.
                allTypes =  alltypes.Where( t => t.IsSubclassOf(typeof(ControlFlowCondition)) && !t.IsAbstract)
                .Select(t =>
                {
                    var attrs = t.GetCustomAttributes(typeof(ControlFlowConditionAttribute), false);
                    var priority = attrs.IsSetAndNonEmpty() ? (attrs[0] as ControlFlowConditionAttribute).priority : 1000;
                    return new KeyValuePair<Type, int> (t, priority);
                })
                .OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key).ToArray();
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
                var activity = AllTypes;
                if (activity != null)
                {
                    allNames = activity.Select( t => t.Name).ToArray();
                }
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
                var activity = AllTypes;
                if (activity != null)
                {
                    // Uses the attribute id, or the class name when there is no attribute, in the
                    // same order as AllTypes.
                    allIds = activity.Select( t =>
                    {
                       var attrs = t.GetCustomAttributes(typeof(ControlFlowConditionAttribute), false);
                        return attrs.IsSetAndNonEmpty() ? (attrs[0] as ControlFlowConditionAttribute).id : t.Name;
                    }).ToArray();
                }
            }
            return allIds;
        }
    }

    public static System.Type[] Types
    {
        get
        {
            if (types == null)
            {
                var activity = AllTypes;
                if (activity != null)
                {
                    // Except removes the excluded types while keeping AllTypes order.
                    types = activity.Except(conditionsToExclude).ToArray();
                }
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
                var activity = Types;
                if (activity != null)
                {
                    // Parallel to Types, not AllTypes, so an index into this array must not be
                    // used with AllIDs or AllTypes.
                    ids = activity.Select( t =>
                    {
                        var attrs = t.GetCustomAttributes(typeof(ControlFlowConditionAttribute), false);
                        return attrs.IsSetAndNonEmpty() ? (attrs[0] as ControlFlowConditionAttribute).id : t.Name;
                    }).ToArray();
                }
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
                var activity = Types;
                if (activity != null)
                {
                    // Also parallel to Types; the attribute's display name is used, or the class
                    // name without an attribute.
                    frontFacingNames = activity.Select( t =>
                    {
                        var attrs = t.GetCustomAttributes(typeof(ControlFlowConditionAttribute), false);
                        return attrs.IsSetAndNonEmpty() ? (attrs[0] as ControlFlowConditionAttribute).name : t.Name;
                    }).ToArray();
                }
            }
            return frontFacingNames;
        }
    }
}
public abstract class ControlFlowConditionWithHash : ControlFlowCondition
{
    private int key;
    protected int Key(string name)
    {
        // Zero marks the hash as not yet computed; once set, later calls return the cached hash
        // whatever name they pass.
        if (key == 0)
        {
            key = ImportantItemState.StringToHash(name);
        }
        return key;
    }
}
[Serializable]
public class ControlFlowConditionArray : ISerializationCallbackReceiver
{
    public bool anyCondition=false;

    public ControlFlowCondition[] conditions = new ControlFlowCondition[0];
    [SerializeField]
    private string serializedConditions;

    public void Initialise(ControlFlowContext context, bool localScope)
    {
        for(var i=0; i< conditions.Length; ++i)
        {
            conditions[i].Initialise(context, i, localScope);
        }
    }
    public bool Test(ControlFlowContext context)
    {
        // A null or empty condition list counts as passing.
        if (conditions.IsSetAndNonEmpty())
        {
            int counter=0;
            // In any-mode the first passing condition returns true; in all-mode the first failure
            // returns false. Reaching the end in all-mode means every condition passed, so counter
            // equals Length; in any-mode it means none passed, so counter is 0 and the result is
            // false. With three conditions and the second failing, all-mode returns false at i=1
            // and any-mode returns true at i=0.
            for(int i=0; i< conditions.Length; ++i)
            {
                if (conditions[i].Test(context, i))
                {
                    if (anyCondition)
                    {
                        return true;
                    }
                    counter++;
                }
                else if(!anyCondition)
                {
                    return false;
                }
            }
            return conditions.Length == counter;
        }
        return true;
    }
    public int Progress (ControlFlowContext context)
    {
        int progress = 0;
        for(var i=0; i< conditions.Length; ++i)
        {
            // Conditions that don't override Progress add 0 to the sum.
            progress += conditions[i].Progress(context, i);
        }
        return progress;
    }
    public int Cost (ControlFlowContext context)
    {
        int progress = 0;
        for(var i=0; i< conditions.Length; ++i)
        {
            // The sum of each condition's Cost; conditions that don't override it add 0.
            progress += conditions[i].Cost(context);
        }
        return progress;
    }

#region ISerializationCallbackReceiver implementation
    /// <summary>
    /// Unity cannot serialize the abstract condition array, so it is kept as JSON text; a null
    /// array leaves the old text in place.
    /// </summary>
    public void OnBeforeSerialize()
    {
        if (conditions != null)
            serializedConditions = JsonConvert.SerializeObject(conditions);
    }
    public void OnAfterDeserialize()
    {
        // Empty text leaves conditions as they are, so the default empty array remains when
        // nothing was stored.
        if (!serializedConditions.IsNullOrEmpty())
            conditions = JsonConvert.DeserializeObject<ControlFlowCondition[]>(serializedConditions);
    }
#endregion ISerializationCallbackReceiver implementation
}
public static class ControlFlowConditionArrayExt
{
    public static bool IsNullOrEmpty(this ControlFlowConditionArray conditions)
    {
        // True for a null array object, or for a null or empty conditions field.
        return conditions == null || conditions.conditions.IsNullOrEmpty();
    }
}

}
