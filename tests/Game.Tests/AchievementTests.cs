using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AchievementTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    /// <summary>A screen that the loaded HUD holds, shown or not.</summary>
    public static T OnHUD<T>() where T : Component
    {
        return SceneManager.GetSceneByName("HUDScene").GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<T>(true)).First();
    }

    /// <summary>The main menu opened and its feedback tab tapped: the quest journal, on the page last
    /// chosen (at first the quests).</summary>
    public static void OpenJournal()
    {
        InGame.OpenMainMenu();
        InGame.Tap(InGame.Screen<UIProxy>().m_MainMenuTabs[4]);
        Assert.True(OnHUD<UIQuestJournalRoot>().gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheServerCompletesAchievementsAndTheFlourishAnnouncesEachInTurn()
    {
        ZoneTests.EnterZone();
        var flourish = OnHUD<UIFlourishPopup>();
        var text = GameCoreClient.TextDatabase;

        // Two achievements in one go: the second waits until the first one's fanfare switches it off.
        Engine.Server.SendRPC(Connection, Connection.networkEntity, "Complete", null, 2);
        Engine.Server.SendRPC(Connection, Connection.networkEntity, "Complete", null, 4);
        Assert.True(Engine.RunUntil(() => flourish.m_canvases[1].activeInHierarchy));
        Assert.Equal("Achievement Unlocked\r\n" + text.Text(5311), flourish.m_questcompletetxt.text);
        Assert.False(flourish.m_canvases[0].activeSelf);
        Assert.True(Engine.RunUntil(() => flourish.m_questcompletetxt.text == "Achievement Unlocked\r\n" + text.Text(5331)));
        Assert.True(flourish.m_canvases[1].activeInHierarchy);

        // With nothing more queued, the popup closes after the fanfare.
        Assert.True(Engine.RunUntil(() => !flourish.m_rootcanvas.activeSelf));

        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void TheTenthKillCompletesTheKillsAchievementWithItsXP()
    {
        // The character has killed nine: the bandit is the tenth.
        ZoneTests.EnterZone();
        var flourish = OnHUD<UIFlourishPopup>();
        Startup.OnCharacter<QuestStatisticsClient>(Connection).totalKills.Value = 9;
        var bandit = CombatTests.GoTo(100f);
        bandit.ApplyDamage(PlayerBase.Player, Element.None, 1000f, DamageHealFlags.Ability, -1, 0);

        // Achievement 2 (10 kills) is complete, announced, and its 50 XP with the kill's 50 reach level 2;
        // achievement 4 has no conditions to meet.
        Assert.True(Engine.RunUntil(() => AchievementManagerClient.Instance.IsComplete(2)));
        Assert.False(AchievementManagerClient.Instance.IsComplete(4));
        Assert.True(Engine.RunUntil(() => flourish.m_questcompletetxt.text == "Achievement Unlocked\r\n" + GameCoreClient.TextDatabase.Text(5311)));
        Assert.True(Engine.RunUntil(() => GameCoreClient.PlayerStateClient.PlayerLevel == 2));
        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void AnAchievementTheDatabaseLacksShowsNoFlourish()
    {
        ZoneTests.EnterZone();
        var flourish = OnHUD<UIFlourishPopup>();

        Engine.Server.SendRPC(Connection, Connection.networkEntity, "Complete", null, 99);
        EngineHost.RunUntil(() => false, 20, 1);
        Assert.False(flourish.m_rootcanvas.activeSelf);

        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void TheAchievementsPageListsTheAchievementsOfTheChosenCategory()
    {
        ZoneTests.EnterZone();
        var page = OnHUD<UIAchievements>();
        var entries = page.m_AchievementEntries;
        var text = GameCoreClient.TextDatabase;

        // The journal's achievements tab opens on the general achievements, each shown with its tiers
        // of sub-achievements and its progress.
        OpenJournal();
        InGame.Tap(OnHUD<UIQuestJournalRoot>().m_TabToggles[(int)UIQuestJournalTabRootIndex.Achievements]);
        Assert.True(page.gameObject.activeInHierarchy);
        Assert.False(OnHUD<UIQuestJournal>().gameObject.activeSelf);
        EngineHost.RunFrames(2);
        Assert.Equal(text.Text(5331), entries[0].m_AchievementName.text);
        Assert.Equal(text.Text(5332), entries[0].m_AchievementSummary.text);
        Assert.Equal(new[] { true, false }, entries.Select(entry => entry.gameObject.activeSelf));
        Assert.All(entries[0].SubAchievementTiers, tier => Assert.True(tier.activeSelf));
        Assert.Equal(Enumerable.Range(0, 6).Select(i => "SubAchievement_" + i), entries[0].m_SubAchievementNames.Select(name => name.text));
        Assert.True(entries[0].m_ProgressBarRoot.activeSelf);
        Assert.Equal("4096 / 9999", entries[0].m_ProgressBarText.text);

        InGame.Tap(page.m_FilterToggles[(int)AchievementCategory.Combat]);
        Assert.Equal(text.Text(5311), entries[0].m_AchievementName.text);
        Assert.Equal(text.Text(5312), entries[0].m_AchievementSummary.text);
        Assert.Equal(new[] { true, false }, entries.Select(entry => entry.gameObject.activeSelf));
        Assert.False(page.m_FilterToggles[(int)AchievementCategory.General].isOn);

        InGame.Leave();
    }
}
