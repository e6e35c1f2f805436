/*
 * Declares a parameterless marker attribute that carries no data and may be placed only on fields.
 */
using System;
using UnityEngine;

namespace Framework
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ComponentDisambiguatorAttribute : System.Attribute
    {
        public ComponentDisambiguatorAttribute()
        {
        }
    }
}
