/*
 * Provides a fixed set of four integer comparers (equal, not equal, any shared bit, no shared
 * bit), exposed as public static singletons and found by reflection. Fields caches the public
 * static fields of type FlagComparer, and Comparers, Names and CompactNames each project that same
 * cached array, so an index means the same comparer in all three. The JSON converter uses this
 * parallel indexing to write a comparer as its display name and to read it back as the matching
 * singleton.
 */
using System;
using System.Linq;
using System.Reflection;
using Framework;
using Newtonsoft.Json;
using UnityEngine;

public class FlagComparerJsonConverter : JsonConverter
{
    #region JsonConverter

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(FlagComparer);
    }

    /// <summary>
    /// Maps a serialized name back to the shared instance through its position in Names; a name not
    /// found gives index -1 and the Comparers access throws.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var name = serializer.Deserialize<string>(reader);
        var index = Array.IndexOf(FlagComparer.Names, name);
        var comparer = FlagComparer.Comparers[index];
        return comparer;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Looks the comparer up by reference, which works only because every comparer is one of
        // the static singletons.
        var index = Array.IndexOf(FlagComparer.Comparers, value);
        var name = FlagComparer.Names[index];
        serializer.Serialize(writer, name);
    }

    #endregion
}

/// <summary>
/// Attached to comparer fields to give each a short symbolic label, read back by
/// FlagComparer.CompactNames.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class CompactNameAttribute : Attribute
{
    #region Instance

    public string name;

    public CompactNameAttribute(string name)
    {
        this.name = name;
    }

    #endregion
}

[JsonConverter(typeof(FlagComparerJsonConverter))]
public abstract class FlagComparer
{
    #region Static

    static FieldInfo[] fields;
    static FlagComparer[] comparers;
    static string[] names;
    static string[] compactNames;

    [CompactName("==")]
    public static readonly FlagComparer Equals = new EqualComparer();
    [CompactName("!=")]
    public static readonly FlagComparer NotEquals = new NotEqualComparer();
    [CompactName("Any")]
    public static readonly FlagComparer Any = new AnyComparer();
    [CompactName("!Any")]
    public static readonly FlagComparer NotAny = new NotAnyComparer();

    public static FieldInfo[] Fields
    {
        get
        {
            if (ArrayExt.IsNullOrEmpty(fields))
            {
                // Keeps only fields typed FlagComparer, so any other public static field added
                // here is ignored by all three lookup arrays.
                fields = typeof(FlagComparer).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.FieldType == typeof(FlagComparer)).ToArray();
            }
            return fields;
        }
    }

    public static FlagComparer[] Comparers
    {
        get
        {
            if (ArrayExt.IsNullOrEmpty(comparers))
            {
                var fields = Fields;
                if (!ArrayExt.IsNullOrEmpty(fields))
                {
                    // Reads each static field's value, giving the singleton at the same index as
                    // its field.
                    comparers = fields.Select(f => f.GetValue(null) as FlagComparer).ToArray();
                }
            }
            return comparers;
        }
    }

    public static string[] Names
    {
        get
        {
            if (ArrayExt.IsNullOrEmpty(names))
            {
                var fields = Fields;
                if (!ArrayExt.IsNullOrEmpty(fields))
                {
                    names = fields.Select(f => NameUtil.NicifyVariableName(f.Name)).ToArray();
                }
            }
            return names;
        }
    }

    public static string[] CompactNames
    {
        get
        {
            if (ArrayExt.IsNullOrEmpty(compactNames))
            {
                var fields = Fields;
                if (!ArrayExt.IsNullOrEmpty(fields))
                {
                    var attrs = fields.Select(f => f.GetCustomAttributes(typeof(CompactNameAttribute), true));
                    // Takes the first CompactName attribute on each field, e.g. the NotAny field
                    // yields "!Any".
                    compactNames = attrs.Select((a, i) => a != null ? (a[0] as CompactNameAttribute).name : string.Empty).ToArray();
                }
            }
            return compactNames;
        }
    }

    #endregion

    #region Instance

    /// <summary>
    /// A private constructor lets only the nested classes derive, so the set of comparers stays
    /// closed.
    /// </summary>
    private FlagComparer()
    {
    }

    public abstract bool Compare(int lhs, int rhs);

    #endregion

    #region Concrete Comparers

    private sealed class EqualComparer : FlagComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return lhs.Equals(rhs);
        }
    }

    private sealed class NotEqualComparer : FlagComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return !lhs.Equals(rhs);
        }
    }

    private sealed class AnyComparer : FlagComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            // True when the masks share at least one bit, e.g. 0b0110 & 0b0011 = 0b0010 gives
            // true, while 0b0100 & 0b0011 = 0 gives false.
            return (lhs & rhs) != 0;
        }
    }

    private sealed class NotAnyComparer : FlagComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            // The negation of Any, so 0b0100 against 0b0011 gives true.
            return (lhs & rhs) == 0;
        }
    }

    #endregion
}
