using System;
using System.Linq;
using Framework;
using UnityEngine.SceneManagement;
using Xunit;
using static Framework.FusionCoreMessageUtil;

public class FusionCoreConfigTests
{
    // Where the flasher puts the audio and the radio images in the base's flash (its OTA slots).
    const int AudioSlot = 0x38000;
    const int RadioSlot = 0x58000;

    /// <summary>A base with the figure on it, started; the client is logged in so that the server
    /// verifies the figure.</summary>
    static FusionCoreDevice StartBase()
    {
        LoginTests.LogInOnce();
        Assert.True(Engine.RunUntil(() => NetworkClient.ActiveClient.PlayerNetworkEntity != null));
        var device = new FusionCoreDevice();
        device.Slots[FusableSlot.Figure] = new FusionCoreDevice.SlotRecord { Id = new FusableId(0, 1, 1, 0) };
        device.Start();
        return device;
    }

    static byte[] Image(int length, int seed)
    {
        return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
    }

    /// <summary>The base's configuration with this master volume, packed as FusionCoreConfig packs it.</summary>
    static byte[] ConfigWithVolume(byte volume)
    {
        var config = new FusionCoreConfig(null);
        config.Unpack(config.Pack());
        config.VolumeControl = volume;
        return config.Pack();
    }

    static byte VolumeOf(byte[] packed)
    {
        var config = new FusionCoreConfig(null);
        Assert.True(config.Unpack(packed));
        return config.VolumeControl;
    }

