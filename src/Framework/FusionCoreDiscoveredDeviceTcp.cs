/*
 * Presents the TCP endpoint as a found device with fixed contents: a figure, plus accessories in
 * LeftHand, RightHand and Back given as partial ids whose line and serial number are zero. Connect
 * opens a FusionCoreConnectionTcp to the stored host and port, and the identity getters return
 * constants.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Framework
{
	public class FusionCoreDiscoveredDeviceTcp : FusionCoreDiscoveredDevice
	{
		private readonly string host;
		private readonly int port;

		private FusableId figureId;
		private Dictionary<FusableSlot, FusableId> discoveredAccessories;

		public FusionCoreDiscoveredDeviceTcp(string _host, int _port)
		{
			// Group 1 and model 1 pack to 0x1040.
			figureId = new FusableId(0, 1, 1, 0);
			discoveredAccessories = new Dictionary<FusableSlot, FusableId>()
			{
				{ FusableSlot.LeftHand, FusableId.CreatePartialFusableId(2, 1) },
				{ FusableSlot.RightHand, FusableId.CreatePartialFusableId(2, 1) },
				{ FusableSlot.Back, FusableId.CreatePartialFusableId(3, 1) },
			};

			host = _host;
			port = _port;
		}

		public override IEnumerable<KeyValuePair<FusableSlot, FusableId>> ListFusables
		{
			get
			{
				// The figure is yielded first but is not in discoveredAccessories, so
				// GetFusableGroup and GetFusableModel return 0 for the Figure slot.
				yield return new KeyValuePair<FusableSlot, FusableId>(FusableSlot.Figure, figureId);

				foreach (var pair in discoveredAccessories)
				{
					yield return pair;
				}
			}
		}

		public override FusionCoreConnection Connect(FusionCoreConnection.OnMessageReceived _onMessageReceived)
		{
			return new FusionCoreConnectionTcp(_onMessageReceived, host, port);
		}

		public override long GetLastSeen()
		{
			// Returns the current time, so the device always looks as if it was just seen.
			return DateTimeExt.UnixTimeMS();
		}

		public override string GetName()
		{
			return host + ":" + port;
		}

		public override uint GetUniqueId()
		{
			return 0x01FFFFFF;
		}

		public override byte[] GetMacAddress()
		{
			return new byte[] { 0xF0, 0x15, 0xB9, 0xFF, 0xFF, 0xF0 };
		}

		public override byte GetFlags()
		{
			return 0x00;
		}

		public override uint GetFusableGroup(FusableSlot slot)
		{
			FusableId fusable;

			if (discoveredAccessories.TryGetValue(slot, out fusable))
			{
				return fusable.FusableGroupId;
			}

			return 0;
		}

		public override uint GetFusableModel(FusableSlot slot)
		{
			FusableId fusable;

			if (discoveredAccessories.TryGetValue(slot, out fusable))
			{
				return fusable.FusableModelId;
			}

			return 0;
		}

		public override FusableId GetFigureFusableId()
		{
			return figureId;
		}

		public override bool IsValidFusionCore()
		{
			return true;
		}
	}
}
