/*
 * Bridges to an Android activity class through Unity's Java wrappers to register the device and to
 * schedule or cancel local notifications. Awake fetches the plugin object once for the first
 * instance, and RegisterDevice depends on that object; the scheduling and cancelling calls go
 * straight to static methods on the class. RestartNotification keeps a single pending timed
 * notification whose window is recorded in the player's data as server epoch seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NotificationManager : MonoBehaviour {
    static AndroidJavaObject _plugin;
	private List<NotificationObject> notificationTimes = new List<NotificationObject>();

    private static NotificationManager instance = null;
    public static NotificationManager Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        // Only the first manager takes the instance and runs Init; a later one neither replaces it
        // nor fetches the plugin.
        if (instance == null)
        {
            instance = this;
            Init();
        }
    }

    private void Init()
    {
        using (var pluginClass = new AndroidJavaClass("com.dravador.cityvilleinvasion.UnityPlayerCustomActivity"))
            _plugin = pluginClass.CallStatic<AndroidJavaObject>("GetInstance");
    }

    public void RegisterDevice()
    {
        WebRequestManager.Instance.AddDevice(SystemInfo.deviceUniqueIdentifier);

        _plugin.Call("RegisterDeviceGCM", SystemInfo.deviceUniqueIdentifier);
    }

    public void ScheduleNotification(DateTime when, string title, string content)
    {
        // The delay is measured against local time and truncated toward zero, so a time already
        // past gives zero or less.
        int seconds = (int)(when - DateTime.Now).TotalSeconds;

        var pluginClass = new AndroidJavaClass("com.dravador.cityvilleinvasion.UnityPlayerCustomActivity");
        pluginClass.CallStatic("staticShowToast", content, seconds);
    }

    public void RestartNotification(double seconds, NOTIFICATION_TYPE type)
    {
        // Remaining time of the pending notification, clamped at zero once the server clock passes
        // its end. Example: end 1000 and server now 700 give 300, so a new delay of 200 is ignored
        // while 600 replaces it; delays of 60 seconds or less are always ignored.
        double currentSecondsNotificationHasLeft = (WebRequestManager.Instance.serverSecondsSinceEpoc - PlayerStateManager.Instance.Data.endNotificationTime) > 0 ? 0 : PlayerStateManager.Instance.Data.endNotificationTime - WebRequestManager.Instance.serverSecondsSinceEpoc;
        Debug.Log(seconds + " : " + currentSecondsNotificationHasLeft);
        if (seconds > 60 && seconds > currentSecondsNotificationHasLeft)
        {
            CancelAllLocalNotifications();
            NotificationObject newNotification = new NotificationObject(WebRequestManager.Instance.serverSecondsSinceEpoc, seconds, type);
            // The new window is written into Data but not saved here.
            PlayerStateManager.Instance.Data.startNotificationTime = WebRequestManager.Instance.serverSecondsSinceEpoc;
            PlayerStateManager.Instance.Data.endNotificationTime = WebRequestManager.Instance.serverSecondsSinceEpoc + seconds;
            ScheduleNotification(System.DateTime.Now.AddSeconds(seconds), "Local Notification", newNotification.notificationText);
            Debug.Log("SCHEDULED!");
        }

        // The analytics event fires on every call, whether or not anything was scheduled.
        OmnitureUtilities.Instance.OmnitureNotificationEvent("local_notif", type.ToString());
    }

    private void AddToNotificationList(double seconds, NOTIFICATION_TYPE type)
    {
        // Keeps at most one entry per notification type, and delays of 60 seconds or less are
        // never added.
        foreach (NotificationObject notification in notificationTimes){
            if(notification.notificationType == type){
                return;
            }
        }

        if (seconds > 60)
        {
            notificationTimes.Add(new NotificationObject(WebRequestManager.Instance.serverSecondsSinceEpoc, seconds, type));
        }
    }

    public void CancelAllLocalNotifications()
    {
        using (var pluginClass = new AndroidJavaClass("com.dravador.cityvilleinvasion.UnityPlayerCustomActivity")) {
            pluginClass.CallStatic("cancelAllNotifications");
        }
        // Cancelling always re-arms the daily reminder for one day (86400 s) from now.
        ScheduleNotification(System.DateTime.Now.AddSeconds(AccountManager.ONE_DAY_IN_SECONDS), "Local Notification", GameDataManager.Instance.notificationData["DAILY_NOTIFICATION"].stringValue);
    }
    
    public enum NOTIFICATION_TYPE
    {
        REPAIR_COMPLETE,
        BUILDING_BONUS,
        UPGRADE_COMPLETE
    }
}
