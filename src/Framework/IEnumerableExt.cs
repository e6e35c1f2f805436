/*
 * FirstOrValue returns the first item matching the predicate or the fallback given by the caller;
 * ForEach runs an action on each item and rejects null arguments before enumerating.
 */
using System;
using System.Collections.Generic;

namespace Framework {
public static class IEnumerableExt
{
	public static T FirstOrValue<T>(this IEnumerable<T> source, Func<T, bool> predicate, T value)
	{
		foreach (var item in source) {
			if(predicate(item)) {
				return item;
			}
		}
		return value;
	}

	public static void ForEach<T>(
		this IEnumerable<T> source, Action<T> action)
	{
		if (source == null)
		{
			throw new ArgumentNullException("source");
		}
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		foreach (T item in source)
		{
			action(item);
		}
	}
}
}
