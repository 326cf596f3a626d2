/*
 * Subscribes to the push manager's static remoteNotificationReceived event on Start, and calls
 * DisplayNotification after every level load.
 */
using System.Collections.Generic;

using UnityEngine;

public class NotificationHandler : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		PushNotificationManager.remoteNotificationReceived += OnNotificationReceived;
	}

	void OnNotificationReceived(Dictionary<string, Dictionary<string, object>> notification)
	{
	}
	
	private void DisplayNotification ()
	{
	}
	
	private bool CanDisplayNotification ()
	{
		return true;
	}

	void OnLevelWasLoaded(int levelID)
	{
		DisplayNotification ();
	}
}
