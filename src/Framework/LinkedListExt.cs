/*
 * Finds an item's zero-based position by walking nodes from First, returning -1 when absent.
 */
using System;
using System.Collections.Generic;

namespace Framework
{
	public static class LinkedListExt
	{
		public static int IndexOf<T>(this LinkedList<T> list, T item) {
			var idx = 0;
			for(var n = list.First; n != null; n = n.Next) {
				if(item.Equals(n.Value)) {
					return idx;
				}
				idx++;
			}
			return -1;
		}
	}
}
