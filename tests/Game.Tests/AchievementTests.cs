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

        // The journal opens on the general achievements.
        page.gameObject.SetActive(true);
        Assert.Equal(text.Text(5331), entries[0].m_AchievementName.text);
        Assert.Equal(text.Text(5332), entries[0].m_AchievementSummary.text);
        Assert.Equal(new[] { true, false }, entries.Select(entry => entry.gameObject.activeSelf));

        page.m_FilterToggles[(int)AchievementCategory.Combat].isOn = true;
        Assert.Equal(text.Text(5311), entries[0].m_AchievementName.text);
        Assert.Equal(text.Text(5312), entries[0].m_AchievementSummary.text);
        Assert.Equal(new[] { true, false }, entries.Select(entry => entry.gameObject.activeSelf));
        Assert.False(page.m_FilterToggles[(int)AchievementCategory.General].isOn);

        page.gameObject.SetActive(false);
        ZoneTests.QuitToTitle();
    }
}
