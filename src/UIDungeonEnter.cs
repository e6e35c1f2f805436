/*
 * Dialog for choosing a difficulty before entering a dungeon map. ShowDialog sets the allowed
 * range from the player's recommended difficulty and the map's minimum, and the increase and
 * decrease buttons move within that range. Each change pushes the value to CombatManager,
 * recolours the dialog and recomputes the XP and loot bonus text. Enter fades to black and then
 * passes the map and difficulty to the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonEnter : MonoBehaviour
{
    public GameObject m_RootDialog;
    public GameObject m_EnterExitRoot;
    public Button m_EnterDungeonButton;
    public Text m_DungeonNameText;
    public Text m_OrderText;
    public Text m_MinimumDifficultyText;
    public Text m_RecommendedDifficultyText;
    public Text m_SelectedDifficultyText;
    public Text m_XPBonusText;
    public Text m_LootBonusText;
    public UISplineSprite m_OrderSprite;
    public GameObject m_ExitButton;
    public UITintElements m_InnerTinter;
    public UITintElements m_OuterTinter;
    public GameObject[] m_faces;

    private int m_mapID = -1;
    private Action<int,int> m_EnterDungeonCallback;
    private int m_SelectedDifficulty;
    private int m_MinDifficulty;
    private int m_MaxDifficulty;

    /// <summary>
    /// The game stays paused while the dialog is active; OnDisable undoes the pause, the listener
    /// and the stored callback.
    /// </summary>
    public void OnEnable()
    {
        GameCoreClient.PauseGame(true);
        UIHelpers.ShowGameObject(m_ExitButton, true);

        m_EnterDungeonButton.onClick.AddListener(OnEnterClicked);

        SetDifficulty();
    }

    public void OnDisable()
    {
        UIHelpers.ShowGameObject(m_ExitButton, false);
        GameCoreClient.PauseGame(false);
        m_EnterDungeonButton.onClick.RemoveListener(OnEnterClicked);
        // Cleared so that a later enter click cannot reuse a callback from an earlier opening.
        m_EnterDungeonCallback = null;
    }

    public void ExitDialog()
    {
        Show(false);
    }

    /// <summary>
    /// Sets the global dungeon difficulty as soon as the selection changes, not only when Enter is
    /// pressed.
    /// </summary>
    public void SetDifficulty()
    {
        CombatManager.DungeonDifficulty = m_SelectedDifficulty;

        m_SelectedDifficultyText.text = m_SelectedDifficulty.ToString();

        Color c = UIDungeonDialog.GetDungeonLootColourInner(m_SelectedDifficulty);
        m_InnerTinter.SetColor( c );

        c = UIDungeonDialog.GetDungeonLootColourOuter(m_SelectedDifficulty);
        m_OuterTinter.SetColor( c );

        SetXPAndLootBonus(); 
    }

    /// <summary>
    /// Each bonus is (1 + tier bonus for the recommended level) × (1 + bonus for the offset from
    /// it), minus 1, shown as a percentage rounded up; e.g. 0 and 0.5 give 50%. The tables are read
    /// at recommended - 1 and offset + 49, so recommended must be at least 1 and the offset at
    /// least -49.
    /// </summary>
    public void SetXPAndLootBonus()
    {
        int recommended = (int)PlayerBase.Player.GetPlayerState().m_RecommendedDifficulty;
        int offset = m_SelectedDifficulty - recommended;

        float bonus = 1;
        bonus *= (1.0f + CombatData.m_RewardRecommendedDifficultyBonus[recommended-1]);
        bonus *= (1.0f + CombatData.m_RewardDifficultyOffset[offset+ 49]);
        bonus-=1;
        
        int display = Mathf.CeilToInt(bonus*100);
        m_LootBonusText.text = display.ToString() + "%";

        bonus = 1;
        bonus *= (1.0f + CombatData.m_XPRecommendedDifficultyBonus[recommended - 1]);
        bonus *= (1.0f + CombatData.m_XPDifficultyOffset[offset +49]); 
        bonus-=1;

        display = Mathf.CeilToInt(bonus * 100); ;
        m_XPBonusText.text = display.ToString()+"%";               

        // The face shows how far the choice is from the recommended level; e.g. offset -2 gives
        // diff 3 and mask 8, so face 3.
        int diff = Mathf.Clamp(offset,-5,5) + 5; //from 0 to 10
        int bit = 1 << (diff); //from 0 to 0001000
        UIHelpers.ShowObjects(m_faces,bit);
    }

    /// <summary>
    /// The default selection is the recommended level plus a fixed offset, raised to the map
    /// minimum. The range is recommended ±9 clamped to 1–50 and raised to the map minimum; e.g.
    /// recommended 5 gives 1 to 14, or 3 to 14 when the map minimum is 3.
    /// </summary>
    public void ShowDialog(int mapID, Action<int,int> EnterDungeonCallback )
    {
        m_mapID = mapID;

        MapDefinition m = GameCore.MapDatabase.GetMapDefinition(mapID);

        Debug.Log(GameCoreClient.TextDatabase.Text(m.playerFacingName) + ": " + m_MinDifficulty.ToString());

        int recommended = (int)PlayerBase.Player.GetPlayerState().m_RecommendedDifficulty;
        m_SelectedDifficulty = recommended + CombatManager.NormalDifficultyOffset;
        if (m_SelectedDifficulty < m.dungeonMinDifficulty)
        {
            m_SelectedDifficulty = m.dungeonMinDifficulty;
        }

        int minimum = recommended - 9;
        int maximum = recommended + 9;

        minimum = Mathf.Clamp(minimum, 1, 50 );
        maximum = Mathf.Clamp(maximum, 1, 50);

        if (minimum < m.dungeonMinDifficulty)
        {
            minimum = m.dungeonMinDifficulty;
        }

        m_MinDifficulty = minimum;
        m_MaxDifficulty = maximum;

        m_DungeonNameText.text = GameCoreClient.TextDatabase.Text(m.playerFacingName);
        m_OrderText.text = UITextHelpers.GetOrderString(m.dungeonorder);

        m_MinimumDifficultyText.text = m_MinDifficulty.ToString();
        m_RecommendedDifficultyText.text = recommended.ToString();
        m_SelectedDifficultyText.text = m_SelectedDifficulty.ToString();
        

        m_OrderSprite.sprite = UIHelpers.GetPlainOrderIcon(m.dungeonorder);

        SetXPAndLootBonus();

        // The callback is stored after Show, so a dialog opened earlier keeps no callback from
        // before.
        Show(true);

        m_EnterDungeonCallback = EnterDungeonCallback;
    }

    public void IncreaseDifficulty()
    {
        if (m_SelectedDifficulty < m_MaxDifficulty)
        {
            m_SelectedDifficulty += 1;
            SetDifficulty();
        }
    }

    public void DecreaseDifficulty()
    {
        if (m_SelectedDifficulty > m_MinDifficulty)
        {
            m_SelectedDifficulty -= 1;
            SetDifficulty();
        }
    }

    /// <summary>
    /// Ignored when no callback is stored, for example after the dialog has been disabled.
    /// </summary>
    public void OnEnterClicked()
    {
        if( m_EnterDungeonCallback != null )
        {
            UIFader.FadeToBlack(UIFader.FadeType.Misc1, _LoadDungeonMap);
        }

    }

    private void _LoadDungeonMap()
    {
        m_EnterDungeonCallback.Invoke(m_mapID, m_SelectedDifficulty);
    }

    private void Show(bool bShow)
    {
        UIHelpers.ShowGameObject(m_RootDialog, bShow);
        UIHelpers.ShowGameObject(m_EnterExitRoot, bShow);
        UIHelpers.ShowGameObject(this.gameObject, bShow);
    }
}
