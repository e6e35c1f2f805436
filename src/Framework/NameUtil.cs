/*
 * Turns a camel-case identifier into a spaced label with a capital first letter, skipping a
 * leading "m_".
 */
using System;
using UnityEngine;

namespace Framework
{
    public sealed class NameUtil
    {
        /// <summary>
        /// A space goes before each capital that follows a non-capital, so runs of capitals stay
        /// together: "m_maxHPValue" becomes "Max HPValue". An empty string, or exactly "m_", throws
        /// at the first character read.
        /// </summary>
        public static string NicifyVariableName(string input)
        {
            // Remove leading m_ if found
            int startIndex = 0;
            if (input.StartsWith("m_", StringComparison.Ordinal))
            {
                startIndex += 2;
            }

            var result = new System.Text.StringBuilder(256);
            result.Append(char.ToUpper(input[startIndex]));

            for (int i = startIndex + 1; i < input.Length; i++)
            {
                if (char.IsUpper(input[i]) && !char.IsUpper(input[i-1]))
                {
                    result.Append(" ");
                }

                result.Append(input[i]);
            }

            return result.ToString();
        }
    }
}
