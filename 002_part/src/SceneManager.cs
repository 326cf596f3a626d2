using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/*
 * This SceneManager handles:
 * - changing scenes
 * - showing no internet connection errors
 */

public class SceneManager : MonoBehaviour {
	public enum HUDType
	{
		MapHUD, GameHUD, FindSeekHUD, ChatHUD, PrivateChatHUD
	}
	
	private static SceneManager instance = null;
	public static SceneManager Instance
	{
		get
		{
			return instance;
		}
	}

	public Fader fader;
	public GameObject noInternetErrorMessage;
	public TextProcessor displayTitle;
	public TextProcessor displayMessage;
	public GameObject messageButton;
	public Action messageButtonPressed;

	// Store reference to scene we are currently loading so that we don't break anything!
	string currentlyLoadingScene = null;

	public enum FadeOutType
	{
		FADE_OUT, DONT_FADE_OUT
	}

	public enum FadeInType
	{
		FADE_IN, DONT_FADE_IN
	}

	void Awake()
	{
		instance = this;
	}
	
	public void Start()
	{
		StartCoroutine(waitThenHideNoErrorMessage());
	}
	
	IEnumerator waitThenHideNoErrorMessage()
	{
		yield return null;
		noInternetErrorMessage.SetActive(false);
	}
	
	/*
	 * Load a new scene
	 */
	public void OnLoadScene(string sceneName, FadeOutType fadeOut = FadeOutType.FADE_OUT, FadeInType fadeIn = FadeInType.FADE_IN, Action sceneLoaded = null)
	{
		StartCoroutine(smoothSceneLoad(sceneName, fadeOut, fadeIn, sceneLoaded));
	}
	
	/*
	 * Cover the screen with a black image, ready to load a new scene
	 */
	public IEnumerator FadeOutToLoadScreen(bool instant = false, float duration = .5f) 
	{
		fader.gameObject.SetActive(true);
		fader.SetOpaque(instant, duration);
		// Polling every 0.1s means completion can be noticed up to 0.1s late.
		while(!fader.IsBlack()) {
			yield return new WaitForSeconds(0.1f);
		}
		yield break;
	}
	
	/*
	 * Fade in a new scene and hide the black covering image
	 */
	public IEnumerator FadeInToScene(bool instant = false, float duration = .5f) 
	{
		fader.SetTransparent(instant, duration);
		
		while(!fader.IsTransparent()) {
			yield return new WaitForSeconds(0.1f);
		}
		
		fader.gameObject.SetActive(false);
		yield break;
	}

	/*
	 * Show an error message when there is no internet connection available
	 */
	public void ShowNoInternetErrorMessage()
	{		
		ShowErrorMessage("No Internet Connection", "You don't seem to have an internet connection right now, please turn on wifi or a 4g network to continue.", false);
	}

	public void ShowErrorMessage(string titleToDisplay, string messageToDisplay, bool showButton) {
		if(!fader.gameObject.activeSelf) {
			// While a SplashScreen child exists, the screen is not covered.
			if(GetComponentInChildren<SplashScreen>() == null) {
				StartCoroutine(FadeOutToLoadScreen(true));
			}
		} 
		noInternetErrorMessage.SetActive (true);
		displayMessage.OnSetText(messageToDisplay);
		if(titleToDisplay.Length > 0) {
			displayTitle.OnSetText(titleToDisplay);
		} else {
			displayTitle.OnSetTextNoLocalizing("");
		}
		messageButton.SetActive(showButton);
	}

	void OnGUIButtonClicked(GUIButton b) {
		switch(b.name) {
		case "OKButton":
			if(messageButtonPressed != null) {
				messageButtonPressed();
			}
			break;
		}
	}

	/*
	 * Hide the internet connection error message
	 */
	public void HideNoInternetErrorMessage()
	{
		// Fading back in is left to smoothSceneLoad while a load runs, and skipped until
		// Bootloader has finished.
		if(currentlyLoadingScene == null && Bootloader.Instance.hasFinishedLoading)
			StartCoroutine(FadeInToScene(true));
		noInternetErrorMessage.SetActive(false);
	}
	
	private IEnumerator smoothSceneLoad(string sceneName, FadeOutType fadeOut = FadeOutType.FADE_OUT, FadeInType fadeIn = FadeInType.FADE_IN, Action sceneLoaded = null)
	{
		// A second request for the scene already loading is dropped. Any other request polls every
		// 0.1s until the running load clears currentlyLoadingScene, then claims it.
		if(sceneName == currentlyLoadingScene)
			yield break;
		
		while(currentlyLoadingScene != null) {
			yield return new WaitForSeconds(0.1f);
		}
		currentlyLoadingScene = sceneName;
		 
		GUIController.Instance.IsActive = false;
		
		//need to make sure that the city view is always faded-out properly, since expanding to Unity 5 resulted in some
		//some empty space at the bottom left corner of the screen
		if(sceneName == "cityView" || sceneLoaded == null)
			yield return StartCoroutine(FadeOutToLoadScreen(fadeOut == FadeOutType.DONT_FADE_OUT));


		// The scene's asset bundle is opened before LoadLevelAsync, so the level can come from it.
		// This happens only when the bundle counts as downloaded.
		if(ResourceManager.Instance.IsAssetBundleDownloaded(sceneName))
		{
			ResourceManager.Instance.LoadScene(sceneName);		
		}
		
		//To force object graph unloading
        GameObject[] everything = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        // Before the new level loads, every GameObject is destroyed unless its root is named
        // PersistantObjects or its root name contains "tunnel_".
        for(int i = everything.Length-1; i >= 0; i--)
        {
            GameObject go = everything[i];
            if (go.transform.root.name != "PersistantObjects" && !go.transform.root.name.Contains("tunnel_"))
            {
                Destroy(go);
            }
        }


		yield return Application.LoadLevelAsync(sceneName);

		// The map camera is switched back on only for loads without a callback.
		if(sceneLoaded == null && MapManager.Instance != null)
		{
			MapManager.Instance.mainCamera.gameObject.SetActive(true);
		}

		yield return new WaitForEndOfFrame();
		
		// This runs after end of frame, once the deferred Destroy calls above have taken effect,
		// so their assets count as unused.
		Resources.UnloadUnusedAssets();
		
		GC.Collect();
		
		//need to make sure that the city view is always faded-in properly, since expanding to Unity 5 resulted in some
		//some empty space at the bottom left corner of the screen
		if(sceneName == "cityView" || sceneLoaded == null)
			yield return StartCoroutine(FadeInToScene(fadeIn == FadeInType.DONT_FADE_IN));

		GUIController.Instance.IsActive = true;
		//when returning from a menu, enable the HUD (just to make sure it is enabled)
		
		currentlyLoadingScene = null;

		// currentlyLoadingScene is already cleared here, so this callback can start another load
		// without being dropped or made to wait.
		if(sceneLoaded != null)
		{
			sceneLoaded();
		}
		else if(sceneName != "cityView")
        {
			HUD.Instance.enableHudElementsForMenu(null);
		}
	}
	
	public bool isCurrentlyLoadingScene()
	{
		return currentlyLoadingScene != null;
	}
}
