using System;
using UnityEngine;

/// <summary>
/// Property attribute that separates a particular section of a monobehaviour properties
/// with a space to make managing long lists of attributes easier. 
/// </summary>
namespace Framework
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public sealed class Separator : PropertyAttribute
    {
        /// <summary>
        /// Carries no data; the presence of the attribute is all it marks.
        /// </summary>
        public Separator() {}
    }
}
