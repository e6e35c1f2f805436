//--------------------------------------------------------------------------------------------------
public enum LocalNotificationGroup
{
	/// <summary>
	/// Group value 1 is shifted into the high 16 bits of the LocalNotificationUniqueId values.
	/// </summary>
	DailyReward = 1
}
