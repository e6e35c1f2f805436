// Stand-in for the Unity engine: the old networking NetworkReader, reading over a byte array what the
// matching writer wrote (little-endian fixed-width values, bools and chars as one byte, strings and byte
// arrays as a ushort byte count followed by the bytes). Reading past the end of the array throws.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        const int k_MaxStringLength = 1024 * 32;
        static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

        readonly byte[] m_Buffer;
        uint m_Position;

        public NetworkReader(byte[] buffer)
        {
            m_Buffer = buffer;
        }

        public uint Position => m_Position;

        /// <summary>Length of the whole array, whatever part of it holds data.</summary>
        public int Length => m_Buffer.Length;

        ulong ReadLittleEndian(int size)
        {
            if (m_Position + size > m_Buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader: read of " + size + " bytes at " + m_Position + " is past the end (" + m_Buffer.Length + ")");
            ulong value = 0;
            for (int i = 0; i < size; ++i)
                value |= (ulong)m_Buffer[m_Position++] << (8 * i);
            return value;
        }

        public byte ReadByte() => (byte)ReadLittleEndian(1);
        public sbyte ReadSByte() => (sbyte)ReadLittleEndian(1);
        public char ReadChar() => (char)ReadLittleEndian(1);
        public bool ReadBoolean() => ReadLittleEndian(1) != 0;
        public short ReadInt16() => (short)ReadLittleEndian(2);
        public ushort ReadUInt16() => (ushort)ReadLittleEndian(2);
        public int ReadInt32() => (int)ReadLittleEndian(4);
        public uint ReadUInt32() => (uint)ReadLittleEndian(4);
        public long ReadInt64() => (long)ReadLittleEndian(8);
        public ulong ReadUInt64() => ReadLittleEndian(8);
        public float ReadSingle() => BitConverter.Int32BitsToSingle(ReadInt32());
        public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadInt64());

        /// <summary>An empty string comes back as "" (a null written by the writer too).</summary>
        public string ReadString()
        {
            ushort count = ReadUInt16();
            if (count == 0)
                return "";
            if (count >= k_MaxStringLength)
                throw new IndexOutOfRangeException("NetworkReader: string too long: " + count + " bytes");
            if (m_Position + count > m_Buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader: string of " + count + " bytes at " + m_Position + " is past the end (" + m_Buffer.Length + ")");
            string value = s_Encoding.GetString(m_Buffer, (int)m_Position, count);
            m_Position += count;
            return value;
        }

        public byte[] ReadBytesAndSize()
        {
            ushort count = ReadUInt16();
            if (m_Position + count > m_Buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader: " + count + " bytes at " + m_Position + " are past the end (" + m_Buffer.Length + ")");
            byte[] bytes = new byte[count];
            Array.Copy(m_Buffer, m_Position, bytes, 0, count);
            m_Position += count;
            return bytes;
        }

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color32 ReadColor32() => new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Rect ReadRect() => new Rect(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Plane ReadPlane() => new Plane(ReadVector3(), ReadSingle());

        /// <summary>Direction first, then origin.</summary>
        public Ray ReadRay()
        {
            Vector3 direction = ReadVector3();
            Vector3 origin = ReadVector3();
            return new Ray(origin, direction);
        }

        /// <summary>Row by row: m00, m01, m02, m03, m10, ...</summary>
        public Matrix4x4 ReadMatrix4x4()
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = ReadSingle(); m.m01 = ReadSingle(); m.m02 = ReadSingle(); m.m03 = ReadSingle();
            m.m10 = ReadSingle(); m.m11 = ReadSingle(); m.m12 = ReadSingle(); m.m13 = ReadSingle();
            m.m20 = ReadSingle(); m.m21 = ReadSingle(); m.m22 = ReadSingle(); m.m23 = ReadSingle();
            m.m30 = ReadSingle(); m.m31 = ReadSingle(); m.m32 = ReadSingle(); m.m33 = ReadSingle();
            return m;
        }
    }
}
