using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class MapTests
{
    static string Text(int id) { return GameCoreClient.TextDatabase.Text(id); }

    /// <summary>The dungeon's enter dialog, once it is up, closed again by its exit button.</summary>
    static void CloseEnterDialog()
    {
        var enter = Object.FindObjectOfType<UIDungeonDialog>().m_EnterDialog;
        Assert.True(Engine.RunUntil(() => enter.gameObject.activeSelf));
        Assert.Equal(Text(5202), enter.m_DungeonNameText.text);
        Engine.Press(enter.m_ExitButton.GetComponent<UnityEngine.UI.Button>());
        Assert.False(GameCoreClient.IsGamePaused());
    }

    /// <summary>The map opened by the HUD's map button, once the fade is over.</summary>
    static UIMap OpenMap()
    {
        var proxy = InGame.Screen<UIProxy>();
        var fader = Object.FindObjectOfType<UIFader>();
        Assert.True(proxy.m_MapButton.interactable);
        proxy.m_MapButton.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => proxy.m_MapRoot.activeInHierarchy && !fader.m_FadeCanvas.activeSelf));
        return proxy.m_MapRoot.GetComponent<UIMap>();
    }

    [Fact]
    public void TheMapMarksTheZonesPointsOfInterestAndItsDungeonOpensTheEnterDialog()
    {
        ZoneTests.EnterZone();
        var map = OpenMap();
        try
        {
            // The zone's map, with the dungeon entrance and the player where they stand on it (the map
            // spans -250 to 250).
            Assert.Equal(Text(5201), map.m_MapNameText.text);
            Assert.True(map.m_Compass.activeSelf);
            Assert.False(map.m_TravelButton.gameObject.activeSelf);
            var markers = map.m_MapImage.GetComponentsInChildren<UIMapButton>();
            Assert.Equal(2, markers.Length);
            var entrance = markers.Single(marker => marker.m_Text.text == Text(5202));
            Assert.Equal(new Vector2(0.7f, 0.4f), entrance.m_rt.anchorMin);
            Assert.Equal(new Vector2(0.52f, 0.54f), markers.Single(marker => marker != entrance).m_rt.anchorMax);

            // The link to the dungeon is there but not yet visited.
            Assert.False(map.m_Arrows[0].gameObject.activeSelf);
            Assert.True(map.m_Arrows[1].gameObject.activeSelf);
            Assert.False(map.m_Arrows[1].interactable);

            // The entrance's marker opens the dungeon's enter dialog and closes the map; entered, the
            // dungeon is visited, and its exit leads back.
            Engine.Press(entrance.m_Button);
            var dialogs = Object.FindObjectOfType<UIDungeonDialog>();
            Assert.True(Engine.RunUntil(() => dialogs.m_EnterDialog.gameObject.activeSelf && !map.gameObject.activeInHierarchy));
            Engine.Press(dialogs.m_EnterDialog.m_EnterDungeonButton);
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Z02-D03" && PlayerBase.Player != null
                && !GameCoreClient.isLoading && !GameCoreClient.LoadingScreen().m_canvas.activeSelf));
            ZoneTests.Interact("ExitPortal");
            dialogs = Object.FindObjectOfType<UIDungeonDialog>();
            Assert.True(Engine.RunUntil(() => dialogs.m_ExitDialog.gameObject.activeSelf));
            Engine.Press(dialogs.m_buttons[1]);
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "UIGameScene" && PlayerBase.Player != null
                && !GameCoreClient.isLoading && !GameCoreClient.LoadingScreen().m_canvas.activeSelf));

            // The visited dungeon's arrow shows its map; travel goes there after the fade.
            map = OpenMap();
            Engine.Press(map.m_Arrows[1]);
            Assert.Equal(Text(5202), map.m_MapNameText.text);
            Assert.False(map.m_Compass.activeSelf);
            Assert.True(map.m_TravelButton.gameObject.activeSelf);
            EngineHost.RunFrames(1);
            Assert.Empty(map.m_MapImage.GetComponentsInChildren<UIMapButton>());
            Engine.Press(map.m_TravelButton);
            CloseEnterDialog();
        }
        finally
        {
            InGame.Leave();
        }
    }
}
