//--------------------------------------------------------------------------------------------------
public enum LocalNotificationUniqueId
{
	/// <summary>
	/// (1 &lt;&lt; 16) | 1 gives 65537, and the members that follow count up to 65538, 65539 and
	/// 65540.
	/// </summary>
	DailyRewardAvailable = (((int)LocalNotificationGroup.DailyReward) << 16) | 1,
	DailyReward2DaysOverdue,
	DailyReward1WeekOverdue,
	DailyReward2WeeksOverdue
}
