/*
 * Declares a network-synced int-to-int dictionary type and a client behaviour, registered under
 * the sync id "CardOwnership", that holds one auto-synced instance of it.
 */
using System;
using Newtonsoft.Json.Linq;
using Framework;

[Serializable]
public class CardOwnershipSyncDictionary : SyncDictionary<int, int> {
	public CardOwnershipSyncDictionary(bool isServer) : base(isServer, NetworkTypeNameHandling.Auto, false) { }
}

public abstract class CardOwnership : NetworkBehaviour {

}

[NetworkSyncId("CardOwnership")]
public class CardOwnershipClient : CardOwnership {
	[SyncAuto]
	[UnityEngine.SerializeField]
	public CardOwnershipSyncDictionary cardOwnership = new CardOwnershipSyncDictionary(false);
}
