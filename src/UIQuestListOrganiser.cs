/*
 * Splits the height of the quest container between the epic and regular quest sections by setting
 * the minimum heights of their LayoutElements. A section's height is the sum of its active
 * children plus its header, each with 12 units of spacing added. The split runs on the first
 * Update after each enable and then stops until the object is enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestListOrganiser : MonoBehaviour
{
	public RectTransform m_QuestContainer;
	public RectTransform m_EpicQuestContainer;
	public RectTransform m_RegularQuestContainer;
	public RectTransform m_DailyQuestContainer;
	public RectTransform m_EpicQuestHeader;
	public RectTransform m_RegularQuestHeader;
	public RectTransform m_DailyQuestHeader;
	public LayoutElement m_EpicQuestLayout;
	public LayoutElement m_RegularQuestLayout;
	public LayoutElement m_DailyQuestLayout;

	/// <summary>
	/// False until UpdateQuestLists runs; OnEnable clears it so the layout is redone once per
	/// enable.
	/// </summary>
	bool m_Updated = false;

	void OnEnable()
	{
		m_Updated = false;
	}

	void Update()
	{
		if (!m_Updated)
		{
			UpdateQuestLists();
		}
	}

	public void UpdateQuestLists()
	{
		float rectHeight = m_QuestContainer.rect.height;

		float epicRectHeight = GetHeightOfSection(m_EpicQuestContainer) + m_EpicQuestHeader.rect.height + 12;
		float regularRectHeight = GetHeightOfSection(m_RegularQuestContainer) + m_RegularQuestHeader.rect.height + 12;

		float totalContainerHeight = rectHeight;
		float halfContainerHeight = totalContainerHeight / 2;

		// If the epic section fits in half the container, it gets its full height and the regular
		// section gets the rest, up to its own height. For example, a 600 container with two
		// active 50-high epic children and a 30-high header gives 124 + 30 + 12 = 166, and a
		// 500-high regular section is capped to 600 - 166 = 434.
		if (epicRectHeight < halfContainerHeight)
		{
			m_EpicQuestLayout.minHeight = epicRectHeight;
			m_RegularQuestLayout.minHeight = regularRectHeight;

			//In case Daily Quests are removed, prevent Regular Quests overflowing if Epic Quests are small
			if (m_RegularQuestLayout.minHeight > totalContainerHeight - epicRectHeight)
			{
				m_RegularQuestLayout.minHeight = totalContainerHeight - epicRectHeight;
			}
		}
		else if (regularRectHeight < halfContainerHeight)
		{
			// Mirror case: the epic section is too tall but the regular one fits in half, so the
			// regular section keeps its height and the epic section is capped to what remains.
			m_RegularQuestLayout.minHeight = regularRectHeight;
			m_EpicQuestLayout.minHeight = epicRectHeight;

			//In case Daily Quests are removed, prevent Epic Quests overflowing if Regular Quests are small
			if (m_EpicQuestLayout.minHeight > totalContainerHeight - regularRectHeight)
			{
				m_EpicQuestLayout.minHeight = totalContainerHeight - regularRectHeight;
			}
		}
		else
		{
			// Both sections are at least half the container, so each gets exactly half.
			m_EpicQuestLayout.minHeight = halfContainerHeight;
			m_RegularQuestLayout.minHeight = halfContainerHeight;
		}

		m_Updated = true;
	}

	float GetHeightOfSection(RectTransform rt)
	{
		float heightOfSection = 0;

		foreach (Transform child in rt.transform)
		{
			// activeSelf checks only the child's own flag; inactive children add nothing, not even
			// the 12 units of spacing.
			if (child.gameObject.activeSelf)
			{
				heightOfSection = heightOfSection + child.gameObject.GetComponent<RectTransform>().rect.height + 12;
			}
		}

		return heightOfSection;
	}
}
