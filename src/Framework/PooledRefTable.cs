namespace Framework
{
    using UnityEngine;
    using System.Collections.Generic;

	// Global lookup for records of the sequence values for pooled items
	public static class PooledRefTable
	{
        /// <summary>
        /// Weakly keyed so tracking an item never keeps it alive; keys compare by identity.
        /// </summary>
        private static WeakKeyedDictionary<IObjectPoolItem, int> item2seq = new WeakKeyedDictionary<IObjectPoolItem, int>(16);

		/// <summary>
		/// Objects that are not IObjectPoolItem always get 0 and are never invalidated; a first
		/// sighting registers at 0.
		/// </summary>
		public static int EnsureListed(object o)
		{
			IObjectPoolItem item = o as IObjectPoolItem;
			if(item == null) return 0;
			
			int i;
			if(!item2seq.TryGetValue(item, out i))
				item2seq.Add(item, i=0);
			return i;
		}
		
		//If that sequence value is repooled, this invalidates it
		public static void Invalidate(IObjectPoolItem item)
		{
			// Items never listed are skipped, so freeing an item no PooledRef has seen costs
			// nothing.
			int seq;
			if(item2seq.TryGetValue(item, out seq))
				item2seq[item] = seq+1;
		}
		
		// Standard extension to make this look like a constructor (like GetComponent)
		public static PooledRef<T> MakePooledRef<T>(this T item) where T : class
		{
			return new PooledRef<T>(item);
		}
	}
}

