using System.Collections.Generic;
using System.Linq;
using Framework;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AudioTests
{
    /// <summary>Back at the title, as the program starts.</summary>
    public static void ShowTitle()
    {
        Engine.Boot();
        int loads = Engine.FrontEndLoads;
        GameCoreClient.QuitToTitle();
        Assert.True(Engine.RunUntil(() => Engine.FrontEndLoads > loads && !GameCoreClient.isLoading));
    }

    /// <summary>Exceptions logged while the action runs.</summary>
    public static List<string> Exceptions(System.Action action)
    {
        var logged = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) logged.Add(message); };
        Application.logMessageReceived += log;
        try { action(); }
        finally { Application.logMessageReceived -= log; }
        return logged;
    }

    static AudioSource Source(AudioController controller) { return controller.GetComponentInChildren<AudioPlayer>().m_AudioSource; }

    static float Decibels(string name)
    {
        float value;
        Assert.True(GameCoreClient.AudioDatabase.m_MasterMixer.GetFloat(name, out value));
        return value;
    }

    /// <summary>The title plays its music; a tune pushed on the music stack pauses it, and popping
    /// the stack resumes it at the tune's time; taps keep to their cap and end with their clip; the
    /// master volumes reach the mixer in decibels.</summary>
    [Fact]
    public void TheTitleMusicGivesWayToAStackedTuneTapsKeepTheirCapAndVolumesReachTheMixer()
    {
        ShowTitle();
        var audio = GameCoreClient.AudioManager;
        var title = audio.CurrentMusic();
        Assert.Equal(GameCoreClient.AudioDatabase.GetAudioDefinitionID("Title Music"), title.AudioDefinition().m_ID);
        var titleSource = Source(title);
        Assert.Equal("TitleMusic", titleSource.clip.name);
        Assert.True(titleSource.loop && titleSource.isPlaying);
        EngineHost.RunFrames(40);
        Assert.Equal(0.8f, titleSource.volume, 3);

        // A tune on the stack: the title's music fades out and pauses while the tune plays.
        var tune = audio.PlayMusic("SlimeAttackMusic", PauseCurrentMusic: true);
        Assert.Same(tune, audio.m_MusicStack.Single());
        Assert.Same(title, audio.CurrentMusic());
        EngineHost.RunFrames(40);
        var tuneSource = Source(tune);
        Assert.Equal("SlimeAttackMusic", tuneSource.clip.name);
        Assert.True(tuneSource.isPlaying);
        Assert.Equal(1f, tuneSource.volume, 3);
        Assert.True(title.IsPaused());
        Assert.False(titleSource.isPlaying);
        Assert.Equal(0f, titleSource.volume);

        // Popping the stack fades the tune away and resumes the title's music at the tune's time.
        float tuneTime = tune.MusicTime();
        audio.StopCurrentMusic();
        Assert.Empty(audio.m_MusicStack);
        Assert.False(title.IsPaused());
        Assert.True(titleSource.isPlaying);
        Assert.Equal(tuneTime, titleSource.time, 3);
        EngineHost.RunFrames(40);
        Assert.False(tune.gameObject.activeSelf);
        Assert.Equal(0.8f, titleSource.volume, 3);

        // Taps: two at most play at once, and each ends with its clip.
        UIHelpers.PlayUIAudio_Tap();
        EngineHost.RunFrames(1);
        UIHelpers.PlayUIAudio_Tap();
        EngineHost.RunFrames(1);
        var third = audio.PlaySFX2D("UI_Tap");
        EngineHost.RunFrames(2);
        Assert.Equal(2, audio.m_ActiveSFXList.Count);
        Assert.Contains(third, audio.m_ActiveSFXList);
        Assert.Equal("UI_Tap", Source(third).clip.name);
        Assert.True(Engine.RunUntil(() => audio.m_ActiveSFXList.Count == 0));
        Assert.False(third.gameObject.activeSelf);
        Assert.InRange(Time.time - third.StartTime, 0.9f, 1.2f);

        // The master volumes: linear in the settings, decibels in the mixer.
        float music = audio.MasterMusicVolume, sfx = audio.MasterSFXVolume;
        try
        {
            audio.MasterMusicVolume = 0.5f;
            audio.MasterSFXVolume = 0f;
            Assert.Equal(-6.0206f, Decibels("MasterMusicVolume"), 3);
            Assert.Equal(-80f, Decibels("MasterSFXVolume"));
            audio.MasterMusicVolume = 2f;
            Assert.Equal(1f, audio.MasterMusicVolume);
            Assert.Equal(0f, Decibels("MasterMusicVolume"));
        }
        finally
        {
            audio.MasterMusicVolume = music;
            audio.MasterSFXVolume = sfx;
        }
    }

    /// <summary>A sound whose sequence ends, or that is completed, plays its closing sound at full
    /// volume with the closing sound's own radii.</summary>
    [Fact]
    public void ASequenceThatEndsOrIsCompletedPlaysItsClosingSoundAtFullVolume()
    {
        ShowTitle();
        var audio = GameCoreClient.AudioManager;
        // A charge that waits half a second, then ends with its release, as the data holds them.
        JsonConvert.PopulateObject(@"{ ""audioDefinitions"": {
            ""901"": { ""type"": ""SFX"", ""m_ID"": 901, ""m_AudioMixerGroup"": { ""name"": ""Master"" }, ""m_SequenceComplete"": 902,
                ""m_Sequence"": [ { ""m_Clip"": { ""name"": ""Charge"" }, ""m_Flags"": 512, ""m_LoopOrWaitTime"": 0.5 } ] },
            ""902"": { ""type"": ""SFX"", ""m_ID"": 902, ""m_AudioMixerGroup"": { ""name"": ""Master"" }, ""m_InnerRadius"": 5, ""m_OuterRadius"": 15,
                ""m_Sequence"": [ { ""m_Clip"": { ""name"": ""Release"" } } ] } } }", GameCoreClient.AudioDatabase);
        System.Func<AudioController> release = () => audio.m_ActiveSFXList.SingleOrDefault(c => c.AudioDefinition().m_ID == 902);

        var charge = audio.PlaySFX2D(901);
        EngineHost.RunFrames(2);
        Assert.Null(release());
        Assert.True(Engine.RunUntil(() => release() != null));
        Assert.InRange(Time.time - charge.StartTime, 0.5f, 0.6f);
        EngineHost.RunFrames(1);
        Assert.Equal(1f, Source(release()).volume);
        Assert.Equal(5f, Source(release()).minDistance);
        Assert.Equal(15f, Source(release()).maxDistance);
        Assert.True(Engine.RunUntil(() => audio.m_ActiveSFXList.Count == 0));

        // Completed while it charges: the charge fades away and the release plays.
        charge = audio.PlaySFX2D(901);
        EngineHost.RunFrames(2);
        charge.Complete();
        EngineHost.RunFrames(2);
        Assert.Equal(1f, Source(release()).volume);
        Assert.False(charge.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => audio.m_ActiveSFXList.Count == 0));
    }

    /// <summary>An audio zone as a level holds it: a trigger sphere with its AudioTrigger.</summary>
    static AudioTrigger Zone(string name, Vector3 position, float radius, AudioTrigger.Type type, string audio, System.Action<AudioTrigger> set = null)
    {
        var zone = new GameObject(name);
        zone.SetActive(false);
        zone.transform.position = position;
        var sphere = zone.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = radius;
        var trigger = zone.AddComponent<AudioTrigger>();
        trigger.m_Type = type;
        trigger.m_AudioDefinition = GameCoreClient.AudioDatabase.GetAudioDefinitionID(audio);
        if (set != null) set(trigger);
        zone.SetActive(true);
        return trigger;
    }

    static void Walk(Vector3 position) { PlayerBase.Player.PositionPlayer(position, PlayerBase.Player.transform.rotation); }

    static int Music() { var music = GameCoreClient.AudioManager.CurrentMusic(); return music != null ? music.AudioDefinition().m_ID : 0; }

    /// <summary>In the zone, a music zone with a play time switches the music when the player walks
    /// in and keeps it for that time, even when the player walks out, then goes back to what played
    /// before (nothing: the zone starts quiet); of two sound zones for a sound at its cap, the one
    /// nearer the camera plays and the other's sound is dropped.</summary>
    [Fact]
    public void AMusicZoneSwitchesTheMusicForItsTimeAndASoundZoneAtTheCapIsDropped()
    {
        ZoneTests.EnterZone();
        try
        {
            var audio = GameCoreClient.AudioManager;
            int slime = GameCoreClient.AudioDatabase.GetAudioDefinitionID("SlimeAttackMusic");
            Assert.Equal(0, Music());
            var start = PlayerBase.Player.transform.position;
            var cave = start + new Vector3(0f, 0f, 30f);
            Zone("SlimeCave", cave, 5f, AudioTrigger.Type.Music, "SlimeAttackMusic", zone => { zone.m_PlayDuration = 2f; zone.m_RevertToPreviousOnExit = true; });
            EngineHost.RunFrames(5);
            Assert.Equal(0, Music());

            Walk(cave);
            Assert.True(Engine.RunUntil(() => Music() == slime));
            var tune = audio.CurrentMusic();
            float entered = Time.time;
            Walk(start);
            EngineHost.RunFrames(30);
            Assert.Equal(slime, Music());
            Assert.True(Engine.RunUntil(() => Music() == 0));
            Assert.InRange(Time.time - entered, 1.9f, 2.1f);
            Assert.True(Engine.RunUntil(() => !tune.gameObject.activeSelf));

            // Two fountains for one sound that plays once at a time: the player stands in both.
            var forward = PlayerBase.Player.transform.forward;
            var exceptions = Exceptions(() =>
            {
                Zone("Fountain", start, 3f, AudioTrigger.Type.SFX, "Flourish");
                Zone("FarFountain", start + forward * 4f, 6f, AudioTrigger.Type.SFX, "Flourish");
                EngineHost.RunFrames(5);
            });
            Assert.Empty(exceptions);
            var playing = audio.m_ActiveSFXList.Single();
            Assert.Equal(start, playing.transform.position);
            Assert.True(Source(playing).isPlaying);
        }
        finally
        {
            ZoneTests.QuitToTitle();
        }
    }

    static ClipAquifer Clips(string name, float fadeOutTime = 0f)
    {
        var aquifer = ScriptableObject.CreateInstance<ClipAquifer>();
        aquifer.name = name;
        aquifer.clips = new[] { Resources.Load<AudioClip>(name) };
        aquifer.fadeOutTime = fadeOutTime;
        return aquifer;
    }

    /// <summary>The sound an Aquifer plays on the feed: its instance's source, or null.</summary>
    static AudioSource Playing(Aquifer aquifer)
    {
        var instance = Object.FindObjectsOfType<AquiferInstance>().SingleOrDefault(i => ReferenceEquals(i.key.aquifer, aquifer));
        return instance != null ? instance.audioSource : null;
    }

    /// <summary>An Aquifer graph on an object: wind and storm layered by the wind speed crossfade as it
    /// changes and stop together; an engine's start plays, then its loop; a one-shot with its own
    /// template source plays beside them and ends.</summary>
    [Fact]
    public void AnAquiferGraphPlaysCrossfadesByItsParameterAndStops()
    {
        Engine.Boot();
        var speed = new AquiferParameterId("windSpeed");
        var wind = Clips("Wind");
        var storm = Clips("Storm", 0.5f);
        var weather = ScriptableObject.CreateInstance<LayeredAquifer>();
        weather.parameter = speed;
        weather.children = new[] { new LayeredAquifer.Child { useForValue = 0f, aquifer = wind }, new LayeredAquifer.Child { useForValue = 10f, aquifer = storm } };
        var engine = ScriptableObject.CreateInstance<MultiAquifer>();
        engine.onStart = Clips("EngineStart");
        engine.main = Clips("EngineLoop");
        engine.mainDelay = 1f;
        var ping = Clips("Ping");
        ping.templateAudioSource = EngineHost.NewPrefab("PingSource").AddComponent<AudioSource>();
        var feed = new GameObject("Feed").transform;
        try
        {
            var exceptions = Exceptions(() =>
            {
                Aquifer.PlayOnObject(weather, feed, AquiferMode.Loop);
                Aquifer.PlayOnObject(engine, feed, AquiferMode.Loop);
                Aquifer.PlayOnObject(ping, feed, AquiferMode.OneShot);
                EngineHost.RunFrames(2);
                Assert.True(Aquifer.IsPlayingTracked(weather, feed));
                Assert.True(Playing(wind).isPlaying && Playing(storm).isPlaying && Playing(ping).isPlaying);
                Assert.Equal(1f, Playing(wind).volume);
                Assert.Equal(0f, Playing(storm).volume);
                Assert.True(Playing(engine.onStart).isPlaying);
                Assert.Null(Playing(engine.main));

                // Halfway between calm and storm both layers play at equal power; at the storm's
                // speed only the storm.
                Aquifer.SetParameter(weather, feed, speed, 5f);
                EngineHost.RunFrames(1);
                Assert.Equal(Mathf.Sqrt(0.5f), Playing(wind).volume, 4);
                Assert.Equal(Mathf.Sqrt(0.5f), Playing(storm).volume, 4);
                Aquifer.SetParameter(weather, feed, speed, 10f);
                EngineHost.RunFrames(1);
                Assert.Equal(0f, Playing(wind).volume);
                Assert.Equal(1f, Playing(storm).volume);

                // The engine's loop follows its start; the one-shot has ended.
                Assert.True(Engine.RunUntil(() => Playing(engine.main) != null && Playing(engine.main).isPlaying));
                Assert.Null(Playing(engine.onStart));
                Assert.Null(Playing(ping));
                Assert.Equal(float.PositiveInfinity, Aquifer.EstimateTimeLeft(engine, feed));

                // Stopping the weather: the wind stops at once, the storm fades out over half a second.
                Aquifer.Stop(weather, feed);
                Assert.False(Aquifer.IsPlayingTracked(weather, feed));
                EngineHost.RunFrames(15);
                Assert.Null(Playing(wind));
                Assert.InRange(Playing(storm).volume, 0.4f, 0.6f);
                Assert.True(Engine.RunUntil(() => Playing(storm) == null && Playing(weather) == null));
                Assert.True(Playing(engine.main).isPlaying);
                Aquifer.Stop(engine, feed);
                EngineHost.RunFrames(2);
                Assert.Null(Playing(engine.main));
                Assert.Null(Playing(engine));
            });
            Assert.Empty(exceptions);
        }
        finally
        {
            Object.Destroy(feed.gameObject);
        }
    }
}
