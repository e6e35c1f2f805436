using System;
using System.Collections.Generic;

namespace Framework {
	public static class StringExt {
		public static bool IsNullOrEmpty(this string s) {
			return s == null || s.Length == 0;
		}

		public static bool IsSetAndNonEmpty(this string s) {
			return s != null && s.Length > 0;
		}

		/// <summary>
		/// Returns the text before the first match. Without a match, the whole string is returned.
		/// </summary>
		public static string Substring(this string s, string match) {
			var index = s.IndexOf(match);
			return index >= 0 ? s.Substring(0, index) : s;
		}

		public static string Remove(this string s, string toRemove, StringComparison comparisonType) {
			var index = s.IndexOf(toRemove, comparisonType);
			// Removes only the first match. Matching uses comparisonType, but the removed length
			// is always toRemove.Length.
			return index >= 0 ? s.Remove(index, toRemove.Length) : s;
		}

		/// <summary>
		/// Replaces all occurrences of a search string with another string, case insensitively
		/// </summary>
		/// <returns>The same string, with all matching substrings replaced</returns>
		/// <param name="search">The string to search for</param>
		/// <param name="replace">The string replace <paramref name="search"/> with</param>
		public static string ReplaceIgnoreCase(this string s, string search, string replace) {
			int index = 0;

			while (true) {
				// Locate a match at the current index
				index = s.IndexOf(search, index, StringComparison.OrdinalIgnoreCase);

				// If nothing found, finish
				if (index < 0)
					break;

				// Remove the old text
				s = s.Substring(0, index) + replace + s.Substring(index + search.Length);

				// Move past the end of the replaced text
				index += replace.Length;

				// If search string was empty, the loop will otherwise hang
				if (search.Length == 0)
					++index;
			}

			return s;
		}


		/// <summary>
		/// Replaces the first instance of a string within another string
		/// </summary>
		/// <returns>A string where the first match is replaced</returns>
		/// <param name="search">The string to search for</param>
		/// <param name="replace">The string to replace the <paramref name="search"/> string with</param>
		/// <param name="comparisonType">How to perform the search</param>
		public static string ReplaceFirst(this string s, string search, string replace, StringComparison comparisonType = StringComparison.Ordinal) {
			// An empty search matches at index 0, so replace is added at the front.
			int index = s.IndexOf(search, comparisonType);

			if (index < 0)
				return s;

			return s.Substring(0, index) + replace + s.Substring(index + search.Length);
		}

		/// <summary>
		/// Replaces the last instance of a string within another string
		/// </summary>
		/// <returns>A string where the last match is replaced</returns>
		/// <param name="search">The string to search for</param>
		/// <param name="replace">The string to replace the <paramref name="search"/> string with</param>
		/// <param name="comparisonType">How to perform the search</param>
		public static string ReplaceLast(this string s, string search, string replace, StringComparison comparisonType = StringComparison.Ordinal) {
			// Searches from the end, so overlapping matches resolve to the rightmost start.
			int index = s.LastIndexOf(search, comparisonType);

			if (index < 0)
				return s;

			return s.Substring(0, index) + replace + s.Substring(index + search.Length);
		}

		public static string FirstCharacterToLower(this string s) {
			if (string.IsNullOrEmpty(s))
				return s;
			// Strings that start with a non-letter pass through and are unchanged.
			if(Char.IsLower(s, 0))
				return s;
			return Char.ToLowerInvariant(s[0]) + s.Substring(1);
		}

		public static bool HasDigits(this string s)
		{
			// Throws on null, unlike the checks above.
			for (int i = s.Length, j = 0; j < i; j++) {
				if (Char.IsDigit(s [j])) {
					return true;
				}
			}
			return false;
		}
	}
}
