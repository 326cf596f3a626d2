/*
 * Exposes a single relay that forwards a battery-low message string to whoever has set
 * OnBatteryLowEvent.
 */
using UnityEngine;
using System;

public class PluginMessageReceiver : MonoBehaviour {
    public Action<string> OnBatteryLowEvent;
    
    public static PluginMessageReceiver Instance
    {
        get; private set;
    }

	void Awake ()
	{
        // Each Awake replaces Instance, so the last one to load wins.
        Instance = this;
	}
	
	void Start () {
	
	}

    public void OnBatteryLow(string message)
    {
        if(OnBatteryLowEvent != null)
        {
            OnBatteryLowEvent(message);
        }
    }
}
