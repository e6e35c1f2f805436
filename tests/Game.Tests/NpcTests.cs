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
    public void TheServersBanditSpawnsNearThePlayerAggroesFightsAndLeavesCombatOutsideItsLeash()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;

        // At the entry the bandit's spawn point, 100 away, holds the server's bandit but spawns
        // nothing; 20 away it spawns on its point, outside its aggro radius of 8.
        var point = Object.FindObjectOfType<NPCSpawnPoint>();
        Assert.Equal(101, point.CurrentSpawnedCharacterID());
        Assert.Null(Object.FindObjectOfType<CombatNPCControl>());
        var bandit = CombatTests.GoTo(100f);
        Assert.Same(point, bandit.SpawnPoint());
        Assert.Equal(Startup.NPCSpawnPoints[0], bandit.transform.position);
        EngineHost.RunFrames(60);
        Assert.False(bandit.CombatHandler().IsInCombat());

        // 7 from it, it is alerted, then enters combat, runs at the player and hits it. (Whether its
        // stunning blow lands is rolled, and the unlucky player dies first: not waited for.)
        Teleport(113f);
        Assert.True(Engine.RunUntil(() => bandit.CombatHandler().IsAlerted()));
        Assert.True(Engine.RunUntil(() => bandit.CombatHandler().IsInCombat()));
        Assert.Same(player, bandit.CombatHandler().CurrentTarget());
        Assert.True(Engine.RunUntil(() => CombatTests.Health(player) < player.GetStatsComponent().MaxHealth()));
        Assert.True((bandit.transform.position - point.transform.position).magnitude > 1f);

        // Beyond its leash of 20 from its point it leaves combat and goes back to its point.
        Teleport(60f);
        Assert.True(Engine.RunUntil(() => !bandit.CombatHandler().IsInCombat()));
        Assert.True(Engine.RunUntil(() => (bandit.transform.position - point.transform.position).magnitude < 1f));
        ZoneTests.QuitToTitle();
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
        Assert.Equal(50f, CombatTests.Health(bandit));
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
    public void AfterAZoneReloadAKilledBanditComesBackAfterItsOwnKillsRespawnTime()
    {
        // Killed, then the zone reloaded five seconds on, with the bandit placed again.
        ZoneTests.EnterZone();
        var bandit = CombatTests.GoTo(100f);
        bandit.ApplyDamage(PlayerBase.Player, Element.None, 1000f, DamageHealFlags.Ability, -1, 0);
        EngineHost.RunFrames(300);
        GameCoreClient.TransitionToZone(1);
        Assert.True(Engine.RunUntil(() => GameCoreClient.isLoading));
        Assert.True(Engine.RunUntil(() => !GameCoreClient.isLoading && PlayerBase.Player != null));

        // Killed again: it comes back after its point's 30 seconds from this kill.
        bandit = CombatTests.GoTo(100f);
        bandit.ApplyDamage(PlayerBase.Player, Element.None, 1000f, DamageHealFlags.Ability, -1, 0);
        float killed = Time.time;
        Assert.True(Engine.RunUntil(() => Startup.KilledNPCs.Count == 1));
        Assert.True(EngineHost.RunUntil(() => bandit.gameObject.activeSelf && !bandit.IsDead(), 60 * 35, 1));
        Assert.InRange(Time.time - killed, 30f, 31f);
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
        Assert.Equal(50f, CombatTests.Health(again));
        ZoneTests.QuitToTitle();
    }

    /// <summary>With an off hand stronger than its main hand (set here on the loaded config, as no
    /// NPC in the data holds two weapons), the bandit leads with the stronger hand and each hand keeps
    /// its own damage per second: the leading hand's rate is fitted to the other's (0.7 to 0.75 a
    /// second) and its hits shrink to match.</summary>
    [Fact]
    public void ABanditWithAStrongerOffHandKeepsEachHandsDamagePerSecond()
    {
        var config = GameCore.CharacterDatabase.GetNPC(101);
        var offHand = config.offHandWeapon;
        config.offHandWeapon = new NPCWeaponConfig { DPSSplit = 2f, attackRate = 0.7f, weaponItemID = 10 };
        try
        {
            ZoneTests.EnterZone();
            var hands = CombatTests.GoTo(100f).CombatHandler().AutoAttackHandler();
            Assert.True(hands.IsDualWielding());
            Assert.True(hands.m_Entries[1].m_DPS > 0f);
            Assert.Equal(2f * hands.m_Entries[1].m_DPS, hands.m_Entries[0].m_DPS, 3);
            Assert.Equal(0.75f, hands.AttackRate(0), 3);
            Assert.Equal(1.5f, hands.AttackRate(1), 3);
            for (int hand = 0; hand < 2; hand++)
            {
                Assert.Equal(hands.m_Entries[hand].m_DPS, hands.WeaponDamage(hand) * hands.AttackRate(hand), 3);
            }
            ZoneTests.QuitToTitle();
        }
        finally
        {
            config.offHandWeapon = offHand;
        }
    }
}
