/*
 * Reaches the private colour and position lists inside Unity UI's VertexHelper through field
 * lookups that are cached once. The list references themselves are returned, so edits to them
 * change the helper's own data.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Framework {
	public static class VertexHelperExt {
		static readonly FieldInfo colors = typeof(VertexHelper).GetField("m_Colors",    BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly FieldInfo verts  = typeof(VertexHelper).GetField("m_Positions", BindingFlags.NonPublic | BindingFlags.Instance);

		public static List<Color32> Colours(this VertexHelper vertexHelper) {
			// Throws for a null helper before any reflection call is made.
			if (vertexHelper == null)
				throw new ArgumentNullException("vertexHelper");
			return (List<Color32>) colors.GetValue(vertexHelper);
		}

		public static List<Vector3> Verts(this VertexHelper vertexHelper) {
			if (vertexHelper == null)
				throw new ArgumentNullException("vertexHelper");
			return (List<Vector3>) verts.GetValue(vertexHelper);
		}
	}
}
