using System.Linq;
using System.Reflection;
using Framework;
using UnityEngine;
using Xunit;

public class StatsTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    [Fact]
    public void HeldItemsRecalculateDPSAndGearScoreAndALevelUpRefillsHealth()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var stats = player.GetStatsComponent();
        var attachments = player.CharacterAttachmentHandler();
        Assert.Equal(0f, stats.m_CurrentStats.Value(StatsComponent.Stat.DPS));
        Assert.Equal(0f, stats.m_CurrentStats.Value(StatsComponent.Stat.GearScore));

        // The server has the player hold the sword: its model hangs from the right wrist, and the
        // stats take its damage.
        CombatTests.Equip(10, 1);
        Assert.Equal(10, attachments.GetItem(AttachSlot.RightHand).id);
        var wrist = player.gameObject.FindChildTransformContaining("rWristAttachment");
        Assert.Equal("EmberSword(Clone)", wrist.GetChild(0).name);
        float swordDPS = stats.m_CurrentStats.Value(StatsComponent.Stat.DPS);
        Assert.True(swordDPS > 0f);
        Assert.Equal(swordDPS, player.CombatHandler().AutoAttackHandler().m_Entries[1].m_DPS);

        // A shield in the left hand adds ten a level to the gear score, times 1.6.
        CombatTests.Equip(11, 0);
        Assert.Equal(11, attachments.GetItem(AttachSlot.LeftHand).id);
        Assert.Equal(16f, stats.m_CurrentStats.Value(StatsComponent.Stat.GearScore));

        // Putting the sword away takes its damage with it.
        var inventory = Startup.OnCharacter<PlayerInventoryClient>(Connection);
        CombatTests.Held(inventory)[1] = -1;
        Engine.Server.UpdateEntities(Connection, inventory.GetComponent<NetworkEntity>());
        Assert.True(Engine.RunUntil(() => attachments.GetItem(AttachSlot.RightHand) == null));
        Assert.Equal(0f, stats.m_CurrentStats.Value(StatsComponent.Stat.DPS));
        Assert.True(Engine.RunUntil(() => wrist.childCount == 0));

        // Hurt, the player reaches level 2: stats are recalculated for it and health refilled.
        player.ApplyDamage(player, Element.None, 30f, DamageHealFlags.Ability, -1, 0);
        Assert.True(stats.m_CurrentHealth < stats.MaxHealth());
        var state = Startup.OnCharacter<PlayerStateClient>(Connection);
        ((SyncValueInt)typeof(PlayerState).GetField("playerLevel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(state)).Value = 2;
        Engine.Server.UpdateEntities(Connection, state.GetComponent<NetworkEntity>());
        Assert.True(Engine.RunUntil(() => player.CharacterLevel() == 2));
        Assert.Equal(stats.MaxHealth(), stats.m_CurrentHealth);
        Assert.Equal(32f, stats.m_CurrentStats.Value(StatsComponent.Stat.GearScore));
        ZoneTests.QuitToTitle();
    }
}
