/*
 * Decodes a Bluetooth device's manufacturer-specific advertising data into a unique id, a six-byte
 * MAC address, flags and fusable ids for four slots. Queries are answered from the last successful
 * decode. Most public queries first call DecodeManufacturerDataIfUpdated, which decodes again only
 * when the device reports a newer last-seen time; a failed decode keeps the previous valid result.
 * Subclasses supply the raw bytes and signal strength through the abstract methods, and each
 * device object logs at most one rejection.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Framework
{
    public abstract class FusionCoreDiscoveredDeviceBluetooth : FusionCoreDiscoveredDevice
    {
        private const int ADVERTISING_PROTOCOL_REV_1 = 1;
        private const int MAX_SUPPORTED_ADVERTISING_PROTOCOL_REV = ADVERTISING_PROTOCOL_REV_1;

		/// <summary>
		/// Set by the first rejection and never cleared, so a device object logs only one rejection
		/// reason however often its data is decoded again.
		/// </summary>
		private bool loggedInvalidDevice = false;

        /// <summary>
        /// Latest successful decode; stays null until one succeeds and is never set back to null.
        /// </summary>
        private FusionCoreDecodedManufacturerSpecificData lastValidManufacturerData = null;
        /// <summary>
        /// Last-seen time of the latest decode attempt, used to skip decoding an unchanged
        /// advertisement again.
        /// </summary>
        private long lastSeenTimeCached = 0;

        public abstract int GetRssi();
        public abstract Byte[] GetManufacturerSpecificData();

        protected FusionCoreDiscoveredDeviceBluetooth()
		{
		}

		/// <summary>
		/// Reads the cached decode without refreshing it. It is empty until a decode succeeds, and
		/// it skips every slot holding INVALID.
		/// </summary>
		public override IEnumerable<KeyValuePair<FusableSlot, FusableId>> ListFusables {
			get {
				if (lastValidManufacturerData != null) {
					foreach (var pair in lastValidManufacturerData.partialFusableIds) {
						if (pair.Value != FusableId.INVALID) {
							yield return pair;
						}
					}					
				}
			}
		}

		private class FusionCoreDecodedManufacturerSpecificData
            {
            public uint uniqueId;
            public Byte[] macAddress;
            public byte flags = 0;
                        public Dictionary<FusableSlot, FusableId> partialFusableIds = new Dictionary<FusableSlot, FusableId>();
            }

        /// <summary>
        /// Expected layout, in order: two manufacturer bytes, one version byte, six MAC bytes, one
        /// skipped byte, a six-byte figure id, three two-byte advertised ids, one flags byte and
        /// three trailing bytes, 26 in all. Any rejection returns null. A buffer that runs out
        /// before a ReadByte makes BinaryReader throw EndOfStreamException, which the catch logs
        /// before returning null.
        /// </summary>
        private FusionCoreDecodedManufacturerSpecificData DecodeManufacturerSpecificData(Byte[] data)
        {
            try
            {
                FusionCoreDecodedManufacturerSpecificData decoded = new FusionCoreDecodedManufacturerSpecificData();

                // Fewer than three bytes cannot hold the manufacturer pair and the version byte.
                if (data == null || data.Length < 3)
                {
                    if (!loggedInvalidDevice)
                    {
						logger.Log("FCDDB: Rejected device " + GetName() + " with very little manufacturer data: " + BitConverter.ToString(data));
                        loggedInvalidDevice = true;
                    }
                    return null;
                }

                MemoryStream stream = new MemoryStream(data);
                BinaryReader reader = new BinaryReader(stream);

                Byte man1 = reader.ReadByte();
                Byte man2 = reader.ReadByte();

                if (man1 != 0x8E || man2 != 0x00)
                {
                    if (!loggedInvalidDevice)
                    {
						logger.Log("FCDDB: Rejected device " + GetName() + " with manufacturer 0x" + BitConverter.ToString(new byte[] { man1, man2}));
                        loggedInvalidDevice = true;
                    }
                    return null;
                }

                int advertisingVersion = reader.ReadByte();
                // After the three header bytes the position is 3, so this check needs more than
                // six bytes left: a 9-byte buffer is rejected here and a 10-byte one passes.
                if (stream.Position + 6 >= stream.Length)
                {
                    if (!loggedInvalidDevice)
                    {
						logger.Log("FCDDB: Rejected device " + GetName() + " with very little manufacturer data (no room for mac address)");
                        loggedInvalidDevice = true;
                    }
                    return null;
                }
                decoded.macAddress = new Byte[6];
                // MAC bytes arrive in reverse order: the first byte read lands at index 5 and the
                // sixth at index 0.
                for (int i = 0; i < decoded.macAddress.Length; ++i)
                {
                    decoded.macAddress[decoded.macAddress.Length - i - 1] = reader.ReadByte();
                }
                // The unique id packs MAC bytes 3 to 5, which are the first three read. For
                // example, a MAC ending 03 02 01 gives 0x030201.
                decoded.uniqueId = ((uint)decoded.macAddress[3] << 16) | ((uint)decoded.macAddress[4] << 8) | ((uint)decoded.macAddress[5]);

                // The first three MAC bytes must match one of two fixed prefixes; the nested
                // checks reject only when both fail.
                if (decoded.macAddress[0] != 0xF0 || decoded.macAddress[1] != 0x15 || decoded.macAddress[2] != 0xB9)
                {
                    if (decoded.macAddress[0] != 0x08 || decoded.macAddress[1] != 0x7C || decoded.macAddress[2] != 0xBE)
                    {
                        if (!loggedInvalidDevice)
                        {
							logger.Log("FCDDB: Rejecting device " + GetName() + " with mac address: " + BitConverter.ToString(decoded.macAddress).Replace("-", ":"));
                            loggedInvalidDevice = true;
                        }
                        return null;
                    }
                }

                // The version is checked after the MAC, so a device failing both checks is logged
                // for its MAC. Only revision 1 or lower passes.
                if (advertisingVersion > MAX_SUPPORTED_ADVERTISING_PROTOCOL_REV)
                {
                    if (!loggedInvalidDevice)
                    {
						logger.Log("FCDDB: Found a fusion core " + GetName() + " that had an unsupported advertising version: " + advertisingVersion);
                        loggedInvalidDevice = true;
                    }
                    return null;
                }

                reader.ReadByte();
                decoded.partialFusableIds.Clear();
                // The figure slot takes a full six-byte id and the other three slots take two-byte
                // advertised ids. All four slots are always added, so lookups for them succeed on
                // any valid decode.
                decoded.partialFusableIds.Add(FusableSlot.Figure, ReadFusableId(reader));
                decoded.partialFusableIds.Add(FusableSlot.LeftHand, ReadAdvertisedFusableid(reader));
                decoded.partialFusableIds.Add(FusableSlot.RightHand, ReadAdvertisedFusableid(reader));
                decoded.partialFusableIds.Add(FusableSlot.Back, ReadAdvertisedFusableid(reader));
                decoded.flags = reader.ReadByte();

                // The three trailing bytes are read and discarded, so a buffer shorter than 26
                // bytes fails through the catch.
                reader.ReadByte();
                reader.ReadByte();
                reader.ReadByte();
                return decoded;
            }
            catch (Exception e)
            {
                logger.LogException(e);
                return null;
            }
        }

		/// <summary>
		/// A zero model and a zero instance together mark an empty slot and give INVALID. Otherwise
		/// a FusableId is built from the model and instance bytes, with the other two arguments
		/// zero.
		/// </summary>
		private static FusableId ReadAdvertisedFusableid(BinaryReader reader) {
			UInt32 modelId = reader.ReadByte();
			UInt32 instanceId = reader.ReadByte();

			if (modelId == 0 && instanceId == 0) {
				return FusableId.INVALID;
			}
			return new FusableId(0, modelId, instanceId, 0);
		}

		private static FusableId ReadFusableId(BinaryReader reader) {
			return FusableId.CreateFusableId(reader.ReadBytes(6), 0);
		}

        /// <summary>
        /// Decodes again only when GetLastSeen has moved past the cached time. A failure after a
        /// valid decode logs a warning but keeps the old data, and the cached time advances either
        /// way, so the same advertisement is not decoded twice.
        /// </summary>
        private void DecodeManufacturerDataIfUpdated()
        {
            long lastSeen = GetLastSeen();
            if (lastSeen > lastSeenTimeCached)
            {
                FusionCoreDecodedManufacturerSpecificData decodedData = DecodeManufacturerSpecificData(GetManufacturerSpecificData());
                if (lastValidManufacturerData != null && decodedData == null)
                {
                    logger.LogWarning("Fusion core became invalid!");
                }
                if (decodedData != null)
                {
                    lastValidManufacturerData = decodedData;
                }
                lastSeenTimeCached = lastSeen;
            }
        }

        /// <summary>
        /// Once any decode has succeeded this stays true, because a later failure never clears the
        /// cached data.
        /// </summary>
        public override bool IsValidFusionCore()
        {
            DecodeManufacturerDataIfUpdated();
            return lastValidManufacturerData != null;
        }
        public override uint GetUniqueId()
        {
            DecodeManufacturerDataIfUpdated();
            if (lastValidManufacturerData == null)
                throw new InvalidOperationException();
            return lastValidManufacturerData.uniqueId;
        }
        public override byte[] GetMacAddress()
        {
            DecodeManufacturerDataIfUpdated();
            if (lastValidManufacturerData == null)
                throw new InvalidOperationException();
            return lastValidManufacturerData.macAddress;
        }
        /// <summary>
        /// Returns the cached flags without refreshing the decode first.
        /// </summary>
        public override byte GetFlags()
        {
            return lastValidManufacturerData.flags;
        }
		/// <summary>
		/// Throws when nothing has decoded yet, or when the decoder did not fill the slot.
		/// </summary>
		public override uint GetFusableGroup(FusableSlot slot) {
			DecodeManufacturerDataIfUpdated();
			if (lastValidManufacturerData == null)
				throw new InvalidOperationException();
			FusableId fusableId;
			if (lastValidManufacturerData.partialFusableIds.TryGetValue(slot, out fusableId)) {
				return fusableId.FusableGroupId;
			} else {
				throw new InvalidOperationException();
			}
		}
		public override uint GetFusableModel(FusableSlot slot) {
            DecodeManufacturerDataIfUpdated();
            if (lastValidManufacturerData == null)
                throw new InvalidOperationException();
            FusableId fusableId;
			if (lastValidManufacturerData.partialFusableIds.TryGetValue(slot, out fusableId)) {
				return fusableId.FusableModelId;
			} else {
				throw new InvalidOperationException();
			}
        }
		public override FusableId GetFigureFusableId() {
			DecodeManufacturerDataIfUpdated();
			if (lastValidManufacturerData == null)
				throw new InvalidOperationException();
			FusableId fusableId;
			if (lastValidManufacturerData.partialFusableIds.TryGetValue(FusableSlot.Figure, out fusableId)) {
				return fusableId;
			} else {
				throw new InvalidOperationException();
			}
		}
    }
}
