/*
 * Exposes two static debug switches under "Notifications". Setting SendTestNotification to true
 * builds a test notification bundle and requests it five seconds from now. Setting
 * CancelLastNotification to true cancels the most recently sent test. Both setters also store the
 * value, so the getters just report the last value set.
 */
using Framework;
using UnityEngine;

[Expose("Notifications")]
public class NotificationsDebugHUD : MonoBehaviour
{
	/// <summary>
	/// Shared by both switches. It is incremented before each send, so the first test uses id 1,
	/// and before any send a cancel targets id 0.
	/// </summary>
	static int id = 0;

	static bool sendTestNotification = false;

	public static bool SendTestNotification
	{
		get { return sendTestNotification; }
		set {
			// The send happens on every assignment of true, even when the flag is already true.
			// Assigning false only stores the flag.
			if (value == true) {
                BundleWrapper extras = new BundleWrapper();
                extras.PutString("com.zalvatro.extras.CONTENT_TITLE", "Notification Title");
                extras.PutString("com.zalvatro.extras.CONTENT_TEXT", "Notification Text");
                extras.PutString("com.zalvatro.extras.SUB_TEXT", "Notification Sub-text");
                extras.PutIcon("com.zalvatro.extras.EXTRA_SMALL_ICON", "com.zalvatro.lightstone.test.ios", "app_icon");
                extras.PutSoundUri("com.zalvatro.extras.EXTRA_SOUND_URI", "com.zalvatro.lightstone.test.ios", "com.zalvatro.resources", "sfx_combo_ready");
                extras.PutInt("com.zalvatro.extras.LED_COLOUR", unchecked((int) 0xffff0000));
                extras.PutInt("com.zalvatro.extras.LED_ON_MS", 200);
                extras.PutInt("com.zalvatro.extras.LED_OFF_MS", 200);
                extras.PutInt("com.zalvatro.extras.COLOUR", unchecked((int) 0xff00ffff));
                long[] vibrationPattern = new long[] { 1000, 1000 };
                extras.PutLongArray("com.zalvatro.extras.EXTRA_VIBRATE", vibrationPattern);
                int defaults = 0;
                extras.PutInt("com.zalvatro.extras.EXTRA_DEFAULTS", defaults);
                extras.PutBoolean("com.zalvatro.extras.EXTRA_AUTO_CANCEL", false);

                bool overrideExisting = true;
                // The trigger time is the current Unix time in milliseconds plus 5 * 1000, which
                // is five seconds ahead.
                NotificationsAndroid.Instance.RequestNotification(++id, DateTimeExt.UnixTimeMS() + 5 * 1000, overrideExisting, extras);
			}

			sendTestNotification = value;
		}
	}

	static bool cancelLastNotification = false;

	public static bool CancelLastNotification
	{
		get { return cancelLastNotification; }
		set {
			if (value == true) {
                // Cancels the id of the last test sent, because only the send path changes it.
                NotificationsAndroid.Instance.CancelNotification(id);
			}

			cancelLastNotification = value;
		}
	}
}
