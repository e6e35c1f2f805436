namespace Framework
{
	/// <summary>
	/// CRC-16/CCITT (polynomial 0x1021, most significant bit first) for the base unit's EEPROM
	/// replies and flash blocks. The caller passes the start value (0xFFFF there).
	/// </summary>
	public static class CRC16
	{
		private const ushort POLYNOMIAL = 0x1021;

		public static ushort CRC16ccitt(byte[] data, int offset, int length, ushort crc)
		{
			for (int i = offset; i < offset + length; i++)
			{
				crc = Update(crc, data[i]);
			}
			return crc;
		}

		/// <summary>
		/// Continues the CRC over count bytes of 0xFF (erased flash); a count of 0 or less adds nothing.
		/// </summary>
		public static ushort CRC16ff(int count, ushort crc)
		{
			for (int i = 0; i < count; i++)
			{
				crc = Update(crc, 0xFF);
			}
			return crc;
		}

		private static ushort Update(ushort crc, byte value)
		{
			crc ^= (ushort)(value << 8);
			for (int bit = 0; bit < 8; bit++)
			{
				if ((crc & 0x8000) != 0)
				{
					crc = (ushort)((crc << 1) ^ POLYNOMIAL);
				}
				else
				{
					crc = (ushort)(crc << 1);
				}
			}
			return crc;
		}
	}
}
