/// <summary>
/// Currencies given as quest rewards (QuestRewardsInfo.currency).
/// </summary>
public enum Currency
{
	Favours = 0,
}
