/*
 * Wraps the growable base pools for items that can reset themselves, and defines PooledRef, a
 * handle that stops returning its item once the item has been freed back to a pool. Freeing an
 * item resets it and increments its sequence in PooledRefTable. A PooledRef stores the sequence
 * current when it was made and returns the item only while the table still holds that value.
 * PooledRefExt combines this check with Unity's null, destroyed and disabled checks.
 */
namespace Framework
{
	using UnityEngine;

    public class ObjectPool<T> : BaseObjectPool<T> where T : class, IObjectPoolItem, new()
	{
        public ObjectPool(System.Func<T> factory, int capacity = 0) : base(factory, capacity)
        {
        }

        public ObjectPool(int capacity = 0) : this(() => new T(), capacity)
        {

        }
		
		public bool Contains(T item)
		{
			return this.pool.Contains(item);
		}
		
		public new void Free(T item)
		{
            // If the item is already pooled, the base logs an error and does not push it, but the
            // reset and sequence increment below still run.
            base.Free(item);

            // The reset runs after the push, and the sequence increment then invalidates every
            // earlier handle to this item.
            item.PoolReset();
			PooledRefTable.Invalidate(item);
		}
	}

    /// <summary>
    /// Same free behaviour as the single-argument pool, for pools whose factory takes an argument.
    /// </summary>
    public class ObjectPool<T, A> : BaseObjectPool<T, A> where T : class, IObjectPoolItem, new()
    {

        public ObjectPool(System.Func<A, T> factory, A argument = default(A), int capacity = 0) : base(factory, argument, capacity)
        {
            
        }

        public new void Free(T item)
        {
            base.Free(item);

            item.PoolReset();
            PooledRefTable.Invalidate(item);
        }
    }

	// A wrapper struct for a reference to a type that is auto-pooled
	// Prevents a client silently holding a reference after the item is pooled
	public struct PooledRef<T> where T : class
	{
        private readonly T _item;
        private readonly int _seq;

        public PooledRef(T item)
        {
            this._item = item;
            // EnsureListed returns 0 for a type that does not implement IObjectPoolItem, so such a
            // handle never goes stale.
            _seq = PooledRefTable.EnsureListed(item);
        }
		
        public static explicit operator PooledRef<T>(T p) {
            return new PooledRef<T>(p);
        }

        public static implicit operator bool(PooledRef<T> r)
        {
            // Equals(null) also catches destroyed Unity objects, whose Equals override reports
            // them as null.
            return r._item != null && !r._item.Equals(null) && r._seq == PooledRefTable.EnsureListed(r._item);
        }
		
        public static implicit operator T(PooledRef<T> r)
        {
            // E.g. a handle made at sequence 0 whose item is freed once finds 1 in the table and
            // yields null; reallocating the item does not restore it, because the sequence never
            // decreases.
            return r._seq == PooledRefTable.EnsureListed(r._item) ? r._item : null;
        }

		/// <summary>
		/// Same sequence check as the conversion to T, exposed as a property for the extension
		/// methods.
		/// </summary>
		public T item {get {return this._seq == PooledRefTable.EnsureListed(this._item)? this._item : null;}}

        public override int GetHashCode()
        {
            // The hash comes from the item and not the sequence, so handles to the same item hash
            // alike across frees.
            return this._item == null ? 0 : this._item.GetHashCode();
        }
        // For use when needing a good exception
        public int GetHashCode_CrashIfNull()
        {
            return this._item.GetHashCode();
        }

		/// <summary>
		/// These check only the stored reference, ignoring the sequence and whether Unity has
		/// destroyed the object.
		/// </summary>
		public bool IsReallyNull() {return this._item == null;}
		public bool IsNotReallyNull() {return this._item != null;}
    }

	// Adds extension methods onto PooledRef, so that its comparison properties are correct vs the underlying type
	// So UnityEngine.Object can be allowed to be invalidated without upsetting comparisons
	public static class PooledRefExt
	{

		public static bool IsNullOrDestroyedOrRepooled<T>(this PooledRef<T> obj) where T : UnityEngine.Object
		{
			// item is null once the item is repooled, and because T is a UnityEngine.Object the ==
			// here is Unity's, so a destroyed object also counts.
			return obj.item == null;
		}
		
		public static bool IsNullOrDestroyedOrRepooledOrDisabled(this PooledRef<UnityEngine.GameObject> obj)
		{
			// A repooled handle yields null, which the extension reports as null.
			return obj.item.IsNullOrDestroyedOrDisabled();
		}
		
		public static bool IsNullOrDestroyedOrRepooledOrDisabled<T>(this PooledRef<T> obj) where T : UnityEngine.Component
		{
			return obj.item.IsNullOrDestroyedOrDisabled();
		}

		public static bool IsDestroyedOrRepooled<T>(this PooledRef<T> obj) where T : UnityEngine.Object
		{
			// A handle that never held an object is excluded, so only stale or destroyed handles
			// report true.
			return obj.IsNotReallyNull() && obj.item == null;
		}
		
		public static bool IsDestroyedOrRepooledOrDisabled(this PooledRef<UnityEngine.GameObject> obj)
		{
			return obj.IsNotReallyNull() && obj.item.IsNullOrDestroyedOrDisabled();
		}
		
		public static bool IsDestroyedOrRepooledOrDisabled<T>(this PooledRef<T> obj) where T : UnityEngine.Component
		{
			return obj.IsNotReallyNull() && obj.item.IsNullOrDestroyedOrDisabled();
		}
	}
}
