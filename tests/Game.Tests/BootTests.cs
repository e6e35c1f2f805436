/*
 * Boots the engine and checks the state it leaves: a network object named "Network" with only the
 * client enabled, three config singletons initialised with their expected values, and the
 * front-end scene loaded once after the client was enabled. A second test shows that a config
 * singleton whose file is absent still initialises and keeps its field defaults.
 */
using Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void GameLoaderBootstrapsTheNetworkLoadsTheConfigsAndThenTheFrontEnd()
    {
        Engine.Boot();
        EngineHost.RunFrames(5);

        Assert.NotNull(NetworkBootstrap.Instance);
        Assert.Equal("Network", NetworkBootstrap.Instance.gameObject.name);
        Assert.True(NetworkBootstrap.Instance.IsClientEnabled);
        Assert.False(NetworkBootstrap.Instance.IsServerEnabled);

        Assert.True(ClientConfig.Instance.IsInitialised && ServerConfig.Instance.IsInitialised && SharedConfig.Instance.IsInitialised);
        Assert.True(ClientConfig.Instance.isAvailable);
        Assert.Null(ClientConfig.Instance.clientScenePath);
        Assert.Equal("127.0.0.1", ClientConfig.Instance.staticConnectAddress);
        Assert.False(ServerConfig.Instance.isAvailable);
        Assert.Equal(Framework.DoryConnectionType.MOCK, ServerConfig.Instance.doryConnectionType);
        Assert.Equal(10000u, SharedConfig.Instance.disconnectTimeout);

        // The front end is loaded once, and only after the client was enabled; the network object
        // outlives that single-mode scene load.
        Assert.Equal(1, Engine.FrontEndLoadsAtBoot);
        Assert.True(Engine.ClientEnabledWhenFrontEndLoaded);
        Assert.Equal("UIFrontend", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Network"));
    }

    /// <summary>
    /// Its file name points to a file the test expects to be absent, so DeserialiseJsonConfig, the
    /// only place that overwrites value, should not run.
    /// </summary>
    class MissingConfig : JsonConfigSingleton<MissingConfig, JObject>
    {
        public string value = "default";
        public override string ConfigFileName { get { return "Client/KeepInProduction/missing.json"; } }
        protected override void DeserialiseJsonConfig(JObject json) { value = (string)json["value"]; }
    }

    [Fact]
    public void AMissingConfigFileLeavesTheDefaults()
    {
        Engine.Boot();
        MissingConfig seen = null;
        MissingConfig.WhenAvailable(config => seen = config);
        // The result is not asserted: if the callback never fires, seen stays null and the
        // Assert.Same below fails instead.
        EngineHost.RunUntil(() => seen != null, 60);

        Assert.Same(MissingConfig.Instance, seen);
        Assert.True(seen.IsInitialised);
        // Still "default" shows that no JSON reached DeserialiseJsonConfig.
        Assert.Equal("default", seen.value);
    }
}
