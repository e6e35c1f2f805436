using System.Linq;
using UnityEngine;
using Xunit;

public class DamageTests
{
    /// <summary>The hit marks that show the text, as the HUD's hit-mark manager made them.</summary>
    static int Marks(string text)
    {
        return Object.FindObjectsOfType<UIHitmark>().Count(mark => mark.m_Text.text == text);
    }

    [Fact]
    public void CritsMultiplyByTheAttackersKindDodgesAndBlocksStopTheHitButNeverWhenStunned()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var stats = player.GetStatsComponent();
        var bandit = CombatTests.GoTo(100f);

        // A critical chance of 100% more crits every hit: the player's hit doubles, the bandit's
        // counts 1.25; a hit that cannot crit does not.
        stats.m_CurrentAdditiveAbilityStats.SetValue(StatsComponent.Stat.CriticalChance, 1f);
        bandit.GetStatsComponent().m_CurrentAdditiveAbilityStats.SetValue(StatsComponent.Stat.CriticalChance, 1f);
        Assert.Equal(20f, bandit.ApplyDamage(player, Element.None, 10f, DamageHealFlags.None, -1, 0));
        Assert.Equal(10f, bandit.ApplyDamage(player, Element.None, 10f, DamageHealFlags.CannotCrit, -1, 0));
        Assert.Equal(12.5f, player.ApplyDamage(bandit, Element.None, 10f, DamageHealFlags.None, -1, 0));
        Assert.Equal(20f, CombatTests.Health(bandit));
        stats.m_CurrentAdditiveAbilityStats.SetValue(StatsComponent.Stat.CriticalChance, 0f);
        bandit.GetStatsComponent().m_CurrentAdditiveAbilityStats.SetValue(StatsComponent.Stat.CriticalChance, 0f);

        // With a dodge rating past any roll the player dodges each directed hit, unless it bypasses
        // dodge or the player is stunned.
        var hit = DamageHealFlags.Directed | DamageHealFlags.CannotCrit | DamageHealFlags.BypassReflect;
        float health = CombatTests.Health(player);
        stats.m_CurrentStats.SetValue(StatsComponent.Stat.Dodge_Chance, 1e9f);
        Assert.Equal(0f, player.ApplyDamage(bandit, Element.None, 10f, hit | DamageHealFlags.BypassBlock, -1, 0));
        Assert.Equal(1, Marks("Dodged!"));
        Assert.Equal(health, CombatTests.Health(player));
        Assert.Equal(10f, player.ApplyDamage(bandit, Element.None, 10f, hit | DamageHealFlags.BypassBlock | DamageHealFlags.BypassDodge, -1, 0));
        stats.ModifyStunCount(1);
        Assert.Equal(10f, player.ApplyDamage(bandit, Element.None, 10f, hit | DamageHealFlags.BypassBlock, -1, 0));
        stats.m_CurrentStats.SetValue(StatsComponent.Stat.Dodge_Chance, 0f);

        // A block is rolled at 35% (no shield held): the block roll is the only roll of such a hit,
        // so the random stream is seeded to a roll under it. Blocked, the rating (100, to the power
        // 1.018 at level 1) takes all of the hit; stunned, the player cannot block.
        int seed = 0;
        do { RandomNumber.SetSeed(++seed); } while (RandomNumber.FloatValue() >= 0.35f);
        stats.m_CurrentStats.SetValue(StatsComponent.Stat.Block_Rating, 100f);
        health = CombatTests.Health(player);
        RandomNumber.SetSeed(seed);
        Assert.Equal(10f, player.ApplyDamage(bandit, Element.None, 10f, hit | DamageHealFlags.BypassDodge, -1, 0));
        stats.ModifyStunCount(-1);
        RandomNumber.SetSeed(seed);
        Assert.Equal(0f, player.ApplyDamage(bandit, Element.None, 100f, hit | DamageHealFlags.BypassDodge, -1, 0));
        Assert.Equal(1, Marks("Blocked!"));
        Assert.Equal(health - 10f, CombatTests.Health(player));

