/// <summary>
/// Read by name from the quest data; the achievement filter toggles follow the value order.
/// </summary>
public enum AchievementCategory
{
	General,
	Combat,
}
