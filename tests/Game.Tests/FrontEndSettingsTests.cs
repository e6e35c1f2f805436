using System.Linq;
using UnityEngine;
using Xunit;

public class FrontEndSettingsTests
{
    static readonly string[] Keys = { "MasterMusicVolume", "MasterSFXVolume", "screenScale", "RejectedThirdPartyAuth" };

    /// <summary>The title scene's settings menu, opened from the title's menu and closed with its own
    /// button; the player moves its sliders and picks a screen scale.</summary>
    [Fact]
    public void TheSettingsMenuSavesVolumesAndScaleOffersSignInOnlyWhenRefusedAndShowsTheBuildInfo()
    {
        AudioTests.ShowTitle();
        var title = Object.FindObjectOfType<UIFrontend>().m_LoginDialog;
        var settings = title.transform.root.GetComponentInChildren<UIFrontendSettings>(true);
        var audio = GameCoreClient.AudioManager;
        float music = audio.MasterMusicVolume, sfx = audio.MasterSFXVolume, scale = GraphicsUtil.ScreenScale;
        var saved = Keys.Where(PlayerPrefs.HasKey).ToDictionary(k => k, k => k == "RejectedThirdPartyAuth" ? (object)PlayerPrefs.GetInt(k) : PlayerPrefs.GetFloat(k));
        try
        {
            PlayerPrefs.DeleteKey("RejectedThirdPartyAuth");
            Assert.False(settings.gameObject.activeSelf);
            Engine.Press(title, "MainMenu/Settings");
            Assert.False(settings.m_ThirdPartyLoginButton.gameObject.activeSelf);
            Assert.Equal(music, settings.m_musicslider.value);

            // The volumes apply at once and are saved when the menu closes.
            settings.m_musicslider.value = 0.25f;
            settings.m_sfxslider.value = 0.5f;
            Assert.Equal(0.25f, audio.MasterMusicVolume);
            Assert.NotEqual(0.25f, PlayerPrefs.GetFloat("MasterMusicVolume", 1f));

            // The dialog opens on the current scale; the first toggle applies 2/3 behind a fade.
            GraphicsUtil.ScreenScale = 1f;
            Engine.Press(settings.gameObject, "ScreenScale");
            Assert.True(settings.m_ResolutionToggles[2].isOn);
            settings.m_ResolutionToggles[0].isOn = true;
            Engine.Press(settings.m_ScreenResolutionCanvas, "Apply");
            Assert.True(Engine.RunUntil(() => !settings.m_ScreenResolutionCanvas.activeSelf));
            Assert.Equal(0.6666667f, GraphicsUtil.ScreenScale);
            Assert.Equal(0.6666667f, PlayerPrefs.GetFloat("screenScale"));

            Engine.Press(settings.gameObject, "Close");
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("MasterMusicVolume"));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterSFXVolume"));

            // Once third-party sign-in was refused, the menu offers it.
            PlayerPrefs.SetInt("RejectedThirdPartyAuth", 1);
            Engine.Press(title, "MainMenu/Settings");
            Assert.True(settings.m_ThirdPartyLoginButton.gameObject.activeSelf);
            Assert.Equal("Link to Google Play", settings.m_ThirdPartyLoginButtonText.text);

            // The version dialog shows the shipped build info once it has loaded.
            var dialog = Object.FindObjectOfType<UIPopupDialog>();
            Assert.True(Engine.RunUntil(() => { Engine.Press(settings.gameObject, "Version"); return dialog.m_HeadingText.text == "BUILD INFO"; }));
            Assert.Equal($"main:ffb5099c ({Application.version})\n5.6.0f3 {new System.DateTime(2024, 5, 1, 12, 0, 0, System.DateTimeKind.Utc)}", dialog.m_DialogText.text);
            Engine.Press(dialog.m_DialogCanvas, "Ok/Ok");
        }
        finally
        {
            settings.gameObject.SetActive(false);
            audio.MasterMusicVolume = music;
            audio.MasterSFXVolume = sfx;
            GraphicsUtil.ScreenScale = scale;
            foreach (var key in Keys) PlayerPrefs.DeleteKey(key);
            foreach (var pair in saved)
            {
                if (pair.Value is int value) PlayerPrefs.SetInt(pair.Key, value);
                else PlayerPrefs.SetFloat(pair.Key, (float)pair.Value);
            }
        }
    }
}
