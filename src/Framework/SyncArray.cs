using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Framework {

	/// <summary>
	/// A generic array that can be synced over the network automagically
	/// </summary>
	[Serializable]
	public class SyncArray<T> : AutoSyncable, IList<T> {

		NetworkTypeNameHandling typeNameHandling; // Type delineation handling

		[SerializeField]
		List<T> internalArray; // The actual internal array
		/// <summary>
		/// This mirrors what receivers already hold. The full state is sent from it, so pending ops
		/// still apply cleanly on top. It and the change list exist only when tracking changes.
		/// </summary>
		List<T> internalArrayExcludingChanges; // The internal array without the latest change list
		List<SyncArrayOperation<T>> dirtyChangeList; // List of changes

		/// <summary>
		/// Gets a value indicating whether this instance is tracking changes to itself
		/// </summary>
		/// <value><c>true</c> if track changes; otherwise, <c>false</c>.</value>
		public bool TrackChanges { get; private set; }

		/// <summary>
		/// Gets a value indicating whether element callbacks are skipped when the initial sync is received
		/// </summary>
		/// <value><c>true</c> if element callbacks are skipped on the initial sync; otherwise, <c>false</c>.</value>
		public bool DisableElementCallbacksOnInitialSync { get; private set; }

		public bool ReceivedInitialSync { get; private set; }

		public Action OnInitialSync;
		
		public Action OnModified;

		/// <summary>
		/// Entry inserted into the list
		/// </summary>
		public event ElementOperation<T> OnElementInserted;

		public event ElementOperation<T> OnElementModified;

		public event ElementReplacedOperation<T> OnElementReplaced;

		/// <summary>
		/// Entry removed from the list
		/// </summary>
		public event ElementOperation<T> OnElementRemoved;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is dirty.
		/// </summary>
		/// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
		public override bool IsDirty {
			get {
				return dirtyChangeList.Count != 0;
			}
			// Any value other than false does nothing. Clearing replays every pending op onto the
			// mirror in order and then empties the list, so the mirror catches up with
			// internalArray.
			set {
				if(value == false) {
					foreach(SyncArrayOperation<T> op in dirtyChangeList) {
						switch(op.opType) {
						case SyncArrayOperationType.Insert:
							for(int i = 0; i < op.count; i++) {
								// A startIndex of -1 means append, whatever the count is at the
								// time it is applied.
								if(op.startIndex == -1) {
									if(op.newValueDelegate != null) {
										internalArrayExcludingChanges.Add(op.newValueDelegate(i));
									}else {
										internalArrayExcludingChanges.Add(op.newValue);
									}
								}else {
									internalArrayExcludingChanges.Insert(op.startIndex + i, op.newValue);
								}
							}
							break;
						// Modify changes an element in place, so there is nothing to replay.
						case SyncArrayOperationType.Modify:
							break;
						case SyncArrayOperationType.Replace:
							internalArrayExcludingChanges[op.startIndex] = op.newValue;
							break;
						case SyncArrayOperationType.Remove:
							for(int i = 0; i < op.count; i++) {
								// This removes from the highest index down so earlier removals
								// don't shift later targets. For example, start 2 and count 3
								// removes 4, 3, then 2.
								internalArrayExcludingChanges.RemoveAt(op.startIndex + op.count - i - 1);
							}
							break;
						}
					}
					dirtyChangeList.Clear();
				}
			}
		}

		#region Convenience
		/// <summary>
		/// Gets the length of the underlying array
		/// </summary>
		/// <value>The length.</value>
		public int Count {
			get {
				return this.internalArray.Count;
			}
		}

		public bool IsReadOnly {
			get {
				return false;
			}
		}

		public T this[int index] {
			get {
				return this.internalArray[index];
			}
			// A Replace op is recorded even when the new value equals the old one.
			// OnElementReplaced fires whether or not changes are tracked, which receivers rely on
			// when applying changes.
			set {
				T oldValue = this.internalArray[index];

				this.internalArray[index] = value;

				if(TrackChanges) {
					SyncArrayOperation<T> op = new SyncArrayOperation<T>() {
						opType = SyncArrayOperationType.Replace,
						startIndex = index,
						newValue = value,
						typeNameHandling = this.typeNameHandling
					};
					dirtyChangeList.Add(op);
				}

				if(this.OnElementReplaced != null) {
					this.OnElementReplaced(index, oldValue, value);
				}
			}
		}
		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="Framework.SyncArray`1"/> class. Changes are tracked when created on the **server**.
		/// </summary>
		/// <param name="capacity">Capacity.</param>
		public SyncArray(bool isServer, int capacity = 0, bool disableElementCallbacksOnInitialSync = false) : this(isServer, NetworkTypeNameHandling.Auto, capacity, disableElementCallbacksOnInitialSync) {

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Framework.SyncArray`1"/> class. Changes are tracked when created on the **server**.
		/// </summary>
		/// <param name="capacity">Capacity.</param>
		public SyncArray(bool isServer, NetworkTypeNameHandling _typeNameHandling, int capacity = 0, bool disableElementCallbacksOnInitialSync = false) {
			// Only the server side records ops. Receivers just apply incoming changes and raise
			// callbacks.
			this.TrackChanges = isServer;
			this.typeNameHandling = _typeNameHandling;
			this.DisableElementCallbacksOnInitialSync = disableElementCallbacksOnInitialSync;

			this.internalArray = new List<T>(capacity);
			if(this.TrackChanges) {
				this.internalArrayExcludingChanges = new List<T>(capacity);
				dirtyChangeList = new List<SyncArrayOperation<T>>();
			}
		}
		#endregion

		#region Manipulation
		/// <summary>
		/// Determines the index of a specific item in the <see cref="Framework.SyncArray"/>.
		/// </summary>
		/// <returns>The index of <see cref="item"/> if found in the list; otherwise, -1.</returns>
		/// <param name="item">The object to locate in the <see cref="Framework.SyncArray"/>.</param>
		public int IndexOf(T item) {
			for(int i = 0; i < this.internalArray.Count; i++) {
				if(object.Equals(item, this.internalArray[i])) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Determines whether the <see cref="Framework.SyncArray"/> contains a specific value.
		/// </summary>
		/// <returns><c>true</c> if <see cref="item"/> is found in the <see cref="Framework.SyncArray"/>; otherwise, <c>false</c>.</returns>
		/// <param name="item">The object to locate in the <see cref="Framework.SyncArray"/>.</param>
		public bool Contains(T item) {
			return IndexOf(item) != -1;
		}

		/// <summary>
		/// Adds an object to the end of the underlying array
		/// </summary>
		/// <param name="item">Element.</param>
		public void Add(T item) {
			this.internalArray.Add(item);

			if(TrackChanges) {
				dirtyChangeList.Add (new SyncArrayOperation<T>() {
					opType = SyncArrayOperationType.Insert,
					startIndex = -1,
					count = 1,
					newValue = item,
					typeNameHandling = this.typeNameHandling
				});
			}

			if(this.OnElementInserted != null) {
				this.OnElementInserted(this.internalArray.Count - 1, item);
			}
		}

		public void Insert (int index, T item) {
			this.internalArray.Insert(index, item);

			if(TrackChanges) {
				dirtyChangeList.Add (new SyncArrayOperation<T>() {
					opType = SyncArrayOperationType.Insert,
					startIndex = index,
					count = 1,
					newValue = item,
					typeNameHandling = this.typeNameHandling
				});
			}


			if(this.OnElementInserted != null) {
				this.OnElementInserted(index, item);
			}
		}

		public JArray ToJArray () {
			JsonSerializer serializer = JsonSerializer.CreateDefault();
			serializer.TypeNameHandling = TypeNameHandling.Auto;

			return (JArray) JToken.FromObject(this, serializer);
		}

		public void AddElementsFromJArray(JArray jArray) {
			if(jArray == null) {
				return;
			}

			JsonSerializer serializer = JsonSerializer.CreateDefault();
			serializer.TypeNameHandling = TypeNameHandling.Auto;

			foreach(JToken child in jArray.Children()) {
				// Each element goes through Add so it is tracked and raises OnElementInserted.
				this.Add((T) child.ToObject<T>(serializer));
			}
		}

		/// <summary>
		/// Unlike Add, this raises no OnElementInserted. Each element is its own object, so each
		/// gets its own single-element op.
		/// </summary>
		public void Fill(Func<T> elCtor, int fillCount) {
			T[] fillList = new T[fillCount];
			for(int i = 0; i < fillCount; i++) {
				T el = elCtor();

				internalArray.Add(el);
				fillList[i] = el;
			}

			if(TrackChanges) {
				for(int i = 0; i < fillCount; i++) {
					dirtyChangeList.Add (new SyncArrayOperation<T>() {
						opType = SyncArrayOperationType.Insert,
						startIndex = -1,
						count = 1,
						newValue = fillList[i],
						typeNameHandling = this.typeNameHandling
					});
				}
			}
		}

		/// <summary>
		/// A struct value can be repeated safely, so one op with count = fillCount is enough.
		/// Fill(0, 5) sends a single Insert op with count 5.
		/// </summary>
		public void Fill<TT>(TT el, int fillCount) where TT : struct, T {
			for(int i = 0; i < fillCount; i++) {
				internalArray.Add(el);
			}

			if(TrackChanges) {
				dirtyChangeList.Add (new SyncArrayOperation<T>() {
					opType = SyncArrayOperationType.Insert,
					startIndex = -1,
					count = fillCount,
					newValue = el,
					typeNameHandling = this.typeNameHandling
				});
			}
		}

		/// <summary>
		/// Removes the first occurrence of the specified element.
		/// </summary>
		/// <param name="item">Element.</param>
		public bool Remove(T item) {
			int idx = IndexOf(item);
			if(idx != -1) {
				this.RemoveAt(idx);
				return true;
			}
			return false;
		}

		public void RemoveAt(int index) {
			// The item is captured before removal so the callback still receives it.
			T item = this.internalArray[index];

			this.internalArray.RemoveAt(index);

			if(TrackChanges) {
				dirtyChangeList.Add (new SyncArrayOperation<T>() {
					opType = SyncArrayOperationType.Remove,
					startIndex = index,
					count = 1
				});
			}

			if(this.OnElementRemoved != null) {
				this.OnElementRemoved(index, item);
			}
		}

		public void RemoveOne(Predicate<T> predicate) {
			for(int i = 0; i < internalArray.Count; i++) {
				T el = this.internalArray[i];

				if(predicate(el)) {
					this.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Clears the underlying array.
		/// </summary>
		public void Clear() {
			// No removal callbacks fire. The whole range becomes one Remove op, and clearing an
			// empty array still records a count-0 op, which marks the array dirty.
			int oldCount = this.internalArray.Count;
			this.internalArray.Clear();

			if(TrackChanges) {
				dirtyChangeList.Add (new SyncArrayOperation<T>() {
					opType = SyncArrayOperationType.Remove,
					startIndex = 0,
					count = oldCount
				});
			}
		}

		/// <summary>
		/// Modify the underlying array at index. Auto-syncs if modifications were made.
		/// Use in the form:
		/// <code>
		/// x.Modify(0).Run((me) => {
		/// 	me.bar += 1.0f;
		/// });
		/// </code>
		/// </summary>
		/// <returns>The modifier.</returns>
		/// <param name="index">Index.</param>
		public ElementModifier<T> Modify(int index) {
			return new ElementModifier<T>(editFunc => {
				editFunc(this.internalArray[index]);
				DirtyElement(index);
			});
		}

		/// <summary>
		/// Modify the first element matching the finder function in the underlying array
		/// </summary>
		/// <param name="finder">Finder.</param>
		public ElementModifier<T> ModifyOne(Predicate<T> finder) {
			// This returns null when nothing matches. Returning straight away keeps the captured i
			// at the matching index.
			for(int i = 0; i < internalArray.Count; i++) {
				if(finder(internalArray[i])) {
					return new ElementModifier<T>(editFunc => {
						editFunc(this.internalArray[i]);
						DirtyElement(i);
					});
				}
			}

			return null;
		}

		/// <summary>
		/// Primitives can't be patched in place, so they are re-assigned to produce a Replace op.
		/// Any other T is sent as a Modify op, which FlushChanges casts to NetworkSerialisable, so
		/// such T must implement it.
		/// </summary>
		public void DirtyElement (int index) {
			if(TrackChanges) {
				if(typeof(T).IsPrimitive) {
					this[index] = this[index];
				}else {
					dirtyChangeList.Add(new SyncArrayOperation<T>() {
						opType = SyncArrayOperationType.Modify,
						startIndex = index,
						newValue = this[index],
						typeNameHandling = this.typeNameHandling
					});
				}
			}
		}

		/// <summary>
		/// Dirty the elements matching the finder function in the underlying array
		/// </summary>
		/// <param name="finder">Finder.</param>
		public void DirtyElements(Predicate<T> finder) {
			for(int i = 0; i < internalArray.Count; i++) {
				if(finder(internalArray[i])) {
					DirtyElement(i);
				}
			}
		}

		/// <summary>
		/// Pending ops are discarded. The resync removes everything receivers have (the mirror's
		/// count) and appends every current element. With a mirror of 3 and 2 current elements,
		/// that is Remove(0, 3) followed by two appends.
		/// </summary>
		public override void DirtyForFullResync() {
			dirtyChangeList.Clear ();
			dirtyChangeList.Add(new SyncArrayOperation<T>() {
				opType = SyncArrayOperationType.Remove,
				startIndex = 0,
				count = this.internalArrayExcludingChanges.Count
			});

			foreach(T thing in this.internalArray) {
				dirtyChangeList.Add(new SyncArrayOperation<T>() {
					opType = SyncArrayOperationType.Insert,
					startIndex = -1,
					count = 1,
					newValue = thing,
					typeNameHandling = this.typeNameHandling
				});
			}
		}

		/// <summary>
		/// Serialise this object
		/// </summary>
		/// <param name="writer">Writer.</param>
		public override void SerialiseState(NetworkWriter writer, bool isInitial) {
			// The leading bool written by each branch tells ApplyChangeList which format follows.
			if(isInitial) {
				FlushFullState(writer);
			}else {
				FlushChanges(writer);
			}
		}

		public void FlushFullState(NetworkWriter writer) {
			writer.Write(true);
			writer.Write(this.internalArrayExcludingChanges, typeof(T), this.typeNameHandling);
		}

		public void FlushChanges(NetworkWriter writer) {
			writer.Write(false);
			// The op count is written as 16 bits, so a batch must stay at or below 32767 ops.
			writer.Write((short) dirtyChangeList.Count);
			foreach(SyncArrayOperation<T> op in dirtyChangeList) {
				// The field order here must match the reads in ApplyChangeList. Remove ops carry
				// no payload, and an Insert with count > 1 carries one value.
				writer.WriteEnum(op.opType);
				writer.Write(op.startIndex);
				writer.Write(op.count);

				switch(op.opType) {
				case SyncArrayOperationType.Insert:
				case SyncArrayOperationType.Replace:
					NetworkInternal.SerialiseObject(op.newValue, writer, typeof(T), this.typeNameHandling);
					break;
				case SyncArrayOperationType.Modify:
					((NetworkSerialisable) op.newValue).Serialise(writer);
					break;
				}
			}
		}

		public override void DeserialiseState(NetworkReader reader) {
			ApplyChangeList(reader);
		}

		/// <summary>
		/// Deserialise the changelist and apply it to the local array and call callbacks
		/// </summary>
		/// <param name="reader">Reader.</param>
		public void ApplyChangeList(NetworkReader reader) {
			bool wasModified = false;

			bool initialSync = reader.ReadBoolean();
			if(initialSync) {
				// The full state replaces the list wholesale. Old contents raise no removal
				// callbacks.
				this.internalArray = reader.ReadList<T>();

				if(! this.DisableElementCallbacksOnInitialSync) {
					wasModified = true;
					// Callbacks
					if(this.OnElementInserted != null) {
						int j = 0;
						foreach(T newElement in this.internalArray) {
							this.OnElementInserted(j++, newElement);
						}
					}
				}

				// This is set only after the insert callbacks, so handlers run during the initial
				// batch still see false.
				ReceivedInitialSync = true;

				if(this.OnInitialSync != null) {
					this.OnInitialSync();
				}
			}else {
				short opCount = reader.ReadInt16();
				wasModified = opCount != 0;
				for(int i = 0; i < opCount; i++) {
					SyncArrayOperationType opType = reader.ReadEnum<SyncArrayOperationType>();
					int startIndex = reader.ReadInt32();
					int count = reader.ReadInt32();
					switch(opType) {
					case SyncArrayOperationType.Insert:
						// One value is read and the same instance is inserted count times.
						T insertElement = (T) NetworkInternal.DeserialiseObject(typeof(T), reader);
						for(int j = 0; j < count; j++) {
							if(startIndex == -1) {
								// On receivers TrackChanges is false, so these calls only mutate
								// the list and raise callbacks.
								this.Add(insertElement);
							}else {
								this.Insert(startIndex + j, insertElement);
							}
						}
						break;
					// The existing element is deserialised in place, so it must already exist and
					// implement NetworkSerialisable.
					case SyncArrayOperationType.Modify:
						((NetworkSerialisable) this[startIndex]).Deserialise(reader);

						if(this.OnElementModified != null) {
							this.OnElementModified(startIndex, this[startIndex]);
						}
						break;
					case SyncArrayOperationType.Replace:
						this[startIndex] = (T) NetworkInternal.DeserialiseObject(typeof(T), reader);
						break;
					case SyncArrayOperationType.Remove:
						for(int j = 0; j < count; j++) {
							// Remove backwards
							this.RemoveAt(startIndex + count - j - 1);
						}
						break;
					}
				}
			}

			// This is raised once per batch, not once per op, and not for an empty batch.
			if(wasModified && this.OnModified != null) {
				this.OnModified();
			}
		}

		public IEnumerator<T> GetEnumerator () {
			return this.internalArray.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.internalArray.GetEnumerator();
		}

		public void CopyTo(T[] array, int arrayIndex) {
			this.internalArray.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// This returns a copy, so writes to the array don't reach the SyncArray.
		/// </summary>
		public static implicit operator T[] (SyncArray<T> array) {
			return array.internalArray.ToArray();
		}
		#endregion
	}

	/// <summary>
	/// One recorded change. startIndex -1 means append, and count is the number of elements
	/// affected.
	/// </summary>
	public class SyncArrayOperation<T> {
		public SyncArrayOperationType opType;
		public NetworkTypeNameHandling typeNameHandling;
		public int startIndex;
		public int count;
		public T newValue;

		/// <summary>
		/// This is read only when folding appends into the mirror and is never sent.
		/// </summary>
		public Func<int, T> newValueDelegate;
	}
}
