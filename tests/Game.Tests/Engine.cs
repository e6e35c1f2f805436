// The program boots once per test run, as the real one does, through the start's own wiring
// (example/Program.cs): every test works on that booted program.
using System.Linq;
using Framework;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Engine
{
    public static GameServer Server;
    public static int FrontEndLoads;
    public static int FrontEndLoadsAtBoot;
    public static bool ClientEnabledWhenFrontEndLoaded;
    static bool s_Booted;

    public static void Boot()
    {
        if (s_Booted) return;
        s_Booted = true;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name != "UIFrontend") return;
            FrontEndLoads++;
            ClientEnabledWhenFrontEndLoaded = NetworkBootstrap.Instance.IsClientEnabled;
        };
        Startup.Boot();
        FrontEndLoadsAtBoot = FrontEndLoads;
        Server = Startup.StartGameServer();
    }

    /// <summary>Presses the button as the user's tap does: it must be shown and enabled.</summary>
    public static void Press(UnityEngine.UI.Button button)
    {
        Assert.True(button.gameObject.activeInHierarchy && button.interactable, button.name);
        button.onClick.Invoke();
    }

    /// <summary>Presses the button at that path under the object.</summary>
    public static void Press(UnityEngine.GameObject parent, string path)
    {
        Press(parent.transform.Find(path).GetComponent<UnityEngine.UI.Button>());
    }

    /// <summary>Presses the popup's button that gives the answer, in the layout that it shows.</summary>
    public static void Answer(UIPopupDialog popup, UIPopupDialog.DialogResponse answer)
    {
        Press(popup.m_buttons.Single(layout => layout.activeSelf), answer.ToString());
    }

    /// <summary>Runs frames, a millisecond apart so that the server's replies can arrive, until the
    /// condition holds.</summary>
    public static bool RunUntil(System.Func<bool> condition)
    {
        return UnityEngine.EngineHost.RunUntil(condition, 5000, 1);
    }
}
