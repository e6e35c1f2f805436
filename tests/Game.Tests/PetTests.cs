using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class PetTests
{
    [Fact]
    public void ASummonedPupFollowsThePlayerASecondSummonIsRefusedAndDismissedItDies()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var state = GameCoreClient.PlayerStateClient;

        // The player activates the pup: the server gives it a profile at level 1 and summons it
        // beside the player, which logs no error.
        Assert.Empty(CombatTests.Logged(LogType.Error, () =>
        {
            state.ActivatePet(103);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<PetControl>() != null));
        }));
        var pup = Object.FindObjectOfType<PetControl>();
        Assert.Same(player, pup.Owner());
        Assert.Equal(CharacterBase.PetType.StandardSpiritAndBattleStone, pup.m_PetType);
        Assert.InRange((pup.transform.position - player.transform.position).magnitude, 1f, 3f);

        // Its stats come from its profile's level and its owner.
        var stats = Assert.IsType<PetStatsComponent>(pup.GetStatsComponent());
        Assert.Equal(1, pup.PetProfile().m_Level);
        Assert.Equal(pup.PetProfile().m_Level, pup.m_CharacterLevel);
        Assert.True(stats.MaxHealth() > 0f);
        Assert.Equal(stats.MaxHealth(), stats.m_CurrentHealth);
        Assert.True(stats.m_CurrentStats.Value(StatsComponent.Stat.DPS) > 0f);

        // It follows the player as the player runs off.
        player.RunToTarget(new Vector3(10f, 0f, 40f));
        Assert.True(Engine.RunUntil(() => player.transform.position.z > 38f));
        Assert.True(Engine.RunUntil(() => pup.transform.position.z > 35f));
        Assert.InRange((pup.transform.position - player.transform.position).magnitude, 0f, 5f);

        // A second summon is refused: the one pup stays.
        state.ActivatePet(103);
        EngineHost.RunUntil(() => false, 30, 1);
        Assert.Same(pup, Object.FindObjectsOfType<PetControl>().Single());

        // Dismissed, it dies and goes back to the pool.
        state.DismissPet();
        Assert.True(Engine.RunUntil(() => pup.IsDead()));
        Assert.True(Engine.RunUntil(() => !pup.gameObject.activeSelf));

        // Summoned again and killed in a fight, it is no longer the active pet, so the pets page offers
        // to summon it.
        state.ActivatePet(103);
        Assert.True(Engine.RunUntil(() => state.m_CurrentActivePetID.Value == 103 && Object.FindObjectOfType<PetControl>() != null));
        pup = Object.FindObjectOfType<PetControl>();
        pup.ApplyDamage(CombatTests.GoTo(106f), Element.None, 10000f, DamageHealFlags.Ability, -1, 0);
        Assert.True(pup.IsDead());
        Assert.True(Engine.RunUntil(() => state.m_CurrentActivePetID.Value == 0));
        ZoneTests.QuitToTitle();
    }

    /// <summary>With an off hand stronger than its main hand (set here on the loaded config, as no
    /// pet in the data holds two weapons), the pup's hands each keep their share of its damage per
    /// second.</summary>
    [Fact]
    public void APupWithAStrongerOffHandKeepsEachHandsShareOfItsDamagePerSecond()
    {
        var config = GameCore.CharacterDatabase.GetNPC(103);
        var mainHand = config.mainWeapon;
        var offHand = config.offHandWeapon;
        config.mainWeapon = new NPCWeaponConfig { DPSSplit = 1f, attackRate = 1.5f, weaponItemID = 10 };
        config.offHandWeapon = new NPCWeaponConfig { DPSSplit = 2f, attackRate = 1.5f, weaponItemID = 10 };
        try
        {
            ZoneTests.EnterZone();
            GameCoreClient.PlayerStateClient.ActivatePet(103);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<PetControl>() != null));
            var hands = Object.FindObjectOfType<PetControl>().CombatHandler().AutoAttackHandler();
            Assert.True(hands.IsDualWielding());
            Assert.True(hands.m_Entries[1].m_DPS > 0f);
            Assert.Equal(2f * hands.m_Entries[1].m_DPS, hands.m_Entries[0].m_DPS, 3);
            ZoneTests.QuitToTitle();
        }
        finally
        {
            config.mainWeapon = mainHand;
            config.offHandWeapon = offHand;
        }
    }
}
