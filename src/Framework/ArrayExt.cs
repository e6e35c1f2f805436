/*
 * Array helpers for filling, slicing, copying and length checks that accept null; copies are
 * shallow, so reference elements stay shared with the source.
 */
using System;

namespace Framework
{
	public static class ArrayExt
	{
		public static void Fill<T>(this T[] array, T value)
		{
			for (int i = 0; i < array.Length; ++i)
			{
				array[i] = value;
			}
		}

		public static T[] SubArray<T>(this T[] array, int offset, int length, bool alwaysCopy = true)
		{
			// A zero length returns EmptyArray<T>.value instead of allocating, and offset is not
			// checked in that case.
			if (length == 0)
			{
				return EmptyArray<T>.value;
			}
			// With alwaysCopy false, asking for the whole array returns the same instance, so
			// writes to the result change the source.
			if (!alwaysCopy && offset == 0 && length == array.Length) {
				return array;
			}
			var result = new T[length];
			Array.Copy(array, offset, result, 0, length);
			return result;
		}

		public static T[] ShallowCopy<T>(this T[] array)
		{
			var copy = new T[array.Length];
			Array.Copy(array, copy, array.Length);
			return copy;
		}

		public static bool IsNullOrEmpty(this Array array) {
			return (array == null) || (array.Length == 0);
		}

		public static bool IsSetAndNonEmpty(this Array array) {
			return (array != null) && (array.Length > 0);
		}

		public static int LengthOrZero(this Array array)
		{
			return array == null ? 0 : array.Length;
		}
	}
}
