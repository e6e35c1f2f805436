/*
 * Defines a closed set of bitwise operators on 32-bit flag values, each a singleton held in a
 * public static field and applied through Execute(lhs, rhs). Reflection over those static fields
 * builds lookup arrays of operator instances, display names and compact symbols, each computed on
 * first access and then cached. All three arrays come from the same cached field array, so one
 * index refers to the same operator in each, and the JSON converter relies on that to map between
 * names and instances.
 */
using Framework;

using Newtonsoft.Json;

using System.Linq;
using System.Reflection;

[JsonConverter(typeof(FlagOperatorJsonConverter))]
public abstract class FlagOperator
{
    static FieldInfo[] fields;
    static FieldInfo[] Fields
    {
        get
        {
            if (fields == null)
            {
                // Picks only public static fields whose declared type is exactly FlagOperator,
                // which are the operator singletons declared below.
                fields = typeof(FlagOperator).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(FlagOperator)).ToArray();
            }

            return fields;
        }
    }

    static FlagOperator[] operators;
    public static FlagOperator[] Operators
    {
        get
        {
            if (operators == null)
            {
                var fields = Fields;

                if (fields != null)
                {
                    // Reads each static field's value, so Operators[i] is the instance stored in
                    // Fields[i].
                    operators = fields.Select(f => f.GetValue(null) as FlagOperator).ToArray();
                }
            }

            return operators;
        }
    }

    static string[] names;
    public static string[] Names
    {
        get
        {
            if (names == null)
            {
                var operators = Operators;

                if (operators != null)
                {
                    var fields = Fields;

                    if (fields != null)
                    {
                        // Display names come from the field names, not from the CompactName
                        // attributes, and keep the Fields order.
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
            // Unlike the other caches, this one is rebuilt whenever the array is empty, not only
            // when it is null.
            if (compactNames.IsNullOrEmpty())
            {
                var fields = Fields;

                if (!fields.IsNullOrEmpty())
                {
                    var attributes = fields.Select(f => f.GetCustomAttributes(typeof(CompactNameAttribute), true));

                    // Takes the text of the first CompactName attribute on each field, in Fields
                    // order.
                    compactNames = attributes.Select((a, i) => a != null ? (a[0] as CompactNameAttribute).name : string.Empty).ToArray();
                }
            }

            return compactNames;
        }
    }

    [CompactName("=")]
    public static readonly FlagOperator Equals = new EqualsOperator();
    [CompactName("NOT")]
    public static readonly FlagOperator Not = new NotOperator();

    [CompactName("OR")]
    public static readonly FlagOperator Or = new OrOperator();
    [CompactName("AND")]
    public static readonly FlagOperator And = new AndOperator();
    [CompactName("XOR")]
    public static readonly FlagOperator Xor = new XorOperator();
    [CompactName("NOR")]
    public static readonly FlagOperator Nor = new NorOperator();
    [CompactName("NAND")]
    public static readonly FlagOperator Nand = new NandOperator();
    [CompactName("XNOR")]
    public static readonly FlagOperator Xnor = new XnorOperator();

    /// <summary>
    /// The private constructor lets only the nested classes derive, so the static fields below hold
    /// the complete set of operators.
    /// </summary>
    FlagOperator()
    {
    }

    sealed class EqualsOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            // Returns rhs; the assignment only changes the local copy of lhs, so callers must use
            // the return value.
            return lhs = rhs;
        }
    }

    sealed class NotOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            // Ignores lhs and returns the complement of rhs, e.g. rhs 0x0000000F gives 0xFFFFFFF0.
            return lhs = rhs ^ uint.MaxValue;
        }
    }

    sealed class OrOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            return lhs = lhs | rhs;
        }
    }

    sealed class AndOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            return lhs = lhs & rhs;
        }
    }

    sealed class XorOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            return lhs = lhs ^ rhs;
        }
    }

    /// <summary>
    /// Nor, Nand and Xnor each complement rhs first and then apply OR, AND or XOR with lhs.
    /// </summary>
    sealed class NorOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            return lhs = lhs | (rhs ^ uint.MaxValue);
        }
    }

    sealed class NandOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            return lhs = lhs & (rhs ^ uint.MaxValue);
        }
    }

    sealed class XnorOperator : FlagOperator
    {
        public override uint Execute(uint lhs, uint rhs)
        {
            return lhs = lhs ^ (rhs ^ uint.MaxValue);
        }
    }

    /// <summary>
    /// Parameters are passed by value, so an implementation hands back the new flag value instead
    /// of changing the caller's variable.
    /// </summary>
    public abstract uint Execute(uint lhs, uint rhs);
}
