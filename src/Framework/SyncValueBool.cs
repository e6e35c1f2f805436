/*
 * A SyncValue holding a bool, which starts as false unless another value is given.
 */
using System;

namespace Framework {
	[Serializable]
	public class SyncValueBool : SyncValue<bool> {

		public SyncValueBool(bool initialValue = false) : base(initialValue) {
		}
	}
}
