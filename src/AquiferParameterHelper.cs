/*
 * Gathers Aquifer parameter names and reads feed field values by reflection. The static
 * constructor runs once and collects the name of every public static readonly AquiferParameterId
 * in all loaded assemblies. GetFieldInfos turns a dot-separated field path into a chain of
 * FieldInfo objects for the innermost feed's type, and caches the result. TryGetValue then walks
 * that chain on the same innermost feed to produce a float.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Framework;
using UnityEngine;

// ReSharper disable once CheckNamespace

/// <summary>
/// A helper that allows access to Aquifer parameter IDs.
/// </summary>
public static class AquiferParameterHelper
{
    /// <summary>
    /// Filled once by the static constructor; the set drops duplicate names, and null or empty
    /// names are never added.
    /// </summary>
    public static readonly HashSet<string> globallyDeclaredParameters;

    /// <summary>
    /// Filled by the AquiferParameterId constructors that take a default value, keyed by parameter
    /// name.
    /// </summary>
    public static readonly Dictionary<string, float> defaults = new Dictionary<string, float>();

    static AquiferParameterHelper()
    {
        globallyDeclaredParameters = new HashSet<string>();
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            foreach (var type in assembly.GetTypes())
            {
                // FlattenHierarchy adds public static fields that are inherited from base types,
                // so an id declared on a base class is found through each subclass too; the set
                // absorbs the repeats.
                foreach (var field in type.GetFields(
                    BindingFlags.Public |
                    BindingFlags.Static |
                    BindingFlags.FlattenHierarchy))
                {
                    if (field.IsInitOnly && field.FieldType == typeof(AquiferParameterId))
                    {
                        // A failure while reading one field is logged, and the scan moves on to
                        // the remaining fields and types.
                        try
                        {
                            var parameterId = (AquiferParameterId)field.GetValue(null);
                            var parameterName = parameterId.name;
                            if (parameterName.IsSetAndNonEmpty())
                            {
                                globallyDeclaredParameters.Add(parameterName);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cache key pairing a feed type with a field path, because the same path can resolve to
    /// different fields on different types.
    /// </summary>
    struct TypeAndName
    {
        public readonly Type type;

        public readonly string name;

        public TypeAndName(Type type, string name)
        {
            this.type = type;
            this.name = name;
        }

        public override int GetHashCode()
        {
            return (type.GetHashCode() + name.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            var that = (TypeAndName)obj;
            return (type == that.type && (name == that.name));
        }
    }

    static readonly char[] dot = { '.' };

    static Dictionary<TypeAndName, FieldInfo[]> cachedFieldInfos = new Dictionary<TypeAndName, FieldInfo[]>();

    // used by AquiferParameter feature!
    // - parameterId is interpreted as a field name, and supports a dot-separated sequence of field names.
    // - feed components may be nested as AquiferInstances, as used to implement Aquifer prefabs.
    public static FieldInfo[] GetFieldInfos(AquiferInstance instance, string name)
    {
        Component feed = instance.key.feed.item;
        // Nested AquiferInstance feeds are unwrapped until a component that is not an
        // AquiferInstance is reached.
        while ((feed is AquiferInstance))
        {
            feed = ((AquiferInstance)feed).key.feed;
        }
        if ((feed == null))
        {
            return null;
        }
        var type = feed.GetType();
        var key = new TypeAndName(type, name);
        FieldInfo[] fieldInfos;
        // A failed lookup is cached as null, so a bad path is resolved only once per type.
        if (!cachedFieldInfos.TryGetValue(key, out fieldInfos))
        {
            // For "settings.volume", "settings" is looked up on the feed type, then "volume" on
            // the type of that field.
            var names = name.Split(dot);
            fieldInfos = new FieldInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                var name2 = names[i];
                var fieldInfo = type.GetFieldIncludingInheritedPrivate(name2);
                if ((fieldInfo == null))
                {
                    fieldInfos = null;
                    break;
                }
                fieldInfos[i] = fieldInfo;
                type = fieldInfo.FieldType;
            }
            cachedFieldInfos.Add(key, fieldInfos);
        }
        return fieldInfos;
    }

    // NOTE: returns 0 on failure, but 0 may be a valid field/parameter value.
    public static bool TryGetValue(AquiferInstance instance, FieldInfo[] fieldInfos, out float value)
    {
        // The value is set to 0 before any return, so callers must check the result.
        value = 0;
        Component feed = instance.key.feed.item;
        while ((feed is AquiferInstance))
        {
            feed = ((AquiferInstance)feed).key.feed;
        }
        if ((feed == null))
        {
            return false;
        }
        object component = feed;
        FieldInfo last = null;
        try
        {
            // fieldInfos is expected to come from GetFieldInfos for this same instance. Otherwise
            // GetValue may throw, and the exception is handled below.
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                last = fieldInfos[i];
                component = last.GetValue(component);
            }
            // A bool becomes 1 or 0. Other values go through Convert.ToSingle, which throws for
            // types it cannot convert, and that lands in the catch.
            if (component is Boolean)
            {
                value = ((bool)component ? 1 : 0);
            }
            else
            {
                value = Convert.ToSingle(component);
            }
            return true;
        }
        catch (Exception ex)
        {
            // Two log entries are written: one names the field and the feed, and the other names
            // the aquifer.
            Debug.LogError("Exception \"" + ex.GetType() + ": " + ex.Message + "\" ...\n" +
                "... trying to retrieve value of field \"" + last.Name + "\" " +
                    "on feed \"" + feed.ToStringWithPath() + "\" ...", feed);
            Debug.LogError("... for Aquifer \"" + instance.key.aquifer.ToStringWithPath() + "\".", instance.key.aquifer);
            return false;
        }
    }

}
