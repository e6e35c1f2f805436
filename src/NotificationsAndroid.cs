/*
 * Singleton component that schedules and cancels local notifications through a Java
 * NotificationService object reached over JNI. The service is fetched once through its static
 * getInstance and cached. RequestNotification passes an id, an alarm time, a wake-up flag and a
 * Bundle of extras filled through BundleWrapper using the EXTRA_ key constants. CancelNotification
 * takes the same id to remove a notification.
 */
using UnityEngine;

public class NotificationsAndroid : MonoSingleton<NotificationsAndroid> {

	public const string EXTRA_CONTENT_TITLE      = "com.zalvatro.extras.CONTENT_TITLE";
	public const string EXTRA_CONTENT_TEXT       = "com.zalvatro.extras.CONTENT_TEXT";
	public const string EXTRA_SUB_TEXT           = "com.zalvatro.extras.SUB_TEXT";

	public const string EXTRA_GROUP              = "com.zalvatro.extras.GROUP";
	public const string EXTRA_GROUP_SUMMARY      = "com.zalvatro.extras.GROUP_SUMMARY";

	public const string EXTRA_NUMBER             = "com.zalvatro.extras.NUMBER";
	public const string EXTRA_COLOUR             = "com.zalvatro.extras.COLOUR";

	public const string EXTRA_DEFAULTS           = "com.zalvatro.extras.EXTRA_DEFAULTS";
	public const string EXTRA_LED_COLOUR         = "com.zalvatro.extras.LED_COLOUR";
	public const string EXTRA_LED_ON_MS          = "com.zalvatro.extras.LED_ON_MS";
	public const string EXTRA_LED_OFF_MS         = "com.zalvatro.extras.LED_OFF_MS";
    public const string EXTRA_SMALL_ICON         = "com.zalvatro.extras.EXTRA_SMALL_ICON";
    public const string EXTRA_SOUND_URI          = "com.zalvatro.extras.EXTRA_SOUND_URI";

	public const string EXTRA_LARGE_ICON_COLOURS = "com.zalvatro.extras.LARGE_ICON_COLOURS";
	public const string EXTRA_LARGE_ICON_WIDTH   = "com.zalvatro.extras.LARGE_ICON_WIDTH";
	public const string EXTRA_LARGE_ICON_HEIGHT  = "com.zalvatro.extras.LARGE_ICON_HEIGHT";

	public const string EXTRA_VIBRATE            = "com.zalvatro.extras.EXTRA_VIBRATE";
	public const string EXTRA_AUTO_CANCEL        = "com.zalvatro.extras.EXTRA_AUTO_CANCEL";

    /// <summary>
    /// Distinct powers of two, so they can be combined with OR. For example, DEFAULT_SOUND |
    /// DEFAULT_LIGHTS is 5.
    /// </summary>
    public const int DEFAULT_SOUND  = 1;
    public const int DEFAULT_VIBRATE = 2;
    public const int DEFAULT_LIGHTS = 4;

	static AndroidJavaObject instance;

	// Use this for initialization
	void Start () {
		// Start runs on Unity's main thread, so this attaches that thread to the Java VM.
		AndroidJNI.AttachCurrentThread();
	}

	/// <summary>
	/// The Java object is cached in a static field, so every caller shares one service reference
	/// after the first lookup.
	/// </summary>
	static AndroidJavaObject GetNotificationService()
	{
		if (instance == null)
		{ 
			instance = new AndroidJavaClass("com.zalvatro.notifications.NotificationService").CallStatic<AndroidJavaObject>("getInstance");
		}

		return instance;
	}

	public void RequestNotification(int id, long alarmTime, bool wakeUp, BundleWrapper extras)
	{
		// extras must not be null, since its Bundle is read here. The arguments cross JNI as a
		// Java int, long and boolean, plus the Bundle object.
		GetNotificationService().Call("requestNotification", id, alarmTime, wakeUp, extras.GetBundle());	
    }

	public void CancelNotification(int id)
	{
		// Takes the id given to RequestNotification, so each scheduled notification needs its own
		// id to be cancelled alone.
		GetNotificationService().Call("cancelNotification", id);
	}
}
