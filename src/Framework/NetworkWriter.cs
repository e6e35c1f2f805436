/*
 * Adds the framework's own value kinds on top of the base writer. Each object, entity or behaviour
 * is written after a presence bool, so a null is just a single false. A serialisable object can
 * also carry an int hash of its runtime type's full name, for polymorphic reads. Lists write their
 * count, then pass each element to NetworkInternal.SerialiseObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Framework {

	public class NetworkWriter : Framework.UnityPort.NetworkWriter {

		public NetworkWriter() : base() {

		}

		/// <summary>
		/// Writes the enum value converted to Int32. A value outside the int range makes
		/// Convert.ToInt32 throw.
		/// </summary>
		public void WriteEnum(Enum enumVal) {
			this.Write(System.Convert.ToInt32(enumVal));
		}

		public void Write(NetworkSerialisable nSerialisable) {
			this.Write(nSerialisable, nSerialisable == null ? null : nSerialisable.GetType(), NetworkTypeNameHandling.None);
		}

		/// <summary>
		/// The wire layout is: presence flag, type-name flag, the hash only when that flag is true,
		/// then the object's own Serialise output. With None no hash is written. With Auto, a
		/// Derived object declared as Base writes true and the hash, while an exact type match
		/// writes false.
		/// </summary>
		public void Write(NetworkSerialisable nSerialisable, Type declaredType, NetworkTypeNameHandling typeNameHandling = NetworkTypeNameHandling.None) {
			if(nSerialisable == null) {
				this.Write(false);
				return;
			}

			this.Write((bool) true);

			// Check if we need to write the type name for polymorphism
			bool writeTypeName = true;
			if(typeNameHandling == NetworkTypeNameHandling.None) {
				// Never write type names
				writeTypeName = false;
			}else if(typeNameHandling == NetworkTypeNameHandling.Auto && declaredType == nSerialisable.GetType()) {
				// Only write type names if object is not STRICTLY declared type (i.e. would be impossible to deserialise with only declared type)
				writeTypeName = false;
			}

			this.Write(writeTypeName);

			if(writeTypeName) {
				int hash = nSerialisable.GetType().FullName.GetHashCode();
				this.Write(hash);
			}

			nSerialisable.Serialise(this);
		}

		public void Write(NetworkEntity netEntity) {
			if(netEntity == null) {
				this.Write(false);
				return;
			}

			this.Write((bool) true);
			// An entity is sent as its networkId alone.
			this.Write(netEntity.networkId);
		}

		public void Write(NetworkBehaviour netBehaviour) {
			if(netBehaviour == null) {
				this.Write(false);
				return;
			}

			this.Write((bool) true);
			// A behaviour is identified by its entity's networkId followed by its own SyncId.
			this.Write(netBehaviour.NetworkEntity.networkId);
			this.Write(netBehaviour.SyncId);
		}

		public void Write<T>(IList<T> list, NetworkTypeNameHandling typeNameHandling = NetworkTypeNameHandling.Auto) {
			this.Write(list.Count);
			Type declaredType = typeof(T);
			foreach(T obj in list) {
				NetworkInternal.SerialiseObject(obj, this, declaredType, typeNameHandling);
			}
		}

		public void Write(IList list, Type elementType, NetworkTypeNameHandling typeNameHandling = NetworkTypeNameHandling.Auto) {
			this.Write(list.Count);
			foreach(object obj in list) {
				NetworkInternal.SerialiseObject(obj, this, elementType, typeNameHandling);
			}
		}

		public void Write(JObject jObject) {
			this.Write(Json.ToStringWithEmergencyLongQuoting(jObject, Formatting.None));
		}
	}
}
