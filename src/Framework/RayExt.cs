/*
 * Intersects is true when the ray origin is inside the sphere, false when the centre lies behind
 * the ray, and otherwise compares b² with c; Distance is the origin-to-centre distance minus the
 * radius.
 */
using UnityEngine;

namespace Framework {
public static class RayExt {

	public static bool Intersects(this Ray ray, Vector3 sphere, float radius) {
		var m = ray.origin - sphere;
		var c = m.Dot(m) - radius * radius;
		if(c <= 0.0f) {
			return true;
		}
		var b = ray.direction.Dot(m);
		if(b >= 0.0f) {
			return false;
		}
		return (b * b) >= c;
	}

	public static float? Distance(this Ray ray, Vector3 sphere, float radius) {
		if(!ray.Intersects(sphere, radius)) {
			return null;
		}
		return (ray.origin - sphere).magnitude - radius;
	}
}
}
