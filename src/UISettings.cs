/*
 * Runs the settings menu. Enabling it pauses the game and loads every toggle, slider and
 * difficulty readout from the live game state. The UI callbacks write each change straight back,
 * and music and SFX volumes are saved to PlayerPrefs on disable, only if they changed. Difficulty
 * is kept as an offset from the player's recommended difficulty and is stepped within -9..+9 and
 * 1..50. SetXPAndLootBonus turns that offset into percentage bonuses and a face icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettings : MonoBehaviour
{
    /// <summary>
    /// Static, so the health-bar and HUD-button choices carry over between instances of this menu;
    /// _Init pushes them back onto the toggles.
    /// </summary>
    private static bool _HealthBars = false;

    public Toggle OptionsJoystickToggleOn = null;
    public Toggle DisableRetaliateToggle = null;
    public Toggle LootNotificationsToggle = null;
    public Text m_XPBonusText = null;
    public Text m_LootBonusText = null;
    public Text m_SelectedDifficultyText = null;
    public Text m_RecommendedDifficultyText = null;

    public GameObject m_FigureVolumeSliderRoot = null;
    public Slider m_FigureVolumeSlider = null;
    public GameObject[] m_faces;

    private static bool _HudButtons = false;
    public Toggle m_HealthToggle = null;
    public Toggle m_ButtonsToggle = null;

    public UISwitchHUDElements m_Bars = null;
    public UISwitchHUDElements m_Buttons = null;
    public UIFlipTutorials m_Tutorials = null;

    public Slider m_musicslider = null;
    public Slider m_sfxslider = null;

    private int m_difficultyoffset = 0;
    private bool disableretaliate = false;
    private bool lootnotifications = false;

    private float figurevolume = 1.0f;

    private float m_musicvolume = 0.0f;
    private float m_sfxvolume = 0.0f;

    private bool volumechanged = false;

    public bool OptionsVirtualJoystick
    {
        get { return InputHub.IsJoystickEnabled; }
        set { InputHub.IsJoystickEnabled = value; }
    }

    public bool HealthBars
    {
        get { return _HealthBars; }
        set
        {
            _HealthBars = value;
            // Setting either property changes the HUD at once, so m_Bars, m_Buttons and
            // m_Tutorials must be assigned before use.
            m_Bars.SwitchHUD(value);
        }
    }
    public bool HudButtons
    {
        get { return _HudButtons; }
        set
        {
            _HudButtons = value;
            m_Buttons.SwitchHUD(value);
            m_Tutorials.FlipTutorials(value);
        }
    }

    public void _Init()
    {
        m_HealthToggle.isOn = _HealthBars;
        m_ButtonsToggle.isOn = _HudButtons;

        // The HUD is switched only for true values, so a false stored value leaves the HUD as it
        // already is.
        if (_HealthBars)
        {
            m_Bars.SwitchHUD(_HealthBars);
        }

        if (_HudButtons)
        {
            m_Buttons.SwitchHUD(_HudButtons);
            m_Tutorials.FlipTutorials(_HudButtons);
        }
    }

    void OnEnable()
    {
        GameCoreClient.PauseGame(true);
        // All toggles in the joystick toggle's group are cleared first, and then only the joystick
        // toggle is set from InputHub.
        OptionsJoystickToggleOn.group.SetAllTogglesOff();
        OptionsJoystickToggleOn.isOn = InputHub.IsJoystickEnabled;
        OptionsJoystickToggleOn.graphic.SetAllDirty();
        m_difficultyoffset = CombatManager.NormalDifficultyOffset;
        SetDifficulty();
        // The toggle means "disable", so its value is the inverse of CombatManager.AutoRetaliate.
        disableretaliate = !CombatManager.AutoRetaliate;
        DisableRetaliateToggle.isOn = disableretaliate;
        lootnotifications = GameCoreClient.PlayerStateClient.m_LootNotifications.Value;
        LootNotificationsToggle.isOn = lootnotifications;

        // The figure volume slider stays hidden unless the player has a figure and
        // TryGetMasterVolume succeeds, which also sets its 0..1 range.
        UIHelpers.ShowGameObject(m_FigureVolumeSliderRoot, false);
        Figure ownerfigure = PlayerBase.Player.GetCharacterClient().AvailableFigure;
        if (ownerfigure != null)
        {
            float currentvolume = -1.0f;
            if (ownerfigure.TryGetMasterVolume(out currentvolume))
            {
                figurevolume = currentvolume;
                m_FigureVolumeSlider.minValue = 0.0f;
                m_FigureVolumeSlider.maxValue = 1.0f;
                m_FigureVolumeSlider.value = figurevolume;
                UIHelpers.ShowGameObject(m_FigureVolumeSliderRoot, true);
            }
        }

        m_musicvolume = GameCoreClient.AudioManager.MasterMusicVolume;
        m_musicslider.value = m_musicvolume;
        m_sfxvolume = GameCoreClient.AudioManager.MasterSFXVolume;
        m_sfxslider.value = m_sfxvolume;
        // Reset after the sliders are set, so a value change raised by those assignments does not
        // by itself cause a save on disable.
        volumechanged = false;
    }

    public void OnDisable()
    {
        if (volumechanged)
        {
            PlayerPrefs.SetFloat("MasterMusicVolume", m_musicvolume);
            PlayerPrefs.SetFloat("MasterSFXVolume", m_sfxvolume);
            volumechanged = false;
        }
    }

    public void OnMusicVolumeChanged()
    {
        m_musicvolume = m_musicslider.value;
        GameCoreClient.AudioManager.MasterMusicVolume = m_musicvolume;
        volumechanged = true;
    }

    public void OnSFXVolumeChanged()
    {
        m_sfxvolume = m_sfxslider.value;
        GameCoreClient.AudioManager.MasterSFXVolume = m_sfxvolume;
        volumechanged = true;
    }
    

    /// <summary>
    /// Figure volume goes straight to the figure through SetMasterVolume and is not written to
    /// PlayerPrefs here.
    /// </summary>
    public void OnFigureVolumeChanged()
    {
        figurevolume = m_FigureVolumeSlider.value;
        Figure ownerfigure = PlayerBase.Player.GetCharacterClient().AvailableFigure;
        if (ownerfigure != null)
        {
            ownerfigure.SetMasterVolume(figurevolume);
        }
    }

    public void CloseSettingsMenu()
    {
        UIHelpers.ShowGameObject(gameObject, false);
        GameCoreClient.PauseGame(false);
    }

    public void ShowMenuTutorial()
    {
        UITutorialController.ShowMenuTutorial(MenuTutorial.Settings);
    }

    /// <summary>
    /// Does nothing in a dungeon or in combat. Example: recommended 3 with offset -1 gives
    /// difficulty 2, and the offset becomes -2 (difficulty 1). A further press stops, because the
    /// difficulty is already 1.
    /// </summary>
    public void DecreaseDifficulty()
    {
        if (!PlayerBase.Player.GetPlayerState().IsDungeon && !PlayerBase.Player.CombatHandler().IsInCombat())
        {
            int recommended = (int)PlayerBase.Player.GetPlayerState().m_RecommendedDifficulty;
            int difficulty = recommended + m_difficultyoffset;
            difficulty = Mathf.Clamp(difficulty, 1, 50);
            int offset = difficulty - recommended;
            // The offset is recomputed from the clamped difficulty before the step, and it changes
            // only if it stays above -10 and the difficulty stays above 1.
            if (offset > -9 && (difficulty > 1))
            {
                offset -= 1;
                m_difficultyoffset = offset;
            }
            SetDifficulty();
        }
    }

    public void IncreaseDifficulty()
    {
        if (!PlayerBase.Player.GetPlayerState().IsDungeon && !PlayerBase.Player.CombatHandler().IsInCombat())
        {
            int recommended = (int)PlayerBase.Player.GetPlayerState().m_RecommendedDifficulty;
            int difficulty = recommended + m_difficultyoffset;
            difficulty = Mathf.Clamp(difficulty, 1, 50);
            int offset = difficulty - recommended;
            // Example: recommended 45 with offset 4 gives 49, and the offset becomes 5 (difficulty
            // 50). The next press makes no change, because 50 is the ceiling.
            if (offset < 9 && difficulty < 50)
            {
                offset += 1;
                m_difficultyoffset = offset;
            }
            SetDifficulty();
        }
    }

    /// <summary>
    /// Outside dungeons the offset is stored in CombatManager. Inside a dungeon the display uses
    /// m_DungeonDifficulty instead and leaves the stored offset alone.
    /// </summary>
    public void SetDifficulty()
    {
        int recommended = (int)PlayerBase.Player.GetPlayerState().m_RecommendedDifficulty;
        int difficulty = recommended + m_difficultyoffset;
        if (!PlayerBase.Player.GetPlayerState().IsDungeon)
        {
            CombatManager.NormalDifficultyOffset = m_difficultyoffset;
        }
        else
        {
            difficulty = (int)PlayerBase.Player.GetPlayerState().m_DungeonDifficulty;
        }
        difficulty = Mathf.Clamp(difficulty, 1, 50);
        SetXPAndLootBonus(recommended, difficulty);
    }


    public void SetXPAndLootBonus(int recommended, int difficulty)
    {
        // The tables are indexed by recommended - 1 and by offset + 49, so recommended must be at
        // least 1 and the offset at least -49.
        int difficultyoffset = difficulty - recommended;

        float lootbonus = 1.0f;
        lootbonus *= 1.0f + CombatData.m_RewardRecommendedDifficultyBonus[recommended - 1];
        lootbonus *= 1.0f + CombatData.m_RewardDifficultyOffset[difficultyoffset + 49];
        // The two factors multiply: with table values 0.5 and 0.5, (1.5 × 1.5) - 1 = 1.25, shown
        // as "125%". CeilToInt rounds any fraction up.
        lootbonus -= 1.0f;
        int lootdisplayvalue = Mathf.CeilToInt(lootbonus * 100);
        m_LootBonusText.text = lootdisplayvalue.ToString() + "%";

        float xpbonus = 1.0f;
        xpbonus *= 1.0f + CombatData.m_XPRecommendedDifficultyBonus[recommended - 1];
        xpbonus *= 1.0f + CombatData.m_XPDifficultyOffset[difficultyoffset + 49];
        xpbonus -= 1.0f;
        int xpdisplayvalue = Mathf.CeilToInt(xpbonus * 100);
        m_XPBonusText.text = xpdisplayvalue.ToString() + "%";

        m_SelectedDifficultyText.text = difficulty.ToString();
        m_RecommendedDifficultyText.text = recommended.ToString();

        // Maps the offset to a face: clamped to -5..5 and shifted to 0..10, then passed as a mask
        // with one bit set, so an offset of -3 gives bit 2 (mask 4).
        int displayoffset = Mathf.Clamp(difficultyoffset, -5, 5);
        displayoffset += 5;
        int singlebit = (1 << displayoffset);
        UIHelpers.ShowObjects(m_faces, singlebit);
    }

    public void SetAutoRetaliate()
    {
        bool isOn = DisableRetaliateToggle.isOn;
        CombatManager.AutoRetaliate = !isOn;
    }

    public void SetLootNotifications()
    {
        bool isOn = LootNotificationsToggle.isOn;
        GameCoreClient.PlayerStateClient.SetLootNotifications(isOn);
    }

    public void ShowBugReporter()
    {
        BugReportingClient.ShowReporter = true;
    }
}
