/*
 * A SyncValue holding a float, which starts at zero unless another value is given.
 */
using System;

namespace Framework {
	[Serializable]
	public class SyncValueFloat : SyncValue<float> {

		public SyncValueFloat(float initialValue = 0.0f) : base(initialValue) {
		}
	}
}
