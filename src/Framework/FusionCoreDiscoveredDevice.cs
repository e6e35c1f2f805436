/*
 * Abstract description of one device found by a scan: its identity, name, flags, last-seen time
 * and the fusable in each slot, plus Connect, which opens a FusionCoreConnection that passes
 * incoming messages to the given delegate.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Framework
{
	public abstract class FusionCoreDiscoveredDevice
	{
		protected static readonly Logger logger = Logging.GetLogger(typeof(FusionCoreDiscoveredDevice));

		public abstract IEnumerable<KeyValuePair<FusableSlot, FusableId>> ListFusables { get; }
		public abstract FusionCoreConnection Connect(FusionCoreConnection.OnMessageReceived _onMessageReceived);
		public abstract long GetLastSeen();
		public abstract string GetName();
		public abstract uint GetUniqueId();
		public abstract byte[] GetMacAddress();
		public abstract byte GetFlags();
		public abstract uint GetFusableGroup(FusableSlot slot);
		public abstract uint GetFusableModel(FusableSlot slot);
		public abstract FusableId GetFigureFusableId();
		public abstract bool IsValidFusionCore();
	}
}
