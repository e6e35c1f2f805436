/*
 * Singleton that reports game events to the AppsFlyer SDK. Awake sets the dev key from
 * ClientConfig, the app ID from the bundle identifier and the debug flag from the build type, and
 * then tracks the app launch. Every other method builds a dictionary of string "af_*" values and
 * sends it with trackRichEvent under a fixed event name.
 */
using Framework;
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyerIntegration : MonoSingleton<AppsFlyerIntegration>
{
	private bool tokenSent = false;

	public void Awake()
	{
		AppsFlyer.setAppsFlyerKey(ClientConfig.Instance.appsFlyerDevKey);
		AppsFlyer.setAppID(Application.bundleIdentifier);
		AppsFlyer.setIsDebug(Debug.isDebugBuild);
		AppsFlyer.trackAppLaunch();
	}

	public void Update()
	{
	}
	
	public void Login()
	{
		var eventValues = new Dictionary<string, string>();
		AppsFlyer.trackRichEvent("af_login", eventValues);
	}
	
	public void CompletedTutorial(string tutorialId)
	{
		var eventValues = new Dictionary<string, string>();
		eventValues.Add("af_success", "1");
		eventValues.Add("af_content_id", tutorialId);
		AppsFlyer.trackRichEvent("af_tutorial_completion", eventValues);
	}

	public void LevelAchieved(int level)
	{
		var eventValues = new Dictionary<string, string>();
		eventValues.Add("af_level", level.ToString());
		AppsFlyer.trackRichEvent("af_level_achieved", eventValues);
	}

	public void ViewedContent(string contentType, string contentId)
	{
		var eventValues = new Dictionary<string, string>();
		eventValues.Add("af_content_type", contentType);
		eventValues.Add("af_content_id", contentId);
		AppsFlyer.trackRichEvent("af_content_view", eventValues);
	}

	public void ClaimedToyForTheFirstTime(int figureType)
	{
		var eventValues = new Dictionary<string, string>();
		// All amounts are passed as fixed strings with currency "USD" and quantity "1".
		eventValues.Add("af_revenue", "43");
		eventValues.Add("af_content_type", "figure");
		eventValues.Add("af_content_id", figureType.ToString());
		eventValues.Add("af_currency", "USD");
		eventValues.Add("af_quantity", "1");
		AppsFlyer.trackRichEvent("af_purchase", eventValues);
	}

	public void AccessoryAttachedForTheFirstTime(uint accessoryGroup, uint accessoryType)
	{
		var eventValues = new Dictionary<string, string>();
		// Accessory group 4 reports revenue "5" and every other group reports "7"; the content
		// type includes the group, so group 2 becomes "accessory_2".
		if (accessoryGroup == 4)
		{
			eventValues.Add("af_revenue", "5");
		}
		else if (accessoryGroup == 2)
		{
			eventValues.Add("af_revenue", "7");
		}
		else
		{
			eventValues.Add("af_revenue", "7");
		}
		eventValues.Add("af_content_type", "accessory_" + accessoryGroup);
		eventValues.Add("af_content_id", accessoryType.ToString());
		eventValues.Add("af_currency", "USD");
		eventValues.Add("af_quantity", "1");
		AppsFlyer.trackRichEvent("af_purchase", eventValues);
	}

	public void ClaimedCardForTheFirstTime()
	{
		var eventValues = new Dictionary<string, string>();
		eventValues.Add("af_revenue", "0.15");
		eventValues.Add("af_content_type", "card");
		eventValues.Add("af_currency", "USD");
		eventValues.Add("af_quantity", "1");
		AppsFlyer.trackRichEvent("af_purchase", eventValues);
	}
}
