/*
 * A SyncValue holding an int, which starts at zero unless another value is given.
 */
using System;

namespace Framework {
	[Serializable]
	public class SyncValueInt : SyncValue<int> {

		public SyncValueInt(int initialValue = 0) : base(initialValue) {
		}
	}
}
