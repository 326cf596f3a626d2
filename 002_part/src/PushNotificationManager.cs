using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class PushNotificationManager : MonoBehaviour
{
	public static event System.Action<Dictionary<string, Dictionary<string, object>>> remoteNotificationReceived;

	private static PushNotificationManager instance;
	public static PushNotificationManager Instance
	{
		get { return instance; }
	}

	private NotificationInterface service;
	
	/// <summary>
	/// The first instance wins. Later ones do not replace it.
	/// </summary>
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	public void RegisterForNotification (NOTIFICATION_TYPE type)
	{
	}

	/// <summary>
	/// Always returns NONE here.
	/// </summary>
	public NOTIFICATION_TYPE GetEnabledRemoteNotificationTypes ()
	{
		// NOTE: If this returns NONE, then there is an error (ie. we are NOT registered for remote notifications OR the GetEnabledRemoteNotificationTypes is not implemented in Objective-C)
		return NOTIFICATION_TYPE.NONE;
	}

	/// <summary>
	/// Logs the JSON and every key. Keys must be strings or the foreach cast throws. The analytics
	/// event sends a fixed notification_type value.
	/// </summary>
	public static void OnNotificationReceived(IDictionary notification)
	{
		Debug.Log("NOTIFICATION RECEIVED: " + LitJson.JsonMapper.ToJson(notification));

		Debug.Log("push_notification_received");
		foreach (string key in notification.Keys)
		{
			Debug.Log(key);
		}

		UnityAgapPlugin.Instance.SendGeneralEvent("push_notification_received", new Dictionary<string, object>() { { "notification_type", "???" } });
	}
}
