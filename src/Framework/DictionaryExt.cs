/*
 * Dictionary helpers for lookup with a fallback, lazy creation and int counters; the counter
 * methods treat a missing key as 0 and store the new value under the key.
 */
using System.Collections.Generic;

namespace Framework
{
	public static class DictionaryExt
	{
		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			return d.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key) where TValue : new()
		{
			TValue value;
			if(!d.TryGetValue(key, out value)) {
				value = new TValue();
				// TryGetValue has just missed, so Add meets no duplicate; the stored instance is
				// returned so callers can fill it in place.
				d.Add(key, value);
			}
			return value;
		}

		public static bool RemoveIfEqual<TKey, TValue>(this IDictionary<TKey, TValue> d, TKey key, TValue value) {
			TValue current;
			// object.Equals accepts null on either side; a key holding another value is left in
			// place.
			if(d.TryGetValue(key, out current) && object.Equals(current, value)) {
				return d.Remove(key);
			}
			return false;
		}

		public static int GetAndIncrement<TKey>(this IDictionary<TKey, int> d, TKey key, int increment = 1) {
			var current = d.GetOrDefault(key, 0);
			d[key] = current + increment;
			// Returns the value from before the add: a missing key returns 0 and stores 1.
			return current;
		}

		public static int Increment<TKey>(this IDictionary<TKey, int> d, TKey key, int increment = 1) {
			var current = d.GetOrDefault(key, 0) + increment;
			d[key] = current;
			return current;
		}

		public static int Decrement<TKey>(this IDictionary<TKey, int> d, TKey key, int decrement = 1) {
			var current = d.GetOrDefault(key, 0) - decrement;
			d[key] = current;
			return current;
		}
	}
}
