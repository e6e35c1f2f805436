using System;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Property attribute that decorates the target field with a picker for the requested type
    /// In the picker, the labels of the items will be the output of ToString() on each instance of this type
    /// in the scene
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public sealed class Picker : PropertyAttribute
    {
        /// <summary>
        /// Instances of this type in the scene supply the picker's items.
        /// </summary>
        public readonly Type type;

        public Picker(Type type)
        {
            this.type = type;
        }
    }
}
