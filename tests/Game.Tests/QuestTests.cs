using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class QuestTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    static QuestManagerClient ServerQuests { get { return Startup.OnCharacter<QuestManagerClient>(Connection); } }

    /// <summary>The server gives the user the quest, held by the owner item.</summary>
    public static void GiveQuest(int id, string owner)
    {
        ServerQuests.active.Add(new QuestManager.SyncableQuest { active = true, id = id, owner = owner });
        Engine.Server.UpdateEntities(Connection, ServerQuests.GetComponent<NetworkEntity>());
    }

    [Fact]
    public void ATapOnTheElderOffersItsQuestWhichThePlayerAcceptsAndPins()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        var text = GameCoreClient.TextDatabase;
        var dialog = Object.FindObjectOfType<UIQuestDialog>();

        // The Elder's interaction starts quest 1, held by the Elder, whose first node is the offer.
        ZoneTests.Interact("Elder");
        Assert.True(Engine.RunUntil(() => quests.Name(1) == text.Text(5301)));
        Assert.Equal(text.Text(5302), quests.SummaryText(1));
        Assert.Equal(new[] { 1 }, quests.GetQuests(QuestFlag.None));
        Assert.Equal(new[] { text.Text(5303), text.Text(5304) }, quests.StageInfo(1).Select(stage => stage.name));
        Assert.DoesNotContain(quests.StageInfo(1), stage => stage.complete);
        Assert.Equal("Elder", ServerQuests.active.Find(1).owner);

        // The offer pauses the game; Yes closes it and takes the first link, and the server hears the
        // next node and the acceptance, which moves the quest to stage 0; the server runs that node (stage
        // 0) and hands the client the next, the kill count.
        Assert.True(Engine.RunUntil(() => dialog.m_DialogCanvas.activeSelf));
        Assert.Equal(text.Text(5301), dialog.m_QuestTitleText.text);
        Assert.Equal(text.Text(5305), dialog.m_QuestDescriptionText.text);
        Assert.True(GameCoreClient.IsGamePaused());
        InGame.Press(dialog.m_DialogCanvas.transform, "YesButton");
        Assert.False(dialog.m_DialogCanvas.activeSelf);
        Assert.False(GameCoreClient.IsGamePaused());
        Assert.True(Engine.RunUntil(() => ServerQuests.active.Find(1).node == 13));
        Assert.True(Engine.RunUntil(() => quests.CurrentStage(1) == 0));

        // A node that the server owns is left to the server.
        Engine.Server.SendRPC(Connection, ServerQuests.GetComponent<NetworkEntity>(), "ExecuteQuest", null, "Elder", 1, 12);
        EngineHost.RunUntil(() => false, 20, 1);
        Assert.Equal(13, ServerQuests.active.Find(1).node);

        quests.PinQuest(1);
        Assert.Equal(1, quests.PinnedQuest);
        Assert.True(Engine.RunUntil(() => Startup.PinnedQuest == 1));

        Startup.PinnedQuest = 0;
        ZoneTests.QuitToTitle();
    }

    /// <summary>No to the Elder's offer closes it and play resumes, with the quest not taken: the Elder
    /// offers it again.</summary>
    [Fact]
    public void NoToTheOfferClosesItAndResumesPlayWithTheQuestNotTakenAndOfferedAgain()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        var dialog = Object.FindObjectOfType<UIQuestDialog>();
        ZoneTests.Interact("Elder");
        Assert.True(Engine.RunUntil(() => dialog.m_DialogCanvas.activeSelf));

        InGame.Press(dialog.m_DialogCanvas.transform, "NoButton");
        Assert.False(dialog.m_DialogCanvas.activeSelf);
        Assert.False(GameCoreClient.IsGamePaused());
        // The server hears that the offer's thread ends with no next node and removes the quest.
        Assert.True(Engine.RunUntil(() => ServerQuests.active.Find(1) == null && quests.Name(1) == string.Empty));
        ZoneTests.Interact("Elder");
        Assert.True(Engine.RunUntil(() => dialog.m_DialogCanvas.activeSelf));
        InGame.Press(dialog.m_DialogCanvas.transform, "NoButton");

        ZoneTests.QuitToTitle();
    }

    /// <summary>The offer's portrait of a model with no camera of its own (the unknown model, here
    /// without its rig) is still set up, its view with no camera.</summary>
    [Fact]
    public void TheOffersPortraitOfAModelWithoutACameraIsStillSetUp()
    {
        Engine.Boot();
        var unknown = Resources.Load("UI3DCharacterUnknown");
        EngineHost.RegisterPrefab("UI3DCharacterUnknown", EngineHost.NewPrefab("UI3DCharacterUnknown"));
        try
        {
            ZoneTests.EnterZone();
            var dialog = Object.FindObjectOfType<UIQuestDialog>();
            ZoneTests.Interact("Elder");
            Assert.True(Engine.RunUntil(() => dialog.m_DialogCanvas.activeSelf));
            var view = dialog.m_3dCharacter.GetComponent<UI3DCamera>();
            Assert.True(view != null && view.enabled);
            Assert.Null(view.m_camera);
            InGame.Press(dialog.m_DialogCanvas.transform, "NoButton");
            ZoneTests.QuitToTitle();
        }
        finally
        {
            EngineHost.RegisterPrefab("UI3DCharacterUnknown", unknown);
        }
    }

    /// <summary>Quest 1 taken, three kills of the bandit (placed again after its spawn point's respawn
    /// time) end its count, and back at the Elder it completes, with its XP on top of the kills'.</summary>
    [Fact]
    public void TheElderQuestCountsThreeBanditKillsAndCompletesBackAtTheElder()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        var state = GameCoreClient.PlayerStateClient;
        var dialog = Object.FindObjectOfType<UIQuestDialog>();
        ZoneTests.Interact("Elder");
        Assert.True(Engine.RunUntil(() => dialog.m_DialogCanvas.activeSelf));
        InGame.Press(dialog.m_DialogCanvas.transform, "YesButton");
        Assert.True(Engine.RunUntil(() => ServerQuests.active.Find(1).node == 13 && quests.CurrentStage(1) == 0));

        for (int kill = 0; kill < 3; kill++)
        {
            Assert.Equal(0, quests.CurrentStage(1));
            var bandit = CombatTests.GoTo(117f);
            bandit.ApplyDamage(PlayerBase.Player, Element.None, 1000f, DamageHealFlags.Ability, -1, 0);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<CombatNPCControl>() == null));
        }
        // The second kill's XP reached level 2, which the analytics hear of.
        Assert.True(Engine.RunUntil(() => quests.CurrentStage(1) == 1 && state.PlayerLevel == 2));
        Assert.Equal("2", AppsFlyer.lastEventValues["af_level"]);

        PlayerBase.Player.GraphTeleport(new Vector3(10f, 0f, 20f), Quaternion.identity);
        ZoneTests.Interact("Elder");
        Assert.True(Engine.RunUntil(() => quests.IsComplete(1) && !quests.IsActive(1) && state.PlayerXP() == 150f));
        Assert.Equal(2, state.PlayerLevel);

        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void ATapOnTheSmithOffersItsQuestsRewardsWithoutTheOptionsNotMet()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;

        // The Smith's interaction starts quest 3, whose first node offers its rewards: the sword's option
        // needs variable 8, so only the shield and the tunic are offered.
        ZoneTests.Interact("Smith");
        Assert.True(Engine.RunUntil(() => quests.Name(3) == GameCoreClient.TextDatabase.Text(5321)));
        var dialog = Object.FindObjectOfType<UIQuestRewards>();
        Assert.True(Engine.RunUntil(() => dialog.m_DialogCanvas.activeSelf));
        var rows = Enumerable.Range(0, dialog.m_contentroot.transform.childCount).Select(i => dialog.m_contentroot.transform.GetChild(i).gameObject).ToArray();
        var names = GameCore.ItemDatabase;
        Assert.Equal(new[] { names.GetItem(11).playerFacingName, names.GetItem(12).playerFacingName }.Select(GameCoreClient.TextDatabase.Text),
            rows.Where(row => row.activeSelf).Select(row => row.transform.Find("Text Title").GetComponent<UnityEngine.UI.Text>().text));

        // The shield: its thread goes on to the quest's exit, which completes it with its XP, and the
        // shield goes into the bag.
        rows[0].GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        Engine.Press(dialog.m_OKButton);
        Assert.False(dialog.m_DialogCanvas.activeSelf);
        Assert.True(Engine.RunUntil(() => quests.IsComplete(3) && !quests.IsActive(3) && GameCoreClient.PlayerStateClient.PlayerXP() == 10f));
        Assert.True(Engine.RunUntil(() => PlayerBase.Player.GetCharacterInventory().ItemCount(11) == 1));
        Assert.False(GameCoreClient.IsGamePaused());

        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void AfterALevelLoadTheServerSendsItsQuestsAgainWithThePin()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        GiveQuest(1, "Elder");
        Assert.True(Engine.RunUntil(() => quests.Name(1) != string.Empty));
        quests.PinQuest(1);

        // Back into map 1: the client frees its quests before the load, and once the level is ready
        // the server sends them again with the pin.
        GameCoreClient.TransitionToZone(1);
        Assert.True(Engine.RunUntil(() => quests.Name(1) == string.Empty));
        Assert.True(Engine.RunUntil(() => !GameCoreClient.isLoading && quests.Name(1) != string.Empty && quests.PinnedQuest == 1));

        // The server runs the quest's kill count on the client: three kills of the bandit still to go.
        int? running = null;
        Engine.Server.SendRPC(Connection, ServerQuests.GetComponent<NetworkEntity>(), "ExecuteQuestNode",
            reader => running = reader.ReadInt32(), "Elder", 1, 13);
        Assert.True(Engine.RunUntil(() => running != null));
        Assert.Equal(0, running);

        Startup.PinnedQuest = 0;
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void RemovingAQuestTheClientNoLongerHasKeepsTheRestOfTheUpdate()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        GiveQuest(1, "Elder");
        Assert.True(Engine.RunUntil(() => quests.Name(1) != string.Empty));

        // Leaving the game for the camera frees the quests; meanwhile the server completes quest 1 and
        // gives quest 2 in the same update.
        GameCoreClient.TransitionToCameraFromGame();
        Assert.Equal(string.Empty, quests.Name(1));
        var serverQuests = ServerQuests;
        serverQuests.active.Remove(serverQuests.active.Find(1));
        serverQuests.active.Add(new QuestManager.SyncableQuest { active = true, id = 2, owner = "Elder" });
        Engine.Server.UpdateEntities(Connection, serverQuests.GetComponent<NetworkEntity>());
        Assert.True(Engine.RunUntil(() => quests.Name(2) == GameCoreClient.TextDatabase.Text(5311)));
        Assert.Equal(string.Empty, quests.Name(1));

        ZoneTests.QuitToTitle();
    }
}