        // A roll of 35% or more is no block: the whole hit lands.
        do { RandomNumber.SetSeed(++seed); } while (RandomNumber.FloatValue() < 0.35f);
        RandomNumber.SetSeed(seed);
        Assert.Equal(100f, player.ApplyDamage(bandit, Element.None, 100f, hit | DamageHealFlags.BypassDodge | DamageHealFlags.NoKill, -1, 0));
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void AHitsRolledPickupStaysUntilTappedAndHealsThePlayer()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var bandit = CombatTests.GoTo(100f);
        player.ApplyDamage(bandit, Element.None, 30f, DamageHealFlags.CannotCrit, -1, 0);

        // A manual attack rolls a pickup at 5% (its roll is the hit's first): seeded to a roll under it,
        // a health orb drops at the bandit and stays.
        int seed = 0;
        do { RandomNumber.SetSeed(++seed); } while (RandomNumber.FloatValue() >= 0.05f);
        RandomNumber.SetSeed(seed);
        bandit.ApplyDamage(player, Element.None, 1f, DamageHealFlags.ManualAttack | DamageHealFlags.CannotCrit, -1, 0);
        var pickup = Object.FindObjectOfType<CombatPickup>();
        Assert.NotNull(pickup);
        EngineHost.RunFrames(120);
        Assert.True(pickup.gameObject.activeInHierarchy && !pickup.IsFadingOut());

        // Tapped, it flies to the player and heals a fifth of the player's health (module 4).
        ZoneTests.Tap(pickup.transform.position + Vector3.up * 1.3f);
        Assert.True(Engine.RunUntil(() => Marks("20") == 1));
        Assert.True(Engine.RunUntil(() => !pickup.gameObject.activeInHierarchy || pickup.IsFadingOut()));
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void ShieldsAbsorbInTurnZeroDamageIsImmuneAndSilenceCountsItsSources()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var stats = player.GetStatsComponent();
        var bandit = CombatTests.GoTo(100f);
        var hit = DamageHealFlags.CannotCrit;
        float health = CombatTests.Health(player);

        // Two shields, of 15 and 10, absorb hits in the order they were raised; the hit mark shows
        // the hit in full, the returned damage is what got through.
        var first = new AbilityEffect();
        var second = new AbilityEffect();
        stats.RegisterShield(first, 15f);
        stats.RegisterShield(second, 10f);
        Assert.Equal(0f, player.ApplyDamage(bandit, Element.None, 12f, hit, -1, 0));
        Assert.Equal(1, Marks("12"));
        Assert.Equal(health, CombatTests.Health(player));
        Assert.Equal(0f, player.ApplyDamage(bandit, Element.None, 8f, hit, -1, 0));
        Assert.True(stats.CheckShieldIntegrity(second));
        Assert.False(stats.CheckShieldIntegrity(first));
        Assert.Equal(3f, player.ApplyDamage(bandit, Element.None, 8f, hit, -1, 0));
        Assert.False(stats.CheckShieldIntegrity(second));
        Assert.Equal(health - 3f, CombatTests.Health(player));
        stats.DeregisterShield(first);
        stats.DeregisterShield(second);

        // A hit that comes to nothing shows "Immune!" and does not hurt; any less than one is one.
        Assert.Equal(0f, player.ApplyDamage(bandit, Element.None, 0f, hit, -1, 0));
        Assert.Equal(1, Marks("Immune!"));
        Assert.Equal(1f, player.ApplyDamage(bandit, Element.None, 0.01f, hit, -1, 0));
        Assert.Equal(health - 4f, CombatTests.Health(player));

        // Silence counts its sources: the fireball is refused until each has ended, and a count
        // below zero is reported and held at zero.
        var fireball = player.PlayerCombatHandler().UsedAbilityHandler(1);
        stats.ModifySilenceCount(1);
        stats.ModifySilenceCount(1);
        stats.ModifySilenceCount(-1);
        Assert.Equal(AbilityStatus.Silenced, player.PlayerCombatHandler().IsAbilityAvailable(fireball));
        stats.ModifySilenceCount(-1);
        Assert.False(stats.IsSilenced());
        Assert.Equal(new[] { "Silence counter is negative!" }, CombatTests.Logged(LogType.Error, () => stats.ModifySilenceCount(-1)));
        stats.ModifySilenceCount(1);
        Assert.True(stats.IsSilenced());
        stats.ModifySilenceCount(-1);
        Assert.False(stats.IsSilenced());
        ZoneTests.QuitToTitle();
    }
}
