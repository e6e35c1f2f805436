/*
 * Network-synced component whose RPCs pass each event, with the same arguments, to the matching
 * method of the AppsFlyerIntegration singleton, so server-side events are reported from the
 * client.
 */
using Framework;

[NetworkSyncId("AppsFlyer")]
public class AppsFlyerClient : NetworkBehaviour
{
	[NetworkRPC]
	public void LevelAchieved(int level)
	{
		MonoSingleton<AppsFlyerIntegration>.Instance.LevelAchieved(level);
	}

	[NetworkRPC]
	public void ClaimedToyForTheFirstTime(int figureType)
	{
		MonoSingleton<AppsFlyerIntegration>.Instance.ClaimedToyForTheFirstTime(figureType);
	}

	[NetworkRPC]
	public void AccessoryAttachedForTheFirstTime(uint accessoryGroup, uint accessoryType)
	{
		MonoSingleton<AppsFlyerIntegration>.Instance.AccessoryAttachedForTheFirstTime(accessoryGroup, accessoryType);
	}

	[NetworkRPC]
	public void ClaimedCardForTheFirstTime()
	{
		MonoSingleton<AppsFlyerIntegration>.Instance.ClaimedCardForTheFirstTime();
	}
	
	[NetworkRPC]
	public void CompletedTutorial(string tutorialName)
	{
		MonoSingleton<AppsFlyerIntegration>.Instance.CompletedTutorial(tutorialName);
	}
}
