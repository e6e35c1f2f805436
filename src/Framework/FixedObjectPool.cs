/*
 * A pool with a fixed number of instances, all created in the constructor. It never grows:
 * Allocate returns null once every item is in use. Free pushes an item back, resets it and
 * increments its sequence in PooledRefTable, so any PooledRef taken earlier stops resolving to it.
 */
namespace Framework
{
	using UnityEngine;
	using System.Collections.Generic;

    public class FixedObjectPool<T> where T : class, IObjectPoolItem, new()
    {
        public FixedObjectPool(System.Func<T> factory, int _capacity)
        {
            this.pool = new Stack<T>();
            this.capacity = _capacity;

            for (int i = 0; i < this.capacity; ++i)
            {
                T item = factory();
                pool.Push(item);
            }
        }

        /// <summary>
        /// The default factory calls the parameterless constructor that the new() constraint
        /// guarantees.
        /// </summary>
        public FixedObjectPool(int _capacity) : this(() => new T(), _capacity) { }

        private Stack<T> pool;
        private int capacity;

		public int Available {get {return this.pool == null? -1 : this.pool.Count;}}
		public int Used {get {return this.pool == null? -1 : this.capacity-this.pool.Count;}}
		
		// Get from the pool
		public T Allocate()
		{
			// Returning null instead of creating an item keeps the instance count at the
			// constructor's capacity.
			return this.pool.Count>0? this.pool.Pop() : null;
		}
		// Add to the pool
		public void Free(T item)
		{
			// Contains scans the whole stack, so each Free takes time proportional to the number
			// of free items.
			if(this.pool.Contains(item))
			{
				Debug.LogError("Item is already in the pool");
				return;
			}
			this.pool.Push(item);
			item.PoolReset();
			// Incrementing the sequence here makes every PooledRef made before this free resolve
			// to null.
			PooledRefTable.Invalidate(item);
		}
    }
}
