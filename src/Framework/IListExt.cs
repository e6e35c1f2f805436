/*
 * Yields list items from last to first, lazily, reading Count once when iteration begins.
 */
using System.Collections;
using System.Collections.Generic;


namespace Framework
{
	public static class IListExt
	{
		public static IEnumerable<T> Reverse<T>(this IList<T> list)
		{
			for (int i = list.Count-1; i >= 0; --i)
			{
				yield return list[i];
			}
		}
	}
}
