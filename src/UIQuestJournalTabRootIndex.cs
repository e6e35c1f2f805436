/// <summary>
/// Index of each quest journal tab in UIQuestJournalRoot.m_TabToggles.
/// </summary>
public enum UIQuestJournalTabRootIndex
{
	Quests = 0,
	Achievements,
	Deck,
}
