using System;

namespace Framework
{
	public class FusableCustomEEPROMData 
	{	
		public uint Version { get; private set; }
		public uint TimeWritten { get; private set; }
		private byte[] customData;
		
		/**
		 * Constructor is private, because deserialisation is achieved through static method.
		 * */
		private FusableCustomEEPROMData()
		{
		}
	
		
		public static FusableCustomEEPROMData DeserialiseBytes(byte[] data, int offset=0) 
		{
			FusableCustomEEPROMData deserialised = new FusableCustomEEPROMData();
			deserialised.Version = FusionCoreMessageUtil.ReadUInt(data, offset);
			deserialised.TimeWritten = FusionCoreMessageUtil.ReadUInt(data, offset + 4);
			// Layout is a 4-byte Version, a 4-byte TimeWritten, then the rest as custom data, e.g.
			// 20 bytes at offset 0 leave 12; fewer than 8 bytes from offset makes the length
			// negative and throws.
			deserialised.customData = new byte[(data.Length - offset) - 8];
			Array.Copy(data, offset + 8, deserialised.customData, 0, deserialised.customData.Length);
			return deserialised;
		}

		/**
		 * Takes a decoder function that must decode to your own object type using the version number in the message.
		 * */
		public T DecodeCustomData<T>(Func<uint, byte[], T> decoder)
		{
			// The decoder receives the raw custom bytes and the stored Version so it can pick the
			// layout per version.
			T decodedData = decoder(Version, customData);
			return decodedData;
		}


	}
}
