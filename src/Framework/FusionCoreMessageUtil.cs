/*
 * Holds the byte codes of the message protocol, plus helpers that turn those codes into readable
 * names for logs. It also has little-endian integer readers and writers for message payloads. The
 * name tables are built once by reflection over this class's own public constants, grouped by
 * prefix. Adding a constant with one of those prefixes is therefore enough to give it a name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Framework
{
    public static class FusionCoreMessageUtil
    {
		/// <summary>
		/// The routing codes stay out of the name tables, because only the CHANNEL, COMMAND and MSG
		/// prefixes are scanned.
		/// </summary>
		public const byte ROUTING_FIGURE     = 0;
		public const byte ROUTING_FUSIONCORE = 1;
		public const byte ROUTING_BLE_HOST   = 2;
		public const byte ROUTING_PCHOST     = 3;

        public const byte CHANNEL_FUSIONCORE = 0;
        public const byte CHANNEL_STATUS     = 8;
        public const byte CHANNEL_SENSOR     = 9;
        public const byte CHANNEL_LED        = 10;
        public const byte CHANNEL_AUDIO      = 11;
        public const byte CHANNEL_STORAGE    = 13;
        public const byte CHANNEL_PRINTF     = 15;

        /// <summary>
        /// Not a channel code: its name does not start with CHANNEL, so it is left out of the
        /// channel table.
        /// </summary>
        public const byte NUM_CHANNELS = 16;


        public const byte COMMAND_PING                          = 0x00;
        public const byte COMMAND_GET_CLAIM_CODE                = 0x02;
        public const byte COMMAND_FLASH_ERASE                   = 0x05;
        public const byte COMMAND_FLASH_WRITE                   = 0x06;
        public const byte COMMAND_FLASH_CRCBLOCK                = 0x08;
        public const byte COMMAND_READ_INFODATA                 = 0x0C;
        public const byte COMMAND_READ_GAMEDATA                 = 0x0D;
        public const byte COMMAND_WRITE_GAMEDATA                = 0x0F;
        public const byte COMMAND_SET_RADIO_ID                  = 0x12;
        public const byte COMMAND_LED_SET                       = 0x14;
        public const byte COMMAND_PLAY_AUDIO                    = 0x18;
        public const byte COMMAND_CHANGE_VOLUME                 = 0x19;
        public const byte COMMAND_PLAY_BINARY_SEQUENCE          = 0x1B;
        public const byte COMMAND_CONFIG_GET                    = 0x1F;
        public const byte COMMAND_CONFIG_SET                    = 0x20;
        public const byte COMMAND_CONFIG_STORE                  = 0x21;
        public const byte COMMAND_VIBRATE                       = 0x22;
        public const byte COMMAND_REALTIME_CONFIG_SET           = 0x23;
        public const byte COMMAND_SET_REALTIME_CLOCK            = 0x25;
        public const byte COMMAND_SET_LOGMASK                   = 0x35;
        public const byte COMMAND_CONFIRM_NOTIFICATIONS_ENABLED = 0x36;
        public const byte COMMAND_SET_BLE_PARAMS                = 0x37;
        public const byte COMMAND_COMMS_TEST                    = 0x38;
        public const byte COMMAND_REFLASH                       = 0x3E;


        public const byte MSG_STATUS                = 0x00;
        public const byte MSG_ACCELEROMETER_SAMPLE  = 0x01;




        static Dictionary<int, string> channelNameMapping;
        static Dictionary<int, string> commandNameMapping;
        static Dictionary<int, string> messageNameMapping;
        /// <summary>
        /// Each scanned field must be a byte, or the unboxing cast throws. Values must also be
        /// unique within a prefix, or Add throws. Either failure breaks the static constructor and
        /// with it every later use of this class.
        /// </summary>
        static FusionCoreMessageUtil()
        {
            channelNameMapping = new Dictionary<int, string>();
            commandNameMapping = new Dictionary<int, string>();
            messageNameMapping = new Dictionary<int, string>();

            foreach (var field in typeof(FusionCoreMessageUtil).GetFields()) 
            {
                if (field.Name.StartsWith("CHANNEL")) channelNameMapping.Add((byte)field.GetValue(null), FieldNiceName(field.Name.Substring("CHANNEL".Length)));
                if (field.Name.StartsWith("COMMAND")) commandNameMapping.Add((byte)field.GetValue(null), FieldNiceName(field.Name.Substring("COMMAND".Length)));
                if (field.Name.StartsWith("MSG")    ) messageNameMapping.Add((byte)field.GetValue(null), FieldNiceName(field.Name.Substring("MSG".Length)));
            }
        }

        /// <summary>
        /// Drops underscores, capitalises the letter after each one and lower-cases the rest. For
        /// example, "_FLASH_ERASE", what remains after removing COMMAND, becomes "FlashErase".
        /// </summary>
        static string FieldNiceName(string name)
        {
            StringBuilder builder = new StringBuilder();
            bool capitalizeNext = true;
            foreach (char c in name)
            {
                if (c == '_') capitalizeNext = true;
                else if (capitalizeNext) 
                {
                    builder.Append(Char.ToUpper(c));
                    capitalizeNext = false;
                }
                else
                {
                    builder.Append(Char.ToLower(c));
                }
            }
            return builder.ToString();
        }

        public static string GetChannelName(int channelId)
        {
            return GetConstantName(channelId, channelNameMapping);
        }

        public static string GetCommandName(int commandId)
        {
            return GetConstantName(commandId, commandNameMapping);
        }

        public static string GetMessageName(int messageId)
        {
            return GetConstantName(messageId, messageNameMapping);
        }

        /// <summary>
        /// Unknown codes fall back to their decimal value, so channel 7 is shown as "7".
        /// </summary>
        private static string GetConstantName(int constId, Dictionary<int, string> mapping)
        {
            string foundMapping;
            if (mapping.TryGetValue(constId, out foundMapping)) {
                return foundMapping;
            } else {
                return constId.ToString();
            }
        }

		/// <summary>
		/// Little-endian, with byte 0 least significant; four bytes must be available from pos.
		/// Shifting the top byte by 24 can set the sign bit, so bytes 00 00 00 80 read as
		/// int.MinValue.
		/// </summary>
		public static int ReadInt(byte[] data, int pos)
		{
			return data[pos + 0] | (data[pos + 1] << 8) | (data[pos + 2] << 16) | (data[pos + 3] << 24);
		}

		/// <summary>
		/// The same bytes as ReadInt read as unsigned, so 00 00 00 80 gives 2147483648.
		/// </summary>
		public static uint ReadUInt(byte[] data, int pos)
		{
			return (uint)(data[pos + 0] | (data[pos + 1] << 8) | (data[pos + 2] << 16) | (data[pos + 3] << 24));
		}

		/// <summary>
		/// The cast keeps the low 16 bits, so FF FF reads as -1 here and as 65535 in ReadUShort.
		/// </summary>
		public static short ReadShort(byte[] data, int pos)
		{
			return (short)(data[pos + 0] | (data[pos + 1] << 8));
		}

		public static ushort ReadUShort(byte[] data, int pos)
		{
			return (ushort)(data[pos + 0] | (data[pos + 1] << 8));
		}

		/// <summary>
		/// The writers are little-endian and mirror the readers: 0x12345678 is stored as 78 56 34
		/// 12. The array must have room from pos, or indexing throws.
		/// </summary>
		public static void WriteInt(int toWrite, byte[] data, int pos)
		{
			data[pos + 0] = (byte)(toWrite >> 0);
			data[pos + 1] = (byte)(toWrite >> 8);
			data[pos + 2] = (byte)(toWrite >> 16);
			data[pos + 3] = (byte)(toWrite >> 24);
		}

		public static void WriteUInt(uint toWrite, byte[] data, int pos)
		{
			data[pos + 0] = (byte)(toWrite >> 0);
			data[pos + 1] = (byte)(toWrite >> 8);
			data[pos + 2] = (byte)(toWrite >> 16);
			data[pos + 3] = (byte)(toWrite >> 24);
		}

		public static void WriteShort(short toWrite, byte[] data, int pos)
		{
			data[pos + 0] = (byte)(toWrite >> 0);
			data[pos + 1] = (byte)(toWrite >> 8);
		}

		public static void WriteUShort(ushort toWrite, byte[] data, int pos)
		{
			data[pos + 0] = (byte)(toWrite >> 0);
			data[pos + 1] = (byte)(toWrite >> 8);
		}

		/// <summary>
		/// Writes eight bytes, pos through pos + 7, least significant first.
		/// </summary>
		public static void WriteULong(ulong toWrite, byte[] data, int pos)
		{
			data[pos + 0] = (byte)(toWrite >> 0);
			data[pos + 1] = (byte)(toWrite >> 8);
			data[pos + 2] = (byte)(toWrite >> 16);
			data[pos + 3] = (byte)(toWrite >> 24);
			data[pos + 4] = (byte)(toWrite >> 32);
			data[pos + 5] = (byte)(toWrite >> 40);
			data[pos + 6] = (byte)(toWrite >> 48);
			data[pos + 7] = (byte)(toWrite >> 56);
		}
    }
}