namespace Framework
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using Framework.WeakKeyedDictionaryInternal;

	// A class that functions like WeakReference for Keys supporting user-defined operator == comparison
	public class WeakKeyedDictionary<K, V> where K : class
	{
		struct InnerValue
		{
			public WeakReference weakRef;
			public V value;
			
			public InnerValue(WeakReference weakRef, V value)
			{
				this.weakRef = weakRef;
				this.value = value;
			}
		}
		
		// Because outer K values are not pooled but have a weak reference that can be nulled more than once (\1), we keep track of individual weak refs in the inner key as well and only let them be replaced if zero keys outer keys refer to us
		Dictionary<InnerKey, InnerValue> d;
		InnerKey[] innerKeyPool; // WeakReferences with resettable Target
		int numKeysAdded; // boundary between used and free inner keys in the above array
		
		public WeakKeyedDictionary(int capacity)
		{
			if(capacity < 1) capacity = 1;
			this.d = new Dictionary<InnerKey, InnerValue>(capacity, new InnerKeyComparer());
			this.innerKeyPool = new InnerKey[capacity];
			for(int idx = 0; idx < capacity; ++idx)
				this.innerKeyPool[idx].weakRefOrKey = new WeakReference(null);
		}
		
		public void Add(K key, V value)
		{
			if(key == null) throw new ArgumentNullException("key");
			// Identity hash, so a user-defined Equals or GetHashCode on the key cannot mislead
			// lookups.
			int hc = RuntimeHelpers.GetHashCode(key);
			if(d.ContainsKey(new InnerKey(key, hc))) throw new ArgumentException("An element with the same key already exists in the dictionary.");
			int k = this.AllocateWeakReference();
			WeakReference weakRef = (WeakReference)this.innerKeyPool[k].weakRefOrKey;
			weakRef.Target = key;
			// Cached so the entry still hashes the same after the weak target is collected and
			// cannot be re-read.
			this.innerKeyPool[k].hash = hc; // Necessary because (\1): the added key will have to be re-aquired from the inner key's reference later, but it may have expired by then leaving the hash code indeterminate
			this.d.Add(this.innerKeyPool[k], new InnerValue(weakRef, value));
		}
		
		public bool ContainsKey(K key)
		{
			if(key == null) throw new ArgumentNullException("key");
			return this.d.ContainsKey(new InnerKey(key, RuntimeHelpers.GetHashCode(key)));
		}

		public bool Remove(K key)
		{
			if(key == null) throw new ArgumentNullException("key");
			InnerKey innerKey = new InnerKey(key, RuntimeHelpers.GetHashCode(key));
			InnerValue innerValue;
			if(this.d.TryGetValue(innerKey, out innerValue)){
				this.d.Remove(innerKey);
				innerValue.weakRef.Target = null;
				return true;
			}
			return false;
		}
		
		public bool TryGetValue(K key, out V value)
		{
			if(key == null) throw new ArgumentNullException("key");
			InnerValue innerValue;
			bool result = this.d.TryGetValue(new InnerKey(key, RuntimeHelpers.GetHashCode(key)), out innerValue);
			// On a miss the out value is the default of V.
			value = innerValue.value;
			return result;
		}
		
		public V this[K key]
		{
			get
			{
				if(key == null) throw new ArgumentNullException("key");
				return this.d[new InnerKey(key, RuntimeHelpers.GetHashCode(key))].value;
			}
			set
			{
				if(key == null) throw new ArgumentNullException("key");
				int hash = RuntimeHelpers.GetHashCode(key);
				InnerKey innerKey = new InnerKey(key, hash);
				InnerValue innerValue;
				if(this.d.TryGetValue(innerKey, out innerValue)){
					// InnerValue is a struct, so the entry must be replaced for the change to
					// stick.
					this.d[innerKey] = new InnerValue(innerValue.weakRef, value); //Assign to the dictionary, not the value, to update the value
				}else{
					int k = this.AllocateWeakReference();
					WeakReference weakRef = (WeakReference)this.innerKeyPool[k].weakRefOrKey;
					weakRef.Target = key;
					this.innerKeyPool[k].hash = hash; // Necessary because the weakRef will have a null target and not be able to get the hash
					this.d.Add(this.innerKeyPool[k], new InnerValue(weakRef, value));
				}
			}
		}
		
		public void Clear()
		{
			this.d.Clear();
			for(int k = 0; k < this.numKeysAdded; ++k)
				((WeakReference)this.innerKeyPool[k].weakRefOrKey).Target = null;
			this.numKeysAdded = 0;
		}
		
		int AllocateWeakReference()
		{
			if(this.numKeysAdded >= this.innerKeyPool.Length)
			{
				// Garbage collect to remove any inner keys that cannot be reached any more
				this.Compact();
				
				// There was no space left after garbage collecting or this was the only way to stop the outer keys from being garbage collected (\1)
				// Allocate a new bundle of entries
				int oldLen = this.innerKeyPool.Length;
				// Grows only if Compact freed nothing, doubling: 16 slots become 32.
				if(this.numKeysAdded >= oldLen)
				{
					int newLen = oldLen*2;
					Array.Resize(ref this.innerKeyPool, newLen);
					for(int k = oldLen; k < newLen; ++k)
						this.innerKeyPool[k].weakRefOrKey = new WeakReference(null);
				}
			}
			return this.numKeysAdded++;
		}
		
		// Move freed keys to end of deleted area
		public void Compact()
		{
			int n = 0;
			while(n < this.numKeysAdded)
			{
				InnerKey k = this.innerKeyPool[n];
				if(((WeakReference)k.weakRefOrKey).Target != null)
				{
					++n; // Key is still in use
				}
				else
				{
					this.d.Remove(k); // Key has been freed
					this.innerKeyPool[n] = this.innerKeyPool[this.numKeysAdded-=1]; //Move used keys down, freed keys up
					this.innerKeyPool[this.numKeysAdded] = k;
				}
			}
		}
	}
}

namespace Framework.WeakKeyedDictionaryInternal
{
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	internal struct InnerKey
	{
		public object weakRefOrKey; // Holder may be replaced if previous weakRef.Target == null
		public int hash; // Cached because the (\1) case described above
		
		public InnerKey(object weakRefOrKey, int hash)
		{
			this.weakRefOrKey = weakRefOrKey;
			this.hash = hash;
		}
	}
	
	internal class InnerKeyComparer : IEqualityComparer<InnerKey>
	{
		bool IEqualityComparer<InnerKey>.Equals(InnerKey keyInDictionary, InnerKey queryKey)
		{
			// The stored key holds a WeakReference while a query holds the raw key, so a match is
			// either the same holder or the weak target being the query object.
			return keyInDictionary.weakRefOrKey == queryKey.weakRefOrKey || ((WeakReference)keyInDictionary.weakRefOrKey).Target == queryKey.weakRefOrKey;
		}
		
		int IEqualityComparer<InnerKey>.GetHashCode(InnerKey obj)
		{
			return obj.hash;
		}
	}
}
