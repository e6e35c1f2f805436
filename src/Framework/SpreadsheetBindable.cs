using System;

namespace Framework
{
    /// <summary>
    /// This is a user readable annotation denoting classes which are intended to be bound to by data from a spreadsheet
    /// This is not a machine verified contract, as this attribute is not queried anywhere by code
    /// Any member that is targeted by a spreadsheet will declare itself in their documentation as the target of data to bind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SpreadsheetBindable : Attribute
    {
        
    }
}
