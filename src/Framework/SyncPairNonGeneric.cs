/*
 * Holds a key and value as untyped objects hidden from JSON, with empty virtual Serialise and
 * Deserialise that generic subclasses override to write both fields.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Framework {
	[Serializable]
	public class SyncPairNonGeneric : NetworkSerialisable {

		[JsonIgnore]
		public object key;

		[JsonIgnore]
		public object value;

		public SyncPairNonGeneric() : base() {
			
		}

		public virtual void Serialise(NetworkWriter writer) {

		}

		public virtual void Deserialise(NetworkReader reader) {

		}
	}
}
