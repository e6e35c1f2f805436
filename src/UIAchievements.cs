using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Filters the achievement list by category; toggle position in m_FilterToggles is cast directly to
/// AchievementCategory, so the array order must match the enum order.
/// </summary>
public class UIAchievements : MonoBehaviour {

public Toggle[] m_FilterToggles;

public ToggleGroup m_FilterToggleGroup;

public UIAchievementEntry [] m_AchievementEntries;

private AchievementCategory m_SelectedCategory;


private void OnEnable()
{
	SetupToggles();
	PopulateSelectedCategory();
}

public void OnDisable()
{
	ClearToggles();
}

public void ClearAchievementEntries()
{
	for (int i = 0; i < m_AchievementEntries.Length; ++i)
	{
		UIHelpers.ShowGameObject(m_AchievementEntries[i].gameObject, false);
	}
}

public void PopulateSelectedCategory()
{
	ClearAchievementEntries();
	int[] achievements = AchievementManagerClient.Instance.Achievements(m_SelectedCategory);

	if (achievements != null && achievements.Length > 0)
	{
		for (int i = 0; i < achievements.Length; ++i)
		{
			if (AchievementManagerClient.Instance.Info(achievements[i]) != null)
			{
				// Entry i is used for achievement i, so m_AchievementEntries must be at least as
				// long as the largest category list; achievements with no Info leave their entry
				// hidden. The entry is shown first, so that its Awake clears it before it is filled.
				UIHelpers.ShowGameObject(m_AchievementEntries[i].gameObject, true);
				m_AchievementEntries[i].PopulateAchievement(achievements[i]);
			}
		}
	}
}

public void SetupToggles()
{
	// Clearing first stops a second OnEnable from adding the same listener twice, which would
	// repopulate twice per toggle.
	ClearToggles();
	for (int i = 0; i < m_FilterToggles.Length; ++i)
	{
		Toggle tg = m_FilterToggles[i];
		tg.onValueChanged.AddListener(onToggle);
	}
}

public void ClearToggles()
{
	for (int i = 0; i < m_FilterToggles.Length; ++i)
	{
		Toggle tg = m_FilterToggles[i];
		// Removes every listener on these toggles, including any wired up in the Inspector, not
		// only onToggle.
		tg.onValueChanged.RemoveAllListeners();
	}
}


public void onToggle(bool bToggle)
{
	// Both the toggle turning off and the one turning on fire; only the "on" event repopulates.
	if (bToggle)
	{
		IEnumerable<Toggle> activetoggles= m_FilterToggleGroup.ActiveToggles();

		Toggle activetoggle = activetoggles.FirstOrDefault();
		if( activetoggle != null)
		{
			for (int i = 0; i < m_FilterToggles.Length; ++i)
			{
				if( m_FilterToggles[i] == activetoggle)
				{
					m_SelectedCategory = (AchievementCategory)i;
					PopulateSelectedCategory();
					break;
				}
			}
		}

	}

}
}
