/*
 * Bridges analytics calls to the ADMS_Measurement Java class through Unity's JNI wrappers. The
 * Java class handle is created only inside getOmnitureSharedObjectFromActivity, which Initialize
 * and OnAppResuming use. Until then getOmnitureSharedObject logs an error and returns null, so
 * Initialize has to run before pausing or logging. Events are copied into a java.util.Hashtable
 * and sent as context data with an empty event name.
 */
using UnityEngine;
using System.Collections.Generic;

public class OmnitureHandlerAndroid : MonoBehaviour {

	/* USE ONLY LOCALLY */

	private static OmnitureHandlerAndroid _instance;
	/// <summary>
	/// Cached JNI class handle, null until first created; it also serves as the initialized check
	/// for the plain lookup.
	/// </summary>
	private AndroidJavaClass ADMS_Measurement_Class;
	
	/* PUBLIC INTERFACE */

	public static OmnitureHandlerAndroid Instance
	{
		get{ return _instance; }
	}

	public void Awake() {
		_instance = this;
	}
	
	public void Initialize(string rsid, string server){
		AndroidJavaObject measurement = getOmnitureSharedObjectFromActivity();
		// Both development configurations turn on the SDK's debug logging before the tracker is
		// configured.
		if (ConfigurationManager.Instance.activeConfiguration == Configurations.DEVELOPMENT || ConfigurationManager.Instance.activeConfiguration == Configurations.DEV_BACKUP)
		{
			Debug.Log("measurement.Call(\"setDebugLogging\", new object[]{true});");
			measurement.Call("setDebugLogging", new object[]{true});
		}
		measurement.Call ("configureMeasurement", new object[]{rsid, server});
		// The visitor ID is the account username with any "@guest" text removed.
		measurement.Set<string> ("visitorID", AccountManager.Instance.Username.Replace("@guest",string.Empty));
	}
	
	public void OnAppPausing() {
		AndroidJavaObject measurement = getOmnitureSharedObject();
		// Returns early when the class handle was never created, since the lookup then yields
		// null.
		if(measurement == null){
			return;
		}
		measurement.Call("stopActivity", new object[0]);
	}
	
	public void OnAppResuming() {
		// Uses the activity-based lookup, which creates the class handle if it is still missing.
		AndroidJavaObject measurement = getOmnitureSharedObjectFromActivity();
		if(measurement == null){
			return;
		}
		AndroidJavaObject activity = getOurActivity();
		
		measurement.Call("startActivity", new object[]{activity});
	}
	
	public void logEvent(string eventId) {
		AndroidJavaObject measurement = getOmnitureSharedObject();	
		measurement.Call("trackEvents", new object[]{eventId});
	}
	
	public void logEvent(Dictionary<string, string> eventData) {
		AndroidJavaObject measurement = getOmnitureSharedObject();	
		
		// Each call builds a fresh Java Hashtable that mirrors the dictionary's string pairs.
		AndroidJavaObject eventDataObject = new AndroidJavaObject("java.util.Hashtable");
		
		foreach (string key in eventData.Keys) {
			eventDataObject.Call<string>("put", new System.Object[]{key, eventData[key]});
		}
		
		// The empty first argument sends the data without a named event; the event id travels in
		// the table under the event key.
		measurement.Call("trackEvents", new System.Object[]{string.Empty, eventDataObject});
	}
	
	private AndroidJavaObject getOmnitureSharedObject(){
		if(ADMS_Measurement_Class == null){
			Debug.LogError("Omniture: getOmnitureSharedObject called before OmnitureHnadlerAndroid has been initialized.");
			return null;
		}
		// Static sharedInstance lookup without passing an activity.
		return ADMS_Measurement_Class.CallStatic<AndroidJavaObject>("sharedInstance");
	}
	
	private AndroidJavaObject getOmnitureSharedObjectFromActivity(){
		if(ADMS_Measurement_Class == null){
			ADMS_Measurement_Class = new AndroidJavaClass("com.adobe.adms.measurement.ADMS_Measurement");
		}
		AndroidJavaObject activity = getOurActivity();
		return ADMS_Measurement_Class.CallStatic<AndroidJavaObject>("sharedInstance", activity);
	}
	
	private AndroidJavaObject getOurActivity(){
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// Unity's current Android activity, read from the UnityPlayer static field.
		return unity.GetStatic<AndroidJavaObject>("currentActivity");
	}
}
