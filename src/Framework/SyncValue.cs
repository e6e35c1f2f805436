using System;
using UnityEngine;

namespace Framework {

	/// <summary>
	/// A single value that can be synced over the network automagically. Setting Value marks it
	/// dirty; full state and changes are both the value itself, written against the declared type
	/// with Auto type delineation. OnSyncValueChanged is raised for every value received.
	/// </summary>
	[Serializable]
	public class SyncValue<T> : AutoSyncable {

		[SerializeField]
		T syncValue; // The actual value
		bool isDirty;

		public event Action<T> OnSyncValueChanged;

		public override bool IsDirty {
			get {
				return isDirty;
			}
			set {
				isDirty = value;
			}
		}

		public T Value {
			get {
				return this.syncValue;
			}
			set {
				this.syncValue = value;
				this.isDirty = true;
			}
		}

		public SyncValue(T initialValue) {
			this.syncValue = initialValue;
		}

		public override void DirtyForFullResync() {
			this.isDirty = true;
		}

		public override void SerialiseState(NetworkWriter writer, bool isInitial) {
			NetworkInternal.SerialiseObject(this.syncValue, writer, typeof(T), NetworkTypeNameHandling.Auto);
		}

		public override void DeserialiseState(NetworkReader reader) {
			this.syncValue = (T) NetworkInternal.DeserialiseObject(typeof(T), reader);

			if(this.OnSyncValueChanged != null) {
				this.OnSyncValueChanged(this.syncValue);
			}
		}

		public override string ToString() {
			return Convert.ToString(this.syncValue);
		}

		public static implicit operator T (SyncValue<T> syncValue) {
			return syncValue.syncValue;
		}
	}
}
