using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    static readonly string[] Keys = { "MasterMusicVolume", "MasterSFXVolume" };

    /// <summary>The in-game settings menu, opened by the side bar's settings button.</summary>
    public static UISettings OpenSettings()
    {
        var settings = InGame.Screen<UISettings>();
        InGame.Press(InGame.Screen<UISideBarMenu>(), "SettingsButton");
        Assert.True(settings.gameObject.activeSelf);
        return settings;
    }

    /// <summary>The player moves the settings' sliders, presses its buttons and taps its toggles, and
    /// the start's server keeps the values.</summary>
    [Fact]
    public void TheSettingsMenuPausesSetsVolumesDifficultyRetaliateAndLootNotifications()
    {
        ZoneTests.EnterZone();
        var settings = InGame.Screen<UISettings>();
        var audio = GameCoreClient.AudioManager;
        float music = audio.MasterMusicVolume, sfx = audio.MasterSFXVolume;
        var saved = Keys.Where(PlayerPrefs.HasKey).ToDictionary(k => k, k => PlayerPrefs.GetFloat(k));
        try
        {
            foreach (var key in Keys) PlayerPrefs.DeleteKey(key);

            // Opening pauses the game and shows the zone's recommended difficulty, which the server
            // sends once the player is in the zone; closing with no slider moved stores nothing.
            Assert.True(Engine.RunUntil(() => GameCoreClient.PlayerStateClient.m_RecommendedDifficulty.Value == 1));
            Assert.Equal(1, CombatManager.CurrentDifficulty);
            OpenSettings();
            Assert.True(GameCoreClient.IsGamePaused());
            Assert.Equal("1", settings.m_RecommendedDifficultyText.text);
            Assert.Equal("1", settings.m_SelectedDifficultyText.text);
            Assert.True(settings.LootNotificationsToggle.isOn);
            InGame.Press(settings, "CloseButton");
            Assert.False(settings.gameObject.activeSelf);
            Assert.False(GameCoreClient.IsGamePaused());
            Assert.False(Keys.Any(PlayerPrefs.HasKey));

            // The volumes go to the mixer at once and are stored when the menu closes.
            OpenSettings();
            settings.m_musicslider.value = 0.1f;
            settings.m_sfxslider.value = 0.5f;
            float decibels;
            Assert.True(GameCoreClient.AudioDatabase.m_MasterMixer.GetFloat("MasterMusicVolume", out decibels));
            Assert.Equal(-20f, decibels, 3);
            Assert.False(PlayerPrefs.HasKey("MasterMusicVolume"));
            InGame.Press(settings, "CloseButton");
            Assert.Equal(0.1f, PlayerPrefs.GetFloat("MasterMusicVolume"));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterSFXVolume"));

            // The difficulty goes up to nine above the recommended one, with its bonuses, and is kept
            // when the menu opens again.
            OpenSettings();
            for (int i = 0; i < 12; i++) InGame.Press(settings, "DifficultyUpButton");
            Assert.Equal("10", settings.m_SelectedDifficultyText.text);
            Assert.Equal(Mathf.CeilToInt(((1f + CombatData.m_RewardRecommendedDifficultyBonus[0]) * (1f + CombatData.m_RewardDifficultyOffset[9 + 49]) - 1f) * 100) + "%", settings.m_LootBonusText.text);
            InGame.Press(settings, "CloseButton");
            Assert.True(Engine.RunUntil(() => CombatManager.NormalDifficultyOffset == 9));
            OpenSettings();
            Assert.Equal("10", settings.m_SelectedDifficultyText.text);
            InGame.Press(settings, "CloseButton");

            // At a recommended 20 it goes down to nine below.
            var state = InGame.ServerCharacter.GetComponent<PlayerStateClient>();
            state.m_RecommendedDifficulty.Value = 20;
            InGame.Sync();
            Assert.True(Engine.RunUntil(() => GameCoreClient.PlayerStateClient.m_RecommendedDifficulty.Value == 20));
            OpenSettings();
            Assert.Equal("29", settings.m_SelectedDifficultyText.text);
            for (int i = 0; i < 20; i++) InGame.Press(settings, "DifficultyDownButton");
            Assert.Equal("11", settings.m_SelectedDifficultyText.text);
            Assert.Equal("20", settings.m_RecommendedDifficultyText.text);
            Assert.True(Engine.RunUntil(() => CombatManager.NormalDifficultyOffset == -9));

            // Auto-retaliate off and loot notifications off are kept when the menu opens again.
            settings.DisableRetaliateToggle.isOn = true;
            settings.LootNotificationsToggle.isOn = false;
            InGame.Press(settings, "CloseButton");
            Assert.True(Engine.RunUntil(() => !CombatManager.AutoRetaliate && !GameCoreClient.PlayerStateClient.m_LootNotifications.Value));
            OpenSettings();
            Assert.True(settings.DisableRetaliateToggle.isOn);
            Assert.False(settings.LootNotificationsToggle.isOn);
            InGame.Press(settings, "CloseButton");
        }
        finally
        {
            settings.gameObject.SetActive(false);
            audio.MasterMusicVolume = music;
            audio.MasterSFXVolume = sfx;
            foreach (var key in Keys) PlayerPrefs.DeleteKey(key);
            foreach (var pair in saved) PlayerPrefs.SetFloat(pair.Key, pair.Value);
            InGame.Leave();
        }
    }
}
