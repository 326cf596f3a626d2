/*
 * A single-instance bridge to an Android code-scanner plugin. launchScanner calls a static Java
 * method with the current activity. Results return through onScannerMessage, and the name forced
 * in Start lets a callback addressed by object name find this object.
 */
using System;
using System.Collections;
using UnityEngine;

public class CodeScannerLauncher : MonoBehaviour  {
	public event Action<String> OnScannerSuccess;
	public event Action OnScannerFail;
	
	private static CodeScannerLauncher instance;
	
	/// <summary>
	/// Holds whichever component ran Awake last; null before any Awake.
	/// </summary>
	public static CodeScannerLauncher Instance{ get {return instance;}}
	
	// Use this for initialization
	void Awake ()  
	{  
		instance = this;  
	}  

	void Start () {
		if(name != "CodeScannerLauncher") {
			name = "CodeScannerLauncher"; 
		}
	}
	
	void onScannerMessage(string data){
		Debug.Log("CodeScannerLauncher callback message: \"" + data + "\"");
		// Non-empty data goes to success. Null or empty data goes to failure. Non-empty data with
		// no success subscriber raises nothing.
		if(OnScannerSuccess != null && data != null && data.Length > 0) {
			OnScannerSuccess(data); 
		} else if(OnScannerFail != null) {
			if(data == null || data.Length <= 0) OnScannerFail();
		} 
	}
	
	/// <summary>
	/// The symbol argument is passed through to the plugin unchanged.
	/// </summary>
	public void launchScanner(bool showUI, string defaultTxt, int symbol, bool forceLandscape){
			AndroidJavaClass currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
			AndroidJavaObject activity = currentActivity.GetStatic<AndroidJavaObject>("currentActivity");  
			AndroidJavaClass ezScanner = new AndroidJavaClass("com.c4mprod.ezcodescanner.RootActivity");
			
			ezScanner.CallStatic("launchScannerImpl", activity, showUI, defaultTxt, symbol, forceLandscape);
			
	}
	
	/// <summary>
	/// Raises failure after 2 s whatever the scanner reported.
	/// </summary>
	IEnumerator waitForScannerToFinish()
	{
		yield return new WaitForSeconds(2);
		if(OnScannerFail != null)
			OnScannerFail();
	}
}
