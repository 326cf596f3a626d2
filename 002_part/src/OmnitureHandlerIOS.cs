/*
 * iOS counterpart of the Android tracker, calling functions statically linked into the app through
 * the __Internal import. Every native call sits behind an IPhonePlayer platform check, so in the
 * editor or on other platforms these methods only log or do nothing. Pausing and resuming have no
 * work here. Events are serialized to JSON with LitJson and passed with an empty event name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LitJson;

public class OmnitureHandlerIOS : MonoBehaviour {

	/* USE ONLY LOCALLY */

	private static OmnitureHandlerIOS _instance;

	/// <summary>
	/// Native entry points; each EntryPoint name must match a symbol exported by the linked plugin.
	/// </summary>
	[DllImport ("__Internal", EntryPoint = "_omnitureInitialize")]
		private static extern void _omnitureInitialize (string RSID, string server);
	
	[DllImport ("__Internal", EntryPoint = "_omnitureSetVisitorID")]
		private static extern void _omnitureSetVisitorID (string visitorID);
	
	[DllImport ("__Internal", EntryPoint = "_omnitureTrackEventWithData")]
		private static extern void _omnitureTrackEventWithData (string eventId, string eventData);
	
	[DllImport ("__Internal", EntryPoint = "_printXCodeLog")]
		private static extern void _printXCodeLog(string message);
	
	
	/* PUBLIC INTERFACE */
	
	public static OmnitureHandlerIOS Instance
	{
		get{ return _instance; }
	}

	public void Awake() {
		_instance = this;
	}
	
	public void Initialize (string rsid, string server) {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			_omnitureInitialize (rsid, server);
			Debug.Log (AccountManager.Instance.Username);
			
			// As on Android, the visitor ID drops any "@guest" text from the username.
			setVisitorID (AccountManager.Instance.Username.Replace("@guest",string.Empty));
		}
	}
	
	private void setVisitorID (string visitorID) {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			_omnitureSetVisitorID (visitorID);
		}
	}
	
	public void OnAppPausing() {
	}
	
	public void OnAppResuming() {
	}
	
	public void logEvent(Dictionary<string, string> eventData) {
		// Serialization runs on every platform; only the native send is guarded.
		string eventJSON = JsonMapper.ToJson (eventData);
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			_omnitureTrackEventWithData(string.Empty, eventJSON);	
		}
	}
	
	public void printXCodeLog(string message){
		// Always logs to the Unity console, and also to the native log when running on device.
		Debug.Log (message);
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			_printXCodeLog(message);	
		}
	}
	
}
