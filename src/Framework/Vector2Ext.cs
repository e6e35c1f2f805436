/*
 * Extension methods and a NaN constant for Unity's Vector2, mostly component-wise arithmetic,
 * clamping and remapping that return a modified copy. The overloads that take a Vector3 read only
 * its x and y, so a Vector3 can be combined with a Vector2 without converting it first.
 */
using UnityEngine;

namespace Framework {
	public static class Vector2Ext {
		public static readonly Vector2 NaN = new Vector2(float.NaN, float.NaN);

		public static bool IsNaN(this Vector2 v) { return float.IsNaN(v.x) || float.IsNaN(v.y); }

		/// <summary>
		/// Fixed tolerance of 0.001 per component, whatever the vector's scale.
		/// </summary>
		public static bool IsNearZero(this Vector2 v) { return Mathf.Abs(v.x) < 0.001f && Mathf.Abs(v.y) < 0.001f; }

		/// <summary>
		/// Compares the squared distance with the squared threshold, so no square root is needed;
		/// (0,0) and (3,4) with a threshold of 5 give 25 &lt; 25, which is false, so the bound is
		/// exclusive.
		/// </summary>
		public static bool ApproximatelyEquals(this Vector2 v, Vector2 other, float threshold) {
			return (v - other).sqrMagnitude < threshold * threshold;
		}

		public static Vector2 WithX(this Vector2 v, float x) {
			v.x = x;
			return v;
		}

		public static Vector2 WithY(this Vector2 v, float y) {
			v.y = y;
			return v;
		}

		public static Vector2 Mul(this Vector2 v, Vector2 other) { return Vector2.Scale(v, other); }

		public static Vector2 Div(this Vector2 v, Vector2 other) { return new Vector2(v.x / other.x, v.y / other.y); }

		public static Vector2 Abs(this Vector2 v) { return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y)); }

		/// <summary>
		/// Mathf.Sign treats zero as positive, so (0,-2) gives (1,-1).
		/// </summary>
		public static Vector2 Sign(this Vector2 v) { return new Vector2(Mathf.Sign(v.x), Mathf.Sign(v.y)); }

		public static Vector2 Reciprocal(this Vector2 v) { return new Vector2(1 / v.x, 1 / v.y); }

		public static Vector2 Clamp(this Vector2 v, float min, float max) {
			v.x = Mathf.Clamp(v.x, min, max);
			v.y = Mathf.Clamp(v.y, min, max);
			return v;
		}

		public static Vector2 Clamp(this Vector2 v, Vector2 min, Vector2 max) {
			v.x = Mathf.Clamp(v.x, min.x, max.x);
			v.y = Mathf.Clamp(v.y, min.y, max.y);
			return v;
		}

		public static Vector2 Clamp(this Vector2 v, Vector3 min, Vector3 max) {
			v.x = Mathf.Clamp(v.x, min.x, max.x);
			v.y = Mathf.Clamp(v.y, min.y, max.y);
			return v;
		}

		public static Vector2 Clamp(this Vector2 v, Rect bounds) {
			v.x = Mathf.Clamp(v.x, bounds.x, bounds.xMax);
			v.y = Mathf.Clamp(v.y, bounds.y, bounds.yMax);
			return v;
		}

		/// <summary>
		/// Treats each component as a fraction of newMin..newMax, and Mathf.Lerp clamps that
		/// fraction, so (0.5,2) with 10..20 gives (15,20).
		/// </summary>
		public static Vector2 Remap(this Vector2 v, float newMin, float newMax) {
			return new Vector2(Mathf.Lerp(newMin, newMax, v.x),
			                   Mathf.Lerp(newMin, newMax, v.y));
		}

		/// <summary>
		/// Normalises each component over min..max before lerping, so 5 in 0..10 mapped to 100..200
		/// gives 150, and values outside the range are clamped to its ends.
		/// </summary>
		public static Vector2 Remap(this Vector2 v, float min, float max, float newMin, float newMax) {
			float r = max - min;

			return new Vector2(Mathf.Lerp(newMin, newMax, (v.x - min) / r),
			                   Mathf.Lerp(newMin, newMax, (v.y - min) / r));
		}

		public static float ReciprocalMagnitude(this Vector2 v)       { return 1 / v.magnitude; }
		public static float Sum(this Vector2 v)                       { return v.x + v.y; }
		public static float Product(this Vector2 v)                   { return v.x * v.y; }
		public static float SqrDistance(this Vector2 v, Vector2 other) { return (v - other).sqrMagnitude; }

		public static Vector2 Add(this Vector2 v, Vector3 other) { return new Vector2(v.x + other.x, v.y + other.y); }
		public static Vector2 Sub(this Vector2 v, Vector3 other) { return new Vector2(v.x - other.x, v.y - other.y); }
		public static Vector2 Mul(this Vector2 v, Vector3 other) { return new Vector2(v.x * other.x, v.y * other.y); }
		public static Vector2 Div(this Vector2 v, Vector3 other) { return new Vector2(v.x / other.x, v.y / other.y); }
	}
}
