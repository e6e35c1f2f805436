/*
 * Defines a field-only property attribute that carries optional time and output ranges and a
 * display colour. As a PropertyAttribute, it can be read by a property drawer for the field.
 */
namespace Framework
{
    using System;
    using UnityEngine;

    [AttributeUsage(AttributeTargets.Field)]
    public class CurveExtAttribute : PropertyAttribute
    {
        public readonly float minTime;
        public readonly float maxTime;

        public readonly float minOutput;
        public readonly float maxOutput;

        /// <summary>
        /// standardColour is static, so it is set before any instance initializer reads it, and the
        /// default is green.
        /// </summary>
        public Color colour = standardColour;

        public static readonly Color standardColour = Color.green;

        /// <summary>
        /// This form leaves all four range bounds at 0.
        /// </summary>
        public CurveExtAttribute()
        {
        }

        public CurveExtAttribute(float minTime, float maxTime, float minOutput, float maxOutput)
        {
            this.minTime = minTime;
            this.maxTime = maxTime;
            this.minOutput = minOutput;
            this.maxOutput = maxOutput;
        }
    }
}
