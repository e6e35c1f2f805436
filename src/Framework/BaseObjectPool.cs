namespace Framework
{
	using UnityEngine;
	using System.Collections.Generic;
	
	/// <summary>
	/// Items are handed out LIFO; Capacity counts every instance ever created, so Used = Capacity -
	/// Available.
	/// </summary>
	public class BaseObjectPool<T> where T : class
	{
        private readonly System.Func<T> factory;

        public BaseObjectPool(System.Func<T> factory, int capacity = 0) : this(capacity)
        {
            this.factory = factory;

            if (capacity > 0)
            {
                for (int i = 0; i < capacity; ++i)
                {
                    T item = factory();
                    pool.Push(item);
                }
            }
        }

        protected Stack<T> pool = new Stack<T>();

        protected BaseObjectPool(int capacity = 0)
        {
            this.pool = new Stack<T>();
            this.Capacity = capacity;
        }

        // How many instances were created (some may be free)
		public int Capacity {get; protected set;}
		
		public int Available {get {return this.pool == null? -1 : this.pool.Count;}}
		public int Used {get {return this.pool == null? -1 : this.Capacity-this.pool.Count;}}

		// Get from the pool
		public T Allocate()
		{
			if(this.pool.Count > 0)
				return this.pool.Pop();
			// The pool is empty, so a new instance is made and counted; it only reaches the stack
			// once freed.
			this.Capacity++;
			return this.factory();
		}

		// Add to the pool
		public void Free(T item)
		{
			// Contains is a linear scan, so Free costs O(n) in the free count.
			if(this.pool.Contains(item))
			{
				Debug.LogError("Item is already in the pool");
				return;
			}
			this.pool.Push(item);
		}

		// Destroys all held items if needed and resets count
		public void Clear()
		{
			this.pool.Clear();
			this.Capacity = 0;
		}

		// Changes the pool capacity, deleting or creating instances as needed
		// The subclass should override if it has additional reset implications
		// Returns removed items in case they need to be destroyed
		public void Resize(int newCapacity, List<T> deletedItems=null)
		{
			if(deletedItems != null)
				deletedItems.Clear();
			if(newCapacity > this.Capacity)
			{
				for(int n = newCapacity-this.Capacity; n > 0; --n)
				{
					T item = this.factory();
					this.pool.Push(item);
					this.Capacity++;
				}
			}
			else
			{
				// Equals Available: only free items can be dropped, so shrinking below Used stops
				// early, e.g. Capacity 10, Used 7, target 2 removes 3.
				int available = this.Capacity-this.Used;
				if(available > 0)
				{
					int remove = Mathf.Min(this.Capacity-newCapacity, available);
					while(remove > 0)
					{
						T item = this.pool.Pop();
						this.Capacity--;
						remove--;
						if(deletedItems != null)
							deletedItems.Add(item);
					}
				}
			}
		}
	}


    public class BaseObjectPool<T, A> : BaseObjectPool<T> where T : class
	{
        private readonly System.Func<A, T> factory;

        public BaseObjectPool(System.Func<A, T> factory, A argument = default(A), int capacity = 0) : base(() => factory(argument))
        {
            this.factory = factory;
            this.Capacity = capacity;

            if (capacity > 0)
            {
                for (int i = 0; i < capacity; ++i)
                {
                    T item = factory(argument);
                    pool.Push(item);
                }
            }
        }

		// Get from the pool
		public T Allocate(A argument)
		{
			if(pool.Count > 0)
				return pool.Pop();
			this.Capacity++;
			return this.factory(argument);
		}
    }
}
