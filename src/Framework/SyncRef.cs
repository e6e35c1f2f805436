using System;

namespace Framework {
	/// <summary>
	/// A synced reference to a NetworkSerialisable object (null until one is set or received). A
	/// subtype of T is sent with its type hash so the client rebuilds the same type.
	/// </summary>
	[Serializable]
	public class SyncRef<T> : SyncValue<T> {

		public SyncRef() : base(default(T)) {
		}
	}
}
