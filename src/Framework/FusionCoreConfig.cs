/*
 * Holds a local copy of a FusionCore's device configuration and moves it to and from the device
 * through `core.SendRequest`. `ReadFusionCoreConfig` fetches the raw bytes and `Unpack` fills the
 * fields. Property setters then edit the copy and stamp `LastChangeTime`. `SetFusionCoreConfig`
 * packs and sends the copy when there are unsent changes, and `StoreFusionCoreConfig` sends a
 * store command when there is a successful set not yet stored. `CurrentState` gates all of this:
 * reading happens only from UNLOADED or LOADED, set and store only from LOADED, and the property
 * accessors throw until a load succeeds.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;

namespace Framework
{
    public class FusionCoreConfig
	{
        /// <summary>
        /// Transitions: UNLOADED or LOADED to LOADING on read, then LOADED on a good unpack or
        /// UNLOADED otherwise; LOADED to SETTING or STORING while a request is in flight, then back
        /// to LOADED.
        /// </summary>
        public enum FusionCoreConfigState 
		{
            UNLOADED,
            LOADING,
            LOADED,
            SETTING,
            STORING
        }

        private static readonly Logger logger = Logging.GetLogger(typeof(FusionCoreConfig));

		public const int MAX_ADVERTISING_NAME_LENGTH = 11;
		/// <summary>
		/// Highest config version `Unpack` accepts; `Pack` always writes this value as the first
		/// byte.
		/// </summary>
		public const byte TANTOS_TC_CONFIG_VERSION_NUMBER = 1;

        private FusionCore core;

        public FusionCoreConfig(FusionCore _core)
        {
            core = _core;
        }

		/// <summary>
		/// These arrays have no public accessors; they are only read by `Unpack` and written by
		/// `Pack`, so the device's values are sent back unchanged on a set. Their lengths fix how
		/// many UInt16 values each section has in the byte layout.
		/// </summary>
		private ushort[] scanOrAdvSchedule = new ushort[4];
		private ushort[] scanInterval = new ushort[2];
		private ushort[] scanWindow = new ushort[2];
		private ushort[] advertisingInterval = new ushort[2];
		/// <summary>
		/// One byte longer than the name limit so an 11-byte name still has room for its zero
		/// terminator.
		/// </summary>
		private byte[] advertisingName = new byte[MAX_ADVERTISING_NAME_LENGTH + 1];

		private ushort connectedNoHostMessageFigurePowerOffTimeoutSecs;
		private ushort idleToSleepTimeoutSecs;
		private ushort figurePowerTimeoutInIdleStateSecs;
		private ushort accelerometerWakeupSensitivity;
		private ushort standaloneNoMotionIdleTimeoutSecs;
		private byte volumeControl; 
		private byte privacyEnabled;
		private byte debugUARTFlags;
		private byte accelerometerSleepWakeupSensitivity;

        public FusionCoreConfigState CurrentState { get; private set; }

		/// <summary>
		/// Both checks are true in LOADED, SETTING and STORING, so properties can still be edited
		/// while a set or store request is in flight.
		/// </summary>
		public bool IsEditable { get { return CurrentState != FusionCoreConfigState.UNLOADED && CurrentState != FusionCoreConfigState.LOADING; } }
		public bool IsReadable { get { return CurrentState != FusionCoreConfigState.UNLOADED && CurrentState != FusionCoreConfigState.LOADING; } }
        /// <summary>
        /// These three times drive the dirty checks: a set is sent only when `LastChangeTime &gt;
        /// LastSetTime`, and a store only when `LastSetTime &gt; LastStoreTime`.
        /// </summary>
        public long LastChangeTime { get; private set; }
        public long LastSetTime { get; private set; }
        public long LastStoreTime { get; private set; }

		/// Connected - No Host message: Figure - Power off Timeout (secs) getter/setter
		public ushort ConnectedNoHostMessageFigurePowerOffTimeoutSecs
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.connectedNoHostMessageFigurePowerOffTimeoutSecs);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded");	}

				// Assigning the same value leaves `LastChangeTime` alone, so it does not make a
				// later set send anything; every setter below follows this pattern.
				if (this.connectedNoHostMessageFigurePowerOffTimeoutSecs != value)
				{
                    this.connectedNoHostMessageFigurePowerOffTimeoutSecs = value;
                    this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

		/// Idle state: Idle to sleep (secs) getter/setter
		public ushort IdleToSleepTimeoutSecs
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.idleToSleepTimeoutSecs);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.idleToSleepTimeoutSecs != value)
				{
					this.idleToSleepTimeoutSecs = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

		/// Connected - figure powers off / standalone - Timeout (secs)
		public ushort FigurePowerTimeoutInIdleStateSecs
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.figurePowerTimeoutInIdleStateSecs);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.figurePowerTimeoutInIdleStateSecs != value)
				{
					this.figurePowerTimeoutInIdleStateSecs = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

		/// Wake-up on motion - Sensitivity
		public ushort AccelerometerWakeupSensitivity
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.accelerometerWakeupSensitivity);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.accelerometerWakeupSensitivity != value)
				{
					this.accelerometerWakeupSensitivity = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

		/// Standalone mode - Timeout (secs) - power off after no motion for timeout
		public ushort StandaloneNoMotionIdleTimeoutSecs
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.standaloneNoMotionIdleTimeoutSecs);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.standaloneNoMotionIdleTimeoutSecs != value)
				{
					this.standaloneNoMotionIdleTimeoutSecs = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

        public byte VolumeControl
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.volumeControl);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.volumeControl != value)
				{
					this.volumeControl = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

		// Privacy Enabled
        public byte PrivacyEnabled 
		{ 
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.privacyEnabled);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.privacyEnabled != value)
				{
					this.privacyEnabled = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

		// Advertising Name
        public string AdvertisingName 
		{ 
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				// Length runs to the first zero byte, or to all 12 bytes if the buffer holds no
				// terminator.
				int ansiiNameLength = 0;

				for (ansiiNameLength = 0; ansiiNameLength < this.advertisingName.Length; ansiiNameLength++)
				{
					if (this.advertisingName[ansiiNameLength] == 0x00)
					{
						break;
					}
				}

				return (System.Text.Encoding.UTF8.GetString(this.advertisingName, 0, ansiiNameLength));
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				// Trims before validating, so surrounding whitespace is neither stored nor counted
				// against the 11-byte limit.
				value = value.Trim();

				// An invalid name, such as an empty one or one over 11 UTF-8 bytes, is ignored
				// without an exception and `LastChangeTime` does not change.
				if (ValidateFusionCoreName(value))
				{
					byte[] utf8BytesForAdvName = System.Text.Encoding.UTF8.GetBytes(value);

					bool namesAreDifferent = false;

					// Compares byte by byte; validation keeps the new length at 11 or less, so
					// every index here and the terminator index below fit in the 12-byte buffer.
					for (int i = 0; i < utf8BytesForAdvName.Length; i++)
					{
						if (this.advertisingName[i] != utf8BytesForAdvName[i])
						{
							namesAreDifferent = true;
							break;
						}
					}

					// Catches the case where the new name is a prefix of the stored one, e.g.
					// "Core" against "CoreX": all four bytes match but index 4 holds 'X' rather
					// than zero.
					if (!namesAreDifferent && this.advertisingName[utf8BytesForAdvName.Length] != 0x00)
					{
						namesAreDifferent = true;
					}

					if (namesAreDifferent)
					{
						for (int i = 0; i < utf8BytesForAdvName.Length; i++)
						{
							this.advertisingName[i] = utf8BytesForAdvName[i];
						}

						// Only the terminator is written after the new bytes; the getter stops at
						// this zero byte.
						this.advertisingName[utf8BytesForAdvName.Length] = 0x00;

						this.LastChangeTime = DateTimeExt.UnixTimeMS();
					}
				}
			}
		}

        public byte DebugUARTFlags
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.debugUARTFlags);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.debugUARTFlags != value)
				{
					this.debugUARTFlags = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}

        public byte AccelerometerSleepWakeupSensitivity
		{
			get 
			{
				if (!IsReadable) { throw new InvalidOperationException ("Cannot read config when unloaded"); }

				return (this.accelerometerSleepWakeupSensitivity);
			}
			set
			{
				if (!IsEditable) { throw new InvalidOperationException ("Cannot write config when unloaded"); }

				if (this.accelerometerSleepWakeupSensitivity != value)
				{
					this.accelerometerSleepWakeupSensitivity = value;
					this.LastChangeTime = DateTimeExt.UnixTimeMS();
				}
			}
		}


		

		/// <summary>
		/// Fields are overwritten as they are read, so a false return or an `EndOfStreamException`
		/// can leave them partly replaced; `ReadFusionCoreConfig` then sets UNLOADED, which makes
		/// them unreadable.
		/// </summary>
		public bool Unpack(byte[] data)
		{
			MemoryStream ms = new MemoryStream(data);
			BinaryReader br = new BinaryReader(ms);

			byte configVersion = br.ReadByte();

			if (configVersion > TANTOS_TC_CONFIG_VERSION_NUMBER) 
			{		
				logger.Log("Loaded config is version number: " + configVersion + " (supports up to " + TANTOS_TC_CONFIG_VERSION_NUMBER + ")");

				// We can't handle newer versions of config being supplied to us.
				return (false);
			}

			// The second byte is the total record length including both header bytes, which is
			// checked against the stream position after all fields are read.
			byte configStructLength = br.ReadByte();

			// The read order must match `Pack` exactly; `BinaryReader` reads these as
			// little-endian UInt16 values.
			this.connectedNoHostMessageFigurePowerOffTimeoutSecs = br.ReadUInt16();
			this.idleToSleepTimeoutSecs = br.ReadUInt16();
			this.figurePowerTimeoutInIdleStateSecs = br.ReadUInt16();
			this.accelerometerWakeupSensitivity = br.ReadUInt16();
			this.standaloneNoMotionIdleTimeoutSecs = br.ReadUInt16();

			// scan / adv intervals and windows
			for (int i = 0; i < this.scanOrAdvSchedule.Length; i++)
			{
				this.scanOrAdvSchedule[i] = br.ReadUInt16();
			}

			for (int i = 0; i < this.scanInterval.Length; i++) 
			{
				this.scanInterval[i] = br.ReadUInt16();
			}

			for (int i = 0; i < this.scanWindow.Length; i++)
			{
				this.scanWindow[i] = br.ReadUInt16();
			}

			for (int i = 0; i < this.advertisingInterval.Length; i++) 
			{
				this.advertisingInterval[i] = br.ReadUInt16();
			}

            this.volumeControl = br.ReadByte();
            this.privacyEnabled = br.ReadByte();
			this.advertisingName = new byte[FusionCoreConfig.MAX_ADVERTISING_NAME_LENGTH + 1];
			// Reads all 12 name bytes, terminator and any trailing bytes included, so the layout
			// stays fixed-size whatever the name length.
			br.Read(this.advertisingName, 0, this.advertisingName.Length);
			this.debugUARTFlags = br.ReadByte ();
			this.accelerometerSleepWakeupSensitivity = br.ReadByte ();

			// Check we got the struct length we were expecting, based on the meta data provided at start/
			if (ms.Position != configStructLength) 
			{
				logger.LogError("Failed to decode config - got struct length of: " + configStructLength + ", but read: " + ms.Position);
				return (false);
			}

            // Zeroing all three times means a fresh load has nothing to set or store until a
            // property actually changes; a reload from LOADED therefore also discards unsent
            // edits.
            this.CurrentState = FusionCoreConfigState.LOADED;
            this.LastChangeTime = 0;
            this.LastSetTime = 0;
            this.LastStoreTime = 0;

			return (true);
		}


		public byte[] Pack()
		{
			MemoryStream ms = new MemoryStream();
			ms.Capacity = 128;
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write((byte)TANTOS_TC_CONFIG_VERSION_NUMBER);
			// Remembers where the length byte goes so it can be filled in once the body has been
			// written.
			long structLengthByteStartPosition = ms.Position;

			// Skips one byte as a placeholder; the write that follows extends the stream past it.
			ms.Position++;

			bw.Write(this.connectedNoHostMessageFigurePowerOffTimeoutSecs);
			bw.Write(this.idleToSleepTimeoutSecs);
			bw.Write(this.figurePowerTimeoutInIdleStateSecs);
			bw.Write(this.accelerometerWakeupSensitivity);
			bw.Write(this.standaloneNoMotionIdleTimeoutSecs);

			for (int i = 0; i < this.scanOrAdvSchedule.Length; i++)
			{
				bw.Write(this.scanOrAdvSchedule[i]);
			}

			for (int i = 0; i < this.scanInterval.Length; i++) 
			{
				bw.Write(this.scanInterval[i]);
			}

			for (int i = 0; i < this.scanWindow.Length; i++)
			{
				bw.Write(this.scanWindow[i]);
			}

			for (int i = 0; i < this.advertisingInterval.Length; i++) 
			{
				bw.Write(this.advertisingInterval[i]);
			}

			bw.Write(this.volumeControl);
			bw.Write(this.privacyEnabled);
			bw.Write(this.advertisingName);
			bw.Write(this.debugUARTFlags);
			bw.Write(this.accelerometerSleepWakeupSensitivity);

			// Writes the final stream position (48 for this layout) back into the reserved byte;
			// the cast to byte keeps only the low 8 bits.
			long finalPosition = ms.Position;
			ms.Position = structLengthByteStartPosition;
			bw.Write((byte)finalPosition);
			ms.Position = finalPosition;

			// `ToArray` returns only the bytes written, not the 128-byte capacity.
			return ms.ToArray();
		}

        public void SetFusionCoreConfig(Action<FusionCoreMessage.Result> onComplete=null)
        {
            if(CurrentState != FusionCoreConfigState.LOADED)
            {
                logger.LogError("Cannot set fusion core config when it has not yet been loaded, or is already saving");
                if(onComplete != null)
                {
                    onComplete(FusionCoreMessage.Result.Error);
                }
                return;
            }

            // Nothing to send when no property changed since the last successful set; the caller
            // still gets Success.
            if (LastChangeTime > LastSetTime)
            {
                // Captured before sending, so an edit made while the request is in flight gets a
                // later `LastChangeTime` and is still pending after this set succeeds.
                long setStartTime = DateTimeExt.UnixTimeMS();
                CurrentState = FusionCoreConfigState.SETTING;
                byte[] configMessageData = Pack();
                core.SendRequest(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_FUSIONCORE, FusionCoreMessageUtil.COMMAND_CONFIG_SET, configMessageData, (resultCode, data) =>
                {
                    if(resultCode == FusionCoreMessage.Result.Success)
                    {
                        // On failure `LastSetTime` stays put, so the same changes are sent again
                        // on the next call.
                        LastSetTime = setStartTime;
                    }

                    // Returned to LOADED before the callback runs, so a callback may immediately
                    // call Set or Store.
                    CurrentState = FusionCoreConfigState.LOADED;
                    if(onComplete != null)
                    {
                        onComplete(resultCode);
                    }
                }, true, 5);
            }
            else 
            {
                if (onComplete != null)
                {
                    onComplete(FusionCoreMessage.Result.Success);
                }
            }
        }

        public void StoreFusionCoreConfig(Action<FusionCoreMessage.Result> onComplete = null)
        {
            // Unlike `SetFusionCoreConfig` this path has no early return; the if/else chain keeps
            // the branches exclusive.
            if(CurrentState != FusionCoreConfigState.LOADED)
            {
                logger.LogError("You cannot store the fusion core config if it is not in the 'loaded' state");
                if(onComplete != null)
                {
                    onComplete(FusionCoreMessage.Result.Error);
                }
            }
            else if (LastSetTime > LastStoreTime)
            {
                CurrentState = FusionCoreConfigState.STORING;
                long storeStartTime = DateTimeExt.UnixTimeMS();
                // The request carries a single zero byte as its payload; the config read below
                // sends the same payload.
                byte[] storeMessageData = new byte[1] { 0x00 };
                core.SendRequest(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_FUSIONCORE, FusionCoreMessageUtil.COMMAND_CONFIG_STORE, storeMessageData, (resultCode, data) =>
                {
                    if(resultCode == FusionCoreMessage.Result.Success)
                    {
                        LastStoreTime = storeStartTime;
                    }
                    if(onComplete != null)
                    {
                        onComplete(resultCode);
                    }
                    CurrentState = FusionCoreConfigState.LOADED;
                }, true, 5);
            }
            else 
            {
                if (onComplete != null)
                {
                    onComplete(FusionCoreMessage.Result.Success);
                }
            }
        }

        public void ReadFusionCoreConfig(Action<FusionCoreMessage.Result> onComplete=null)
        {
            // Reading is refused while a load, set or store is in flight, so only one of these
            // requests runs at a time.
            if(CurrentState != FusionCoreConfigState.UNLOADED && CurrentState != FusionCoreConfigState.LOADED)
            {
                logger.LogError("Cannot load FusionCore config in state: " + CurrentState);
                if(onComplete != null)
                {
                    onComplete(FusionCoreMessage.Result.Error);                    
                }
                return;
            }

            CurrentState = FusionCoreConfigState.LOADING;
            byte[] messageData = new byte[1] { 0x00 };
            core.SendRequest(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_FUSIONCORE, FusionCoreMessageUtil.COMMAND_CONFIG_GET, messageData, (resultCode, data) => 
            {
                if (resultCode == FusionCoreMessage.Result.Success)
                {
                    bool unpacked;
                    // A reply shorter than the layout makes `BinaryReader` throw
                    // `EndOfStreamException`; it is treated like any other failed unpack.
                    try
                    {
                        unpacked = Unpack(data);
                    }
                    catch (EndOfStreamException)
                    {
                        unpacked = false;
                    }
                    if (!unpacked)
                    {
                        logger.LogError("Failed to unpack FusionCore config");
                        if (onComplete != null)
                        {
                            onComplete(FusionCoreMessage.Result.Error);
                        }
                        // Set to UNLOADED after `onComplete` has run with Error, and the lambda
                        // returns early so the Success callback below is skipped.
                        CurrentState = FusionCoreConfigState.UNLOADED;
                        return;
                    }
                }
                else 
                {
                    // Only an explicit Error result is logged; any other non-success result
                    // returns to UNLOADED silently and is passed to `onComplete` unchanged.
                    if (resultCode == FusionCoreMessage.Result.Error)
                    {
                        logger.LogError("Got error response from FusionCore message when loading config");
                    }

                    CurrentState = FusionCoreConfigState.UNLOADED;
                }

                if (onComplete != null)
                {
                    onComplete(resultCode);
                }
            }, true, 10);
        }

		/// <summary>
		/// Returns true when the trimmed name has at least one character and the name encodes to 11
		/// or fewer UTF-8 bytes; a null name throws from `Trim`.
		/// </summary>
		public static bool ValidateFusionCoreName(string newName)
		{
			string lenCheckString = newName.Trim();

			if (lenCheckString.Length < 1 )
			{
				return(false);
			}

			// Counts bytes of the untrimmed string, so for a direct caller surrounding spaces
			// count toward the limit; the `AdvertisingName` setter trims first, so there they do
			// not.
			int utf8EncodedLength = System.Text.Encoding.UTF8.GetByteCount(newName);

			// Counts encoded bytes, not characters: 11 ASCII letters pass, while six two-byte
			// characters make 12 bytes and fail.
			if (utf8EncodedLength > MAX_ADVERTISING_NAME_LENGTH)
			{
				return(false);
			}

			return(true);
		}
    }
}
