/*
 * Network-synced component holding a character's database ID and name.
 */
using Framework;

[NetworkSyncId("character")]
public class CharacterProxyClient : NetworkBehaviour
{
	[SyncAuto] public SyncValueInt m_CharacterDatabaseID = new SyncValueInt();
	[SyncAuto] public SyncString characterName = new SyncString();
}
