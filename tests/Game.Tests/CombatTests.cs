using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    /// <summary>The server puts the item, with the corestone socketed if one is given, into the
    /// attachment inventory and has the character hold it in the slot (0 left hand, 1 right hand, 2
    /// back).</summary>
    public static void Equip(int itemID, int slot, int corestoneID = 0)
    {
        var inventory = Startup.OnCharacter<PlayerInventoryClient>(Connection);
        inventory.Attachments().Add(new SyncableAttachmentItem(AccessoryId.INVALID, 1, itemID, corestoneID));
        Held(inventory)[slot] = inventory.Attachments().Count - 1;
        Engine.Server.UpdateEntities(Connection, inventory.GetComponent<NetworkEntity>());
        Assert.True(Engine.RunUntil(() => GameCoreClient.PlayerInventoryClient.Attachments().Count == inventory.Attachments().Count));
    }

    /// <summary>The held attachment indices of the server's copy of the inventory.</summary>
    public static SyncArrayInt Held(PlayerInventoryClient inventory)
    {
        return (SyncArrayInt)typeof(PlayerInventory).GetField("m_CurrentAttachmentIndices", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(inventory);
    }

    /// <summary>In the zone, the player goes to the point on the line to the map's bandit (120 along
    /// z), facing it; the bandit is spawned once the player is within 75 of its spawn point.</summary>
    public static NPCControl GoTo(float z)
    {
        PlayerBase.Player.GraphTeleport(new Vector3(10f, 0f, z), Quaternion.identity);
        // It shows from the frame after its spawn.
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<CombatNPCControl>() != null && Object.FindObjectOfType<CombatNPCControl>().Renderer().enabled));
        return Object.FindObjectOfType<CombatNPCControl>();
    }

    public static Button Button(int index)
    {
        return Object.FindObjectsOfType<AbilityButton>().Single(button => button.m_Index == index).GetComponent<Button>();
    }

    public static float Health(ControllableCharacterBase character)
    {
        return character.GetStatsComponent().m_CurrentHealth;
    }

    /// <summary>The messages of the type that are logged while the action runs.</summary>
    public static List<string> Logged(LogType logType, System.Action action)
    {
        var messages = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == logType) messages.Add(message); };
        Application.logMessageReceived += log;
        try { action(); }
        finally { Application.logMessageReceived -= log; }
        return messages;
    }

    [Fact]
    public void TheFireballButtonCastsAtTheCycledTargetAndTheSwordAutoAttacksIt()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var combat = player.PlayerCombatHandler();
        Equip(10, 1);
        var bandit = GoTo(106f);
        var fireball = combat.UsedAbilityHandler(1);
        Assert.Equal(2, fireball.m_Ability.m_ID);
        Assert.True(Engine.RunUntil(() => Button(1).interactable));

        // With no target, the press cycles to the bandit in view and casts for its cast time of a
        // second, hastened by the player's stats.
        Button(1).onClick.Invoke();
        Assert.Same(bandit, combat.CurrentTarget());
        Assert.True(fireball.m_CastTimer.IsRunning());
        Assert.Equal(combat.CalcCastTime(fireball.m_Ability), fireball.m_CastTimer.Duration());
        Assert.InRange(fireball.m_CastTimer.Duration(), 0.5f, 1f);
        Assert.Equal(50f, Health(bandit));
        Assert.True(Engine.RunUntil(() => !fireball.m_CastTimer.IsRunning()));

        // Then the six second cooldown runs by the clock, and the fireball flies to the bandit.
        Assert.Equal(AbilityStatus.Unavailable, combat.IsAbilityAvailable(fireball));
        Assert.Equal(combat.CalcCooldownTime(fireball.m_Ability), fireball.CooldownTimer().Duration());
        Assert.InRange(fireball.CooldownTimer().RemainingTime(), 4f, 6f);
        Assert.True(Engine.RunUntil(() => Health(bandit) < 50f));
        float afterFireball = Health(bandit);

        // The player is in combat with it, runs to it and the sword's auto attack hits it.
        Assert.True(combat.IsInCombat());
        Assert.True(Engine.RunUntil(() => combat.HasAttacked() && Health(bandit) < afterFireball));
        Assert.True((player.transform.position - bandit.transform.position).magnitude < 5f);
        ZoneTests.QuitToTitle();
    }

    /// <summary>The HUD's find-target button, up while nothing is targeted, targets the bandit in view;
    /// the player's own panel targets the player.</summary>
    [Fact]
    public void TheFindTargetButtonAndThePlayersPanelPickTheTarget()
    {
        ZoneTests.EnterZone();
        var combat = PlayerBase.Player.PlayerCombatHandler();
        var windows = InGame.Screen<UIProxy>().m_GameHudRoot.GetComponentsInChildren<UITargetWindow>();
        var bandit = GoTo(106f);
        Assert.True(Engine.RunUntil(() => windows[1].m_FindTargetButton.activeSelf));
        Engine.Press(windows[1].m_FindTargetButton.GetComponent<Button>());
        Assert.True(Engine.RunUntil(() => combat.CurrentTarget() == bandit));
        Engine.Press(windows[0].GetComponentInChildren<UITarget>().GetComponent<Button>());
        Assert.Same(PlayerBase.Player, combat.CurrentTarget());
        ZoneTests.QuitToTitle();
    }

    /// <summary>A target window with the aggro slots but no panel for the player's target (the HUD's,
    /// set so as it loads) shows the bandit in combat in a slot.</summary>
    [Fact]
    public void AnAggroWindowWithoutAPlayerTargetPanelShowsTheBanditInCombat()
    {
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> aggroOnly = (scene, mode) =>
        {
            if (scene.name != "HUDScene") return;
            scene.GetRootGameObjects()[0].GetComponentsInChildren<UITargetWindow>(true).Single(window => window.name == "AggroWindow").m_ShowPlayerTarget = false;
        };
        SceneManager.sceneLoaded += aggroOnly;
        try
        {
            ZoneTests.EnterZone();
        }
        finally
        {
            SceneManager.sceneLoaded -= aggroOnly;
        }
        var windows = InGame.Screen<UIProxy>().m_GameHudRoot.GetComponentsInChildren<UITargetWindow>();
        Assert.False(windows[1].m_ShowPlayerTarget);
        var bandit = GoTo(106f);
        PlayerBase.Player.GraphTeleport(new Vector3(10f, 0f, 113f), Quaternion.identity);
        Assert.True(Engine.RunUntil(() => bandit.CombatHandler().IsInCombat()));
        Assert.True(Engine.RunUntil(() => windows[1].GetComponentsInChildren<UITarget>().Any(panel => panel.m_Text.text == bandit.name)));
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void AnAbilityWithoutItsWeaponIsRefusedAndItsButtonShowsWhy()
    {
        ZoneTests.EnterZone();
        var combat = PlayerBase.Player.PlayerCombatHandler();
        var stunningBlow = combat.UsedAbilityHandler(2);
        Assert.Equal(ConditionalData.WieldType.Melee, stunningBlow.m_Ability.m_RequiredItemType);

        // Empty handed, the melee ability is refused and its button shows the missing item.
        Assert.Equal(AbilityStatus.ItemRequirementNotMet, combat.IsAbilityAvailable(stunningBlow));
        var button = Button(2).GetComponent<AbilityButton>();
        Assert.True(Engine.RunUntil(() => button.m_AbilityBlocker.GetComponentInChildren<Image>().enabled));
        Assert.False(Button(2).interactable);
        Assert.Same(GameCoreClient.AbilityManager.GetAbilityUnavailableIcon(AbilityStatus.ItemRequirementNotMet), button.m_AbilityBlocker.GetComponentInChildren<UISplineSprite>().sprite);
        Assert.NotNull(button.m_AbilityBlocker.GetComponentInChildren<UISplineSprite>().sprite);

        // With the sword in hand it can be used.
        Equip(10, 1);
        Assert.True(Engine.RunUntil(() => Button(2).interactable));
        Assert.NotEqual(AbilityStatus.ItemRequirementNotMet, combat.IsAbilityAvailable(stunningBlow));
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void AnAbilityOutOfRangeIsQueuedAndCastOnceThePlayerHasRunInRange()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var combat = player.PlayerCombatHandler();
        var bandit = GoTo(95f);
        var fireball = combat.UsedAbilityHandler(1);

        // 25 away, beyond the fireball's 15 and both characters' reach of 1: the press queues it and
        // the player runs at the bandit.
        Button(1).onClick.Invoke();
        Assert.Same(bandit, combat.CurrentTarget());
        Assert.Same(fireball, player.QueuedAbilityHandler());
        Assert.False(fireball.m_CastTimer.IsRunning());
        Assert.True(Engine.RunUntil(() => fireball.m_CastTimer.IsRunning()));
        float distance = (bandit.transform.position - player.transform.position).magnitude;
        Assert.InRange(distance, 10f, 17f);
        Assert.Null(player.QueuedAbilityHandler());
        Assert.True(Engine.RunUntil(() => Health(bandit) < 50f));
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void DamageTakesTheElementsStunBlowsAndHealsStopAtMaxHealthAndTheKillingBlowReachesTheServer()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var combat = player.PlayerCombatHandler();
        Equip(10, 1);
        var bandit = GoTo(117f);
        var stats = bandit.GetStatsComponent();

        // Before the bandit is alerted, the stunning blow stuns it, not the player, for its two
        // seconds. (The sword is then put away, so that its hits leave the bandit alive.)
        combat.UseAbility(2);
        Assert.True(Engine.RunUntil(() => stats.IsStunned()));
        Assert.False(player.GetStatsComponent().IsStunned());
        float stunned = Time.time;
        var inventory = Startup.OnCharacter<PlayerInventoryClient>(Connection);
        Held(inventory)[1] = -1;
        Engine.Server.UpdateEntities(Connection, inventory.GetComponent<NetworkEntity>());
        // A hit that the sword had under way is dropped with it, and nothing throws.
        Assert.Empty(AudioTests.Exceptions(() => Assert.True(Engine.RunUntil(() => !stats.IsStunned()))));
        Assert.InRange(Time.time - stunned, 1.8f, 2.2f);

        // Fire on the bandit's shadow counts the fire-shadow modifier (-25%) by a tenth at the
        // player's level 1; the random damage soak is cancelled for the comparison.
        var flags = DamageHealFlags.Ability | DamageHealFlags.DoesScalarDamage | DamageHealFlags.CannotCrit | DamageHealFlags.BypassArmour | DamageHealFlags.BypassResistances;
        CombatManager.CancelDamageSoak = true;
        float health = Health(bandit);
        float neutral = bandit.ApplyDamage(player, Element.None, 10f, flags, -1, 0);
        float fire = bandit.ApplyDamage(player, Element.Mountain_Fire, 10f, flags, -1, 0);
        CombatManager.CancelDamageSoak = false;
        Assert.Equal(-25f, CombatData.ElementMod(Element.Mountain_Fire, Element.Dread_Shadow));
        Assert.Equal(neutral * (1f - 0.25f * 0.1f), fire, 3);
        Assert.Equal(health - neutral - fire, Health(bandit), 3);

        // A heal stops at the player's maximum health.
        player.ApplyDamage(bandit, Element.None, 30f, DamageHealFlags.Ability, -1, 0);
        Assert.True(Health(player) < player.GetStatsComponent().MaxHealth());
        player.ApplyHeal(player, 1000f, DamageHealFlags.Ability, Element.None);
        Assert.Equal(player.GetStatsComponent().MaxHealth(), Health(player));

        // The killing blow: the server hears of the kill at the bandit's spawn point, gives the bandit's
        // 50 XP and runs its death graph, whose loot drops in a bag by the player; tapped, the bag brings
        // its loot into the bag, here (by the server's draws from seed 87) with the pup's egg.
        Startup.KilledNPCs.Clear();
        Startup.Draws = new System.Random(87);
        int hash = bandit.SpawnPoint().m_Hash;
        bandit.ApplyDamage(player, Element.None, 1000f, DamageHealFlags.Ability, -1, 0);
        Assert.True(bandit.IsDead());
        Assert.Equal(0f, Health(bandit));
        Assert.True(Engine.RunUntil(() => Startup.KilledNPCs.Count > 0 && GameCoreClient.PlayerStateClient.PlayerXP() == 50f));
        Assert.Equal(new[] { hash }, Startup.KilledNPCs);
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<LootBagPickup>() != null));
        ZoneTests.Tap(Object.FindObjectOfType<LootBagPickup>().transform.position + Vector3.up * 1.3f);
        Assert.True(Engine.RunUntil(() => player.GetCharacterInventory().ItemCount(15) == 1));
        ZoneTests.QuitToTitle();
    }

    /// <summary>The player presses each of the HUD's ability buttons that is up until the bandit is
    /// dead, and lives.</summary>
    static void Fight(NPCControl bandit)
    {
        var buttons = InGame.Screen<UIProxy>().m_AbilityButtons.Select(ability => ability.GetComponent<Button>()).ToArray();
        Assert.True(Engine.RunUntil(() =>
        {
            foreach (var button in buttons.Where(button => button.gameObject.activeInHierarchy && button.interactable)) button.onClick.Invoke();
            return bandit.IsDead() || PlayerBase.Player.IsDead();
        }));
        Assert.False(PlayerBase.Player.IsDead());
    }

    [Fact]
    public void ANewCharacterBeatsTheBanditByItsAbilityButtonsAndTwoKillsReachLevelTwo()
    {
        // A level-1 character with no toy and nothing held.
        ZoneTests.EnterZone();
        var state = GameCoreClient.PlayerStateClient;
        var bandit = GoTo(106f);
        Fight(bandit);
        Assert.True(Engine.RunUntil(() => state.PlayerXP() == 50f && !bandit.gameObject.activeSelf));

        // The bandit is back after its point's respawn time; the second kill reaches level 2.
        Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<CombatNPCControl>() != null, 60 * 35, 1));
        Fight(GoTo(106f));
        Assert.True(Engine.RunUntil(() => state.PlayerLevel == 2));
        Assert.Equal(0f, state.PlayerXP());
        Assert.Equal("af_level_achieved", AppsFlyer.lastEventName);
        Assert.Equal("2", AppsFlyer.lastEventValues["af_level"]);
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void TheFireballFliesToItsTargetAndFlamePatchesPastTheirCapRemoveTheOldest()
    {
        ZoneTests.EnterZone();
        var player = PlayerBase.Player;
        var bandit = GoTo(106f);

        // The fireball leaves the player once cast and flies to the bandit, where its impact shows
        // and its damage lands; the fireball goes back to its pool.
        Button(1).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<ProjectileHandler>() != null));
        var fireball = Object.FindObjectOfType<ProjectileHandler>();
        Assert.Equal(50f, Health(bandit));
        Assert.True(Engine.RunUntil(() => Health(bandit) < 50f));
        Assert.True((fireball.transform.position - bandit.transform.position).magnitude < 1f);
        Assert.True(Engine.RunUntil(() => !fireball.gameObject.activeSelf));
        var impact = Object.FindObjectsOfType<PooledItemHandler>().Single(item => item.name.StartsWith("FireballImpact"));
        Assert.True((impact.transform.position - bandit.transform.position).magnitude < 1f);

        // Each flame patch module leaves a patch beside the player; past the two the patch allows,
        // the oldest goes.
        var patches = new List<ModuleEffectObjectHandler>();
        for (int i = 0; i < 3; i++)
        {
            player.GraphAddModule(7);
            Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<ModuleEffectObjectHandler>().Any(patch => !patches.Contains(patch))));
            patches.Add(Object.FindObjectsOfType<ModuleEffectObjectHandler>().Single(patch => !patches.Contains(patch)));
            EngineHost.RunFrames(10);
        }
        Assert.InRange((patches[2].transform.position - player.transform.position).magnitude, 0.9f, 2.1f);
        Assert.True(Engine.RunUntil(() => !patches[0].gameObject.activeSelf));
        Assert.True(patches[1].gameObject.activeSelf);
        Assert.True(patches[2].gameObject.activeSelf);
        ZoneTests.QuitToTitle();
    }

    /// <summary>Whether an object of the name is left in a loaded scene, active or not.</summary>
    static bool Left(string name)
    {
        return Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
            .SelectMany(root => root.GetComponentsInChildren<Transform>(true)).Any(item => item.name == name);
    }

    [Fact]
    public void AFlamePatchOrFireballWithoutItsHandlerIsRefusedAndRemovedWhole()
    {
        // For this zone's pools, the patch and the fireball are a pooled item without the handler
        // their module looks for; the start's own are put back after.
        Engine.Boot();
        var patchPrefab = Resources.Load("FlamePatch");
        var fireballPrefab = Resources.Load("Fireball");
        var bare = EngineHost.NewPrefab("Bare");
        bare.AddComponent<PooledItemHandler>();
        EngineHost.RegisterPrefab("FlamePatch", bare);
        EngineHost.RegisterPrefab("Fireball", bare);
        try
        {
            ZoneTests.EnterZone();
            var bandit = GoTo(106f);
            var errors = Logged(LogType.Error, () => { PlayerBase.Player.GraphAddModule(7); EngineHost.RunFrames(10); });
            Assert.Equal(new[] { "Failed to find ModuleEffectObjectHandler on module effect object 205" }, errors);
            Assert.False(Left("Bare(Clone)"));

            errors = Logged(LogType.Error, () => { Button(1).onClick.Invoke(); Assert.True(Engine.RunUntil(() => !PlayerBase.Player.PlayerCombatHandler().UsedAbilityHandler(1).m_CastTimer.IsRunning())); EngineHost.RunFrames(10); });
            Assert.Contains(errors, error => error.StartsWith("No ProjectileHandler component on projectile Fireball"));
            Assert.False(Left("Bare(Clone)"));
            Assert.Equal(50f, Health(bandit));
            ZoneTests.QuitToTitle();
        }
        finally
        {
            EngineHost.RegisterPrefab("FlamePatch", patchPrefab);
            EngineHost.RegisterPrefab("Fireball", fireballPrefab);
        }
    }
}
