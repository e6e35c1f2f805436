/*
 * Checks the pets page against state the game server pushes to the client. A helper edits the
 * server-side user profile and bag, pushes them with one entity update, and waits until the client
 * sees both. The test then drives the page through its buttons and waits on synced values before
 * each assertion: it lists the pets, summons and dismisses one, and puts a stone on it and takes
 * it off again. The steps run in order because each relies on the server having applied the one
 * before.
 */
using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class PetScreenTests
{
    /// <summary>
    /// Pup and Spirit are used both as pet profile IDs and as icon keys. EmberBattlestone is an
    /// item ID placed in the bag and later read back from a pet's stone slot.
    /// </summary>
    const int Pup = 103, Spirit = 104, EmberBattlestone = 14;

    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    /// <summary>
    /// Looks up strings in the client's text database, so the expected values match whatever the
    /// loaded data holds.
    /// </summary>
    static string Text(int id) { return GameCoreClient.TextDatabase.Text(id); }

    /// <summary>The game server gives the user these pets, at levels 1 and 2, and a battle stone in the
    /// first slot of a bag of sixty.</summary>
    static void GivePetsAndAStone()
    {
        // The profiles are changed on the server's copy of the user entity and reach the client
        // only through the update sent at the end of this method.
        var profiles = Connection.networkEntity.GetComponent<UserProfileClient>().PetProfiles();
        foreach (int pet in new[] { Pup, Spirit })
        {
            var profile = new SyncablePetProfile();
            profile.SetPetProfile(pet);
            // The Pup gets level 1 and the Spirit level 2, the order in which the page's level
            // texts are checked.
            profile.m_Level = pet == Pup ? 1 : 2;
            profiles.Add(profile);
        }
        var bag = Startup.UserInventory<SyncInventoryItemArray>(Connection, "m_BagItemInventory");
        while (bag.Count < 60) bag.Add(new SyncableInventoryItem());
        bag[0] = new SyncableInventoryItem(1, EmberBattlestone, 0);
        Engine.Server.UpdateEntities(Connection, Connection.networkEntity);
        // The wait needs both the profile count and the bag's first slot, so neither half of the
        // update is assumed to arrive before the other.
        Assert.True(Engine.RunUntil(() => GameCoreClient.UserProfile.PetProfiles().Count == 2
            && PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, 0).m_ItemID == EmberBattlestone));
    }

    [Fact]
    public void ThePetsPageListsThePetsSummonsAndDismissesOneAndPutsAStoneOnIt()
    {
        ZoneTests.EnterZone();
        // The pets are given before the page is shown, so the page is built with both of them.
        GivePetsAndAStone();
        var pets = TalentTests.ShowPage<UIPets>(5);
        // The finally block makes InGame.Leave run even when an assertion fails part way.
        try
        {
            // Both pets listed with name, level and mugshot; with none active the first is picked.
            var entries = pets.m_contentroot1.GetComponentsInChildren<UIPetEntry>();
            Assert.Equal("2", pets.m_numpetstext.text);
            Assert.Equal(new[] { Text(5013), Text(5014) }, entries.Select(entry => entry.m_petnametext.text));
            Assert.Equal(new[] { "1", "2" }, entries.Select(entry => entry.m_LevelText.text));
            Assert.Same(RuntimeCharacterIcons.GetSprite(Spirit), entries[1].m_PetImage.sprite);
            Assert.True(entries[0].GetToggle().isOn);
            Assert.Equal(Text(5013), pets.m_petnametext.text);
            Assert.True(pets.m_overlaycanvas.activeSelf);
            Assert.Equal(Text(4001), pets.m_petabilities[0].m_nametext.text);
            Assert.False(pets.m_petabilities[1].gameObject.activeSelf);

            // Summoned, it closes the main menu; open again, the pet can be dismissed; dismissed, summoned again.
            Engine.Press(pets.m_summonbutton);
            var state = GameCoreClient.PlayerStateClient;
            var proxy = InGame.Screen<UIProxy>();
            // An active pet ID of 0 means no pet is out. The wait also needs the HUD root to be
            // active, which shows that summoning switched the view.
            Assert.True(Engine.RunUntil(() => state.m_CurrentActivePetID.Value == Pup && proxy.m_GameHudRoot.activeSelf));
            Assert.False(proxy.m_MainMenuRoot.activeSelf);
            // With a pet out, the reopened page hides the summon button and shows the dismiss
            // button instead.
            InGame.OpenMainMenu();
            Assert.True(pets.gameObject.activeInHierarchy);
            Assert.False(pets.m_summonbutton.gameObject.activeSelf);
            Engine.Press(pets.m_unsummonbutton);
            Assert.True(Engine.RunUntil(() => state.m_CurrentActivePetID.Value == 0));
            Assert.True(pets.m_summonbutton.gameObject.activeSelf);

            // The battle stone from the bag goes on the pet, picked in the stone picker.
            var battle = pets.m_corestonebuttons[(int)CorestoneItem.CorestoneType.BattleStone];
            Assert.Equal("Empty", pets.m_petcorestones[0].m_descriptiontext.text);
            Engine.Press(battle.m_AddCorestoneButton);
            Engine.Press(InGame.Screen<UIAddCorestone>().m_AddCorestonebutton);
            // The stone slot holds an item ID, so slot 0 changing to EmberBattlestone shows the
            // server applied the choice made in the picker.
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserProfile.GetPetProfile(Pup).m_Corestones[0] == EmberBattlestone));
            Assert.Equal(Text(5114), pets.m_petcorestones[0].m_nametext.text);
            Assert.True(battle.m_SwapCorestoneButton.gameObject.activeSelf);
            Assert.False(battle.m_SwapCorestoneButton.interactable);

            // Its slot picked, the stone comes off to the bag.
            pets.m_corestonetoggles[0].isOn = true;
            Engine.Press(battle.m_RemoveCorestoneButton);
            Assert.True(Engine.RunUntil(() => GameCoreClient.UserProfile.GetPetProfile(Pup).m_Corestones[0] == 0));
            Assert.Equal("Empty", pets.m_petcorestones[0].m_descriptiontext.text);
            Assert.Equal(EmberBattlestone, PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, 0).m_ItemID);
        }
        finally
        {
            InGame.Leave();
        }
    }
}
