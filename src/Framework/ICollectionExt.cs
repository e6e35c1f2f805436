/*
 * Collection checks that accept null, plus English list joining: the public joiners pass " and "
 * or " or " to one private builder that puts commas between items and the conjunction before the
 * last.
 */
using System.Collections;
using System.Collections.Generic;
using System;

namespace Framework {

public static class ICollectionExt {
	
	public static bool IsNullOrEmpty(this ICollection collection) {
		return (collection == null) || (collection.Count == 0);
	}

	public static bool IsSetAndNonEmpty(this ICollection collection) {
		return (collection != null) && (collection.Count > 0);
	}

	public static int CountOrZero(this ICollection collection)
	{
		return collection == null ? 0 : collection.Count;
	}

	public static string ToStringACommaBAndC<T>(this ICollection<T> collection, Func<T, string> formatter = null)
	{
		return ToStringACommaBAndOrC(collection, " and ", formatter);
	}
	public static string ToStringACommaBOrC<T>(this ICollection<T> collection, Func<T, string> formatter = null)
	{
		return ToStringACommaBAndOrC(collection, " or ", formatter);
	}

	private static string ToStringACommaBAndOrC<T>(this ICollection<T> collection, string andOr, Func<T, string> formatter)
	{
		// Null and empty input return fixed placeholder text, not an empty string.
		if(collection == null)
		{return "<null>";}

		var count = collection.Count;
		if(count == 0)
		{return "<no items>";}

		var sb = new System.Text.StringBuilder();
		int index = 0;
		foreach(var e in collection)
		{
			if(index++ > 0)
			{
				// index has already been incremented, so it equals count only at the last item:
				// [a, b, c] gives "a, b and c", with no comma before the conjunction.
				sb.Append((index == count) ? andOr : ", ");
			}
			sb.Append((formatter == null) ? e.ToString() : formatter(e));
		}

		return sb.ToString();
	}
}

} // ns Framework
