using System;

namespace Framework {
	/// <summary>
	/// A set of distinct values that can be synced over the network automagically. It is carried
	/// by a SyncArray, so it has the same wire format, change tracking and server/client modes.
	/// </summary>
	[Serializable]
	public class SyncSet<T> : AutoSyncable {

		private SyncArray<T> internalSetArray; // reuse that ArraySyncer code

		public override bool IsDirty {
			get {
				return internalSetArray.IsDirty;
			}
			set {
				internalSetArray.IsDirty = value;
			}
		}

		public int Count {
			get {
				return internalSetArray.Count;
			}
		}

		public SyncSet(bool isServer, NetworkTypeNameHandling typeNameHandling = NetworkTypeNameHandling.Auto, bool disableElementCallbacksOnInitialSync = false) {
			this.internalSetArray = new SyncArray<T>(isServer, typeNameHandling, 0, disableElementCallbacksOnInitialSync);
		}

		public bool Contains(T value) {
			return internalSetArray.Contains(value);
		}

		/// <summary>
		/// Adds the value unless the set already holds it.
		/// </summary>
		public bool Add(T value) {
			if(internalSetArray.Contains(value)) {
				return false;
			}
			internalSetArray.Add(value);
			return true;
		}

		public bool Remove(T value) {
			return internalSetArray.Remove(value);
		}

		public override void DirtyForFullResync() {
			internalSetArray.DirtyForFullResync();
		}

		public override void SerialiseState(NetworkWriter writer, bool isInitial) {
			this.internalSetArray.SerialiseState(writer, isInitial);
		}

		public override void DeserialiseState(NetworkReader reader) {
			this.internalSetArray.DeserialiseState(reader);
		}
	}
}
