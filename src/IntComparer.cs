/*
 * Defines a closed set of integer comparisons, each a singleton in a public static field and
 * applied through Compare(lhs, rhs). Reflection over those fields builds cached arrays of comparer
 * instances, display names and compact symbols that share one order, so index i names the same
 * comparer in each. Inverse maps a comparer to the singleton that gives the opposite result for
 * every pair of inputs. AlternateNames is a separate fixed pair of labels and is not derived from
 * the fields.
 */
using Framework;

using Newtonsoft.Json;

using System;
using System.Linq;
using System.Reflection;

[JsonConverter(typeof(IntComparerJsonConverter))]
public abstract class IntComparer
{
    static FieldInfo[] fields;
    static FieldInfo[] Fields
    {
        get
        {
            if (fields == null)
            {
                // Selects only public static fields declared exactly as IntComparer, which are the
                // six comparer singletons.
                fields = typeof(IntComparer).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(IntComparer)).ToArray();
            }

            return fields;
        }
    }

    static IntComparer[] comparers;
    public static IntComparer[] Comparers
    {
        get
        {
            if (comparers == null)
            {
                var fields = Fields;

                if (fields != null)
                {
                    // Reads each field's value, so Comparers[i] is the instance stored in
                    // Fields[i].
                    comparers = fields.Select(f => f.GetValue(null) as IntComparer).ToArray();
                }
            }

            return comparers;
        }
    }

    static string[] names;
    public static string[] Names
    {
        get
        {
            if (names == null)
            {
                var comaparers = Comparers;

                if (comaparers != null)
                {
                    var fields = Fields;

                    if (fields != null)
                    {
                        // Display names come from the field names rather than the CompactName
                        // attributes and keep the Fields order.
                        names = fields.Select(f => NameUtil.NicifyVariableName(f.Name)).ToArray();
                    }
                }
            }

            return names;
        }
    }

    static string[] compactNames;
    public static string[] CompactNames
    {
        get
        {
            // Rebuilt whenever the array is empty, not only when it is null.
            if (compactNames.IsNullOrEmpty())
            {
                var fields = Fields;

                if (!fields.IsNullOrEmpty())
                {
                    var attributes = fields.Select(f => f.GetCustomAttributes(typeof(CompactNameAttribute), true));

                    // Uses the first CompactName attribute on each field, in Fields order.
                    compactNames = attributes.Select((a, i) => a != null ? (a[0] as CompactNameAttribute).name : string.Empty).ToArray();
                }
            }

            return compactNames;
        }
    }

    /// <summary>
    /// Two fixed labels with no link to the order or count of Fields.
    /// </summary>
    static string[] alterateNames = { "Is", "Is Not" };
    public static string[] AlternateNames
    {
        get
        {
            return alterateNames;
        }
    }

    [CompactName("==")]
    public static readonly IntComparer Equals = new EqualComparer();

    [CompactName("!=")]
    public static readonly IntComparer NotEquals = new NotEqualComparer();

    [CompactName("<")]
    public static readonly IntComparer LessThan = new LessThanComparer();

    [CompactName(">")]
    public static readonly IntComparer GreaterThan = new GreaterThanComparer();

    [CompactName("<=")]
    public static readonly IntComparer LessThanOrEquals = new LessThanOrEqualsComparer();

    [CompactName(">=")]
    public static readonly IntComparer GreaterThanOrEquals = new GreaterThanOrEqualsComparer();

    /// <summary>
    /// Returns the logical negation, not the swapped-operand form: LessThan becomes
    /// GreaterThanOrEquals, so Compare(3, 5), true under LessThan, is false under the result.
    /// </summary>
    public static IntComparer Inverse(IntComparer comparer)
    {
        if (comparer is EqualComparer)
        {
            return NotEquals;
        }

        if (comparer is NotEqualComparer)
        {
            return Equals;
        }

        if (comparer is LessThanComparer)
        {
            return GreaterThanOrEquals;
        }

        if (comparer is GreaterThanComparer)
        {
            return LessThanOrEquals;
        }

        if (comparer is LessThanOrEqualsComparer)
        {
            return GreaterThan;
        }

        if (comparer is GreaterThanOrEqualsComparer)
        {
            return LessThan;
        }

        // Any other subclass reaches this throw; a null argument matches no case and fails with
        // NullReferenceException on GetType instead.
        throw new NotImplementedException(comparer.GetType().Name);
    }

    /// <summary>
    /// The private constructor limits subclasses to the nested classes, so the six static fields
    /// hold every comparer.
    /// </summary>
    private IntComparer()
    {
    }

    sealed class EqualComparer : IntComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return lhs == rhs;
        }
    }

    sealed class NotEqualComparer : IntComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return lhs != rhs;
        }
    }

    sealed class LessThanComparer : IntComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return lhs < rhs;
        }
    }

    sealed class GreaterThanComparer : IntComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return lhs > rhs;
        }
    }

    sealed class LessThanOrEqualsComparer : IntComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return lhs <= rhs;
        }
    }

    sealed class GreaterThanOrEqualsComparer : IntComparer
    {
        public override bool Compare(int lhs, int rhs)
        {
            return lhs >= rhs;
        }
    }

    /// <summary>
    /// Implementations hold no state, so the shared singletons can be reused by any caller.
    /// </summary>
    public abstract bool Compare(int lhs, int rhs);
}
