using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class MapTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    static string Text(int id) { return GameCoreClient.TextDatabase.Text(id); }

    /// <summary>The dungeon's enter dialog, once it is up, closed again.</summary>
    static void CloseEnterDialog()
    {
        var enter = Object.FindObjectOfType<UIDungeonDialog>().m_EnterDialog;
        Assert.True(Engine.RunUntil(() => enter.gameObject.activeSelf));
        Assert.Equal(Text(5202), enter.m_DungeonNameText.text);
        enter.ExitDialog();
        Assert.False(GameCoreClient.IsGamePaused());
    }

    [Fact]
    public void TheMapMarksTheZonesPointsOfInterestAndItsDungeonOpensTheEnterDialog()
    {
        ZoneTests.EnterZone();
        var map = TalentTests.ShowPage<UIMap>("Map");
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

            // The entrance's marker opens the dungeon's enter dialog.
            entrance.OnPOIClicked();
            CloseEnterDialog();

            // Once the server has the dungeon visited, its arrow shows its map; travel goes there after the fade.
            var state = Startup.OnCharacter<PlayerStateClient>(Connection);
            state.mapsVisited.Add(2);
            Engine.Server.UpdateEntities(Connection, state.GetComponent<NetworkEntity>());
            Assert.True(Engine.RunUntil(() => GameCoreClient.PlayerStateClient.mapsVisited.Contains(2)));
            map.gameObject.SetActive(false);
            map.gameObject.SetActive(true);
            Assert.True(map.m_Arrows[1].interactable);
            map.OnMapLinkClicked(1);
            Assert.Equal(Text(5202), map.m_MapNameText.text);
            Assert.False(map.m_Compass.activeSelf);
            Assert.True(map.m_TravelButton.gameObject.activeSelf);
            EngineHost.RunFrames(1);
            Assert.Empty(map.m_MapImage.GetComponentsInChildren<UIMapButton>());
            map.OnTravelToMapClicked();
            CloseEnterDialog();
        }
        finally
        {
            map.gameObject.SetActive(false);
            ZoneTests.QuitToTitle();
        }
    }
}
