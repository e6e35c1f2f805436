/*
 * Maps .NET and Unity value types onto NetworkWriter and NetworkReader calls, so RPC parameters
 * and message fields can be written and read by type. SerialiseObject picks a writer overload from
 * the object's runtime type, while DeserialiseObject picks a reader call from a type the caller
 * supplies. Most values therefore carry no type tag, and both sides must agree on the sequence of
 * types. IsSerialisable says ahead of time whether a type is in the set these two methods handle,
 * recursing into array and List element types. Pooled writers are also handed out and taken back
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Framework.UnityPort;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Framework
{
	/// <summary>
	/// Network internal handling..
	/// </summary>
	public static class NetworkInternal
	{
		/// <summary>
		/// Internal message types.
		/// </summary>
		public enum InternalMessageType
		{
			/// <summary>
			/// Login from client.
			/// </summary>
			Login = 1,

			/// <summary>
			/// Login reply from server.
			/// </summary>
			LoginReply = 2,
			
			/// <summary>
			/// Create a player for new client.
			/// </summary>
			CreatePlayer = 10,

			/// <summary>
			/// Create a new network entity.
			/// </summary>
			CreateNetworkEntity = 11,

			/// <summary>
			/// Update a network entity.
			/// </summary>
			UpdateNetworkEntity = 12,

			/// <summary>
			/// Destroy a network entity.
			/// </summary>
			DestroyNetworkEntity = 13,

			/// <summary>
			/// An RPC from server/client.
			/// </summary>
			RPC = 20,

			/// <summary>
			/// An RPC reply from server/client.
			/// </summary>
			RPCReply = 21,

			/// <summary>
			/// A GameMessageHandler message.
			/// </summary>
			GameMessage = 30,

			/// <summary>
			/// A reply to GameMessage.
			/// </summary>
			GameMessageReply = 31,

			/// <summary>
			/// Destroy the player.
			/// </summary>
			DestroyPlayer = 40,

			/// <summary>
			/// Check that the connection is still open.
			/// </summary>
			CheckConnection = 41,
		}

		private static Dictionary<int, Type> NetworkSerialisableTypeMapping = new Dictionary<int, Type>();
		/// <summary>
		/// Backs GetNetworkWriter and FreeNetworkWriter, which PooledNetworkWriter.Get, Free and
		/// Dispose call; the lambda is how the pool constructs new writers.
		/// </summary>
		private static ObjectPool<PooledNetworkWriter> networkWriterPool = new ObjectPool<PooledNetworkWriter>(() => new PooledNetworkWriter(), 0);

		static NetworkInternal()
		{
			Type netSerialisableType = typeof(NetworkSerialisable);
			Assembly assembly = typeof(NetworkInternal).Assembly;

			foreach (Type type in assembly.GetTypes().Where(t => t != netSerialisableType && netSerialisableType.IsAssignableFrom(t)))
			{
				NetworkSerialisableTypeMapping.Add(type.FullName.GetHashCode(), type);
			}
		}

		/// <summary>
		/// Recurses for arrays and List&lt;T&gt;: int[][] passes because int[] passes because int
		/// is primitive, while List&lt;decimal&gt; fails since decimal is not primitive and matches
		/// no other check. NetworkSerialisable and NetworkBehaviour accept derived types, but
		/// NetworkEntity must match exactly.
		/// </summary>
		public static bool IsSerialisable(Type type)
		{
			if (type.IsPrimitive)
				return true;
			
			if (type == typeof(string))
				return true;

			if (type == typeof(Vector3))
				return true;

			if (type == typeof(Quaternion))
				return true;

			if (type == typeof(Transform))
				return true;

			if (type == typeof(Vector2))
				return true;

			if (type == typeof(Color))
				return true;

			if (type == typeof(Color32))
				return true;

			if (type == typeof(Vector4))
				return true;

			if (type == typeof(Matrix4x4))
				return true;

			if (type == typeof(Rect))
				return true;

			if (type == typeof(Ray))
				return true;

			if (type == typeof(Plane))
				return true;

			if (type == typeof(Uid))
				return true;

			if (type.IsEnum)
				return true;

			if (type == typeof(JObject))
				return true;

			if (typeof(NetworkSerialisable).IsAssignableFrom(type))
				return true;

			if (type == typeof(NetworkEntity))
				return true;

			if (typeof(NetworkBehaviour).IsAssignableFrom(type))
				return true;

			if (type.IsArray && NetworkInternal.IsSerialisable(type.GetElementType()))
				return true;

			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && NetworkInternal.IsSerialisable(type.GetGenericArguments()[0]))
				return true;

			return false;
		}

		/// <summary>
		/// Without a declared type, a null argument throws and NetworkSerialisable values are
		/// written with no type name.
		/// </summary>
		public static void SerialiseObject(object obj, NetworkWriter writer)
		{
			SerialiseObject(obj, writer, null, NetworkTypeNameHandling.None);
		}

		/// <summary>
		/// declaredType only matters for nulls and NetworkSerialisable values. When a type name is
		/// written, NetworkReader.ReadNetworkSerialisable compares its hash with the expected type
		/// and otherwise looks it up among known types, so a derived instance can be read back
		/// under a base declared type.
		/// </summary>
		public static void SerialiseObject(object obj, NetworkWriter writer, Type declaredType, NetworkTypeNameHandling typeNameHandling)
		{
			// A null has no runtime type, so declaredType picks the path. Only NetworkSerialisable
			// and NetworkBehaviour are accepted, and their reader methods both begin with a
			// has-value flag. Any other declared type throws, string included.
			if (obj == null)
			{
				if (declaredType == null)
					throw new InvalidOperationException("NetworkInternal: Could not serialise null parameter with unknown type");

				if (typeof(NetworkSerialisable).IsAssignableFrom(declaredType))
					writer.Write((NetworkSerialisable)obj, declaredType, typeNameHandling);
				else if (typeof(NetworkBehaviour).IsAssignableFrom(declaredType))
					writer.Write((NetworkBehaviour)obj);
				else
					throw new InvalidOperationException("NetworkInternal: Could not serialise null parameter of type " + declaredType);
			}
			else if (obj is Boolean)
				writer.Write((Boolean)obj);

			else if (obj is Char)
				writer.Write((Char)obj);

			else if (obj is Byte)
				writer.Write((Byte)obj);

			else if (obj is SByte)
				writer.Write((SByte)obj);

			else if (obj is Int16)
				writer.Write((Int16)obj);

			else if (obj is UInt16)
				writer.Write((UInt16)obj);

			else if (obj is Int32)
				writer.Write((Int32)obj);

			else if (obj is UInt32)
				writer.Write((UInt32)obj);

			else if (obj is Int64)
				writer.Write((Int64)obj);

			else if (obj is UInt64)
				writer.Write((UInt64)obj);

			else if (obj is Single)
				writer.Write((Single)obj);

			else if (obj is Double)
				writer.Write((Double)obj);

			else if (obj is String)
				writer.Write((String)obj);

			else if (obj is Vector3)
				writer.Write((Vector3)obj);

			else if (obj is Quaternion)
				writer.Write((Quaternion)obj);

			else if (obj is Transform)
				writer.Write((bool)(Transform)obj);

			else if (obj is Vector2)
				writer.Write((Vector2)obj);

			else if (obj is Color)
				writer.Write((Color)obj);

			else if (obj is Color32)
				writer.Write((Color32)obj);

			else if (obj is Vector4)
				writer.Write((Vector4)obj);

			else if (obj is Matrix4x4)
				writer.Write((Matrix4x4)obj);

			else if (obj is Rect)
				writer.Write((Rect)obj);

			else if (obj is Ray)
				writer.Write((Ray)obj);

			else if (obj is Plane)
				writer.Write((Plane)obj);

			else if (obj is Uid)
				writer.Write((int)(Uid)obj);

			else if (obj.GetType().IsEnum)
				writer.Write(Convert.ToInt32((Enum)obj));

			else if (obj is JObject)
				writer.Write((JObject)obj);

			else if (obj is NetworkSerialisable)
				writer.Write((NetworkSerialisable)obj, declaredType, typeNameHandling);
			
			else if (obj is NetworkEntity)
				writer.Write((NetworkEntity)obj);

			else if (obj is NetworkBehaviour)
				writer.Write((NetworkBehaviour)obj);

			else if (obj is Array)
				writer.Write((System.Collections.IList)obj, obj.GetType().GetElementType(), typeNameHandling);
			
			else if (obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
				writer.Write((System.Collections.IList)obj, obj.GetType().GetGenericArguments()[0], typeNameHandling);
			
			else
				throw new InvalidOperationException("NetworkInternal: Could not serialise parameter of type " + obj.GetType());
		}
		
		/// <summary>
		/// The expected type alone decides how many bytes are consumed. For example, asking for
		/// Int64 where an Int32 was written also takes four bytes that belong to the next value.
		/// </summary>
		public static object DeserialiseObject(Type expectedType, NetworkReader reader)
		{
			if (expectedType == typeof(Boolean))
				return reader.ReadBoolean();

			if (expectedType == typeof(Char))
				return reader.ReadChar();

			if (expectedType == typeof(Byte))
				return reader.ReadByte();

			if (expectedType == typeof(SByte))
				return reader.ReadSByte();

			if (expectedType == typeof(Int16))
				return reader.ReadInt16();

			if (expectedType == typeof(UInt16))
				return reader.ReadUInt16();

			if (expectedType == typeof(Int32))
				return reader.ReadInt32();

			if (expectedType == typeof(UInt32))
				return reader.ReadUInt32();

			if (expectedType == typeof(Int64))
				return reader.ReadInt64();

			if (expectedType == typeof(UInt64))
				return reader.ReadUInt64();

			if (expectedType == typeof(Single))
				return reader.ReadSingle();

			if (expectedType == typeof(Double))
				return reader.ReadDouble();

			if (expectedType == typeof(String))
				return reader.ReadString();

			if (expectedType == typeof(Vector3))
				return reader.ReadVector3();

			if (expectedType == typeof(Quaternion))
				return reader.ReadQuaternion();

			if (expectedType == typeof(Transform)) {
				// Only whether a transform was set is written; the transform itself does not cross
				// the network.
				reader.ReadBoolean();
				return null;
			}

			if (expectedType == typeof(Vector2))
				return reader.ReadVector2();

			if (expectedType == typeof(Color))
				return reader.ReadColor();

			if (expectedType == typeof(Color32))
				return reader.ReadColor32();

			if (expectedType == typeof(Vector4))
				return reader.ReadVector4();

			if (expectedType == typeof(Matrix4x4))
				return reader.ReadMatrix4x4();

			if (expectedType == typeof(Rect))
				return reader.ReadRect();

			if (expectedType == typeof(Ray))
				return reader.ReadRay();

			if (expectedType == typeof(Plane))
				return reader.ReadPlane();

			// A Uid travels as a plain Int32 and is cast back, matching the int cast when writing.
			if (expectedType == typeof(Uid))
				return (Uid)reader.ReadInt32();

			// Enum.Parse on the number's text turns a stored 3 into the enum value whose
			// underlying value is 3, whether or not a named member has it.
			if (expectedType.IsEnum)
				return Enum.Parse(expectedType, reader.ReadInt32().ToString());
				
			if (expectedType == typeof(JObject))
				return reader.ReadJObject();
				
			if (typeof(NetworkSerialisable).IsAssignableFrom(expectedType))
				return reader.ReadNetworkSerialisable(expectedType);

			// The entity is looked up by id in the reader's NetworkEntityContext, which must be
			// set first; an unknown id gives null.
			if (expectedType == typeof(NetworkEntity))
				return reader.ReadNetworkEntity();

			// Needs both an entity id and a behaviour id to resolve; if either is unknown the
			// result is null.
			if (typeof(NetworkBehaviour).IsAssignableFrom(expectedType))
				return reader.ReadNetworkBehaviour(expectedType);

			// Arrays and lists read an element count, checked against the bytes left, then call
			// back into this method once per element.
			if (expectedType.IsArray)
				return reader.ReadArray(expectedType);
				
			// Only List<> itself matches, not a class deriving from a List.
			if (expectedType.IsGenericType && expectedType.GetGenericTypeDefinition() == typeof(List<>))
				return reader.ReadList(expectedType.GetGenericArguments()[0]);
				
			throw new InvalidOperationException("NetworkInternal: Could not deserialise parameter of type " + expectedType);
		}
		
		/// <summary>
		/// Callers give the writer back through FreeNetworkWriter, or by disposing it, since
		/// PooledNetworkWriter.Dispose frees itself.
		/// </summary>
		public static PooledNetworkWriter GetNetworkWriter()
		{
			return networkWriterPool.Allocate();
		}

		public static void FreeNetworkWriter(PooledNetworkWriter writer)
		{
			networkWriterPool.Free(writer);
		}

		/// <summary>
		/// Wraps one value as a lazily produced one-element sequence.
		/// </summary>
		public static IEnumerable<T> Yield<T>(this T t) { yield return t; }
	}
}
