// Stand-in for the AppsFlyer analytics SDK: the static class the game calls to configure attribution
// and track events. Nothing is sent anywhere (there is no AppsFlyer server here); the last values set
// and the last event tracked are kept so they can be read back. It never validates a purchase or
// reports one as paid.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static string appsFlyerKey { get; private set; }

	public static string appID { get; private set; }

	public static bool isDebug { get; private set; }

	public static bool appLaunchTracked { get; private set; }

	public static string lastEventName { get; private set; }

	public static Dictionary<string, string> lastEventValues { get; private set; }

	public static void setAppsFlyerKey(string key)
	{
		appsFlyerKey = key;
	}

	public static void setAppID(string appleAppId)
	{
		appID = appleAppId;
	}

	public static void setIsDebug(bool shouldEnable)
	{
		isDebug = shouldEnable;
	}

	public static void trackAppLaunch()
	{
		appLaunchTracked = true;
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		// A copy, so later changes to the caller's dictionary do not show here.
		lastEventName = eventName;
		lastEventValues = (eventValues == null) ? null : new Dictionary<string, string>(eventValues);
	}
}
