using System.Collections.Generic;
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>What the in-game tests share: the HUD scene's screens and the server's copies of the
/// player and the character, whose synced values the tests change as the server would.</summary>
public static class InGame
{
    /// <summary>The screen of the HUD scene, active or not.</summary>
    public static T Screen<T>() where T : Component
    {
        return SceneManager.GetSceneByName("HUDScene").GetRootGameObjects()[0].GetComponentInChildren<T>(true);
    }

    public static NetworkConnection Connection { get { return Engine.Server.Connections.Single(); } }

    public static NetworkEntity ServerPlayer { get { return Connection.networkEntity; } }

    public static NetworkEntity ServerCharacter
    {
        get
        {
            NetworkEntity character;
            Assert.True(Engine.Server.TryGetNetworkEntityById(GameCoreClient.CharacterClient.GetComponent<NetworkEntity>().networkId, out character));
            return character;
        }
    }

    /// <summary>Sends what changed on the server's copies of the player and the character.</summary>
    public static void Sync()
    {
        Engine.Server.UpdateEntities(Connection, ServerPlayer, ServerCharacter);
    }

    /// <summary>The server answers each call of the client RPC of that name with the reply, recording
    /// what read makes of its arguments.</summary>
    public static List<T> Record<T>(string rpc, System.Func<NetworkReader, T> read, object reply = null, System.Type replyType = null)
    {
        var calls = new List<T>();
        Engine.Server.OnRPC(rpc, (connection, reader) => { calls.Add(read(reader)); return reply; }, replyType);
        return calls;
    }

    /// <summary>Presses the button of that name under the part of the screen.</summary>
    public static void Press(Component part, string name)
    {
        Engine.Press(part.GetComponentsInChildren<Button>(true).Single(button => button.name == name));
    }

    /// <summary>The main menu opened by the side bar's button, once the fade is over.</summary>
    public static void OpenMainMenu()
    {
        var proxy = Screen<UIProxy>();
        var fader = Object.FindObjectOfType<UIFader>();
        Press(Screen<UISideBarMenu>(), "MainMenuButton");
        Assert.True(Engine.RunUntil(() => proxy.m_MainMenuRoot.activeSelf && !fader.m_FadeCanvas.activeSelf));
    }

    /// <summary>A tap on the toggle, sent as the event system sends it.</summary>
    public static void Tap(Toggle toggle)
    {
        ExecuteEvents.Execute<IPointerClickHandler>(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    /// <summary>Back to the title whatever screen is up, as the tests leave the program.</summary>
    public static void Leave()
    {
        GameCoreClient.QuitToTitle();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading));
    }

    public static T Read<T>(NetworkReader reader)
    {
        return (T)NetworkInternal.DeserialiseObject(typeof(T), reader);
    }
}
