/*
 * Shows one achievement: title, summary, sub-achievement rows grouped in pairs by tier, and an
 * optional progress bar. Awake hides all rows and the bar, and PopulateAchievement fills them from
 * AchievementManagerClient when an entry exists for the ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementEntry : MonoBehaviour
{
    public Text                 m_AchievementName;
    public Text                 m_AchievementSummary;
    public Image                m_AchievementIcon;

    public GameObject[]         SubAchievementTiers;
    public GameObject[]         SubAchievementEntries;
    public Text[]               m_SubAchievementNames;

    public GameObject           m_ProgressBarRoot;
    public UISplineSprite       m_ProgressBarFill;
    public Text                 m_ProgressBarText;

    // Use this for initialization
    void Awake()
    {
        for (int i = 0; i < SubAchievementEntries.Length; ++i)
        {
            ShowSubAchievement(i, null);
        }

        ShowProgressBar(0, 0);
    }

    /// <summary>
    /// (0, 0) hides the bar. Otherwise the fill is x / y clamped to 0..1, for example 3, 4 → 0.75
    /// with the label "3 / 4". With y = 0 and x &gt; 0 the float division gives infinity, which
    /// clamps to 1.
    /// </summary>
    public void ShowProgressBar(int x, int y)
    {
        if ((x == 0) && (y == 0))
        {
            UIHelpers.ShowGameObject(m_ProgressBarRoot, false);
            return;
        }

        float progress = (float)x / (float)y;

        m_ProgressBarFill.windowX = Mathf.Clamp01(progress);
        m_ProgressBarText.text = x.ToString() + " / " + y.ToString();

        UIHelpers.ShowGameObject(m_ProgressBarRoot, true);
    }

    /// <summary>
    /// Each tier object holds two entries, selected by index / 2; for example, index 3 belongs to
    /// tier 1. Hiding one entry also hides its tier, even if the other entry in that pair is
    /// showing.
    /// </summary>
    public void ShowSubAchievement(int index, string text)
    {
        if (text == null)
        {
            UIHelpers.ShowGameObject(SubAchievementTiers[(int)(index / 2)], false);
            UIHelpers.ShowGameObject(SubAchievementEntries[index], false);

        }
        else
        {
            UIHelpers.ShowGameObject(SubAchievementTiers[(int)(index / 2)], true);
            UIHelpers.ShowGameObject(SubAchievementEntries[index], true);

            m_SubAchievementNames[index].text = text;
        }
    }

    public void PopulateAchievement(int ID)
    {
        // If there is no info for the ID, nothing is changed and the entry keeps the hidden state
        // set in Awake.
        AchievementManagerClient.AchievementUIInfo? info = AchievementManagerClient.Instance.Info(ID);

        if (info.HasValue)
        {
            m_AchievementName.text = info.Value.title;
            m_AchievementSummary.text = info.Value.summary;

            for (int i = 0; i < SubAchievementEntries.Length; ++i)
            {
                ShowSubAchievement(i, "SubAchievement_" + i);
            }

            // The fixed values give a fill of 4096 / 9999, about 0.41.
            ShowProgressBar(0x1000, 9999);
        }
    }
}
