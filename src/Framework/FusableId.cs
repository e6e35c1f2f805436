/*
 * Packs a 48-bit device identifier into a ulong and reads it back as bit fields: line in bits 0–5,
 * group in bits 6–11, model in bits 12–19 and serial number in bits 20–47. Ids are built from
 * these fields, parsed from 12 hex digits or from 6 little-endian bytes, compared by value rather
 * than by reference, and sent over the network as one 64-bit integer.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Framework
{
	[Serializable]
	public class FusableId : NetworkSerialisable
	{
		public const uint TANTOS_LINE_ID = 0x00;
		public static readonly FusableId INVALID = new FusableId(0);
		public static readonly FusableId FUSION_CORE_ID = new FusableId(0xFBF7E);

		[SerializeField]
		private ulong _id;

		public ulong Id
		{
			get { return _id; }
		}

		public uint LineId
		{
			get { return (uint)(Id & 0x3F); }
		}

		public uint FusableGroupId
		{
			get { return (uint)((Id & 0xFC0) >> 6); }
		}

		public uint FusableModelId
		{
			get { return (uint)((Id & 0xFF000) >> 12); }
		}

		public uint SerialNumber
		{
			get { return (uint)((Id & 0xFFFFFFF00000) >> 20); }
		}

		public override string ToString()
		{
			return String.Format("{0:X12}", _id);
		}

		public override bool Equals(object obj)
		{
			return (this == (FusableId)obj);
		}

		public override int GetHashCode()
		{
			return (int)this.Id;
		}

		public FusableId()
		{
		}

		public FusableId(ulong __id)
		{
			_id = __id;
		}

		public FusableId(uint line, uint group, uint model, uint incrementingId)
		{
			_id = (ulong)line | ((ulong)group << 6) | ((ulong)model << 12) | ((ulong)incrementingId << 20);
		}

		public static FusableId CreateFusableId(string __id) {
			// Accepts only the 12-character form that ToString produces, with any whitespace
			// counting toward the 12; input that fails yields null rather than an exception.
			if (__id == null || __id.Length != 12)
				return null;
			ulong idAsNumber;
			if (!ulong.TryParse(__id, NumberStyles.HexNumber | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out idAsNumber))
				return null;
			return new FusableId(idAsNumber);
		}

		public static FusableId CreateFusableId(byte[] data, int offset = 0)
		{
			if ((data.Length - offset) < 6)
				return null; // invalid ID passed in

			// because this id spans 48 bits we have to concatenate together to convert it for our container
			ulong lowOrderValue = (ulong)(data[offset] | data[offset + 1] << 8 | data[offset + 2] << 16);
			ulong highOrderValue = (ulong)(data[offset + 3] | data[offset + 4] << 8 | data[offset + 5] << 16);
			ulong id = (ulong)(lowOrderValue | highOrderValue << 24);

			// A zero id returns the shared INVALID instance, so a reference comparison with
			// INVALID also holds.
			if (id == INVALID.Id)
				return INVALID;

			return new FusableId(id);
		}

		public static FusableId CreatePartialFusableId(uint group, uint model)
		{
			return new FusableId(0, group, model, 0);
		}

		public void Serialise(NetworkWriter writer)
		{
			writer.Write(_id);
		}

		public void Deserialise(NetworkReader reader)
		{
			_id = (ulong)reader.ReadInt64();
		}

		public static bool operator ==(FusableId a, FusableId b)
		{
			if (System.Object.ReferenceEquals(a, b))
				return true;

			// Casting to object keeps these null checks from calling this operator again.
			if (((object)a == null) || ((object)b == null))
				return false;

			return a._id == b._id;
		}

		public static bool operator !=(FusableId a, FusableId b)
		{
			return !(a == b);
		}

		public static implicit operator ulong(FusableId value)
		{
			return value.Id;
		}

		public static implicit operator string(FusableId value)
		{
			return value.ToString();
		}
	}
}
