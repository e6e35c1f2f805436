/*
 * Maps local notification ids to groups and schedules or cancels them through
 * NotificationsAndroid. An id's group is stored in its upper bits, so the ids in a group are found
 * by scanning the whole enum. Titles and bodies are looked up in the text database using keys
 * built from the enum type and value names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class LocalNotificationGroupExt {
    public static List<LocalNotificationUniqueId> GetLocalNotificationUniqueIds(this LocalNotificationGroup group)
    {
        List<LocalNotificationUniqueId> ids = new List<LocalNotificationUniqueId>();
        // The enum is scanned in full on every call, so a group that no id maps to gives an empty
        // list.
        foreach (LocalNotificationUniqueId currentId in Enum.GetValues(typeof(LocalNotificationUniqueId))) {
            if (currentId.GetGroup() == group) {
                ids.Add(currentId);
            }
        }

        return ids;
    }

    public static string GetNotificationTitleId(this LocalNotificationGroup group)
    {
        // Builds a key such as "LocalNotificationGroup.<value name>", which ScheduleNotification
        // passes to the text database for the title.
        return typeof(LocalNotificationGroup).Name + "." + group.ToString();
    }

    public static int GetNotificationLedColour(this LocalNotificationGroup group)
    {
        return unchecked((int) 0xFF00A9D9);
    }
}

public static class LocalNotificationUniqueIdExt {
    public static LocalNotificationGroup GetGroup(this LocalNotificationUniqueId id) {
        // Everything above the low 16 bits is the group; for example an id whose value is
        // 0x00020005 belongs to group 2.
        return (LocalNotificationGroup)((int) id >> 16);
    }
}

public class NotificationsClient : MonoSingleton<NotificationsClient>
{
    public void RegisterForNotifications(bool includeAlerts, bool includeBadge, bool includeSound)
    {
    }

    public void ResetBadgeNumber()
    {
    }

    public void CancelNotification(LocalNotificationUniqueId id)
    {
        NotificationsAndroid.Instance.CancelNotification((int) id);
    }

    public void CancelAllNotificationsForGroup(LocalNotificationGroup group)
    {
        // Each id is cancelled separately, using its enum value as the platform notification id.
        group.GetLocalNotificationUniqueIds().ForEach(CancelNotification);
    }

    public string GetText(string textId)
    {
        return GameCoreClient.TextDatabase.Text(textId);
    }

    public void ScheduleNotification(LocalNotificationUniqueId id, long unixTriggerTimeMs)
    {
        // The body key follows the same pattern as the title key, using the id's enum type name
        // and value name.
        string text = GetText(typeof(LocalNotificationUniqueId).Name + "." + id.ToString());

        BundleWrapper extras = new BundleWrapper();
        extras.PutString("com.zalvatro.extras.CONTENT_TITLE", GetText(id.GetGroup().GetNotificationTitleId()));
        extras.PutString("com.zalvatro.extras.CONTENT_TEXT", text);
        extras.PutIcon("com.zalvatro.extras.EXTRA_SMALL_ICON", "com.zalvatro.resources", "lightseekers_notification");
        Debug.Log("Notification icon: " + Application.bundleIdentifier + " : app_icon");
        extras.PutInt("com.zalvatro.extras.LED_COLOUR", id.GetGroup().GetNotificationLedColour());
        extras.PutInt("com.zalvatro.extras.LED_ON_MS", 200);
        extras.PutInt("com.zalvatro.extras.LED_OFF_MS", 200);
        extras.PutBoolean("com.zalvatro.extras.EXTRA_AUTO_CANCEL", false);
        extras.PutInt("com.zalvatro.extras.COLOUR", unchecked((int) 0xFF00A9D9));

        bool overrideExisting = true;
        // The enum value itself is the platform notification id, so CancelNotification with the
        // same id refers to this request.
        NotificationsAndroid.Instance.RequestNotification((int) id, unixTriggerTimeMs, overrideExisting, extras);
    }
}
