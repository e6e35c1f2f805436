using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Framework
{
	/// <summary>
	/// Network data reader.
	/// </summary>
	public class NetworkReader : UnityEngine.Networking.NetworkReader
	{
		/// <summary>
		/// The data size passed by the caller, which may be smaller than the buffer.
		/// </summary>
		public readonly int dataSize;

		/// <summary>
		/// Separate from the mapping in NetworkInternal, and extendable for other assemblies. Name
		/// hashes that are already present are skipped instead of throwing.
		/// </summary>
		private static Dictionary<int, Type> NetworkSerialisableTypeMapping = new Dictionary<int, Type>();

		static NetworkReader()
		{
			Assembly assembly = typeof(NetworkInternal).Assembly;
			AddKnownNetworkSerialisables(assembly);
		}

		public NetworkReader(byte[] buffer, int _dataSize) : base(buffer)
		{
			dataSize = _dataSize;
		}
		
		/// <summary>
		/// Gets / sets the network entity context.
		/// </summary>
		public NetworkEntityContainer NetworkEntityContext { get; set; }

		public static void AddKnownNetworkSerialisables(Assembly assembly)
		{
			Type netSerialisableType = typeof(NetworkSerialisable);
			foreach (Type type in assembly.GetTypes().Where(t => t != netSerialisableType && netSerialisableType.IsAssignableFrom(t)))
				if (!NetworkSerialisableTypeMapping.ContainsKey(type.FullName.GetHashCode()))
					NetworkSerialisableTypeMapping.Add(type.FullName.GetHashCode(), type);
		}

		/// <summary>
		/// Reads an enum.
		/// </summary>
		/// <typeparam name="T">Enum type.</typeparam>
		public T ReadEnum<T>()
		{	
			return (T)Enum.Parse(typeof(T), ReadInt32().ToString());
		}

		/// <summary>
		/// Reads a network serialisable object.
		/// </summary>
		/// <typeparam name="T">Serialisable object type.</typeparam>
		public T ReadNetworkSerialisable<T>() where T : NetworkSerialisable
		{
			return (T)ReadNetworkSerialisable(typeof(T));
		}

		/// <summary>
		/// Reads a network serialisable object.
		/// </summary>
		/// <param name="expectedType">The expected type of the object.</param>
		/// <exception cref="Exception">Thrown if embedded type hash doesn't match expected or known type.</exception>
		public NetworkSerialisable ReadNetworkSerialisable(Type expectedType)
		{
			// Layout: a has-value bool, then an optional-type-hash bool, then the Int32 type hash
			// if present, then the object's own fields.
			bool hasValue = ReadBoolean();
			if (!hasValue) return null;
			
			bool readTypeName = ReadBoolean();
			if (readTypeName)
			{
				Int32 typeHash = ReadInt32();
				// A hash that differs from the expected type's hash names a registered subtype. An
				// unknown hash aborts the read because the body layout cannot be known.
				if (expectedType.FullName.GetHashCode() != typeHash)
				{
					if (!NetworkSerialisableTypeMapping.TryGetValue(typeHash, out expectedType))
					{
						throw new Exception();
					}
				}
			}

			// Needs a public parameterless constructor on the concrete type.
			NetworkSerialisable serialiseObject = (NetworkSerialisable)Activator.CreateInstance(expectedType);
			serialiseObject.Deserialise(this);
			return serialiseObject;
		}

		/// <summary>
		/// Reads a network entity.
		/// </summary>
		public NetworkEntity ReadNetworkEntity()
		{
			bool hasValue = ReadBoolean();
			if (!hasValue) return null;

			int entityId = ReadInt32();
			NetworkEntity entity;
			// An entity id unknown in this context gives null, and this reader requires
			// NetworkEntityContext to be set first.
			if (!NetworkEntityContext.TryGetNetworkEntityById(entityId, out entity))
			{
				return null;
			}

			return entity;
		}

		/// <summary>
		/// Read a network behaviour object.
		/// </summary>
		public T ReadNetworkBehaviour<T>() where T : NetworkBehaviour
		{
			return (T)ReadNetworkBehaviour(typeof(T));
		}

		/// <summary>
		/// Read a network behaviour object.
		/// </summary>
		public NetworkBehaviour ReadNetworkBehaviour(Type expectedType)
		{
			bool hasValue = ReadBoolean();
			if (!hasValue) return null;

			int entityId = ReadInt32();
			// Both ids are read before the lookup, so an unknown entity leaves the stream in step.
			int networkBehaviourId = ReadInt32();
			NetworkEntity entity;
			if (!NetworkEntityContext.TryGetNetworkEntityById(entityId, out entity))
			{
				return null;
			}
			
			NetworkBehaviour behaviour;
			if (!entity.TryGetNetworkBehaviour(networkBehaviourId, out behaviour))
			{
				return null;
			}
            
			return behaviour;
		}

		/// <summary>
		/// Reads an array.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="arrayType">Array type.</param>
		public Array ReadArray(Type arrayType)
		{
			Type elementType = arrayType.GetElementType();
			Array array = Array.CreateInstance(elementType, ReadElementCount());
			for (int i = 0; i < array.Length; ++i)
				array.SetValue(NetworkInternal.DeserialiseObject(elementType, this), i);
			return array;
		}

		/// <summary>
		/// Returns array of element type.
		/// </summary>
		public T[] ReadArray<T>()
		{
			T[] elements = (T[])ReadArray(typeof(T[]));
			return elements;
		}

		/// <summary>
		/// Returns list of element type.
		/// </summary>
		public List<T> ReadList<T>()
		{
			List<T> list = (List<T>)ReadList(typeof(T));
			return list;
		}

		public System.Collections.IList ReadList(Type listElementType)
		{
			Type listType = typeof(List<>);
			Type constructedListType = listType.MakeGenericType(listElementType);
			int count = ReadElementCount();
			System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(constructedListType, count);
			for (int i = 0; i < count; ++i)
			{
				list.Add(NetworkInternal.DeserialiseObject(listElementType, this));
			}
			return list;
		}

		/// <summary>
		/// Reads an element count; every element takes at least one byte, so the count cannot exceed the bytes left.
		/// </summary>
		private int ReadElementCount()
		{
			int count = ReadInt32();
			// Uses the buffer length, not dataSize, as the limit.
			if (count < 0 || count > Length - (int)Position)
				throw new IndexOutOfRangeException("NetworkReader: Invalid element count " + count);
			return count;
		}

		/// <summary>
		/// De-serialises a JObject.
		/// </summary>
		/// <returns>The object.</returns>
		public JObject ReadJObject()
		{
			string json = ReadString();
			return Json.ParseJObject(json);
		}
	}
}
