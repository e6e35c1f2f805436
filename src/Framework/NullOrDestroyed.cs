/*
 * Extension checks that tell a truly null reference apart from a Unity object that has been
 * destroyed. They combine ReferenceEquals, which sees only the C# reference, with Unity's
 * overloaded ==, which also treats destroyed objects as null.
 */
using System;
using UnityEngine;

namespace Framework
{
    public static class NullOrDestroyed
    {
        public static bool IsNullOrDestroyed(this UnityEngine.Object obj)
        {
            return object.ReferenceEquals(obj, null) || obj == null;
        }

        public static bool IsNullOrDestroyedOrDisabled(this UnityEngine.GameObject obj)
        {
            return object.ReferenceEquals(obj, null) || obj == null || !obj.activeInHierarchy;
        }

        public static bool IsNullOrDestroyedOrDisabled(this UnityEngine.Component obj)
        {
            // A Behaviour counts as disabled when it is not active and enabled, even on an active
            // object; other components, such as Transform, depend only on their GameObject being
            // active in the hierarchy.
            return object.ReferenceEquals(obj, null) || obj == null || !((obj is Behaviour) ? ((Behaviour)obj).isActiveAndEnabled : obj.gameObject.activeInHierarchy);
        }

		
		/// <summary>
		/// A destroyed object still returns false here, because only the reference itself is
		/// checked.
		/// </summary>
		public static bool IsReallyNull(this UnityEngine.Object obj)
        {
            return object.ReferenceEquals(obj, null);
        }
		
		public static bool IsNotReallyNull(this UnityEngine.Object obj)
        {
            return !object.ReferenceEquals(obj, null);
        }

        /// <summary>
        /// True only for a live reference to an object Unity reports as destroyed.
        /// </summary>
        public static bool IsDestroyed(this UnityEngine.Object obj)
        {
            return !object.ReferenceEquals(obj, null) && obj == null;
        }

        public static bool IsDestroyedOrDisabled(this UnityEngine.GameObject obj)
        {
            // True null is excluded, so this reports only existing references that are destroyed
            // or inactive.
            return !object.ReferenceEquals(obj, null) && IsNullOrDestroyedOrDisabled(obj);
        }

        public static bool IsDestroyedOrDisabled(this UnityEngine.Component obj)
        {
            return !object.ReferenceEquals(obj, null) && IsNullOrDestroyedOrDisabled(obj);
        }
    }
}
