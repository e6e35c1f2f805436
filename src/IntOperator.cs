/*
 * Defines a fixed set of integer operators, each a singleton held in a public static readonly
 * field, and builds parallel lists of them by reflection. Fields is gathered once, and Operators,
 * Names and CompactNames are built lazily from that one array, so an index means the same operator
 * in all three. The private constructor leaves the nested classes as the only subclasses.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Reflection;
using Framework;
using UnityEngine;

[JsonConverter( typeof( IntOperatorJsonConverter ) )]
public abstract class IntOperator
{
    public abstract int Execute( int lhs, int rhs );

    private IntOperator() { }

    private static FieldInfo[] fields;
    /// <summary>
    /// Only public static fields typed exactly IntOperator are kept, which are the five operator
    /// instances below.
    /// </summary>
    private static FieldInfo[] Fields =>
        fields ??= typeof( IntOperator ).GetFields( BindingFlags.Public | BindingFlags.Static )
                                        .Where( f => f.FieldType == typeof( IntOperator ) )
                                        .ToArray();

    private static IntOperator[] operators;
    public static IntOperator[] Operators =>
        operators ??= Fields?.Select( f => f.GetValue( null ) as IntOperator )
                             .ToArray();

    private static string[] names;
    public static string[] Names =>
        names ??= Operators != null
                      ? Fields?.Select( f => NameUtil.NicifyVariableName( f.Name ) )
                               .ToArray()
                      : null;

    private static string[] compactNames;
    public static string[] CompactNames
    {
        get
        {
            // Rebuilt whenever still null or empty; each entry is the name from the first
            // CompactNameAttribute on the matching field.
            if( compactNames.IsNullOrEmpty() )
            {
                if( !Fields.IsNullOrEmpty() )
                {
                    var customAttributes = Fields.Select( f => f.GetCustomAttributes( typeof( CompactNameAttribute ), true ) );

                    compactNames = customAttributes.Select( ( a, i ) => a != null ? ( a[0] as CompactNameAttribute ).name : string.Empty ).ToArray();
                }
            }

            return compactNames;
        }
    }

    [CompactName( "=" )]
    public static readonly IntOperator Equals = new EqualsOperator();

    [CompactName( "+" )]
    public static readonly IntOperator Add = new AddOperator();

    [CompactName( "-" )]
    public static readonly IntOperator Subtract = new SubtractOperator();

    [CompactName( "*" )]
    public static readonly IntOperator Multiply = new MultiplyOperator();

    [CompactName( "/" )]
    public static readonly IntOperator Divide = new DivideOperator();

    private sealed class EqualsOperator : IntOperator
    {
        /// <summary>
        /// Yields rhs, so "=" replaces the left value; Execute(5, 3) returns 3.
        /// </summary>
        public override int Execute( int lhs, int rhs ) => lhs = rhs;
    }

    private sealed class AddOperator : IntOperator
    {
        public override int Execute( int lhs, int rhs ) => lhs + rhs;
    }

    private sealed class SubtractOperator : IntOperator
    {
        public override int Execute( int lhs, int rhs ) => lhs - rhs;
    }

    private sealed class MultiplyOperator : IntOperator
    {
        public override int Execute( int lhs, int rhs ) => lhs * rhs;
    }

    private sealed class DivideOperator : IntOperator
    {
        public override int Execute( int lhs, int rhs )
        {
            // Division by zero is logged and answered with int.MaxValue instead of throwing; other
            // cases truncate toward zero, so -7 / 2 gives -3.
            if( rhs == 0 )
            {
                Debug.LogError( "Divide by zero detected!" );
                return int.MaxValue;
            }

            return lhs / rhs;
        }
    }
}