    /// <summary>The in-game settings menu, opened by the side bar's settings button; the player moves
    /// the figure volume slider.</summary>
    [Fact]
    public void TheSettingsMenuReadsTheBasesMasterVolumeAndSetsAndStoresIt()
    {
        var device = StartBase();
        device.Config = ConfigWithVolume(200);
        UISettings settings = null;
        try
        {
            // The character is linked to the figure on the base (with no bonus stat): in its zone it
            // connects the base.
            var hero = CharacterSelectTests.Overview(1, "Hero", FigureId.FromFusableId(new FusableId(0, 1, 1, 0)), 100);
            hero.figureBonusStat = new StatsArrayEntry(StatsComponent.Stat.None);
            Engine.Press(CharacterSelectTests.ShowList(hero).m_PlayButton);
            Assert.True(Engine.RunUntil(() => PlayerBase.Player != null && !GameCoreClient.isLoading && GameCoreClient.CharacterClient.AvailableFigure != null));
            var config = GameCoreClient.CharacterClient.AvailableFigure.FusionCore.FusionCoreConfig;
            // The server sets the character's recommended difficulty, by which the menu looks up its bonuses.
            NetworkEntity character;
            Assert.True(Engine.Server.TryGetNetworkEntityById(GameCoreClient.CharacterClient.GetComponent<NetworkEntity>().networkId, out character));
            character.GetComponent<PlayerStateClient>().m_RecommendedDifficulty.Value = 1;
            Engine.Server.UpdateEntities(Engine.Server.Connections.Single(), character);
            Assert.True(Engine.RunUntil(() => GameCoreClient.PlayerStateClient.m_RecommendedDifficulty.Value == 1));
            settings = SceneManager.GetSceneByName("HUDScene").GetRootGameObjects()[0].GetComponentInChildren<UISettings>(true);

            // The first opening asks the base for its configuration; the volume slider shows once it has
            // answered and the menu is opened again.
            SettingsTests.OpenSettings();
            Assert.False(settings.m_FigureVolumeSliderRoot.activeSelf);
            Assert.True(Engine.RunUntil(() => config.CurrentState == FusionCoreConfig.FusionCoreConfigState.LOADED));
            InGame.Press(settings, "CloseButton");
            SettingsTests.OpenSettings();
            Assert.True(settings.m_FigureVolumeSliderRoot.activeSelf);
            Assert.Equal(200 / 255f, settings.m_FigureVolumeSlider.value);

            // Moving the slider sends the new configuration and then stores it on the base.
            settings.m_FigureVolumeSlider.value = 0.5f;
            Assert.True(Engine.RunUntil(() => device.Told(COMMAND_CONFIG_STORE).Count == 1));
            Assert.Equal(127, VolumeOf(device.Told(COMMAND_CONFIG_SET).Single().Payload));
            Assert.Equal(127, VolumeOf(device.Config));
            var configCommands = new[] { COMMAND_CONFIG_GET, COMMAND_CONFIG_SET, COMMAND_CONFIG_STORE };
            Assert.Equal(configCommands, device.Received.Select(f => f.Command).Where(configCommands.Contains));
        }
        finally
        {
            if (settings != null) settings.CloseSettingsMenu();
            GameCoreClient.QuitToTitle();
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "UIFrontend" && !GameCoreClient.isLoading));
            device.Stop();
        }
    }

    [Fact]
    public void TheFlasherErasesWritesAndVerifiesBlocksByCrcAndAnErrorReplyFailsTheFlash()
    {
        // The figure is marked genuine, so the server verifies it.
        Startup.GenuineToys.Add(new FusableId(0, 1, 1, 0));
        var device = StartBase();
        Figure figure = null;
        try
        {
            FusionCoreBootStrap.Instance.FusionCoreTable.StartScanning();
            Assert.True(Engine.RunUntil(() => (figure = FigureTable.Instance.DiscoveredFigures.FirstOrDefault(f => f.FusionCore.FusionCoreDiscoveredDevice is FusionCoreDiscoveredDeviceTcp)) != null));
            figure.WantsConnection = true;
            Fusable fusable = null;
            Assert.True(Engine.RunUntil(() => figure.FusionCore.TryGetFusable(FusableSlot.Figure, out fusable) && fusable.IsVerified));

            // An older audio image fills two sectors; the first write of the new one does not take.
            var audio = Image(5000, 1);
            var radio = Image(3000, 2);
            Array.Fill(device.Flash, (byte)0x5A, AudioSlot, 8192);
            device.CorruptWrites = 1;
            var progress = figure.FusionCore.FlashCpus(radio, audio);
            Assert.True(Engine.RunUntil(() => progress.isDone));
            Assert.True(progress.flashSuccess);
            Assert.Equal(audio, device.Flash.Skip(AudioSlot).Take(audio.Length));
            Assert.Equal(radio, device.Flash.Skip(RadioSlot).Take(radio.Length));
            // The sector whose CRC did not match was erased and written again, then both images verified
            // and both CPUs told to reboot into them.
            Assert.Equal(new[] { AudioSlot, AudioSlot, AudioSlot + 4096, RadioSlot }, device.Told(COMMAND_FLASH_ERASE).Select(f => ReadInt(f.Payload, 0)));
            Assert.Equal(2, device.Told(COMMAND_FLASH_WRITE).Count(f => ReadInt(f.Payload, 0) == AudioSlot));
            Assert.True(Engine.RunUntil(() => device.Told(COMMAND_REFLASH).Count == 2));
            Assert.Equal(new[] { FusionCoreFlasher.CPU_RADIO, FusionCoreFlasher.CPU_AUDIO }, device.Told(COMMAND_REFLASH).Select(f => f.Payload[0]));

            // The base answers a write with the error bit: the flash fails and nothing reboots.
            device.ErrorCommands.Add(COMMAND_FLASH_WRITE);
            progress = figure.FusionCore.FlashCpus(Image(3000, 3), Image(5000, 4));
            Assert.True(Engine.RunUntil(() => progress.isDone));
            Assert.False(progress.flashSuccess);
            Assert.Equal(2, device.Told(COMMAND_REFLASH).Count);
        }
        finally
        {
            if (figure != null) figure.WantsConnection = false;
            device.Stop();
            Startup.GenuineToys.Clear();
        }
    }
}
