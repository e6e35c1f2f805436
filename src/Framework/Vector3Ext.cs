/*
 * Extension methods and a NaN constant for Unity's Vector3. Most are component-wise arithmetic,
 * clamping and remapping that return a new or modified copy. Others measure horizontal XZ length,
 * convert directions to angles and rotations, and rotate points about an origin.
 */
using UnityEngine;

namespace Framework {
	public static class Vector3Ext {
		public static readonly Vector3 NaN = new Vector3(float.NaN, float.NaN, float.NaN);

		public static bool IsNaN(this Vector3 v) { return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z); }

		public static bool IsNearZero(this Vector3 v) {
			return Mathf.Abs(v.x) < 0.001f && Mathf.Abs(v.y) < 0.001f && Mathf.Abs(v.z) < 0.001f;
		}

		/// <summary>
		/// Exclusive bound on straight-line distance, checked on squared values to avoid a square
		/// root.
		/// </summary>
		public static bool ApproximatelyEquals(this Vector3 v, Vector3 other, float threshold) {
			return (v - other).sqrMagnitude < threshold * threshold;
		}

		public static Vector3 WithX(this Vector3 v, float x) {
			v.x = x;
			return v;
		}

		public static Vector3 WithY(this Vector3 v, float y) {
			v.y = y;
			return v;
		}

		public static Vector3 WithZ(this Vector3 v, float z) {
			v.z = z;
			return v;
		}

		public static Vector3 Mul(this Vector3 v, Vector3 other) { return Vector3.Scale(v, other); }

		public static Vector3 Div(this Vector3 v, Vector3 other) { return new Vector3(v.x / other.x, v.y / other.y, v.z / other.z); }

		public static Vector3 Abs(this Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

		/// <summary>
		/// Zero components map to 1, because Mathf.Sign treats zero as positive.
		/// </summary>
		public static Vector3 Sign(this Vector3 v) { return new Vector3(Mathf.Sign(v.x), Mathf.Sign(v.y), Mathf.Sign(v.z)); }

		public static Vector3 Reciprocal(this Vector3 v) { return new Vector3(1 / v.x, 1 / v.y, 1 / v.z); }

		public static Vector3 Clamp(this Vector3 v, float min, float max) {
			return new Vector3(Mathf.Clamp(v.x, min, max),
			                   Mathf.Clamp(v.y, min, max),
			                   Mathf.Clamp(v.z, min, max));
		}

		public static Vector3 Clamp(this Vector3 v, Vector3 min, Vector3 max) {
			return new Vector3(Mathf.Clamp(v.x, min.x, max.x),
			                   Mathf.Clamp(v.y, min.y, max.y),
			                   Mathf.Clamp(v.z, min.z, max.z));
		}

		/// <summary>
		/// Uses each component as a clamped 0..1 fraction: (0.5,-1,2) with 0..10 gives (5,0,10).
		/// </summary>
		public static Vector3 Remap(this Vector3 v, float newMin, float newMax) {
			return new Vector3(Mathf.Lerp(newMin, newMax, v.x),
			                   Mathf.Lerp(newMin, newMax, v.y),
			                   Mathf.Lerp(newMin, newMax, v.z));
		}

		public static Vector2 Remap(this Vector2 v, float min, float max, float newMin, float newMax) {
			float r = max - min;

			return new Vector2(Mathf.Lerp(newMin, newMax, (v.x - min) / r),
			                   Mathf.Lerp(newMin, newMax, (v.y - min) / r));
		}

		public static float ReciprocalMagnitude(this Vector3 v) { return 1 / v.magnitude; }
		public static float Sum(this Vector3 v)                 { return v.x + v.y + v.z; }
		public static float Product(this Vector3 v)             { return v.x * v.y * v.z; }

		// This ensures that the angle is within -180 and 180 range
		// This helps us transition between 0 and 360 on object euler rotations
		public static Vector3 ConstrainSignedAngle(this Vector3 v) {
			return new Vector3(FloatExt.ConstrainSignedAngle(v.x),
			                   FloatExt.ConstrainSignedAngle(v.y),
			                   FloatExt.ConstrainSignedAngle(v.z));
		}

		public static float SqrDistance(this Vector3 v, Vector3 other)  { return (v - other).sqrMagnitude; }
		/// <summary>
		/// Length of the horizontal projection, ignoring y: (3,10,4) gives 5.
		/// </summary>
		public static float MagnitudeXZ(this Vector3 v)                 { return Mathf.Sqrt(v.x * v.x + v.z * v.z); }
		public static float SqrMagnitudeXZ(this Vector3 v)              { return v.x * v.x + v.z * v.z; }
		public static float SqrMagnitudeXY(this Vector3 v)              { return v.x * v.x + v.y * v.y; }
		/// <summary>
		/// Exact float equality on x and z; y plays no part.
		/// </summary>
		public static bool EqualsXZ(this Vector3 v, Vector3 other)      { return v.x == other.x && v.z == other.z; }

		/// <summary>
		/// Pitch is Atan2 of -y over the horizontal length, so an upward direction gives a negative
		/// x angle. Yaw is Atan2(x, z), with 0 along +z, and roll is always zero. Example: (1,0,1)
		/// gives Euler(0,45,0).
		/// </summary>
		public static Quaternion AlignToDir(this Vector3 direction) {
			const float rad2deg = 180 / Mathf.PI;
			var rx = Mathf.Atan2(-direction.y, Mathf.Sqrt(direction.x * direction.x + direction.z * direction.z));
			var ry = Mathf.Atan2(direction.x, direction.z);
			return Quaternion.Euler(rx * rad2deg, ry * rad2deg, 0);
		}

		/// <summary>
		/// Same yaw as AlignToDir, but pitch comes from Asin(y / magnitude): (0,1,1) gives (-45,0).
		/// A zero vector divides 0 by 0 and yields NaN.
		/// </summary>
		public static Vector2 GetXYAngles(this Vector3 direction) {
			float angleY = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
			float mag = direction.magnitude;
			float angleX = Mathf.Asin(direction.y/mag) * Mathf.Rad2Deg;
			return new Vector2(-angleX, angleY);
		}

		public static float GetYAngle(this Vector3 direction) {
			return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
		}

		/// <summary>
		/// Rotates the offset from origin and then adds origin back: (2,0,0) turned about (1,0,0)
		/// by Euler(0,90,0) gives (1,0,-1).
		/// </summary>
		public static Vector3 RotateAround(this Vector3 point, Vector3 origin, Quaternion rotation)
		{
			var direction = point - origin;
			direction     = rotation * direction;
			point         = origin + direction;
			return point;
		}

		public static Vector2 ToVector2(this Vector3 v) {
			return new Vector2(v.x, v.y);
		}

		public static float Dot(this Vector3 vector, Vector3 value) {
			return vector.x * value.x + vector.y * value.y + vector.z * value.z;
		}

		public static Vector3 Cross(this Vector3 vector, Vector3 value) {
			// Component formula of the cross product: (1,0,0) crossed with (0,1,0) gives (0,0,1).
			return new Vector3(vector.y * value.z - vector.z * value.y, vector.z * value.x - vector.x * value.z, vector.x * value.y - vector.y * value.x);

		}
	}
}
