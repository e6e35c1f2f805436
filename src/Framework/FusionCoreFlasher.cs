/*
 * Writes firmware images into a device's SPI flash over a message link, then tells each CPU to
 * reflash from them. The public Flash methods chain the per-CPU writers through WriteFlashData,
 * which rejects overlapping runs via IsFlashing and turns exceptions into a failed FlashProgress.
 * Below it, FlashUncaught runs the protocol: an optional bulk erase, CRC checks of large blocks
 * and 4 KB sectors, erase and chunked write of sectors that differ, then a whole-region CRC check.
 * All traffic goes through SendFlashMessage to the two delegates, which must be set before
 * flashing starts. Callers step the returned enumerators as Unity coroutines and poll the shared
 * FlashProgress.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

namespace Framework
{
	public class FusionCoreFlasher
	{
		/// <summary>
		/// Lets FlashUncaught hand the sector-rounded end address back to a caller, because an
		/// iterator method cannot take out or ref parameters.
		/// </summary>
		public class SimpleWrapper<T>
		{
			public T value;
		}

        /// <summary>
        /// Status shared between the coroutines and whoever polls them. flashSuccess is set true
        /// only after a verified write and false on any failure. isDone is set only by the public
        /// Flash methods, on success or failure.
        /// </summary>
        public class FlashProgress 
        {
            public bool isDone;
            public byte cpu;
            public int progressPercent;
            public bool flashSuccess;
        }

		readonly FusionCore fusionCore;

        /// <summary>
        /// Fire-and-forget sender, used for non-final write chunks and the reflash commands. It is
        /// invoked without a null check.
        /// </summary>
        System.Action<byte, byte, byte[]> fusionCoreNotificationDelegate;
        /// <summary>
        /// Returns a FusionCoreMessage that the coroutines poll until IsDone; the float is the
        /// timeout in seconds.
        /// </summary>
        System.Func<byte, byte, byte[], float, FusionCoreMessage> fusionCoreRequestDelegate;

		const int FLASH_SECTOR_SIZE = 4096;
		const int WIPE_SECTOR_SIZE = 32768; // 32KB

		const int FLASH_MESSAGE_HEADER_SIZE = 8;

        private const int FLASH_FIRMWARE_SIZE_SDLOADER = 32768;
        private const int FLASH_FIRMWARE_SIZE_NUVOTON  = 131072;
        private const int FLASH_FIRMWARE_SIZE_QUINTIC  = 65536;
        private const int FLASH_FIRMWARE_OFFSET_SDLOADER_SAFE = 0;
        private const int FLASH_FIRMWARE_OFFSET_NUVOTON_SAFE  = 32768; // FLASH_FIRMWARE_SIZE_SDLOADER
        private const int FLASH_FIRMWARE_OFFSET_QUINTIC_SAFE  = 163840;
        private const int FLASH_FIRMWARE_OFFSET_NUVOTON_OTA = 229376; // FLASH_FIRMWARE_OFFSET_QUINTIC_SAFE + FLASH_FIRMWARE_SIZE_QUINTIC
        private const int FLASH_FIRMWARE_OFFSET_QUINTIC_OTA = 360448; // FLASH_FIRMWARE_OFFSET_NUVOTON_OTA + FLASH_FIRMWARE_SIZE_NUVOTON


		public const byte CPU_AUDIO = 0x00;
		public const byte CPU_RADIO = 0x01;

		/// <summary>
		/// Used below as the 0x80 flag that marks the last write chunk of a sector, not as a
		/// length.
		/// </summary>
		const int MLL_MSG_MTU = 128;

		static readonly UnityEngine.Logger logger = Logging.GetLogger(typeof(FusionCoreFlasher));

		/// <summary>
		/// A second WriteFlashData started while this is true fails at once, so flash commands from
		/// two runs never interleave.
		/// </summary>
		public bool IsFlashing { get; private set; }

		public FusionCoreFlasher(FusionCore _fusionCore)
		{
			fusionCore = _fusionCore;
		}

        public FusionCoreFlasher SetNotificationDelegate(System.Action<byte, byte, byte[]> _fusionCoreNotificationDelegate) {
            fusionCoreNotificationDelegate = _fusionCoreNotificationDelegate;
            return this;
        }

        public FusionCoreFlasher SetRequestDelegate(System.Func<byte, byte, byte[], float, FusionCoreMessage> _fusionCoreRequestDelegate) {
            fusionCoreRequestDelegate = _fusionCoreRequestDelegate;
            return this;
        }

		/// <summary>
		/// Writes the audio image first, then the radio image. If either write fails, it sets
		/// isDone and stops before any reflash command is sent. With eraseFirst, the whole target
		/// region (128 KB audio, 64 KB radio) is erased in 32 KB blocks before writing.
		/// </summary>
		public IEnumerator FlashCpus(byte[] radioFlashData, byte[] audioFlashData, FlashProgress progressTracker, bool eraseFirst = false)
		{
			var flashProgress = WriteAudioCpuData(audioFlashData, eraseFirst ? FLASH_FIRMWARE_SIZE_NUVOTON : 0, progressTracker);
			while (flashProgress.MoveNext())
				yield return flashProgress.Current;

            if (!progressTracker.flashSuccess) {
				progressTracker.isDone = true;
                yield break;
            }

            flashProgress = WriteRadioCpuData(radioFlashData, eraseFirst ? FLASH_FIRMWARE_SIZE_QUINTIC : 0, progressTracker);
			while (flashProgress.MoveNext())
				yield return flashProgress.Current;
				
            if (!progressTracker.flashSuccess) {
				progressTracker.isDone = true;
                yield break;
            }

			logger.Log("Flash reboot radio cpu");
			// The radio CPU is told to reflash first and the audio CPU three seconds later. isDone
			// is set right after the second notification, without waiting for either reboot.
			fusionCoreNotificationDelegate(FusionCoreMessageUtil.CHANNEL_STATUS,
				FusionCoreMessageUtil.COMMAND_REFLASH,
				new byte[] { CPU_RADIO, 0x01 });
			yield return new WaitForSeconds(3.0f);

			logger.Log("Flashing reboot audio cpu");
			fusionCoreNotificationDelegate(FusionCoreMessageUtil.CHANNEL_STATUS,
				FusionCoreMessageUtil.COMMAND_REFLASH,
				new byte[] { CPU_AUDIO, 0x01 });
			progressTracker.isDone = true;
        }


        /// <summary>
        /// Always passes the full 128 KB audio region as the pre-erase size, then sends only the
        /// audio reflash command.
        /// </summary>
        public IEnumerator FlashAudioCpu(byte[] audioFlashData, FlashProgress progressTracker, bool eraseFirst = false) {
			var flashProgress = WriteAudioCpuData(audioFlashData, FLASH_FIRMWARE_SIZE_NUVOTON, progressTracker);
			while (flashProgress.MoveNext())
				yield return flashProgress.Current;
				
            if (!progressTracker.flashSuccess) {
				progressTracker.isDone = true;
                yield break;
            }

			fusionCoreNotificationDelegate(FusionCoreMessageUtil.CHANNEL_STATUS,
				FusionCoreMessageUtil.COMMAND_REFLASH,
				new byte[] { CPU_AUDIO, 0x01 });
			progressTracker.isDone = true;
        }

        public IEnumerator FlashRadioCpu(byte[] radioFlashData, FlashProgress progressTracker, bool eraseFirst = false) {
            var flashProgress = WriteRadioCpuData(radioFlashData, FLASH_FIRMWARE_SIZE_QUINTIC, progressTracker);
			while (flashProgress.MoveNext())
				yield return flashProgress.Current;
				
            if (!progressTracker.flashSuccess) {
				progressTracker.isDone = true;
                yield break;
            }

			fusionCoreNotificationDelegate(FusionCoreMessageUtil.CHANNEL_STATUS,
				FusionCoreMessageUtil.COMMAND_REFLASH,
				new byte[] { CPU_RADIO, 0x01 });
			progressTracker.isDone = true;
        }


        /// <summary>
        /// Records the CPU in the tracker, then passes each step of WriteFlashData through so the
        /// caller's coroutine keeps driving it.
        /// </summary>
        private IEnumerator WriteRadioCpuData(byte[] flashData, int wipeFirstSize, FlashProgress progressTracker) {
            logger.Log("Writing radio cpu firmware");
            progressTracker.cpu = CPU_RADIO;
            IEnumerator flashProgress = WriteFlashData(FLASH_FIRMWARE_OFFSET_QUINTIC_OTA, flashData, wipeFirstSize, progressTracker);
            while (flashProgress.MoveNext())
				yield return flashProgress.Current;
            logger.Log("Radio cpu firmware written. Ok? " + progressTracker.flashSuccess);
        }

        private IEnumerator WriteAudioCpuData(byte[] flashData, int wipeFirstSize, FlashProgress progressTracker) {
            logger.Log("Writing audio cpu firmware");
            progressTracker.cpu = CPU_AUDIO;
            IEnumerator flashProgress = WriteFlashData(FLASH_FIRMWARE_OFFSET_NUVOTON_OTA, flashData, wipeFirstSize, progressTracker);
            while (flashProgress.MoveNext())
				yield return flashProgress.Current;
			logger.Log("Audio cpu firmware updated. Ok? " + progressTracker.flashSuccess);
        }

		private IEnumerator WriteAudioData(byte[] flashData, int wipeFirstSize, FlashProgress flashOk)
		{
			IEnumerator flashProgress = WriteFlashData(-1, flashData, wipeFirstSize, flashOk);
			while (flashProgress.MoveNext())
				yield return flashProgress.Current;
		}

		/// <summary>
		/// Steps FlashUncaught by hand so that an IOException from a failed request, or any other
		/// exception, is logged, clears IsFlashing and sets flashSuccess false instead of escaping
		/// into the coroutine.
		/// </summary>
		private IEnumerator WriteFlashData(int writeAddr, byte[] writeData, int eraseSize, FlashProgress progressTracker, SimpleWrapper<int> nextOffset = null)
		{
			if (IsFlashing)
			{
				logger.LogError("Flash failure: " + fusionCore.FusionCoreId + " already flashing");
				progressTracker.flashSuccess = false;
				yield break;
			}

			IsFlashing = true;

			IEnumerator flashProgress;
			try
			{
                flashProgress = FlashUncaught(writeAddr, writeData, eraseSize, progressTracker, nextOffset);
            }
            catch (Exception ex)
			{
                if (ex is IOException) 
                    logger.LogWarning("IOException flashing: " + ex);
                else  
                    logger.LogException(ex);
				IsFlashing = false;
				progressTracker.flashSuccess = false;
				yield break;
			}
			// C# forbids yield return inside a try block that has a catch clause, so only each
			// MoveNext call is wrapped.
			while (true)
            {
				bool carryOn;
				try
				{
					carryOn = flashProgress.MoveNext();
				}
				catch (Exception ex)
				{
                    if (ex is IOException) 
                        logger.LogWarning("IOException flashing: " + ex);
                    else  
					    logger.LogException(ex);
					IsFlashing = false;
					progressTracker.flashSuccess = false;
					yield break;
				}
				if (carryOn)
					yield return flashProgress.Current;
				else
					break;
			}
			IsFlashing = false;
		}

		/// <summary>
		/// Each request is awaited by yielding null once per frame until IsDone. An Errored reply
		/// throws IOException. CRC and erase requests that time out are resent unchanged, without
		/// limit.
		/// </summary>
		private IEnumerator FlashUncaught(int writeAddr, byte[] writeData, int wipeFirstSize, FlashProgress progress, SimpleWrapper<int> nextAddressPaddedWrapper = null)
		{

			if (wipeFirstSize != 0)
			{
				logger.Log(string.Format("Erasing data. Offset 0x{0:X} EraseSize: {1}", writeAddr, wipeFirstSize));

				// The erase count rounds down: 131072 gives four 32 KB erases, and a size under
				// 32768 erases nothing.
				for (int i = 0; i < wipeFirstSize / WIPE_SECTOR_SIZE; i++)
				{
					FusionCoreMessage request;
					do
					{

						request = SendFlashMessage(
							channelId: FusionCoreMessageUtil.CHANNEL_STORAGE,
							commandId: FusionCoreMessageUtil.COMMAND_FLASH_ERASE,
							start: writeAddr + i * WIPE_SECTOR_SIZE,
							length: WIPE_SECTOR_SIZE,
							timeout: 2.0f
						);
						while (!request.IsDone) yield return null;
						if (request.Errored) throw new IOException();
					} while (request.TimedOut);
				}
			}

			int sectorMask = FLASH_SECTOR_SIZE * -1; // -FLASH_SECTOR_SIZE
			// -4096 has the low twelve bits clear, so the AND rounds down to a sector boundary.
			// For example, 229376 + 5000 = 234376, plus 4095 gives 238471, which masks to 237568.
			int nextAddressPadded = ((writeAddr + writeData.Length) + (FLASH_SECTOR_SIZE - 1)) & sectorMask;

			const int padBytes = 3;
			const int byteMask = -4;
			// FlashCRC rejects lengths that are not a multiple of 4, so 5001 becomes 5004 while
			// 5000 stays 5000. SendFlashMessage sends the extra bytes as 0xFF.
			int writeDataLengthPadded = (writeData.Length + padBytes) & byteMask;
            ushort wholeBlockCrc = FlashCRC(writeData, 0, writeDataLengthPadded);

			logger.Log(string.Format("Program SPI flash @ 0x{0:X} +{1} ({2}KB)", writeAddr, writeData.Length, writeData.Length / 1024));

			// CRC of a freshly erased sector. A sector reporting this value can be written without
			// erasing it first.
			var erasedSectorCRC = FlashCRC(null, 0, FLASH_SECTOR_SIZE);

			// Images over 1 MB are pre-checked in 128 KB blocks; smaller ones in 32 KB blocks.
			var largeBlockCRCSize = (writeDataLengthPadded > 1048576) ? FLASH_FIRMWARE_SIZE_NUVOTON : WIPE_SECTOR_SIZE;

			bool verifiedDone = false;
			// Repeats whole write passes until the final CRC matches. Later passes are quick
			// because blocks and sectors that already match are skipped.
			while (!verifiedDone)
			{
				var writeTimer = Stopwatch.StartNew();

				// Write to flash
				int offset = 0;
				int crcErrors = 0;
				int lastBigChunk = -1;
				int actuallyWrittenData = 0;
				while (offset < writeDataLengthPadded)
				{
					int addr = writeAddr + offset;
					progress.progressPercent = offset * 100 / writeDataLengthPadded;
					logger.Log(progress.progressPercent + "%");

					// Check whether the data in the big chunk is already in flash
					var bigChunk = offset / largeBlockCRCSize;
					// On the first sector of each large block, the device is asked for the whole
					// block's CRC. lastBigChunk stops the remaining sectors of a mismatching block
					// from asking again.
					if (bigChunk != lastBigChunk)
					{
						lastBigChunk = bigChunk;

						var dataLen = Math.Min(writeDataLengthPadded - offset, largeBlockCRCSize);
                        ushort localCrc = FlashCRC(writeData, offset, dataLen);

                        int crc;
						while (true) {
							var request = SendFlashMessage(
								channelId: FusionCoreMessageUtil.CHANNEL_STORAGE,
								commandId: FusionCoreMessageUtil.COMMAND_FLASH_CRCBLOCK,
								start: addr,
								length: dataLen,
								timeout: 2.0f
							);
							while (!request.IsDone) yield return null;
							if (request.Errored) throw new IOException();
							if (request.TimedOut) logger.Log("LARGECHUNKCRC timed out");
							if (!request.TimedOut)
							{
								int dummy;
								DecodeFlashReply(request, out dummy, out crc);
								break;
							}
						}

						// dataLen equals largeBlockCRCSize except at the image end, so after this
						// skip the next offset starts a new large block.
						if (crc == localCrc)
						{
							offset += dataLen;
							logger.Log("Check OK");
							continue;
						}
					}

					{
						const int packetLength = FLASH_SECTOR_SIZE;
						var dataLen = Math.Min(writeDataLengthPadded - offset, packetLength);
                        ushort localCrc = FlashCRC(writeData, offset, dataLen);

						int writePass = 0;
						int timeout = 2;
						// Reads the sector's CRC, stops if it matches, and otherwise erases if
						// needed, writes and checks again. writePass counts the attempts.
						while (true)
						{
							progress.progressPercent = offset * 100 / writeDataLengthPadded;
							string percentString = progress.progressPercent + "%";

							int crc;
							while (true)
							{
								var request = SendFlashMessage(
									channelId: FusionCoreMessageUtil.CHANNEL_STORAGE,
									commandId: FusionCoreMessageUtil.COMMAND_FLASH_CRCBLOCK,
									start: addr,
									length: dataLen,
									timeout: 2.0f
								);
								while (!request.IsDone) yield return null;
								if (request.Errored) throw new IOException();
								if (request.TimedOut) logger.Log("CHUNKCRC timed out");
								if (!request.TimedOut)
								{
									int dummy;
									DecodeFlashReply(request, out dummy, out crc);
									break;
								}
							}

							actuallyWrittenData += dataLen;

							logger.Log(string.Format("Block {0} lcrc:{1} rcrc:{2}", dataLen, localCrc, crc));
							if (localCrc == crc)
								break;

							if (writePass > 0)
						        logger.Log(string.Format("Retrying sector {0:X}", addr));

							// On the first two passes, the erase is skipped when the sector reads
							// as erased. From the third pass on, the sector is always erased.
							if (crc != erasedSectorCRC || writePass > 1)
							{
                        logger.Log(String.Format("{0}\tErase\t{1:X},+{2}", percentString, addr, packetLength));
								int eraseSize = FLASH_SECTOR_SIZE;
								// At a 32 KB-aligned address with at least 32 KB left, one erase
								// also clears the next seven sectors. Those then read as erased
								// and are written without an erase of their own.
								if (((addr & 32767) == 0) && ((writeDataLengthPadded - offset) >= WIPE_SECTOR_SIZE)) eraseSize = WIPE_SECTOR_SIZE;
								while (true)
								{
									var request = SendFlashMessage(
										channelId: FusionCoreMessageUtil.CHANNEL_STORAGE,
										commandId: FusionCoreMessageUtil.COMMAND_FLASH_ERASE,
										start: addr,
										length: eraseSize,
										timeout: 2.0f
									);
									while (!request.IsDone) yield return null;
									if (request.Errored) throw new IOException();
									if (request.TimedOut) logger.Log("ERASE timed out");
									if (!request.TimedOut) break;
								}
							}

        logger.Log(String.Format("{0}\tWrite Sector\t Address:{1:X},SectorSize:+{2}", percentString, addr, packetLength));
							// Write to flash
							int sectorOffset = 0;
							int writeCount = 0;
							// The sector is sent in 64-byte chunks, each with its own CRC; a
							// 4096-byte sector makes chunks 0 to 63.
							while (sectorOffset < dataLen)
							{
								int chunkLen = Math.Min(dataLen - sectorOffset, 64);
								int chunkOffset = offset + sectorOffset;
                                ushort chunkCRC = FlashCRC(writeData, chunkOffset, chunkLen);
								int waddr = addr + sectorOffset;

								// The top byte of start holds the chunk number, plus 0x80 on the
								// last chunk (63 | 128 = 191 for the last of 64). waddr must
								// therefore stay below 16 MB. length holds chunkLen in its low
								// half and the chunk CRC in its high half.
								int flags = writeCount;
								bool isLastWrite = sectorOffset + chunkLen == dataLen;
								if (isLastWrite)
								{
									flags |= MLL_MSG_MTU;

									// Only the last chunk waits for a reply. Whether the sector
									// was written correctly is decided by the CRC re-read at the
									// top of the loop, not by this reply.
									FusionCoreMessage request = SendFlashMessage(
										channelId: FusionCoreMessageUtil.CHANNEL_STORAGE,
										commandId: FusionCoreMessageUtil.COMMAND_FLASH_WRITE,
										start: waddr | flags << 24,
										length: chunkLen | chunkCRC << 16,
										data: writeData,
										dataOffset: chunkOffset,
										dataLength: chunkLen,
										timeout: timeout
									);
									while (!request.IsDone) yield return null;
									if (request.Errored) throw new IOException();
									UInt64 acks;
									if (request.TimedOut)
									{
										if (request.TimedOut)
											logger.Log("WRITE timed out");
										// Each write timeout adds a second to the next wait, up to
										// 10 seconds; any reply resets it to 2.
										timeout = Mathf.Clamp(++timeout, 2, 10);
										acks = 0;
									}
									else
									{
										timeout = 2;
										int ack1, ack2;
										DecodeFlashReply(request, out ack1, out ack2);
										acks = (UInt32)ack1 | ((UInt64)(UInt32)ack2 << 32);
									}

									// One bit per chunk sent: after four chunks writeCount is 3
									// and the mask is (1 << 4) - 1 = 15.
									UInt64 expectedAcks = ((UInt64)1 << (writeCount + 1)) - 1;
									logger.Log(string.Format("ACKS: {0} : {1} {2}", acks, expectedAcks, writeCount));
								}
								else
								{
									SendFlashMessage(
										channelId: FusionCoreMessageUtil.CHANNEL_STORAGE,
										commandId: FusionCoreMessageUtil.COMMAND_FLASH_WRITE,
										start: waddr | flags << 24,
										length: chunkLen | chunkCRC << 16,
										data: writeData,
										dataOffset: chunkOffset,
										dataLength: chunkLen,
										waitForReply: false
									);
								}

								sectorOffset += chunkLen;
								writeCount++;
							}
							writePass++;
						}
					}

					offset += FLASH_SECTOR_SIZE;
				}

				var writeTime = writeTimer.Elapsed;
				logger.Log(string.Format("\nWrote in {0} ({1}KB/sec) Errors:{2}", writeTime, actuallyWrittenData / 1024.0 / writeTime.TotalSeconds, crcErrors));

				// Verify flash write
				for (int i = 0; i < 3; i++)
				{
					logger.Log("Checking...");

					// Up to three whole-region checks, each with a 30 s timeout. A timed-out check
					// decodes as CRC 0, which counts as a mismatch unless the image CRC is 0.
					// Three mismatches send the outer loop round for another pass.
					FusionCoreMessage request = SendFlashMessage(
						channelId: FusionCoreMessageUtil.CHANNEL_STORAGE,
						commandId: FusionCoreMessageUtil.COMMAND_FLASH_CRCBLOCK,
						start: writeAddr,
						length: writeDataLengthPadded, // in bytes
						timeout: 30.0f
					);
					while (!request.IsDone) yield return null;
					if (request.Errored) throw new IOException();

					int dummy;
					int crc;
					DecodeFlashReply(request, out dummy, out crc);
					if (crc != wholeBlockCrc)
					{
						logger.Log(string.Format("**ERROR CRC FAILED Local:{0:X} remote:{1:X}", wholeBlockCrc, crc));
						continue;
					}
					else
					{
						logger.Log("OK - Flash write verified");
						verifiedDone = true;
						break;
					}
				}
			}
			progress.flashSuccess = true;
			if (nextAddressPaddedWrapper != null) nextAddressPaddedWrapper.value = nextAddressPadded;
		}

		/// <summary>
		/// Only the bytes inside the array are fed to CRC16ccitt. The count of requested bytes past
		/// its end, offset + length - data.Length, goes to CRC16ff; these are the same tail bytes
		/// SendFlashMessage fills with 0xFF. For example, 5001 bytes at offset 4096 with length 908
		/// gives 905 real bytes and 3 past the end. With null data, all length bytes go to CRC16ff.
		/// </summary>
		private static ushort FlashCRC(byte[] data, int offset, int length)
		{
			if ((length & 0x3) != 0) throw new Exception("CRC data must be multiple of 4 bytes long");
			if (data != null)
			{
				var crc16 = CRC16.CRC16ccitt(data, offset, Math.Min(data.Length - offset, length), 0xFFFF);
				crc16 = CRC16.CRC16ff(offset + length - data.Length, crc16);
				return crc16;
			}
			else
			{
				var crc16 = CRC16.CRC16ff(length, 0xFFFF);
				return crc16;
			}
		}

		/// <summary>
		/// The message is an 8-byte header (start, then length, both little-endian) followed by
		/// dataLength payload bytes taken from data at dataOffset. The notification form returns
		/// null.
		/// </summary>
		FusionCoreMessage SendFlashMessage(
			byte channelId, byte commandId,
			int start, int length,
			byte[] data = null, int dataOffset = 0, int dataLength = 0,
			bool waitForReply = true,
			float timeout = 2.0f)
		{
			var message = new byte[FLASH_MESSAGE_HEADER_SIZE + dataLength];
			message[0] = (byte)(start >> 0);
			message[1] = (byte)(start >> 8);
			message[2] = (byte)(start >> 16);
			message[3] = (byte)(start >> 24);
			message[4] = (byte)(length >> 0);
			message[5] = (byte)(length >> 8);
			message[6] = (byte)(length >> 16);
			message[7] = (byte)(length >> 24);
			if (dataLength > 0)
			{
				// Any part of the slice beyond the end of data is sent as 0xFF, so the tail of an
				// image padded to 4 bytes needs no padded copy.
				if (dataOffset + dataLength > data.Length) // pad missing data
				{
					int available = Math.Max(0, data.Length - dataOffset);
					if (available > 0) Array.Copy(data, dataOffset, message, FLASH_MESSAGE_HEADER_SIZE, available);
					for (int i = FLASH_MESSAGE_HEADER_SIZE + available; i < message.Length; i++) message[i] = 0xFF;
				}
				else
				{
					Array.Copy(data, dataOffset, message, FLASH_MESSAGE_HEADER_SIZE, dataLength);
				}
			}

			if (waitForReply)
			{
				return fusionCoreRequestDelegate(channelId, commandId, message, timeout);
			}
			else
			{
				fusionCoreNotificationDelegate(channelId, commandId, message);
				return null;
			}
		}

		/// <summary>
		/// Callers must wait for IsDone and check Errored first. A timed-out request yields 0 and 0
		/// instead of reading ReplyData.
		/// </summary>
		private static void DecodeFlashReply(FusionCoreMessage request, out int field1, out int field2)
		{
			if (!request.IsDone) throw new InvalidOperationException();
			if (request.TimedOut)
			{
				field1 = field2 = 0;
				return;
			}
			field1 = FusionCoreMessageUtil.ReadInt(request.ReplyData, 0);
			field2 = FusionCoreMessageUtil.ReadInt(request.ReplyData, 4);
		}
	}
}
