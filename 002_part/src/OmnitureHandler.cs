/*
 * Stamps analytics event dictionaries with fixed game, network and client identifiers and hands
 * them to OmnitureHandlerAndroid. Awake registers the singleton and Start picks the client id from
 * the tablet check. Initialize then has to be called to configure the Android tracker and send a
 * visit event, plus an install event once per saved player state. Unity pause and resume
 * notifications are passed on to the same Android handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class OmnitureHandler : MonoBehaviour {

	/* ENVRIONMENT VARIABLES */ 
	
	private const string TRACKING_RSID_DEV = "RSID_DEV_PLACEHOLDER";
	private const string TRACKING_RSID_PROD = "RSID_PROD_PLACEHOLDER";
	private const string TRACKING_SERVER = "tracking.example";
	
	private const string SN_ID = "23";
	private const string GAME_ID = "GAME_ID_PLACEHOLDER";
	
	/* USE ONLY LOCALLY */
	
	private static OmnitureHandler _instance;
	
	/// <summary>
	/// Stays empty until Start runs, so events logged earlier carry an empty client_id.
	/// </summary>
	private static string CLIENT_ID = string.Empty;

	/* PUBLIC INTERFACE */
	
	public static OmnitureHandler Instance
	{
		get{ return _instance; }
	}
	
	private void Awake() {
		_instance = this;
	}
	
	private void Start() {
		CLIENT_ID = Bootloader.Instance.IsTablet() ? "13" : "3";
	}
	
	public void Initialize() {
		// Only PRODUCTION selects the production report suite; every other configuration uses the
		// development one.
		string env = (ConfigurationManager.Instance.activeConfiguration == Configurations.PRODUCTION) ? TRACKING_RSID_PROD : TRACKING_RSID_DEV;
		
		OmnitureHandlerAndroid.Instance.Initialize(env, TRACKING_SERVER);
		logEvent("ztrack_visit");

		//User install event needs to be fired only once after he plays.
		if(!PlayerStateManager.Instance.Data.hasToldOmnitureAboutAppInstall){
			logEvent("ztrack_install");
			// The flag is saved right away so the install event is not sent again on a later
			// launch.
			PlayerStateManager.Instance.Data.hasToldOmnitureAboutAppInstall = true;
			PlayerStateManager.Instance.Save();
		}

	}

	public void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			//this means we are going to be paused
			OnAppPausing();
		}
		else
		{
			//this means we are getting resumed
			OnAppResuming();
		}
	}
	
	public void OnAppPausing() {
		OmnitureHandlerAndroid.Instance.OnAppPausing();
	}	
	
	public void OnAppResuming() {
		OmnitureHandlerAndroid.Instance.OnAppResuming();
	}
	
	
	public void logEvent(string eventId) {
		logEvent(eventId, new Dictionary<string, string>());
	}
	
	public void logEvent(string eventId, Dictionary<string, string> eventData) {
		// Writes into the caller's dictionary, overwriting any entries the caller put under these
		// four keys.
		eventData["event"] = eventId;
		eventData["game_id"] = GAME_ID;
		eventData["client_id"] = CLIENT_ID;
		eventData["sn_id"] = SN_ID;
		OmnitureHandlerAndroid.Instance.logEvent(eventData);
	}
	
}
