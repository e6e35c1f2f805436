/*
 * Wraps one discovered Fusion Core device and drives its connection, handshake and message
 * traffic. Service must run regularly: it clears the one-cycle button flags and services the
 * transport. It maps the transport state onto ConnectionState and, while connected, pings every
 * five seconds, advances fusable verification and runs the sequencer. Incoming packets arrive at
 * HandleDataMessage, which completes the handshake, feeds subscribers, matches replies to requests
 * made with SendRequest, and parses sensor status into battery, button and slot state. Fusables
 * are kept per slot with slot 0 always the core itself, and most outgoing traffic is suppressed
 * while the flasher is flashing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Framework
{
	public class FusionCore
	{
		/// <summary>
		/// Handler for one channel and command pair; isReply is true when the command byte has any
		/// bit above REPLY_MASK, and source is the low two bits of the routing byte.
		/// </summary>
		public delegate void OnSpecificMessage(bool isReply, int source, byte[] message);

		/// <summary>
		/// Handler for every command on a channel; it receives the raw command byte with the reply
		/// bits still set.
		/// </summary>
		public delegate void OnChannelMessage(bool isReply, int source, int command, byte[] message);

		/// <summary>
		/// Lifecycle seen by users of this class, derived in Service from the transport's own
		/// state; Undiscovered is only set by Lost.
		/// </summary>
		public enum FusionCoreConnectionState
		{
			Discovered,
			Connecting,
			WaitingForNotificationsEnabled,
			Connected,
			Disconnecting,
			Undiscovered
		}

		/// <summary>
		/// Result passed to callbacks given to Connect.
		/// </summary>
		public enum FusionCoreConnectResult
		{
			SUCCESS,
			FAILED_FUSION_CORE_TOO_NEW,
			FAILED_DISCONNECTED
		}

		/// <summary>
		/// Progress of GetClaimCode, exposed through CurrentClaimStage.
		/// </summary>
		public enum ClaimStage
		{
			NOT_CLAIMING,
			CLAIMING,
			CLAIM_SUCEEDED,
			CLAIM_FAILED
		}

		/// <summary>
		/// A handshake packet whose first byte is above this fails pending connects with
		/// FAILED_FUSION_CORE_TOO_NEW.
		/// </summary>
		public const int MAX_PROTOCOL_VERSION_SUPPORTED = 1;

		public const int FUSION_CORE_SLOT_ID = 0;

		/// <summary>
		/// Matches the length of the three button arrays; index 0 uses SENSOR_BUTTON1_MASK and
		/// index 1 uses SENSOR_BUTTON2_MASK.
		/// </summary>
		public const int NUM_BUTTONS = 2;

		/// <summary>
		/// Bit tested both in the status message's button byte and in the advertised flags when not
		/// connected.
		/// </summary>
		public static readonly byte SENSOR_BUTTON1_MASK = 1;

		public static readonly byte SENSOR_BUTTON2_MASK = 2;

		/// <summary>
		/// Written at offset 8 of every game-data write header.
		/// </summary>
		private const byte ACCESSORY_EEPROM_VERSION_1 = 66;

		public const byte ACCESSORY_STATE_LATEST = 66;

		/// <summary>
		/// Revisions accepted from the info EEPROM; any other revision marks the fusable
		/// VerifiedFailed rather than retrying.
		/// </summary>
		private readonly byte[] VALID_ACCESSORY_REVISIONS = new byte[1]
		{
			66
		};

		/// <summary>
		/// The low six bits of a command byte are the command itself and the two upper bits flag a
		/// reply. For example, 0x85 is an error reply to command 5, and 0x45 an OK reply to it.
		/// </summary>
		private const byte REPLY_MASK = 63;

		public const byte REPLY_OK_BIT = 64;

		public const byte REPLY_ERROR_BIT = 128;

		/// <summary>
		/// SetEEPROMGameData accepts exactly this many bytes; any other length is logged and
		/// dropped without calling onSet.
		/// </summary>
		public const int EEPROM_SIZE = 24;

		/// <summary>
		/// Null until the first Connect gets one from the discovered device; Lost sets it back to
		/// null, and SendNotification and SendRequest expect it to be set.
		/// </summary>
		private FusionCoreConnection fusionCoreConnection;

		/// <summary>
		/// Requests awaiting replies, per channel; lists are created on demand by GetReplyChannel
		/// and pruned of finished entries after each reply on that channel.
		/// </summary>
		private readonly Dictionary<int, List<FusionCoreMessage>> replyChannels = new Dictionary<int, List<FusionCoreMessage>>();

		/// <summary>
		/// Fusables keyed by slot number; slot 0 always holds fusionCoreFusable, slot 1 may be
		/// filled from the advertisement, and slots 1 to 4 follow the status slot mask.
		/// </summary>
		private readonly Dictionary<int, Fusable> fusableComponents = new Dictionary<int, Fusable>();

		private bool[] buttonState = new bool[2];

		/// <summary>
		/// One-cycle edge flags, set by UpdateButtonState and cleared at the start of each Service
		/// call once a connection exists.
		/// </summary>
		private bool[] buttonDownState = new bool[2];

		private bool[] buttonUpState = new bool[2];

		/// <summary>
		/// Channel, then command, to a multicast handler; see SubscribeToMessage.
		/// </summary>
		private readonly Dictionary<int, Dictionary<int, OnSpecificMessage>> messageSubscriptions = new Dictionary<int, Dictionary<int, OnSpecificMessage>>();

		private readonly Dictionary<int, OnChannelMessage> perChannelSubscriptions = new Dictionary<int, OnChannelMessage>();

		/// <summary>
		/// Zero at start, so the first connected Service call sends a ping at once.
		/// </summary>
		private float lastPingSentTime;

		/// <summary>
		/// Stays zero until the first status message; HasReceivedSensorStatusData reads it that
		/// way.
		/// </summary>
		private float lastSensorStatusTime;

		private ushort soundCPUUptime;

		private readonly FusionCoreFlasher flasher;

		private static readonly Logger logger = Logging.GetLogger(typeof(FusionCore));

		private readonly Fusable fusionCoreFusable;

		private FusionCoreConfig fusionCoreConfig;

		/// <summary>
		/// Allows only one info EEPROM request in flight across all slots; cleared when the reply
		/// arrives and on disconnection.
		/// </summary>
		private bool eepromRequestInProgress;

		public FusionCoreDiscoveredDevice FusionCoreDiscoveredDevice
		{
			get;
			private set;
		}

		public bool HasReceivedNotificationsEnabledPacket
		{
			get;
			private set;
		}

		public int ProtocolVersion
		{
			get;
			private set;
		}

		public int PcbRevision
		{
			get;
			private set;
		}

		public int BuildVersion
		{
			get;
			private set;
		}

		public uint BuildDate
		{
			get;
			private set;
		}

		public int SerialNumber
		{
			get;
			private set;
		}

		public bool HasReceivedSensorStatusData
		{
			get
			{
				return lastSensorStatusTime != 0f;
			}
		}

		public uint RadioRealTimeClock
		{
			get;
			private set;
		}

		public ushort SoundCPUUptime
		{
			get
			{
				return soundCPUUptime;
			}
			private set
			{
				// Any drop in the reported uptime counts as a reboot; for example, 1200 followed
				// by 3 raises OnSoundCPUReboot, while the first report cannot, since it starts
				// from 0.
				if (value < soundCPUUptime && OnSoundCPUReboot != null)
				{
					OnSoundCPUReboot();
				}
				soundCPUUptime = value;
			}
		}

		public event Action OnSoundCPUReboot;

		public ushort RadioConnectionIntervalMilliseconds
		{
			get;
			private set;
		}

		public ushort BatteryMilliVolts
		{
			get;
			private set;
		}

		public int BatteryPercentage
		{
			get;
			private set;
		}

		public ChargeState CurrentChargeState
		{
			get;
			private set;
		}

		public FusionCoreConfig FusionCoreConfig
		{
			get
			{
				return fusionCoreConfig;
			}
		}

		public IEnumerable<KeyValuePair<FusableSlot, FusableId>> DiscoveredFusables
		{
			get
			{
				// The core comes first, then whatever the discovered device advertises, which
				// works whether or not a connection exists.
				yield return new KeyValuePair<FusableSlot, FusableId>((FusableSlot)fusionCoreFusable.Slot, fusionCoreFusable.Id);
				foreach (KeyValuePair<FusableSlot, FusableId> fusable in FusionCoreDiscoveredDevice.ListFusables)
				{
					yield return fusable;
				}
			}
		}

		/// <summary>
		/// Includes slot 0 and fusables that are not yet verified.
		/// </summary>
		public IEnumerable<Fusable> AttachedFusables
		{
			get
			{
				foreach (Fusable fusable in fusableComponents.Values)
				{
					yield return fusable;
				}
			}
		}

		public IEnumerable<Fusable> AttachedAndVerifiedFusables
		{
			get
			{
				foreach (Fusable fusable in fusableComponents.Values)
				{
					if (fusable.IsVerified)
					{
						yield return fusable;
					}
				}
			}
		}

		public FusionCoreConnectionState ConnectionState
		{
			get;
			private set;
		}

		public bool IsConnected
		{
			get
			{
				return ConnectionState == FusionCoreConnectionState.Connected;
			}
		}

		public bool HasAccelerometer
		{
			get;
			private set;
		}

		public bool IsAccelerometerEnabled
		{
			get;
			private set;
		}

		public bool HasReceivedAccelerometerData
		{
			get
			{
				return lastAccSampleTime != 0f;
			}
		}

		public Vector3 RawAccelerometerValue
		{
			get
			{
				// Returns zero when not connected, even though the last sample is still held in
				// accX, accY and accZ.
				if (ConnectionState != FusionCoreConnectionState.Connected)
				{
					return Vector3.zero;
				}
				return new Vector3(accX, accY, accZ);
			}
		}

		private const byte ACCELEROMETER_SAMPLE_MOSTRECENT = 0;

		private const byte ACCELEROMETER_SAMPLE_AVERAGE = 1;

		private const byte ACCELEROMETER_SAMPLE_SENDALL = 2;

		private const byte ACCELEROMETER_SENSITIVITY_2G = 0;

		private const byte ACCELEROMETER_SENSITIVITY_4G = 1;

		private const byte ACCELEROMETER_SENSITIVITY_8G = 2;

		private const byte ACCELEROMETER_SENSITIVITY_16G = 3;

		private float lastAccSampleTime;

		private float accX;

		private float accY;

		private float accZ;

		private ClaimStage claimStage;

		public ClaimStage CurrentClaimStage
		{
			get
			{
				return claimStage;
			}
		}

		/// <summary>
		/// Last non-zero code found by GetClaimCode, or 0 from an unsuccessful poll.
		/// </summary>
		public uint claimCode
		{
			get;
			private set;
		}

		private FusableEvent _onFusableAttached;

		/// <summary>
		/// Adding a handler replays attach events for fusables that are already verified, skipping
		/// the core, so late subscribers still see the current set.
		/// </summary>
		public event FusableEvent OnFusableAttached
		{
			add
			{
				_onFusableAttached += value;
				//Trigger callbacks for existing attached fusables
				foreach (Fusable fusable in fusableComponents.Values)
				{
					if (!fusable.IsVerified || fusable.Id == FusableId.FUSION_CORE_ID)
					{
						continue;
					}
					value(fusable.Slot, fusable);
				}
			}
			remove
			{
				_onFusableAttached -= value;
			}
		}

		/// <summary>
		/// Raised only for verified fusables, when a slot empties, on disconnection or on Lost.
		/// </summary>
		public event FusableEvent OnFusableDetached;

		public event Action<int> OnButtonDown;

		public event Action<int> OnButtonUp;

		public event Action OnConnected;

		public event Action OnDisconnected;

		/// <summary>
		/// Multicast callbacks waiting on Connect; each is invoked once with a result and then
		/// cleared.
		/// </summary>
		private Action<FusionCoreConnectResult> onConnectedCallback;

		/// <summary>
		/// Callbacks queued by Disconnect; Service fires and clears them when the transport reports
		/// DISCONNECTED.
		/// </summary>
		private Action onDisconnectedCallback;

		/// <summary>
		/// Starts in Discovered with the core registered in slot 0 as already verified, and an
		/// empty LED configuration.
		/// </summary>
		private FusionCore(FusionCoreDiscoveredDevice _fusionCoreDiscoveredDevice, FusableVerificationAction _fusableVerificationAction)
		{
			FusionCoreDiscoveredDevice = _fusionCoreDiscoveredDevice;
			FusableVerificationAction = _fusableVerificationAction;
			// The flasher's own sends pass dropIfFlashing false, so its traffic is not suppressed
			// by its own IsFlashing state.
			flasher = new FusionCoreFlasher(this)
				.SetNotificationDelegate(delegate (byte channel, byte command, byte[] data)
				{
					SendNotification(FusionCoreMessageUtil.ROUTING_FIGURE, channel, command, data, dropIfFlashing: false);
				})
				.SetRequestDelegate(delegate (byte channel, byte command, byte[] data, float timeout)
				{
					return SendRequest(FusionCoreMessageUtil.ROUTING_FIGURE, channel, command, data, null, dropIfFlashing: false, timeout);
				});
			Sequencer = new FusionCoreSequencer(this);
			fusionCoreFusable = new Fusable(0, FusableId.FUSION_CORE_ID);
			fusionCoreFusable.SetLedConfiguration(new byte[0]);
			fusionCoreFusable.VerificationState = FusableVerificationState.VerifiedSuccess;
			fusableComponents.Add(0, fusionCoreFusable);
			ConnectionState = FusionCoreConnectionState.Discovered;
			// This logging handler stays on the event, so every detected reboot is logged even
			// when nothing else subscribes.
			OnSoundCPUReboot += delegate
			{
				logger.Log("Sound CPU Rebooted");
			};
		}

		public static FusionCore CreateFusionCore(FusionCoreDiscoveredDevice _fusionCoreDiscoveredDevice, FusableVerificationAction fusableVerificationAction)
		{
			return new FusionCore(_fusionCoreDiscoveredDevice, fusableVerificationAction);
		}

		public uint FusionCoreId
		{
			get
			{
				return FusionCoreDiscoveredDevice.GetUniqueId();
			}
		}

		public FusableVerificationAction FusableVerificationAction
		{
			get;
			set;
		}

		public FusionCoreSequencer Sequencer
		{
			get;
			private set;
		}

		/// <summary>
		/// Does nothing until Connect has created a connection. Each state transition, ping,
		/// verification step and sequence step happens here, so calling it rarely delays all of
		/// them.
		/// </summary>
		public void Service()
		{
			if (fusionCoreConnection != null)
			{
				if (fusionCoreConnection is FusionCoreConnectionBluetooth)
				{
					// Logs the Bluetooth GATT queue length on any call where it is non-zero.
					int gattOperationQueueSize = ((FusionCoreConnectionBluetooth)fusionCoreConnection).GetGattOperationQueueSize();
					if (gattOperationQueueSize > 0)
					{
						Debug.Log("FCCB: GATT queue size now: " + gattOperationQueueSize);
					}
				}
				// Edges from the previous cycle are cleared first, so IsButtonDown and IsButtonUp
				// report a change until the next Service call.
				for (int i = 0; i < buttonDownState.Length; i++)
				{
					buttonDownState[i] = false;
				}
				for (int j = 0; j < buttonUpState.Length; j++)
				{
					buttonUpState[j] = false;
				}
				fusionCoreConnection.Service();
				switch (fusionCoreConnection.ConnectionState)
				{
					case FusionCoreConnection.FusionCoreConnectionState.CONNECTED:
						if (ConnectionState == FusionCoreConnectionState.Connected)
						{
							// Keep-alive ping every five seconds of real time.
							if (lastPingSentTime + 5f < Time.realtimeSinceStartup)
							{
								SendNotification(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_STATUS, FusionCoreMessageUtil.COMMAND_PING, new byte[1], dropIfFlashing: true);
								lastPingSentTime = Time.realtimeSinceStartup;
							}
							foreach (Fusable fusableComponent in fusableComponents.Values)
							{
								// With autoVerify false, CanVerify fusables go through
								// FusableVerificationAction instead of being accepted directly.
								VerifyFusableSlot(fusableComponent, autoVerify: false);
							}
							Sequencer.ProcessSequence();
						}
						else if (ConnectionState != FusionCoreConnectionState.WaitingForNotificationsEnabled)
						{
							if (fusionCoreConnection.RequiresNotificationEnabling)
							{
								ConnectionState = FusionCoreConnectionState.WaitingForNotificationsEnabled;
							}
							else
							{
								SetConnected();
							}
						}
						break;
					case FusionCoreConnection.FusionCoreConnectionState.CONNECTING:
						// HandleDisconnection only acts when leaving Connected, so repeated calls
						// in these states do nothing more.
						HandleDisconnection();
						ConnectionState = FusionCoreConnectionState.Connecting;
						break;
					case FusionCoreConnection.FusionCoreConnectionState.DISCONNECTING:
						HandleDisconnection();
						ConnectionState = FusionCoreConnectionState.Disconnecting;
						break;
					case FusionCoreConnection.FusionCoreConnectionState.DISCONNECTED:
						HandleDisconnection();
						// Queued disconnect callbacks fire once, and any connect still pending
						// fails with FAILED_DISCONNECTED.
						if (onDisconnectedCallback != null)
						{
							onDisconnectedCallback();
							onDisconnectedCallback = null;
						}
						if (onConnectedCallback != null)
						{
							onConnectedCallback(FusionCoreConnectResult.FAILED_DISCONNECTED);
							onConnectedCallback = null;
						}
						// Back to Discovered, so a later Connect reuses this connection through
						// Reconnect.
						ConnectionState = FusionCoreConnectionState.Discovered;
						break;
				}
			}
		}

		/// <summary>
		/// Tears down per-connection state only when leaving Connected. It sends detach events for
		/// verified fusables, stops each slot's sequence, resets the slots to the core alone,
		/// clears the EEPROM flag and raises OnDisconnected.
		/// </summary>
		private void HandleDisconnection()
		{
			if (ConnectionState == FusionCoreConnectionState.Connected)
			{
				foreach (Fusable fusableComponent in fusableComponents.Values)
				{
					if (OnFusableDetached != null && fusableComponent.IsVerified)
					{
						OnFusableDetached(fusableComponent.Slot, fusableComponent);
					}
					// Runs for every slot, including slot 0 and unverified fusables.
					Sequencer.StopSequence((FusableSlot)fusableComponent.Slot);
				}
				fusableComponents.Clear();
				fusableComponents.Add(0, fusionCoreFusable);
				eepromRequestInProgress = false;
				if (OnDisconnected != null)
				{
					OnDisconnected();
				}
			}
		}

		/// <summary>
		/// Used for slots that vanish from the status mask; the detach event fires only if the
		/// fusable had been verified.
		/// </summary>
		private void RemoveConnectedFusable(int fusableSlot)
		{
			Fusable fusable = null;
			if (fusableComponents.TryGetValue(fusableSlot, out fusable))
			{
				fusableComponents.Remove(fusableSlot);
				if (OnFusableDetached != null && fusable.IsVerified)
				{
					OnFusableDetached(fusableSlot, fusable);
				}
			}
		}

		public bool IsFusableSlotPopulated(int slot)
		{
			return fusableComponents.ContainsKey(slot);
		}

		/// <summary>
		/// Handlers stack as a multicast delegate, so subscribing the same handler twice makes it
		/// run twice per message.
		/// </summary>
		public void SubscribeToMessage(int channel, int command, OnSpecificMessage onMessage)
		{
			Dictionary<int, OnSpecificMessage> commandSubscriptions;
			if (messageSubscriptions.TryGetValue(channel, out commandSubscriptions))
			{
				OnSpecificMessage handlers;
				if (commandSubscriptions.TryGetValue(command, out handlers))
				{
					handlers += onMessage;
					commandSubscriptions[command] = handlers;
				}
				else
				{
					commandSubscriptions.Add(command, onMessage);
				}
			}
			else
			{
				commandSubscriptions = new Dictionary<int, OnSpecificMessage>();
				commandSubscriptions.Add(command, onMessage);
				messageSubscriptions.Add(channel, commandSubscriptions);
			}
		}

		/// <summary>
		/// Removes one occurrence; when none are left the command entry is dropped so
		/// HandleDataMessage stops invoking it, while the channel dictionary remains.
		/// </summary>
		public void UnsubscribeFromMessage(int channel, int command, OnSpecificMessage onMessage)
		{
			Dictionary<int, OnSpecificMessage> commandSubscriptions;
			OnSpecificMessage handlers;
			if (messageSubscriptions.TryGetValue(channel, out commandSubscriptions) && commandSubscriptions.TryGetValue(command, out handlers))
			{
				handlers -= onMessage;
				if (handlers == null)
				{
					commandSubscriptions.Remove(command);
				}
				else
				{
					commandSubscriptions[command] = handlers;
				}
			}
		}

		/// <summary>
		/// Same multicast scheme as SubscribeToMessage, but for every command on the channel.
		/// </summary>
		public void SubscribeToChannel(int channel, OnChannelMessage onMessage)
		{
			OnChannelMessage handlers;
			if (perChannelSubscriptions.TryGetValue(channel, out handlers))
			{
				handlers += onMessage;
				perChannelSubscriptions[channel] = handlers;
			}
			else
			{
				perChannelSubscriptions.Add(channel, onMessage);
			}
		}

		public void UnsubscribeFromChannel(int channel, OnChannelMessage onMessage)
		{
			OnChannelMessage handlers;
			if (perChannelSubscriptions.TryGetValue(channel, out handlers))
			{
				handlers -= onMessage;
				if (handlers == null)
				{
					perChannelSubscriptions.Remove(channel);
				}
				else
				{
					perChannelSubscriptions[channel] = handlers;
				}
			}
		}

		private void SetConnected()
		{
			FusableId figureFusableId = FusionCoreDiscoveredDevice.GetFigureFusableId();
			if (figureFusableId != FusableId.INVALID)
			{
				// Slot 1 is filled from the advertised figure id so it exists before the first
				// status message; that mask bit then finds it already present.
				fusableComponents[1] = new Fusable(1, figureFusableId);
			}
			// Set before the callbacks run, so IsConnected is already true inside them.
			ConnectionState = FusionCoreConnectionState.Connected;
			if (onConnectedCallback != null)
			{
				onConnectedCallback(FusionCoreConnectResult.SUCCESS);
				onConnectedCallback = null;
			}
			if (OnConnected != null)
			{
				OnConnected();
			}
			// A new FusionCoreConfig is built on each connect, after OnConnected handlers have
			// run.
			fusionCoreConfig = new FusionCoreConfig(this);
			// Only Bluetooth and TCP transports report an accelerometer.
			HasAccelerometer = fusionCoreConnection is FusionCoreConnectionBluetooth || fusionCoreConnection is FusionCoreConnectionTcp;
			// IsAccelerometerEnabled survives disconnection, so a previously requested
			// accelerometer is switched back on after reconnecting.
			if (IsAccelerometerEnabled)
			{
				EnableAccelerometer();
			}
		}

		/// <summary>
		/// Receive callback registered with the transport in Connect; routing, command and packetId
		/// come from the packet header.
		/// </summary>
		public void HandleDataMessage(int routing, int command, int packetId, byte[] message)
		{
			// For example, routing 0x31 gives source 1 and channel 3; bits 2 and 3 are ignored.
			int source = routing & 3;
			int channel = (routing >> 4) & 0xF;
			// Any bit above the low six marks a reply; for example, command 0x45 is a reply to
			// command 5.
			bool isReply = (command & ~REPLY_MASK) != 0;
			LogIncomingMessage(channel, command, message, null, new byte[1]
			{
				1
			});
			// During the handshake, only status channel command 0 is accepted.
			if (ConnectionState == FusionCoreConnectionState.WaitingForNotificationsEnabled)
			{
				if (channel == FusionCoreMessageUtil.CHANNEL_STATUS && command == 0)
				{
					// Layout used: byte 0 is the protocol version, byte 1 the PCB revision, offset
					// 4 the build version, offset 8 the build date and offset 12 the serial
					// number.
					ProtocolVersion = message[0];
					if (ProtocolVersion > MAX_PROTOCOL_VERSION_SUPPORTED)
					{
						if (onConnectedCallback != null)
						{
							onConnectedCallback(FusionCoreConnectResult.FAILED_FUSION_CORE_TOO_NEW);
							onConnectedCallback = null;
						}
						Disconnect();
					}
					PcbRevision = message[1];
					BuildVersion = FusionCoreMessageUtil.ReadInt(message, 4);
					BuildDate = FusionCoreMessageUtil.ReadUInt(message, 8);
					SerialNumber = FusionCoreMessageUtil.ReadInt(message, 12);

					HasReceivedNotificationsEnabledPacket = true;
					SetConnected();
				}
				else
				{
					logger.Log("Received incorrect message in notifications wait state: channel = " + channel + ", command = " + command);
					// Any other message while waiting is logged and answered with a ping whose
					// payload byte is 1; the state stays unchanged.
					SendNotification(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_STATUS, FusionCoreMessageUtil.COMMAND_PING, new byte[1] { 1 }, dropIfFlashing: true);
				}
			}
			else if (ConnectionState == FusionCoreConnectionState.Connected)
			{
				Dictionary<int, OnSpecificMessage> commandSubscriptions;
				OnSpecificMessage commandHandlers;
				// Subscribers see every message, replies included, before reply matching.
				if (messageSubscriptions.TryGetValue(channel, out commandSubscriptions) && commandSubscriptions.TryGetValue(command, out commandHandlers))
				{
					commandHandlers(isReply, source, message);
				}
				OnChannelMessage channelHandlers;
				if (perChannelSubscriptions.TryGetValue(channel, out channelHandlers))
				{
					channelHandlers(isReply, source, command, message);
				}
				// Replies go only to pending requests and return early, so a reply on the sensor
				// channel is never parsed as sensor data below.
				if (isReply)
				{
					List<FusionCoreMessage> replyChannel = GetReplyChannel(channel);
					try
					{
						int i = 0;
						while (i < replyChannel.Count)
						{
							FusionCoreMessage fusionCoreMessage = replyChannel[i];
							// Completes only the first open request with the same low six bits and
							// packet id. For example, a request for command 5 with id 7 is
							// completed by 0x45 or 0x85 carrying id 7.
							if (!fusionCoreMessage.IsDone && ((fusionCoreMessage.rqCommand ^ command) & REPLY_MASK) == 0 && fusionCoreMessage.packetId == packetId)
							{
								bool didError = (command & REPLY_ERROR_BIT) != 0;
								fusionCoreMessage.GotReply(didError, message);
								break;
							}
							i++;
						}
						return;
					}
					finally
					{
						// Runs even after a match or a handler exception, removing every request
						// whose IsDone is set, not just the one completed here.
						replyChannel.RemoveAll((FusionCoreMessage m) => m.IsDone);
					}
				}
				if (channel == FusionCoreMessageUtil.CHANNEL_SENSOR)
				{
					switch (command)
					{
						case FusionCoreMessageUtil.MSG_ACCELEROMETER_SAMPLE:
							lastAccSampleTime = Time.realtimeSinceStartup;
							// Signed 16-bit readings are scaled by 1/256; for example, a raw 512
							// becomes 2.0.
							accX = (float)FusionCoreMessageUtil.ReadShort(message, 0) / 256f;
							accY = (float)FusionCoreMessageUtil.ReadShort(message, 2) / 256f;
							accZ = (float)FusionCoreMessageUtil.ReadShort(message, 4) / 256f;
							break;
						case FusionCoreMessageUtil.MSG_STATUS:
							lastSensorStatusTime = Time.realtimeSinceStartup;
							// Status layout read by BinaryReader in little-endian order: uint32
							// clock, uint16 uptime, uint16 connection interval, uint16 battery
							// millivolts, a button byte, a slot mask byte, a battery percentage
							// byte and a charge state byte.
							MemoryStream input = new MemoryStream(message);
							BinaryReader binaryReader = new BinaryReader(input);
							RadioRealTimeClock = binaryReader.ReadUInt32();
							// Goes through the property setter so a drop in uptime raises
							// OnSoundCPUReboot.
							SoundCPUUptime = binaryReader.ReadUInt16(); ;
							RadioConnectionIntervalMilliseconds = binaryReader.ReadUInt16();
							if (fusionCoreConnection is FusionCoreConnectionBluetooth)
							{
								FusionCoreConnectionBluetooth fusionCoreConnectionBluetooth = (FusionCoreConnectionBluetooth)fusionCoreConnection;
								// Passes the interval the core reports on to the Bluetooth
								// transport.
								fusionCoreConnectionBluetooth.SetConnectionIntervalMS(RadioConnectionIntervalMilliseconds);
							}
							BatteryMilliVolts = binaryReader.ReadUInt16();
							int buttons = binaryReader.ReadByte();
							UpdateButtonState(0, (buttons & SENSOR_BUTTON1_MASK) != 0);
							UpdateButtonState(1, (buttons & SENSOR_BUTTON2_MASK) != 0);
							int slotMask = binaryReader.ReadByte();
							// Bits 1 to 4 of the mask map to slots 1 to 4, and bit 0 is ignored.
							// For example, mask 0x06 keeps or adds slots 1 and 2 and removes 3 and
							// 4 if present.
							for (int i = 1; i < 5; i++)
							{
								bool wasPresent = fusableComponents.ContainsKey(i);
								bool isPresent = ((slotMask & (1 << i)) != 0);
								if (isPresent && !wasPresent)
								{
									// New slots start with a null id, which the info EEPROM read
									// fills in during verification.
									fusableComponents.Add(i, new Fusable(i, null));
								}
								if (!isPresent && wasPresent)
								{
									RemoveConnectedFusable(i);
								}
							}
							BatteryPercentage = binaryReader.ReadByte();
							CurrentChargeState = (ChargeState)binaryReader.ReadByte();
							break;
					}
				}
			}
			else
			{
				// Messages in any other state are logged and dropped.
				logger.LogError("Received message in state: " + ConnectionState);
			}
		}

		private void LogIncomingMessage(int channelId, int messageId, byte[] message, byte[] includeChannels, byte[] excludeCommands)
		{
		}

		private void LogOutgoingMessage(int channelId, int messageId, byte[] message, byte[] includeChannels, byte[] excludeCommands)
		{
		}

		/// <summary>
		/// Events and edge flags fire only on a change of state; buttonId indexes the two-element
		/// arrays directly.
		/// </summary>
		public void UpdateButtonState(int buttonId, bool isPressed)
		{
			if (buttonState[buttonId] != isPressed)
			{
				buttonState[buttonId] = isPressed;
				if (isPressed)
				{
					buttonDownState[buttonId] = true;
					if (this.OnButtonDown != null)
					{
						this.OnButtonDown(buttonId);
					}
				}
				else
				{
					buttonUpState[buttonId] = true;
					if (this.OnButtonUp != null)
					{
						this.OnButtonUp(buttonId);
					}
				}
			}
		}

		/// <summary>
		/// Reports SUCCESS at once when already connected and only queues the callback while
		/// connecting. Otherwise it reconnects the existing transport or creates one. An immediate
		/// failure is reported to this callback alone and is not stored.
		/// </summary>
		public void Connect(Action<FusionCoreConnectResult> _onConnected)
		{
			if (ConnectionState == FusionCoreConnectionState.Connected)
			{
				if (_onConnected != null)
				{
					_onConnected(FusionCoreConnectResult.SUCCESS);
				}
				return;
			}
			if (ConnectionState == FusionCoreConnectionState.Connecting)
			{
				// Delegate.Combine tolerates null on either side, so a null callback is accepted.
				onConnectedCallback = (Action<FusionCoreConnectResult>)Delegate.Combine(onConnectedCallback, _onConnected);
				return;
			}
			if (fusionCoreConnection != null)
			{
				if (!fusionCoreConnection.Reconnect())
				{
					if (_onConnected != null)
					{
						_onConnected(FusionCoreConnectResult.FAILED_DISCONNECTED);
					}
					return;
				}
			}
			else
			{
				// The first connect registers HandleDataMessage as the receive callback.
				fusionCoreConnection = FusionCoreDiscoveredDevice.Connect(HandleDataMessage);
				if (fusionCoreConnection == null)
				{
					if (_onConnected != null)
					{
						_onConnected(FusionCoreConnectResult.FAILED_DISCONNECTED);
					}
					return;
				}
			}
			// The result arrives later, from Service or from the handshake in HandleDataMessage.
			ConnectionState = FusionCoreConnectionState.Connecting;
			onConnectedCallback = (Action<FusionCoreConnectResult>)Delegate.Combine(onConnectedCallback, _onConnected);
		}

		/// <summary>
		/// ConnectionState is not changed here; Service moves it to Disconnecting and then
		/// Discovered as the transport reports, and fires the queued callbacks there.
		/// </summary>
		public void Disconnect(Action _onDisconnected = null)
		{
			// A lost core has no connection left to close.
			if (ConnectionState == FusionCoreConnectionState.Discovered || ConnectionState == FusionCoreConnectionState.Undiscovered)
			{
				if (_onDisconnected != null)
				{
					_onDisconnected();
				}
				return;
			}
			if (ConnectionState == FusionCoreConnectionState.Disconnecting)
			{
				// A disconnect already under way just gains another callback.
				onDisconnectedCallback = (Action)Delegate.Combine(onDisconnectedCallback, _onDisconnected);
				return;
			}
			fusionCoreConnection.Disconnect();
			onDisconnectedCallback = (Action)Delegate.Combine(onDisconnectedCallback, _onDisconnected);
		}

		/// <summary>
		/// Called when an unexpected disconnection has occurred, where the adapter needs to be re-discovered before the core can be connected again.
		/// </summary>
		public void Lost()
		{
			// Detaches verified fusables, but unlike HandleDisconnection it neither stops
			// sequences nor raises OnDisconnected.
			foreach (Fusable fusableComponent in fusableComponents.Values)
			{
				if (OnFusableDetached != null && fusableComponent.IsVerified)
				{
					OnFusableDetached(fusableComponent.Slot, fusableComponent);
				}
			}
			fusableComponents.Clear();
			fusableComponents.Add(0, fusionCoreFusable);

			if (onConnectedCallback != null)
			{
				onConnectedCallback(FusionCoreConnectResult.FAILED_DISCONNECTED);
				onConnectedCallback = null;
			}
			// The transport is discarded, so the next Connect asks the discovered device for a new
			// one.
			if (fusionCoreConnection != null)
			{
				fusionCoreConnection.Disconnect();
				fusionCoreConnection = null;
			}
			// In Undiscovered, Disconnect returns at once and Service does nothing until a new
			// Connect succeeds.
			ConnectionState = FusionCoreConnectionState.Undiscovered;
		}

		/// <summary>
		/// When not connected, the state comes from the advertised flags; when connected, it comes
		/// from the last status message.
		/// </summary>
		public bool IsButtonPressed(int index)
		{
			if (!IsConnected)
			{
				byte flags = FusionCoreDiscoveredDevice.GetFlags();
				if (index == 0)
				{
					return (flags & SENSOR_BUTTON1_MASK) != 0;
				}
				if (index == 1)
				{
					return (flags & SENSOR_BUTTON2_MASK) != 0;
				}
				return false;
			}
			if (index < 0 || index >= buttonState.Length)
			{
				return false;
			}
			return buttonState[index];
		}

		/// <summary>
		/// Reports a press only while connected, and only until the next Service call clears the
		/// flag.
		/// </summary>
		public bool IsButtonDown(int index)
		{
			if (index < 0 || index >= buttonDownState.Length)
			{
				return false;
			}
			if (IsConnected)
			{
				return buttonDownState[index];
			}
			return false;
		}

		public bool IsButtonUp(int index)
		{
			if (index < 0 || index >= buttonUpState.Length)
			{
				return false;
			}
			if (IsConnected)
			{
				return buttonUpState[index];
			}
			return false;
		}

		/// <summary>
		/// Unverified fusables are ignored. The 17-byte payload holds RGB triples from offset 0 (up
		/// to four LEDs), per-LED speeds from offset 12 and the slot at offset 16.
		/// </summary>
		public void UpdateLedState(Fusable fusable, Color32 color, float transitionSpeed)
		{
			if (!fusable.IsVerified)
			{
				return;
			}
			foreach (Led led in fusable.Leds)
			{
				led.CurrentState = color;
			}
			byte[] payload = new byte[17];
			for (int i = 0; i < fusable.Leds.Length; i++)
			{
				int colourOffset = i * 3;
				payload[colourOffset] = color.r;
				payload[colourOffset + 1] = color.g;
				payload[colourOffset + 2] = color.b;
			}
			// transitionSpeed is clamped to 0 to 1 and scaled, and the cast truncates: 0.5 gives
			// 127.
			byte speed = (byte)(Mathf.Clamp01(transitionSpeed) * 255f);
			int speedOffset = 12;
			for (int j = 0; j < fusable.Leds.Length; j++)
			{
				payload[speedOffset + j] = speed;
			}
			payload[16] = (byte)fusable.Slot;
			SendNotification(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_LED, FusionCoreMessageUtil.COMMAND_LED_SET, payload, dropIfFlashing: true);
		}

		/// <summary>
		/// Bit i of the mask selects LED i. Unselected LEDs keep their local CurrentState but get
		/// zero colour and speed in the payload. For example, mask 0b0101 sets LEDs 0 and 2.
		/// </summary>
		public void UpdateLedState(Fusable fusable, Led.LedFlag ledChannelMask, Color32 color, float transitionSpeed)
		{
			if (!fusable.IsVerified)
			{
				return;
			}
			int ledIndex = 0;
			foreach (Led led in fusable.Leds)
			{
				if ((ledChannelMask & (Led.LedFlag)(1 << ledIndex)) != 0)
				{
					led.CurrentState = color;
				}
				ledIndex++;
			}
			byte[] payload = new byte[17];
			for (ledIndex = 0; ledIndex < fusable.Leds.Length; ledIndex++)
			{
				int colourOffset = ledIndex * 3;
				if ((ledChannelMask & (Led.LedFlag)(1 << ledIndex)) != 0)
				{
					payload[colourOffset] = color.r;
					payload[colourOffset + 1] = color.g;
					payload[colourOffset + 2] = color.b;
				}
				else
				{
					payload[colourOffset] = 0;
					payload[colourOffset + 1] = 0;
					payload[colourOffset + 2] = 0;
				}
			}
			byte speed = (byte)(Mathf.Clamp01(transitionSpeed) * 255f);
			int speedOffset = 12;
			for (ledIndex = 0; ledIndex < fusable.Leds.Length; ledIndex++)
			{
				if ((ledChannelMask & (Led.LedFlag)(1 << ledIndex)) != 0)
				{
					payload[speedOffset + ledIndex] = speed;
				}
				else
				{
					payload[speedOffset + ledIndex] = 0;
				}
			}
			payload[16] = (byte)fusable.Slot;
			SendNotification(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_LED, FusionCoreMessageUtil.COMMAND_LED_SET, payload, dropIfFlashing: true);
		}

		public void EnableAccelerometer()
		{
			// Payload byte 8 switches the stream on, and DisableAccelerometer sends 0.
			SendNotification(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_FUSIONCORE, FusionCoreMessageUtil.COMMAND_REALTIME_CONFIG_SET, new byte[1] { 8 }, dropIfFlashing: true);
			// Set even if the send was dropped during flashing; SetConnected re-sends it after the
			// next connect.
			IsAccelerometerEnabled = true;
		}

		public void DisableAccelerometer()
		{
			SendNotification(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_FUSIONCORE, FusionCoreMessageUtil.COMMAND_REALTIME_CONFIG_SET, new byte[1], dropIfFlashing: true);
			IsAccelerometerEnabled = false;
		}

		public enum AudioChannel
		{
			Channel1,
			Channel2
		}

		[Flags]
		public enum AudioCommandFlags
		{
			None = 0x0,
			Loop = 0x1,
			ResetQueue = 0x2,
			Silence = 0x4,
			NotifyWhenDone = 0x8
		}

		public enum ChargeState
		{
			Discharging,
			Charging,
			Charged
		}

		/// <summary>
		/// Payload: clip id as 16 bits little-endian, channel, volume and flags. The default volume
		/// of -1 sends 128; otherwise 0 to 4 maps onto 0 to 255.
		/// </summary>
		public void PlayAudioClip(AudioChannel audioChannel, int audioClipId, AudioCommandFlags commandFlags = AudioCommandFlags.None, float volume = -1f)
		{
			byte[] payload = new byte[5];
			payload[0] = (byte)audioClipId;
			payload[1] = (byte)(audioClipId >> 8);
			byte volumeByte = 128;
			if (volume != -1f)
			{
				// For example, volume 2 gives 127.5, truncated to 127, and a volume of 6 is
				// clamped to 4, giving 255.
				volumeByte = (byte)(Mathf.Clamp(volume, 0f, 4f) / 4f * 255f);
			}
			payload[2] = (byte)audioChannel;
			payload[3] = volumeByte;
			payload[4] = (byte)commandFlags;
			SendNotification(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_AUDIO, FusionCoreMessageUtil.COMMAND_PLAY_AUDIO, payload, dropIfFlashing: true);
		}

		public void PlaySilence(AudioChannel audioChannel, float silenceDuration)
		{
			// Duration times 30 is sent as the clip id with the Silence flag; for example, 1.5
			// gives 45.
			int audioClipId = (int)((float)30 * silenceDuration);
			PlayAudioClip(audioChannel, audioClipId, AudioCommandFlags.Silence);
		}

		public void ChangeAudioVolume(AudioChannel audioChannel, float volume = -1f)
		{
			// Same layout as PlayAudioClip, with the clip id and flags left at zero.
			byte[] payload = new byte[5];
			byte volumeByte = 128;
			if (volume != -1f)
			{
				volumeByte = (byte)(Mathf.Clamp(volume, 0f, 4f) / 4f * 255f);
			}
			payload[2] = (byte)audioChannel;
			payload[3] = volumeByte;
			SendNotification(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_AUDIO, FusionCoreMessageUtil.COMMAND_CHANGE_VOLUME, payload, dropIfFlashing: true);
		}

		public void PlayBinarySequence(int sequenceId)
		{
			// Sequence id is little-endian in the first two bytes, and the rest are zero.
			byte[] data = new byte[5]
			{
			(byte)sequenceId,
			(byte)(sequenceId>>8),
			0,
			0,
			0
			};
			SendNotification(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_AUDIO, FusionCoreMessageUtil.COMMAND_PLAY_BINARY_SEQUENCE, data, dropIfFlashing: true);
		}

		public void Vibrate(float intensity, float duration)
		{
			// Intensity maps 0 to 1 onto 0 to 255; duration is multiplied by 112 and clamped, so 1
			// gives 112 and 3 gives 255.
			byte[] message = new byte[2]
			{
				(byte)(Mathf.Clamp01(intensity) * 255f),
				(byte)Mathf.Clamp(duration * 112f, 0f, 255f)
			};
			SendNotification(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_FUSIONCORE, FusionCoreMessageUtil.COMMAND_VIBRATE, message, dropIfFlashing: true);
		}

		/// <summary>
		/// Requests the info block for one slot with a five-second timeout; VerifyFusableSlot
		/// parses the reply.
		/// </summary>
		private void GetEEPROMInfoData(int fusableSlot, Action<FusionCoreMessage.Result, byte[]> reply)
		{
			byte[] requestMessage = new byte[4]
			{
				(byte)fusableSlot,
				0,
				0,
				0
			};
			SendRequest(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_STORAGE, FusionCoreMessageUtil.COMMAND_READ_INFODATA, requestMessage, reply, dropIfFlashing: true, 5f);
		}

		public void GetEEPROMGameData(Fusable fusable, Action<FusableCustomEEPROMData> reply)
		{
			GetEEPROMGameData(fusable.Slot, reply);
		}

		/// <summary>
		/// On error the callback gets null and on timeout the same request is sent again. On
		/// success the first four bytes must match a CRC of the rest before the data is
		/// deserialised from offset 4.
		/// </summary>
		public void GetEEPROMGameData(int fusableSlot, Action<FusableCustomEEPROMData> reply)
		{
			byte[] requestMessage = new byte[4]
			{
				(byte)fusableSlot,
				0,
				0,
				0
			};
			SendRequest(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_STORAGE, FusionCoreMessageUtil.COMMAND_READ_GAMEDATA, requestMessage, delegate (FusionCoreMessage.Result result, byte[] replyData)
			{
				if (result == FusionCoreMessage.Result.Error)
				{
					reply(null);
				}
				else if (result == FusionCoreMessage.Result.Timeout)
				{
					GetEEPROMGameData(fusableSlot, reply);
				}
				else
				{
					if (replyData == null || replyData.Length < 4)
					{
						logger.LogError("Invalid Game EEPROM data length: " + (replyData == null ? 0 : replyData.Length));
						reply(null);
						return;
					}
					int receivedCrc = FusionCoreMessageUtil.ReadInt(replyData, 0);
					// CRC-16 CCITT seeded with 65535 over everything after the four-byte header.
					int computedCrc = CRC16.CRC16ccitt(replyData, 4, replyData.Length - 4, 65535);
					if (receivedCrc != computedCrc)
					{
						logger.LogError("CRC mismatch in Game EEPROM data. rx: " + receivedCrc + " crc: " + computedCrc);
						reply(null);
					}
					else
					{
						FusableCustomEEPROMData customData = FusableCustomEEPROMData.DeserialiseBytes(replyData, 4);
						reply(customData);
					}
				}
			}, dropIfFlashing: true, 5f);
		}

		/// <summary>
		/// Header: slot at 0, version at 8 and Unix time little-endian at 12 to 15, then the 24
		/// data bytes from offset 16, giving 40 bytes in all.
		/// </summary>
		public void SetEEPROMGameData(int fusableSlot, byte[] gameData, Action<bool> onSet)
		{
			if (gameData.Length != EEPROM_SIZE)
			{
				logger.LogError("Failed EEPROM write. Data size " + gameData.Length + " != " + EEPROM_SIZE);
				return;
			}
			byte[] setMessage = new byte[16 + gameData.Length];
			setMessage[0] = (byte)fusableSlot;
			setMessage[8] = ACCESSORY_EEPROM_VERSION_1;
			uint unixTime = (uint)DateTimeExt.UnixTime();
			setMessage[12] = (byte)unixTime;
			setMessage[13] = (byte)(unixTime >> 8);
			setMessage[14] = (byte)(unixTime >> 16);
			setMessage[15] = (byte)(unixTime >> 24);
			Array.Copy(gameData, 0, setMessage, 16, gameData.Length);
			SendRequest(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_STORAGE, FusionCoreMessageUtil.COMMAND_WRITE_GAMEDATA, setMessage, delegate (FusionCoreMessage.Result result, byte[] replyData)
			{
				if (result == FusionCoreMessage.Result.Error)
				{
					logger.LogError("Failed EEPROM write. Received error response");
					onSet(false);
				}
				else if (result == FusionCoreMessage.Result.Timeout)
				{
					// A timeout resends the whole write, with a fresh timestamp.
					SetEEPROMGameData(fusableSlot, gameData, onSet);
				}
				else
				{
					onSet(true);
				}
			}, dropIfFlashing: true, 5f);
		}

		/// <summary>
		/// Polls until a non-zero code arrives or the duration runs out; the start time is captured
		/// once here and shared by every retry.
		/// </summary>
		public void GetClaimCode(FusableSlot fusableSlot, int claimAttemptDurationSeconds, Action<bool, uint> onGotCode)
		{
			float startTime = Time.realtimeSinceStartup;
			GetClaimCode(startTime, fusableSlot, claimAttemptDurationSeconds, onGotCode);
		}

		private void GetClaimCode(float startTime, FusableSlot fusableSlot, int claimAttemptDurationSeconds, Action<bool, uint> onGotCode)
		{
			claimStage = ClaimStage.CLAIMING;

			byte[] requestMessage = new byte[1] { (byte)fusableSlot };
			SendRequest(FusionCoreMessageUtil.ROUTING_FIGURE, FusionCoreMessageUtil.CHANNEL_SENSOR, FusionCoreMessageUtil.COMMAND_GET_CLAIM_CODE, requestMessage, delegate (FusionCoreMessage.Result result, byte[] replyData)
			{
				float delay = 0.1f;
				// A usable reply has at least eight bytes, with the code at offset 4.
				if (result == FusionCoreMessage.Result.Success && replyData != null && replyData.Length >= 8)
				{
					claimCode = FusionCoreMessageUtil.ReadUInt(replyData, 4);
					if (claimCode != 0)
					{
						claimStage = FusionCore.ClaimStage.CLAIM_SUCEEDED;
						onGotCode(true, claimCode);
						return;
					}
					// While no code is ready, byte 1 sets the wait: 3 gives 5 - 3 = 2 seconds, 0
					// gives 0.25 seconds, and a failed or short reply waits 0.1 seconds.
					if (replyData[1] != 0)
					{
						delay = (float)(5 - replyData[1]);
					}
					else
					{
						delay = 0.25f;
					}
				}
				// The deadline is checked only after each reply or timeout, so the whole attempt
				// can run past the duration by up to one request timeout of 2 seconds.
				if (Time.realtimeSinceStartup > startTime + (float)claimAttemptDurationSeconds)
				{
					claimStage = ClaimStage.CLAIM_FAILED;
					onGotCode(false, 0);
				}
				else
				{
					MonoSingleton<Async>.Instance.DelayReal(delay, delegate
					{
						GetClaimCode(startTime, fusableSlot, claimAttemptDurationSeconds, onGotCode);
					});
				}
			}, dropIfFlashing: true, 2f);
		}

		private void RequestBLEConnectionParameters(byte minInterval, byte maxInterval, byte slaveLatency, byte connectionTimeout)
		{
			// Sent even while flashing, in the order given.
			byte[] data = new byte[4]
			{
				minInterval,
				maxInterval,
				slaveLatency,
				connectionTimeout
			};


			SendNotification(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_STATUS, FusionCoreMessageUtil.COMMAND_SET_BLE_PARAMS, data, dropIfFlashing: false);
		}

		public void SendEchoRequest(byte[] payload)
		{
			// Sent even while flashing.
			SendNotification(FusionCoreMessageUtil.ROUTING_FUSIONCORE, FusionCoreMessageUtil.CHANNEL_STATUS, FusionCoreMessageUtil.COMMAND_COMMS_TEST, payload, dropIfFlashing: false);
		}

		/// <summary>
		/// Fire-and-forget; with dropIfFlashing set it is discarded silently during flashing.
		/// </summary>
		public void SendNotification(byte dest, byte channel, byte command, byte[] payload, bool dropIfFlashing = true)
		{
			if (dropIfFlashing && flasher.IsFlashing)
			{
				return;
			}
			LogOutgoingMessage(channel, command, payload, null, null);
			fusionCoreConnection.SendMessage(dest, channel, command, payload, null);
		}

		/// <summary>
		/// While flashing with a handler, the handler gets an error at once and nothing is sent;
		/// with a null handler the request is sent anyway. Otherwise the request is registered
		/// before sending so its reply can be matched.
		/// </summary>
		public FusionCoreMessage SendRequest(byte dest, byte channel, byte command, byte[] payload, Action<FusionCoreMessage.Result, byte[]> replyHandler = null, bool dropIfFlashing = true, float timeout = 5f)
		{
			if (dropIfFlashing && flasher.IsFlashing && replyHandler != null)
			{
				FusionCoreMessage fusionCoreMessage = new FusionCoreMessage(channel, command, 0, replyHandler, 2f);
				fusionCoreMessage.GotReply(true, null);
				return fusionCoreMessage;
			}
			LogOutgoingMessage(channel, command, payload, null, null);
			// Uses the connection's next packet id for this channel and command, which
			// HandleDataMessage later compares with the reply's packetId.
			FusionCoreMessage request = new FusionCoreMessage(channel, command, fusionCoreConnection.PeekNextPacketId(channel, command), replyHandler, timeout);
			GetReplyChannel(channel).Add(request);
			fusionCoreConnection.SendMessage(dest, channel, command, payload, delegate(FusionCoreConnection.FusionCoreMessageStatusChange statusChange)
				{
					if (statusChange == FusionCoreConnection.FusionCoreMessageStatusChange.FAILED)
					{
						// A transport failure completes the request as an error without waiting
						// for the timeout.
						request.GotReply(true, null);
						return;
					}
					if (statusChange == FusionCoreConnection.FusionCoreMessageStatusChange.ACKED)
					{
						// The timeout only starts counting once the message is acknowledged, not
						// when it is queued.
						request.StartTimeout();
					}
				});
			return request;
		}

		private List<FusionCoreMessage> GetReplyChannel(int channelId)
		{
			List<FusionCoreMessage> replyChannel;
			if (!replyChannels.TryGetValue(channelId, out replyChannel))
			{
				replyChannel = new List<FusionCoreMessage>();
				replyChannels.Add(channelId, replyChannel);
			}
			return replyChannel;
		}

		public bool TryGetFusable(FusableSlot slot, out Fusable fusable)
		{
			return fusableComponents.TryGetValue((int)slot, out fusable);
		}

		/// <summary>
		/// When connected, the id comes from a slot whose Id is set. When not connected, only the
		/// figure slot is answered from the advertisement, returning true even if that id is
		/// INVALID.
		/// </summary>
		public bool TryGetFusableId(FusableSlot slot, out FusableId fusableId)
		{
			if (IsConnected)
			{
				//Can fetch from the Fusable attached
				Fusable fusable;
				if (fusableComponents.TryGetValue((int)slot, out fusable) && fusable.Id != null)
				{
					fusableId = fusable.Id;
					return true;
				}
			}
			else if (FusionCoreDiscoveredDevice != null)
			{
				//Can fetch from the device advertisement packet
				//We know the Figure Fusable ID ahead of time
				if (slot == FusableSlot.Figure)
				{
					fusableId = FusionCoreDiscoveredDevice.GetFigureFusableId();
					return true;
				}
			}
			fusableId = FusableId.INVALID;
			return false;
		}

		/// <summary>
		/// RequiresGuid moves to FetchingGuid, then to CanVerify, back to RequiresGuid on a bad
		/// reply, or to VerifiedFailed on an unknown revision. CanVerify becomes VerifiedSuccess
		/// directly with autoVerify, otherwise Verifying until the action reports a result. Success
		/// raises the attach event.
		/// </summary>
		private void VerifyFusableSlot(Fusable fusable, bool autoVerify)
		{
			if (fusable.VerificationState == FusableVerificationState.RequiresGuid && !eepromRequestInProgress)
			{
				// Ask Fusable EEPROM to fetch Signature and GUID
				fusable.VerificationState = FusableVerificationState.FetchingGuid;
				eepromRequestInProgress = true;
				GetEEPROMInfoData(fusable.Slot, delegate (FusionCoreMessage.Result result, byte[] replyData)
				{
					eepromRequestInProgress = false;
					if (result == FusionCoreMessage.Result.Success)
					{
						// Layout used: CRC at 0, revision at 4, fusable id from 12, a 48-byte
						// signature at 18 to 65 and LED configuration at 67 to 70, so at least 71
						// bytes are needed.
						if (replyData == null || replyData.Length < 71)
						{
							logger.LogError("Error fetching EEPromInfo for fusable slot " + fusable.Slot + " Invalid length: " + (replyData == null ? 0 : replyData.Length));
							// Returning to RequiresGuid makes the next Service call retry the
							// fetch.
							fusable.VerificationState = FusableVerificationState.RequiresGuid;
							return;
						}
						int receivedCrc = FusionCoreMessageUtil.ReadInt(replyData, 0);
						int computedCrc = CRC16.CRC16ccitt(replyData, 4, replyData.Length - 4, ushort.MaxValue);
						if (receivedCrc != computedCrc)
						{
							logger.LogError("Error fetching EEPromInfo for fusable slot " + fusable.Slot + " Crc Mismatch: " + receivedCrc + "!=" + computedCrc);
							fusable.VerificationState = FusableVerificationState.RequiresGuid;
						}
						else
						{
							int revision = FusionCoreMessageUtil.ReadInt(replyData, 4);
							bool isValidRevision = false;
							int revisionIndex = 0;
							while (revisionIndex < VALID_ACCESSORY_REVISIONS.Length)
							{
								if (revision == VALID_ACCESSORY_REVISIONS[revisionIndex])
								{
									isValidRevision = true;
									break;
								}
								revisionIndex++;
							}
							if (!isValidRevision)
							{
								logger.LogError("Error fetching EEPromInfo for fusable slot " + fusable.Slot + " Invalid version: " + revision);
								fusable.VerificationState = FusableVerificationState.VerifiedFailed;
							}
							else
							{
								int num6 = FusionCoreMessageUtil.ReadInt(replyData, 8);
								fusable.Id = FusableId.CreateFusableId(replyData, 12);
								byte[] signature = new byte[48];
								Array.Copy(replyData, 18, signature, 0, 48);
								fusable.EcdsaSignature = signature;
								fusable.SetLedConfiguration(new byte[4]
								{
								replyData[67],
								replyData[68],
								replyData[69],
								replyData[70]
								});
								fusable.VerificationState = FusableVerificationState.CanVerify;
							}
						}
					}
					else
					{
						// An error or timeout also retries on a later Service call.
						fusable.VerificationState = FusableVerificationState.RequiresGuid;
					}
				});
			}
			else if (fusable.VerificationState == FusableVerificationState.CanVerify)
			{
				if (autoVerify)
				{
					fusable.VerificationState = FusableVerificationState.VerifiedSuccess;
					if (_onFusableAttached != null)
					{
						_onFusableAttached(fusable.Slot, fusable);
					}
				}
				else
				{
					// Until a verification action is installed (the player's verifier comes with the
					// login), the fusable stays CanVerify and is looked at again on the next service.
					if (FusableVerificationAction != null)
					{
						fusable.VerificationState = FusableVerificationState.Verifying;
						// The action may answer later; the fusable stays Verifying until then, so
						// Service does not start it twice.
						FusableVerificationAction(fusable, delegate (FusableVerificationState verificationState)
						{
							fusable.VerificationState = verificationState;
							if (fusable.VerificationState == FusableVerificationState.VerifiedSuccess && _onFusableAttached != null)
							{
								_onFusableAttached(fusable.Slot, fusable);
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// The returned progress object is filled in by the flasher coroutine; while it flashes,
		/// sends that keep dropIfFlashing true are discarded.
		/// </summary>
		public FusionCoreFlasher.FlashProgress FlashCpus(byte[] radioFlashData, byte[] audioFlashData, bool eraseFirst = false)
		{
			FusionCoreFlasher.FlashProgress flashProgress = new FusionCoreFlasher.FlashProgress();
			MonoSingleton<Async>.Instance.StartCoroutine(flasher.FlashCpus(radioFlashData, audioFlashData, flashProgress, eraseFirst));
			return flashProgress;
		}
	}
}
