/*
 * Keeps one AGAPHelper session alive for the app as a singleton that survives scene loads. Start
 * opens the session, pausing ends it and resuming reopens it, and quitting ends it. Before a
 * session starts and before it stops, OnAgapInit or OnAgapQuit is sent to active GameObjects. The
 * track and event methods forward to the helper while a session exists and otherwise return, with
 * TrackObject also logging when enabled.
 */
using AGAP;
using System.Collections.Generic;
using UnityEngine;
using System;

public class UnityAgapPlugin : MonoBehaviour {
	//Load and Enabled is acting really weird.  Awake should be all we need
	
	private bool isOnline = false;
	/// <summary>
	/// Static, so one pause time is shared by all instances; it holds the DateTime default until
	/// the first pause.
	/// </summary>
	private static DateTime pauseStartTime;
	public bool useOverride = false;

	public string apiKey = string.Empty;
	public string version = string.Empty;
	public string urlOverride = string.Empty;
	public bool supressDebug = true;

	public static UnityAgapPlugin Instance{ get; private set; }
	private AGAPHelper agap{ get; set; }

	public string DeviceID{ get{ return agap.DeviceID; } }

	public void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

	public static void RegisterNewSessionEvent(NewSessionEvent evt)
	{
		AGAPHelper.newSessionEvent += evt;
	}

	public static void UnregisterNewSessionEvent(NewSessionEvent evt)
	{
		AGAPHelper.newSessionEvent -= evt;
	}

	public void Start()
	{
		RestartSession();
	}

	/// <summary>
	/// Does nothing when disabled or when a session already exists, so repeat calls are harmless.
	/// </summary>
	private void RestartSession()
	{
		if(enabled == false)
			return;

		if(agap != null)
		{
			return;
		}

		// Loggers are attached only when debug is not suppressed, and are not removed here
		// afterwards.
		if(supressDebug == false)
		{
			AGAPHelper.logger = Debug.Log;
			AGAPHelper.errLogger = Debug.LogError;
		}
		// The override URL is used only when useOverride is set and urlOverride is not empty.
		if(useOverride == true && urlOverride != string.Empty)
		{
			Debug.Log("Setting up agap via override");
			agap = new AGAPHelper(urlOverride, apiKey, version, GetSystemInfo(), WifiConnection);
		}
		else
		{
			agap = new AGAPHelper(apiKey, version, GetSystemInfo(), WifiConnection);
		}

		//this should only be called once
		foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
		{
			// FindObjectsOfType returns active objects only, so inactive ones miss this message.
			go.SendMessage("OnAgapInit", SendMessageOptions.DontRequireReceiver);
		}

		agap.StartSession();
	}

	private void OnApplicationPause(bool pause)
	{
		if(pause)
		{
			UnityAgapPlugin.pauseStartTime = DateTime.Now;
			Debug.Log("Setting pause start time to " + pauseStartTime);
			EndSession();
		}
		else
		{
			DateTime pauseEndTime = DateTime.Now;
			// The cast truncates, e.g. a 29.9 s pause counts as 29 and sends nothing, while 45 s
			// sends player_returned with idle_duration 45.
			int pausedDurationInSeconds = (int)((TimeSpan)(pauseEndTime.Subtract(pauseStartTime))).TotalSeconds;
			// The session is reopened first so the player_returned event has a helper to go
			// through.
			RestartSession();
			if(pausedDurationInSeconds >= 30)
			{
				Debug.Log("player_returned");
				Instance.SendGeneralEvent("player_returned",new Dictionary<string,object>{ {"idle_duration", pausedDurationInSeconds } });
			}
		}
	}
	
	private void OnApplicationQuit()
	{
		EndSession();
	}

	private void EndSession()
	{
		if(agap == null)
		{
			Debug.LogWarning("Calling EndSession on an agap object that is not active");
			return;
		}
		//this should only be called once
		foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
		{
			go.SendMessage("OnAgapQuit", SendMessageOptions.DontRequireReceiver);
		}

		// Clearing agap makes the forwarding methods return early and lets RestartSession create a
		// fresh helper.
		agap.StopSession();
		agap = null;
	}

	/// <summary>
	/// Collects device and platform details as strings for the helper's constructor; each call
	/// builds a new dictionary.
	/// </summary>
	public Dictionary<string, string> GetSystemInfo()
	{
		Dictionary<string,string> dic = new Dictionary<string, string>();
		dic.Add("os", SystemInfo.operatingSystem);
		dic.Add("memorySize", SystemInfo.systemMemorySize.ToString());
		dic.Add("graphicsdevicename", SystemInfo.graphicsDeviceName);
		dic.Add("processorcount", SystemInfo.processorCount.ToString());
		dic.Add("processortype", SystemInfo.processorType);
		dic.Add("devicetype", SystemInfo.deviceType.ToString());
		dic.Add("deviceUID", SystemInfo.deviceUniqueIdentifier.ToString());
		dic.Add("applicationDataRoot", Application.persistentDataPath);
		dic.Add("platform", Application.platform.ToString());
		
		return dic;
	}

	private bool WifiConnection()
	{
		// Passed as a callback and true only for local area network reachability, not for mobile
		// data.
		return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	public void TrackObject(object o)
	{
		if(agap == null)
		{
			if(this.enabled == true)
			{
				AGAPHelper.LogError("TrackObject: agap was null while enabled");
			}

			return;
		}

		agap.TrackObject(o);
	}

	public void UntrackObject(object o)
	{
		if(agap == null)
			return;

		agap.UntrackObject(o);
	}

	public void TrackType(Type t)
	{
		if(agap == null)
			return;

		agap.TrackType(t);
	}
	
	public void UntrackType(Type t)
	{
		if(agap == null)
			return;

		agap.UntrackType(t);
	}

	public void SendGeneralEvent(string evtName, Dictionary<string, object> data)
	{
		if(agap == null)
			return;

		// A call with just a name and a dictionary resolves to this overload, which sends no
		// objects.
		agap.SendGeneralEvent(evtName, null, data);
	}
	
	public void SendGeneralEvent(string evtName, object[] objs = null, Dictionary<string, object> data = null)
	{
		if(agap == null)
			return;

		agap.SendGeneralEvent(evtName, objs, data);
	}
}
