using System;
using System.Text;
using UnityEngine;

namespace Framework.UnityPort
{
	//--------------------------------------------------------------------------------------------------
	/// <summary>
	/// Port of the engine's old network writer. Values are written little-endian at fixed width, bools
	/// as one byte, strings and byte arrays as a ushort byte count followed by the bytes, into a
	/// buffer that grows as needed.
	/// </summary>
	public class NetworkWriter
	{
		const int k_MaxStringLength = 1024 * 32;
		static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

		byte[] m_Buffer;
		uint m_Position;

		//------------------------------------------------------------------------------------------------
		public NetworkWriter()
		{
			m_Buffer = new byte[64];
		}

		//------------------------------------------------------------------------------------------------
		public uint Position { get { return m_Position; } }

		public void SeekZero()
		{
			m_Position = 0;
		}

		/// <summary>
		/// The internal buffer itself; only the first Position bytes hold written data.
		/// </summary>
		public byte[] AsArray()
		{
			return m_Buffer;
		}

		public byte[] ToArray()
		{
			byte[] data = new byte[m_Position];
			Array.Copy(m_Buffer, data, m_Position);
			return data;
		}

		//------------------------------------------------------------------------------------------------
		void Reserve(int count)
		{
			if (m_Position + count > m_Buffer.Length)
			{
				Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, (int)m_Position + count));
			}
		}

		void WriteLittleEndian(ulong value, int size)
		{
			Reserve(size);
			for (int i = 0; i < size; ++i)
			{
				m_Buffer[m_Position++] = (byte)(value >> (8 * i));
			}
		}

		//------------------------------------------------------------------------------------------------
		public void Write(byte value)
		{
			WriteLittleEndian(value, 1);
		}

		public void Write(sbyte value)
		{
			WriteLittleEndian((byte)value, 1);
		}

		/// <summary>
		/// One byte, so only characters below 256 survive the trip.
		/// </summary>
		public void Write(char value)
		{
			WriteLittleEndian((byte)value, 1);
		}

		public void Write(bool value)
		{
			WriteLittleEndian(value ? 1UL : 0UL, 1);
		}

		public void Write(short value)
		{
			WriteLittleEndian((ushort)value, 2);
		}

		public void Write(ushort value)
		{
			WriteLittleEndian(value, 2);
		}

		public void Write(int value)
		{
			WriteLittleEndian((uint)value, 4);
		}

		public void Write(uint value)
		{
			WriteLittleEndian(value, 4);
		}

		public void Write(long value)
		{
			WriteLittleEndian((ulong)value, 8);
		}

		public void Write(ulong value)
		{
			WriteLittleEndian(value, 8);
		}

		public void Write(float value)
		{
			UIntFloat converter = new UIntFloat();
			converter.floatValue = value;
			Write(converter.intValue);
		}

		public void Write(double value)
		{
			UIntFloat converter = new UIntFloat();
			converter.doubleValue = value;
			Write(converter.longValue);
		}

		/// <summary>
		/// Null is written as an empty string.
		/// </summary>
		public void Write(string value)
		{
			if (value == null)
			{
				Write((ushort)0);
				return;
			}

			byte[] bytes = s_Encoding.GetBytes(value);
			if (bytes.Length >= k_MaxStringLength)
			{
				throw new IndexOutOfRangeException("NetworkWriter: string too long: " + bytes.Length + " bytes");
			}
			Write((ushort)bytes.Length);
			Write(bytes, bytes.Length);
		}

		/// <summary>
		/// Writes the first count bytes of buffer with no length in front.
		/// </summary>
		public void Write(byte[] buffer, int count)
		{
			Reserve(count);
			Array.Copy(buffer, 0, m_Buffer, m_Position, count);
			m_Position += (uint)count;
		}

		/// <summary>
		/// A ushort byte count followed by the bytes; null is written as an empty array.
		/// </summary>
		public void WriteBytesFull(byte[] buffer)
		{
			if (buffer == null)
			{
				Write((ushort)0);
				return;
			}

			if (buffer.Length > ushort.MaxValue)
			{
				throw new IndexOutOfRangeException("NetworkWriter: byte array too long: " + buffer.Length);
			}
			Write((ushort)buffer.Length);
			Write(buffer, buffer.Length);
		}

		//------------------------------------------------------------------------------------------------
		public void Write(Vector2 value)
		{
			Write(value.x);
			Write(value.y);
		}

		public void Write(Vector3 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
		}

		public void Write(Vector4 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
			Write(value.w);
		}

		public void Write(Color value)
		{
			Write(value.r);
			Write(value.g);
			Write(value.b);
			Write(value.a);
		}

		public void Write(Color32 value)
		{
			Write(value.r);
			Write(value.g);
			Write(value.b);
			Write(value.a);
		}

		public void Write(Quaternion value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
			Write(value.w);
		}

		public void Write(Rect value)
		{
			Write(value.xMin);
			Write(value.yMin);
			Write(value.width);
			Write(value.height);
		}

		public void Write(Plane value)
		{
			Write(value.normal);
			Write(value.distance);
		}

		public void Write(Ray value)
		{
			Write(value.direction);
			Write(value.origin);
		}

		/// <summary>
		/// Row by row: m00, m01, m02, m03, m10, ...
		/// </summary>
		public void Write(Matrix4x4 value)
		{
			Write(value.m00); Write(value.m01); Write(value.m02); Write(value.m03);
			Write(value.m10); Write(value.m11); Write(value.m12); Write(value.m13);
			Write(value.m20); Write(value.m21); Write(value.m22); Write(value.m23);
			Write(value.m30); Write(value.m31); Write(value.m32); Write(value.m33);
		}
	}
}
