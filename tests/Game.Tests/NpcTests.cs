using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class NpcTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    static void Teleport(float z)
    {
        PlayerBase.Player.GraphTeleport(new Vector3(10f, 0f, z), Quaternion.identity);
    }

    [Fact]
    public void AKilledBanditIsPooledTheServerRespawnsItAndDespawnsIt()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var bandit = CombatTests.GoTo(100f);
        var point = bandit.SpawnPoint();

        // Killed, it plays its death, then goes back to the pool; its point waits for the server.
        bandit.ApplyDamage(player, Element.None, 1000f, DamageHealFlags.Ability, -1, 0);
        Assert.True(bandit.IsDead());
        Assert.Equal(-1, point.CurrentSpawnedCharacterID());
        Assert.True(Engine.RunUntil(() => !bandit.gameObject.activeSelf));
        Assert.Null(Object.FindObjectOfType<CombatNPCControl>());

        // After the point's respawn time the server places a bandit there again: the pooled one
        // comes back at full health.
        Startup.SpawnNPCs(Engine.Server, Connection);
        Assert.True(Engine.RunUntil(() => bandit.gameObject.activeSelf));
        Assert.False(bandit.IsDead());
        Assert.Equal(200f, CombatTests.Health(bandit));
        Assert.Same(bandit, Object.FindObjectOfType<CombatNPCControl>());

        // A character ID of -1 despawns it.
        var despawn = new NPCSpawnListEntry();
        despawn.Set(point.m_Hash, -1);
        Engine.Server.SendRPC(Connection, Connection.networkEntity, "SpawnNPCs", null, new[] { despawn }.ToList());
        Assert.True(Engine.RunUntil(() => !bandit.gameObject.activeSelf));
        Assert.Equal(-1, point.CurrentSpawnedCharacterID());
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void AfterAZoneReloadTheCharacterPoolsKeepTickingAndTheBanditSpawnsAgain()
    {
        ZoneTests.EnterZone();
        var bandit = CombatTests.GoTo(100f);

        // Reloading the zone frees the bandit with the old level; the pools then tick on.
        GameCoreClient.TransitionToZone(1);
        Assert.True(Engine.RunUntil(() => GameCoreClient.isLoading));
        Assert.True(Engine.RunUntil(() => !GameCoreClient.isLoading && PlayerBase.Player != null));
        Assert.True(bandit == null);
        Assert.Empty(CombatTests.Logged(LogType.Exception, () => EngineHost.RunFrames(1000)));

        var again = CombatTests.GoTo(100f);
        Assert.Equal(200f, CombatTests.Health(again));
        ZoneTests.QuitToTitle();
    }
}
