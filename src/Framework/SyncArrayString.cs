/*
 * Fixes the synced array's element type to string and passes None as the base array's type-name
 * handling.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;


namespace Framework {
	[Serializable]
	public class SyncArrayString : SyncArray<string> {

		public SyncArrayString(bool isServer, int capacity = 0, bool disableElementCallbacksOnInitialSync = false) : base(isServer, NetworkTypeNameHandling.None, capacity , disableElementCallbacksOnInitialSync) {
		}
	}
	
}
