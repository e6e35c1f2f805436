/*
 * Reflection helpers that find instance fields, public or not, by walking a type and each of its
 * base types through BaseType. Each level is queried with DeclaredOnly, so private fields declared
 * in base classes are reached too.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Framework {
	public static class TypeExt {
		public static FieldInfo GetFieldIncludingInheritedPrivate(this Type t, string name) {
			while (t != null) {
				var field = t.GetField(name, BindingFlags.Instance | BindingFlags.DeclaredOnly
				                       | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null)
					return field;
				t = t.BaseType;
			}
			return null;
		}

		/// <summary>
		/// Recurses into the base first, so fields are yielded from the root type down to t.
		/// </summary>
		public static IEnumerable<FieldInfo> GetFieldsIncludingInheritedPrivate(this Type t)
		{
			var baseType = t.BaseType;
			if (baseType != null)
				foreach (var f in baseType.GetFieldsIncludingInheritedPrivate())
					yield return f;
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.DeclaredOnly
			                              | BindingFlags.Public | BindingFlags.NonPublic))
				yield return f;
		}
	}
}
