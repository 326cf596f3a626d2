using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class OptionsPopup : MonoBehaviour {
	public GUIToggleButton musicButton;
	public GUIToggleButton sfxButton;
	public List<Animation> expandBounceAni;
	public TextProcessor UID;


	private void Start () {
		foreach (Animation anim in expandBounceAni) {
			anim.Play();
		}
		Debug.Log ("OptionsPopup Start called");
		if(SoundManager.Instance.GetEffectsVolume() > 0)	{
			sfxButton.setOn();
		} else {
			sfxButton.setOff();
		}
		if(SoundManager.Instance.getMusicVolume() > 0)	{
			musicButton.setOn();
		} else {
			musicButton.setOff();
		}
		if (PopupManager.Instance.isPaused()) {
			StartCoroutine("test");	
		}

		UID.OnSetTextNoLocalizing(SystemInfo.deviceUniqueIdentifier.ToString());
		#if UNITY_EDITOR
		#else
		if (Application.platform == RuntimePlatform.Android) {
			StartCoroutine("androidEscapeKey");
		}
		#endif
		OmnitureUtilities.Instance.OmnitureUIEvent("settings_dialog", "view");
	}

	IEnumerator test() {
		PopupManager.Instance.unpauseGame();
		yield return new WaitForSeconds(.3f);
		PopupManager.Instance.pauseGame();
	}
	
	public void OnGUIButtonClicked(GUIButton b){
		string url = GameDataManager.Instance.stringConstants["KREO_CITYVILLE_INVASION_URL"];
		switch (b.name){
		case "btn_back":
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			break;
		case "btn_Support":
			// before opening support close we want to make sure we save the user information
			Debug.Log("Uploading player state file");
			PlayerStateManager.Instance.ServerSave();
			url = GameDataManager.Instance.stringConstants["WELLEZO_SUPPORT_URL"];
			#if UNITY_EDITOR
			#else
			EtceteraAndroid.showWebView (url);
			#endif
			break;
		case "btn_KreoSite":
			url = GameDataManager.Instance.stringConstants["KREO_CITYVILLE_INVASION_URL"];
			#if UNITY_EDITOR
			#else
			EtceteraAndroid.showWebView (url);
			#endif
			break;
		case "btn_Credits":
			url = GameDataManager.Instance.stringConstants["WELLEZO_TERMS_OF_SERVICE_URL"];
			#if UNITY_EDITOR
			#else
			EtceteraAndroid.showWebView (url);
			#endif
			break;
		case "btn_PrivacyPolicy":
			url = GameDataManager.Instance.stringConstants["WELLEZO_PRIVACY_POLICY_URL"];
			#if UNITY_EDITOR
			#else
			EtceteraAndroid.showWebView (url);
			#endif
			break;
		default:
			break;
		}
	}
	
	public void OnGUIButtonToggleClicked(GUIToggleButton b){
		
		switch (b.name){
			case "btn_soundEffects":
				if (b.IsOn)	{
					SoundManager.Instance.setEffectsVolume(1.0f, true);
				} else	{
					SoundManager.Instance.setEffectsVolume(0.0f, true);
				}
				break;
			case "btn_Music":
				if (b.IsOn) {
					SoundManager.Instance.setMusicVolume(0.4f, true);
				} else	{
					SoundManager.Instance.setMusicVolume(0.0f, true);
				}
				break;
			default:
				break;
		}
	}

	IEnumerator androidEscapeKey () {
		while (true) {
			if( Input.GetKey( KeyCode.Escape ) && TutorialManager.Instance.hasSeenTutorial( TutorialManager.TUTORIAL_STEPS.AFTER_FTUE )) {
				SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
				StopCoroutine("androidEscapeKey");
			}
			yield return null;
		}
		
	}
}
