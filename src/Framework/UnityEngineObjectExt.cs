using UnityEngine;

namespace Framework {
	public static class UnityEngineObjectExt {
		public static string ToStringWithPath(this Object obj) {
			// Tells apart a real null from a Unity object whose native side is destroyed, since ==
			// null is true for both.
			if (NullOrDestroyed.IsReallyNull(obj))
				return "<true null>";
			if (NullOrDestroyed.IsDestroyed(obj))
				return "<destroyed " + obj.GetType().FullName + ">";
			var s = obj.ToString();
			return s;
		}

		// Safe no-op polyfills attempting to provide something useful instead of complication errors.
		public static Object ToMonoScriptIfPossible(this Object context) { return context; }
		public static Object ToPingable(this Object obj)                 { return obj;     }
	}
}
