/*
 * Registers itself as GameCoreClient.UserClient while enabled and clears that reference on
 * disable. displayName is kept in sync by the network layer.
 */
using UnityEngine;
using Framework;

[NetworkSyncId("User")]
public class UserClient : NetworkBehaviour
{
	public CharacterClient selectedCharacter;

    [SyncAuto]
    public DisplayNameRef displayName = new DisplayNameRef();
    
    void OnEnable()
    {
        GameCoreClient.UserClient = this;
    }

    void OnDisable()
    {
        GameCoreClient.UserClient = null;
    }
}
