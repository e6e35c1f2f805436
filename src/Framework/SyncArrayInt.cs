/*
 * Fixes the synced array's element type to int and passes None as the base array's type-name
 * handling.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;


namespace Framework {
	[Serializable]
	public class SyncArrayInt : SyncArray<int> {

		public SyncArrayInt(bool isServer, int capacity = 0, bool disableElementCallbacksOnInitialSync = false) : base(isServer, NetworkTypeNameHandling.None, capacity , disableElementCallbacksOnInitialSync) {
		}
	}
	
}
