/*
 * Keeps key/value entries as SyncPair objects inside an inner SyncArray, so change tracking and
 * wire format reuse the array's insert, replace, modify and remove operations. valueIndex maps
 * each key to its pair's position and must stay equal to that position. On the server, mutators
 * update both structures. On a client they throw, and valueIndex is instead rebuilt from the inner
 * array's element events as received operations are applied. A removal shifts every later index
 * down by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Framework {
	/// <summary>
	/// A generic dictionary that can be synced over the network automagically
	/// </summary>
	[Serializable]
	public class SyncDictionary<K, V> : AutoSyncable, IDictionary<K, V> {

		/// <summary>
		/// While true, client entry callbacks are held back until the inner array's
		/// ReceivedInitialSync is set. The inner array is built without its own flag, so its insert
		/// events still reach valueIndex during the initial sync.
		/// </summary>
		public readonly bool disableElementCallbacksOnInitialSync;

		/// <summary>
		/// Key to position in internalDictionaryArray. Entries are only ever appended, so positions
		/// match insertion order minus earlier removals.
		/// </summary>
		private Dictionary<K, int> valueIndex;
		private SyncArray<SyncPair<K, V>> internalDictionaryArray; // reuse that ArraySyncer code

		public Action OnInitialSync;

		public DictionaryOperation<K, V> OnEntryAdded;
		public DictionaryOperation<K, V> OnEntryRemoved;
		public DictionaryReplaceOperation<K, V> OnEntryReplaced;
		public DictionaryOperation<K, V> OnEntryModified;

		public Action OnModified;

		#region Generic property forwarding to internalDictionaryArray
		/// <summary>
		/// The setter ignores the assigned value and always clears the inner array's dirty state.
		/// That folds its pending operations into the baseline used for full-state writes.
		/// </summary>
		public override bool IsDirty {
			get {
				return internalDictionaryArray.IsDirty;
			}
			set {
				internalDictionaryArray.IsDirty = false;
			}
		}

		#endregion

		#region Interface
		public ICollection<K> Keys {
			get {
				return valueIndex.Keys;
			}
		}

		/// <summary>
		/// Builds a new list on each call, in array order.
		/// </summary>
		public ICollection<V> Values {
			get {
				return new List<V>(
					from p in internalDictionaryArray
					select p.Value);
			}
		}

		public int Count {
			get {
				return valueIndex.Count;
			}
		}

		public bool IsReadOnly {
			get {
				return false;
			}
		}
		#endregion

		#region Construction
		public SyncDictionary(bool isServer, NetworkTypeNameHandling typeNameHandling = NetworkTypeNameHandling.Auto, bool _disableElementCallbacksOnInitialSync = false) {
			this.valueIndex = new Dictionary<K, int>();
			this.internalDictionaryArray = new SyncArray<SyncPair<K, V>>(
				isServer: isServer,
				_typeNameHandling: typeNameHandling
			);
			this.disableElementCallbacksOnInitialSync = _disableElementCallbacksOnInitialSync;


			// Only non-tracking (client) instances subscribe, because there the inner array's
			// events are the only path by which received changes reach valueIndex and the
			// dictionary callbacks.
			if(! isServer) {
				internalDictionaryArray.OnInitialSync += () => {
					if(this.OnInitialSync != null) {
						this.OnInitialSync();
					}
				};

				// Client appends raise the event with Count - 1, and initial-sync elements arrive
				// as 0, 1, 2…, so idx is the pair's position.
				internalDictionaryArray.OnElementInserted += (int idx, SyncPair<K, V> el) => {
					valueIndex.Add(el.Key, idx);
					if(this.OnEntryAdded != null) {
						if(! this.disableElementCallbacksOnInitialSync || internalDictionaryArray.ReceivedInitialSync) {
							this.OnEntryAdded(el.Key, el.Value);
						}
					}
				};
				// For example, with a@0, b@1, c@2, removing b drops b from the map and moves c to
				// 1. A received Clear removes from the end backwards, one event per entry.
				internalDictionaryArray.OnElementRemoved += (int idx, SyncPair<K, V> el) => {
					valueIndex.Remove(el.Key);
					ShiftIndicesAfterRemoval(idx);
					if(this.OnEntryRemoved != null) {
						if(! this.disableElementCallbacksOnInitialSync || internalDictionaryArray.ReceivedInitialSync) {
							this.OnEntryRemoved(el.Key, el.Value);
						}
					}
				};
				internalDictionaryArray.OnElementModified += (int idx, SyncPair<K, V> el) => {
					if(this.OnEntryModified != null) {
						if(! this.disableElementCallbacksOnInitialSync || internalDictionaryArray.ReceivedInitialSync) {
							this.OnEntryModified(el.Key, el.Value);
						}
					}
				};
				// On a client, a Replace operation deserialises a fresh pair, so oldEl still holds
				// the previous value.
				internalDictionaryArray.OnElementReplaced += (int idx, SyncPair<K, V> oldEl, SyncPair<K, V> newEl) => {
					if(this.OnEntryReplaced != null) {
						if(! this.disableElementCallbacksOnInitialSync || internalDictionaryArray.ReceivedInitialSync) {
							this.OnEntryReplaced(oldEl.Key, oldEl.Value, newEl.Value);
						}
					}
				};

				internalDictionaryArray.OnModified += () => {
					if(this.OnModified != null) {
						if(! this.disableElementCallbacksOnInitialSync || internalDictionaryArray.ReceivedInitialSync) {
							this.OnModified();
						}
					}
				};
			}
		}
		#endregion

		#region Linq-propagating functions
		public bool ContainsKey(K key) {
			return valueIndex.ContainsKey(key);
		}

		/// <summary>
		/// The getter throws KeyNotFoundException for an unknown key, from valueIndex's indexer.
		/// </summary>
		public V this[K key] {
			get {
				return internalDictionaryArray[valueIndex[key]].Value;
			}
			set {
				if(! internalDictionaryArray.TrackChanges) {
					throw new InvalidOperationException("Cannot modify SyncDictionary in current context");
				}

				int idx;
				if(valueIndex.TryGetValue(key, out idx)) {
					// The stored pair is edited in place and then assigned back to itself. The
					// self-assignment is what records a Replace operation carrying the whole pair.
					internalDictionaryArray[idx].Value = value;
					internalDictionaryArray[idx] = internalDictionaryArray[idx];
				}else {
					// The index is captured before the append. With Count 3, the new pair lands at
					// index 3.
					int newIdx = internalDictionaryArray.Count;
					var sp = new SyncPair<K, V>(key, value);

					internalDictionaryArray.Add(sp);
					valueIndex.Add(key, newIdx);
				}
			}
		}

		/// <summary>
		/// Same logic as the indexer setter, so an existing key is overwritten rather than
		/// rejected.
		/// </summary>
		public void Add(K key, V value) {
			if(! internalDictionaryArray.TrackChanges) {
				throw new InvalidOperationException("Cannot modify SyncDictionary in current context");
			}

			int idx;
			if(valueIndex.TryGetValue(key, out idx)) {
				internalDictionaryArray[idx].Value = value;
				internalDictionaryArray[idx] = internalDictionaryArray[idx];
			}else {
				int newIdx = internalDictionaryArray.Count;
				var sp = new SyncPair<K, V>(key, value);

				internalDictionaryArray.Add(sp);
				valueIndex.Add(key, newIdx);
			}
		}

		public bool Remove(K key) {
			if(! internalDictionaryArray.TrackChanges) {
				throw new InvalidOperationException("Cannot modify SyncDictionary in current context");
			}

			int idx;
			if(valueIndex.TryGetValue(key, out idx)) {
				// The removed key leaves the map first. RemoveAt records the Remove operation,
				// then the shift renumbers the keys after idx.
				valueIndex.Remove(key);
				internalDictionaryArray.RemoveAt(idx);
				ShiftIndicesAfterRemoval(idx);
				return true;
			}
			return false;
		}

		private void ShiftIndicesAfterRemoval(int removedIdx) {
			// Keys are copied to a list so entries can be reassigned while looping. Each removal
			// costs a pass over every key.
			foreach(K k in new List<K>(valueIndex.Keys)) {
				if(valueIndex[k] > removedIdx) {
					valueIndex[k] = valueIndex[k] - 1;
				}
			}
		}

		public bool TryGetValue(K key, out V value) {
			int idx;
			if(valueIndex.TryGetValue(key, out idx)) {
				value = internalDictionaryArray[idx].Value;
				return true;
			}
			value = default(V);
			return false;
		}

		/// <summary>
		/// The key is looked up only when the returned modifier runs the edit, and an unknown key
		/// does nothing. DirtyElement records a Modify operation whose payload is the pair's own
		/// Serialise output.
		/// </summary>
		public DictionaryValueModifier<V> ModifyValue (K key) {
			if(! internalDictionaryArray.TrackChanges) {
				throw new InvalidOperationException("Cannot modify SyncDictionary in current context");
			}

			return new DictionaryValueModifier<V>(editFunc => {
				int idx;
				if(valueIndex.TryGetValue(key, out idx)) {
					V value = internalDictionaryArray[idx].Value;
					editFunc(value);
					internalDictionaryArray.DirtyElement(idx);
				}
			});
		}

		/// <summary>
		/// An unknown key is silently ignored.
		/// </summary>
		public void DirtyValue(K key) {
			if(! internalDictionaryArray.TrackChanges) {
				throw new InvalidOperationException("Cannot modify SyncDictionary in current context");
			}

			int idx;
			if(valueIndex.TryGetValue(key, out idx)) {
				internalDictionaryArray.DirtyElement(idx);
			}
		}

		public void Clear() {
			if(! internalDictionaryArray.TrackChanges) {
				throw new InvalidOperationException("Cannot modify SyncDictionary in current context");
			}

			valueIndex.Clear();
			// The inner Clear records one Remove covering the old count, and clients replay it
			// entry by entry.
			internalDictionaryArray.Clear();
		}

		/// <summary>
		/// Produces a JSON array of pairs named "k" and "v", with type names added where needed.
		/// </summary>
		public JArray ToJArray () {
			return internalDictionaryArray.ToJArray();
		}

		public void AddElementsFromJArray(JArray jArray) {
			if(! internalDictionaryArray.TrackChanges) {
				throw new InvalidOperationException("Cannot modify SyncDictionary in current context");
			}

			if(jArray == null) {
				return;
			}

			JsonSerializer serializer = new JsonSerializer {
				TypeNameHandling = TypeNameHandling.Auto
			};

			foreach(JToken child in jArray.Children()) {
				SyncPair<K, V> pair = (SyncPair<K, V>) child.ToObject<SyncPair<K, V>>(serializer);

				int idx;
				// An existing key gets its value updated in place and is sent as a Modify
				// operation, unlike the indexer, which sends a Replace.
				if(valueIndex.TryGetValue(pair.Key, out idx)) {
					internalDictionaryArray[idx].Value = (V) pair.Value;
					internalDictionaryArray.DirtyElement(idx);
				}else {
					int newIdx = internalDictionaryArray.Count;

					internalDictionaryArray.Add(pair);
					valueIndex.Add(pair.Key, newIdx);
				}
			}
		}
		#endregion

		#region Interface
		/// <summary>
		/// Enumerates in array order, turning each pair into a KeyValuePair through SyncPair's
		/// implicit conversion.
		/// </summary>
		public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
			return new PairEnumerator(internalDictionaryArray.GetEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return new PairEnumerator(internalDictionaryArray.GetEnumerator());
		}

		public override void DirtyForFullResync() {
			internalDictionaryArray.DirtyForFullResync();
		}

		public override void SerialiseState(NetworkWriter writer, bool isInitial) {
			this.internalDictionaryArray.SerialiseState(writer, isInitial);
		}

		public override void DeserialiseState(NetworkReader reader) {
			this.internalDictionaryArray.DeserialiseState(reader);
		}

		#region Unsupported
		/// <summary>
		/// The pair-based ICollection members are hidden behind explicit implementation and all
		/// throw.
		/// </summary>
		void ICollection<KeyValuePair<K, V>>.Add(KeyValuePair<K, V> item) {
			throw new NotImplementedException();
		}

		void ICollection<KeyValuePair<K, V>>.Clear() {
			throw new NotImplementedException();
		}

		bool ICollection<KeyValuePair<K, V>>.Contains(KeyValuePair<K, V> item) {
			throw new NotImplementedException();
		}

		void ICollection<KeyValuePair<K, V>>.CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) {
			throw new NotImplementedException();
		}

		bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> item) {
			throw new NotImplementedException();
		}
		#endregion
		#endregion

		private class PairEnumerator : IEnumerator<KeyValuePair<K, V>> {
			private readonly IEnumerator<SyncPair<K, V>> enumerator;

			public PairEnumerator(IEnumerator<SyncPair<K, V>> _enumerator) {
				enumerator = _enumerator;
			}

			public KeyValuePair<K, V> Current {
				get {
					return enumerator.Current;
				}
			}

			object IEnumerator.Current {
				get {
					return Current;
				}
			}

			public bool MoveNext() {
				return enumerator.MoveNext();
			}

			public void Reset() {
				enumerator.Reset();
			}

			/// <summary>
			/// Leaves the wrapped enumerator undisposed.
			/// </summary>
			public void Dispose() {
			}
		}
	}

	/// <summary>
	/// Typed view over the base class's object fields. The properties carry the JSON names "k" and
	/// "v" because the base fields are ignored by JSON.
	/// </summary>
	[Serializable]
	public class SyncPair<K, V> : SyncPairNonGeneric, NetworkSerialisable {

		public SyncPair() : base() {

		}

		public SyncPair(K _key, V _value) : base() {
			this.Key = _key;
			this.Value = _value;
		}

		#region Generic encapsulation (inheritant)
		[JsonProperty(PropertyName = "k")]
		public K Key {
			get {
				return (K) this.key;
			}
			set {
				this.key = value;
			}
		}

		[JsonProperty(PropertyName = "v")]
		public V Value {
			get {
				return (V) this.value;
			}
			set {
				this.value = value;
			}
		}

		/// <summary>
		/// Writes the key then the value without a declared type. Deserialise reads them back in
		/// the same order using K and V.
		/// </summary>
		public override void Serialise(NetworkWriter writer) {
			NetworkInternal.SerialiseObject(this.Key, writer);
			NetworkInternal.SerialiseObject(this.Value, writer);
		}

		public override void Deserialise(NetworkReader reader) {
			this.Key = (K) NetworkInternal.DeserialiseObject(typeof(K), reader);
			this.Value = (V) NetworkInternal.DeserialiseObject(typeof(V), reader);
		}


		public static implicit operator KeyValuePair<K, V>(SyncPair<K, V> syncPair) {
			return new KeyValuePair<K, V>(syncPair.Key, syncPair.Value);
		}
		#endregion
	}
}
