/*
 * Drives the quest HUD widgets (the pinned-quest tab, the journal and the completion flourish)
 * through a booted client and an in-process server. Each test enters the zone and gives quests on
 * the server side through QuestTests.GiveQuest. It then waits for the client's quest manager to
 * receive them, moves stages with SetStage, and checks the widgets' text and toggles. The tests
 * that pin a quest reset Startup.PinnedQuest to 0 before leaving, so the next test starts with
 * nothing pinned.
 */
using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class QuestUITests
{
    /// <summary>
    /// The server's end of the client's connection, taken as the most recently opened one.
    /// </summary>
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    /// <summary>
    /// The server-side quest manager on that connection's character; changes to its active list
    /// reach the client through UpdateEntities.
    /// </summary>
    static QuestManagerClient ServerQuests { get { return Startup.OnCharacter<QuestManagerClient>(Connection); } }

    /// <summary>The server moves the quest to a stage and tells the client.</summary>
    static void SetStage(int id, int stage)
    {
        var quest = ServerQuests.active.Find(id);
        // The old stage is read before it is overwritten, so the RPC can report the move, for
        // example 0 to 1.
        int oldStage = quest.stage;
        quest.stage = stage;
        // Marks the entry as changed so the following UpdateEntities includes the new stage.
        ServerQuests.active.Dirty(quest);
        Engine.Server.UpdateEntities(Connection, ServerQuests.GetComponent<NetworkEntity>());
        Engine.Server.SendRPC(Connection, ServerQuests.GetComponent<NetworkEntity>(), "UpdateProgress", null, id, oldStage, stage);
    }

    [Fact]
    public void ThePinnedQuestSlidesIntoTheTabAndItsNextStageFollowsTheTickedOne()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        var tab = AchievementTests.OnHUD<UIQuestTab>();
        var text = GameCoreClient.TextDatabase;
        QuestTests.GiveQuest(1, "Elder");
        Assert.True(Engine.RunUntil(() => quests.Name(1) != string.Empty));
        // Stage 0 is set before pinning, so the tab shows the first stage's name, text 5303.
        SetStage(1, 0);
        Assert.True(Engine.RunUntil(() => quests.CurrentStage(1) == 0));

        quests.PinQuest(1);
        // Pinning slides the tab in, so wait for the QuestOn animation before reading its texts.
        Assert.True(Engine.RunUntil(() => tab.m_animcontroller.GetCurrentAnim() == UIQuestTabAnimation.AnimIndex.QuestOn));
        Assert.Equal(text.Text(5301), tab.m_TitleText.text);
        Assert.Equal(text.Text(5303), tab.m_QuestText.text);
        Assert.True(tab.m_PinRoot.activeSelf);
        Assert.True(tab.m_Box.activeSelf);
        Assert.False(tab.m_Tick.activeSelf);

        // The next stage: the tab ticks the stage done, slides off and comes back with the next one.
        SetStage(1, 1);
        // A move from 0 to 1 first ticks the box and keeps the old stage's text, with the change
        // queued (HasPending).
        Assert.True(Engine.RunUntil(() => tab.m_Tick.activeSelf));
        Assert.Equal(text.Text(5303), tab.m_QuestText.text);
        Assert.True(UIQuestTab.HasPending);
        // Then the next stage's name, text 5304, appears with the tick cleared and nothing left
        // pending.
        Assert.True(Engine.RunUntil(() => tab.m_QuestText.text == text.Text(5304)));
        Assert.True(tab.m_Box.activeSelf);
        Assert.False(tab.m_Tick.activeSelf);
        Assert.False(UIQuestTab.HasPending);

        Startup.PinnedQuest = 0;
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void TheJournalShowsTheSelectedQuestsNameSummaryAndStages()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        var journal = AchievementTests.OnHUD<UIQuestJournal>();
        var text = GameCoreClient.TextDatabase;
        QuestTests.GiveQuest(1, "Elder");
        QuestTests.GiveQuest(3, "Smith");
        Assert.True(Engine.RunUntil(() => quests.Name(1) != string.Empty && quests.Name(3) != string.Empty));
        // At stage 1 the first stage counts as done, which the journal's ticks below show as true,
        // then false.
        SetStage(1, 1);
        Assert.True(Engine.RunUntil(() => quests.CurrentStage(1) == 1));

        // Nothing pinned: the journal opens on its quests page, on the first quest.
        AchievementTests.OpenJournal();
        Assert.True(journal.gameObject.activeInHierarchy);
        // The buttons list the active quests in the order they were given: the Elder's (1), then
        // the Smith's (3).
        Assert.Equal(new[] { text.Text(5301), text.Text(5321) }, journal.m_NormalQuestButtons.Where(b => b.gameObject.activeSelf).Select(b => b.m_buttontext.text));
        Assert.Equal(text.Text(5301), journal.m_QuestNameText.text);
        Assert.Equal(text.Text(5302), journal.m_TextOverviewText.text);
        var stages = journal.m_stages.Where(stage => stage.gameObject.activeSelf).ToArray();
        Assert.Equal(new[] { text.Text(5303), text.Text(5304) }, stages.Select(stage => stage.m_QuestText.text));
        Assert.Equal(new[] { true, false }, stages.Select(stage => stage.m_Tick.activeSelf));

        // Choosing the smith's quest shows it, with no stages; its pin button pins it.
        journal.m_NormalQuestButtons[1].m_toggle.isOn = true;
        // Setting the toggle takes effect without running frames, so the name and summary are read
        // at once.
        Assert.Equal(text.Text(5321), journal.m_QuestNameText.text);
        Assert.Equal(text.Text(5322), journal.m_TextOverviewText.text);
        Assert.DoesNotContain(journal.m_stages, stage => stage.gameObject.activeSelf);
        InGame.Press(journal, "PinButton");
        // The client manager's pin changes at once, while Startup.PinnedQuest follows later, hence
        // the wait below.
        Assert.Equal(3, quests.PinnedQuest);
        Assert.True(journal.m_NormalQuestButtons[1].m_ActiveQuestMarker.activeSelf);
        Assert.False(journal.m_NormalQuestButtons[0].m_ActiveQuestMarker.activeSelf);
        Assert.True(Engine.RunUntil(() => Startup.PinnedQuest == 3));

        Startup.PinnedQuest = 0;
        InGame.Leave();
    }

    [Fact]
    public void WithNoQuestsTheJournalShowsItsEmptyView()
    {
        ZoneTests.EnterZone();
        var journal = AchievementTests.OnHUD<UIQuestJournal>();

        AchievementTests.OpenJournal();
        // With no quests, root 1 (the empty view) shows, root 0 is hidden, and neither normal nor
        // epic buttons are active.
        Assert.True(journal.m_AvailableQuestRoots[1].activeSelf);
        Assert.False(journal.m_AvailableQuestRoots[0].activeSelf);
        Assert.DoesNotContain(journal.m_NormalQuestButtons.Concat(journal.m_EpicQuestButtons), b => b.gameObject.activeSelf);

        InGame.Leave();
    }

    [Fact]
    public void TheQuestsLastDialogThanksThePlayerWithTheCompleteFlourish()
    {
        ZoneTests.EnterZone();
        var quests = QuestManagerClient.Instance;
        var flourish = AchievementTests.OnHUD<UIFlourishPopup>();
        QuestTests.GiveQuest(1, "Elder");
        Assert.True(Engine.RunUntil(() => quests.Name(1) != string.Empty));

        // The server runs the closing dialog, which waits for the player to talk to the Elder; a talk
        // from before the wait does not count, a tap on the Elder after it does.
        ZoneTests.Interact("Elder");
        // Waits until the Elder has the Interacting bit, so this talk comes before the closing
        // dialog starts waiting.
        Assert.True(Engine.RunUntil(() => (ImportantItemStateClient.GetItemState("Elder") & ImportantItem.State.Interacting) != 0));
        // The server runs node 15 of quest 1, owned by the Elder.
        Engine.Server.SendRPC(Connection, ServerQuests.GetComponent<NetworkEntity>(), "ExecuteQuest", null, "Elder", 1, 15);
        // Lets time pass under a condition that never holds; the flourish must stay closed, since
        // the earlier talk does not count.
        EngineHost.RunUntil(() => false, 20, 1);
        Assert.False(flourish.m_rootcanvas.activeSelf);
        ZoneTests.Interact("Elder");
        // The second flourish canvas appears, with the quest-complete text 5306.
        Assert.True(Engine.RunUntil(() => flourish.m_canvases[1].activeInHierarchy));
        Assert.Equal(GameCoreClient.TextDatabase.Text(5306), flourish.m_questcompletetxt.text);
        Assert.False(GameCoreClient.IsGamePaused());

        // The server hears the exit next and completes the quest, and the fanfare closes the flourish.
        Assert.True(Engine.RunUntil(() => quests.IsComplete(1) && ServerQuests.active.Find(1) == null));
        Assert.True(Engine.RunUntil(() => !flourish.m_rootcanvas.activeSelf));

        ZoneTests.QuitToTitle();
    }
}
