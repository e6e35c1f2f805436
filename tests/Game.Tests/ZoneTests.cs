using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ZoneTests
{
    /// <summary>From the title, the player presses start and plays a character: the server creates it
    /// under the player and the client enters its zone, whose items the server has registered.</summary>
    public static void EnterZone()
    {
        var hero = CharacterSelectTests.Overview(1, "Hero", FigureId.INVALID, 100);
        hero.level = 1;
        var select = CharacterSelectTests.ShowList(hero);
        Engine.Press(select.m_PlayButton);
        Assert.True(Engine.RunUntil(() => PlayerBase.Player != null && !GameCoreClient.isLoading && !GameCoreClient.LoadingScreen().m_canvas.activeSelf
            && ImportantItem.Find("Chest") != null));
    }

    /// <summary>Quits to the title by the in-game side bar menu's exit button, answering Yes.</summary>
    public static void QuitToTitle()
    {
        InGame.Press(InGame.Screen<UISideBarMenu>(), "ExitButton");
        Engine.Answer(Object.FindObjectOfType<UIPopupDialog>(), UIPopupDialog.DialogResponse.Yes);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading));
    }

    /// <summary>A touch that begins and ends where the point shows on the screen.</summary>
    public static void Tap(Vector3 point)
    {
        var position = Camera.main.WorldToScreenPoint(point);
        foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
        {
            Input.touches = new[] { new Touch { phase = phase, position = position } };
            EngineHost.RunFrames(1);
        }
        Input.touches = null;
    }

    /// <summary>The player taps the item, then the icon of its interaction that shows over it; the
    /// character walks up to the item, which asks the server to run the interaction.</summary>
    public static void Interact(string item)
    {
        var handler = (ImportantItemHandler)ImportantItem.Find(item);
        Tap(handler.Position + Vector3.up * 0.5f);
        var icon = handler.InteractConfig.elements[0];
        Assert.True(icon.isActiveAndEnabled);
        Tap(icon.transform.position);
    }

    [Fact]
    public void ThePlayedCharacterEntersItsZoneAtTheDefaultEntryPoint()
    {
        EnterZone();

        Assert.Equal("UIGameScene", SceneManager.GetActiveScene().name);
        Assert.True(SceneManager.GetSceneByName("VFX").isLoaded);
        Assert.True(SceneManager.GetSceneByName("HUDScene").isLoaded);
        var entry = GameCoreClient.DefaultZoneEntryPoint();
        // The player stands at the entry point, on the zone's floor.
        var position = PlayerBase.Player.transform.position;
        Assert.Equal(0f, entry.GetFloorHeight());
        Assert.Equal(entry.transform.position.WithY(0f), position.WithY(0f));
        Assert.InRange(position.y, -0.05f, 0f);
        Assert.Equal(entry.name, GameCoreClient.CharacterClient.m_CurrentZoneEntryPoint.Value);
        Assert.Same(GameCoreClient.CharacterClient.transform, PlayerBase.Player.transform.parent);
        Assert.Equal(1, GameCoreClient.PlayerStateClient.CurrentMapID);
        Assert.False(GameCoreClient.LoadingScreen().m_canvas.activeSelf);
        Assert.False(GameCoreClient.IsGamePaused());
        Assert.Equal(1f, Time.timeScale);

        QuitToTitle();
    }

    [Fact]
    public void QuittingToTheTitleLogsOutAndTheNextLoginReachesTheCharacterList()
    {
        EnterZone();
        var player = NetworkClient.ActiveClient.PlayerNetworkEntity;

        QuitToTitle();
        Assert.False(SystemClient.Instance.IsLoggedIn);
        Assert.NotNull(Object.FindObjectOfType<UIFrontend>());
        Assert.False(SceneManager.GetSceneByName("UIGameScene").isLoaded);
        Assert.True(player == null);
        Assert.True(PlayerBase.Player == null);
        Assert.Null(GameCoreClient.CharacterClient);
        Assert.False(GameCoreClient.LoadingScreen().m_canvas.activeSelf);

        // Start again: the new login reaches the character list.
        EngineHost.RunFrames(1);
        Engine.Press(Object.FindObjectOfType<UIFrontend>().m_PressStartText.GetComponent<UnityEngine.UI.Button>());
        var select = Object.FindObjectOfType<UICharacterSelect>();
        Assert.True(Engine.RunUntil(() => select.m_DialogCanvas.activeSelf));
        Assert.True(SystemClient.Instance.IsLoggedIn);
        Assert.Equal("Hero", select.m_CharacterNameText.text);
    }
}
