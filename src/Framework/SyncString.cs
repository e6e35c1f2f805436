using System;

namespace Framework {
	/// <summary>
	/// Starts as "" rather than null: NetworkInternal cannot write a null string, and an empty
	/// one reads back as "" anyway.
	/// </summary>
	[Serializable]
	public class SyncString : SyncValue<string> {

		public SyncString(string initialValue = "") : base(initialValue) {
		}
	}
}
