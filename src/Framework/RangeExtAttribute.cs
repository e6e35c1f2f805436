/*
 * Field attribute holding a minimum, maximum and RangeExtFlags value. Deriving from
 * PropertyAttribute lets Unity's editor pair it with a property drawer.
 */
using System;
using UnityEngine;

namespace Framework
{
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeExtAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public readonly RangeExtFlags flags;

        public RangeExtAttribute(float min, float max, RangeExtFlags flags = RangeExtFlags.None)
        {
            this.min = min;
            this.max = max;
            this.flags = flags;
        }
    }
}
