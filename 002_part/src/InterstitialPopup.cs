/*
 * Shows an interstitial ad popup. setup must be called first: it stores the listing, shows the
 * listing's texture for this device and logs a show event. When the popup is added, it plays its
 * open animation, keeps the X button out of view for a configured delay and asks
 * InterstitialManager to try a video. Tapping X logs a dismiss event and destroys the popup.
 * Tapping the image opens a leave-app confirmation. OK logs a tap-through event and opens a web
 * view, and CANCEL logs a dismiss event; both then destroy the popup.
 */
using UnityEngine;
using System.Collections;

public class InterstitialPopup : MonoBehaviour
{
	public GameObject imageDisplay;
	public Animation openAnimation;
	public Transform xButton;
	public Animation xButtonAnimation;

	private InterstitalListing intersitialToShow;


	public void setup(InterstitalListing interstitialToShow)
	{
        this.intersitialToShow = interstitialToShow;
		
		Texture2D tex = intersitialToShow.getOurLoadedTextureForThisDevice();
		if (tex != null)
			imageDisplay.renderer.material.mainTexture = tex;
		else
			Debug.LogError("Something went very very wrong, we got all the way to loading and interstitial popup but the image isn't actually there...");

        OmnitureUtilities.Instance.OmnitureAdEvent("show_interstitial_ad", "", intersitialToShow.getOnTapURL());
	}
	
	
	private void OnPopupAdded()
	{
		StartCoroutine("PlayOpen");
		
		//try and play a video on top of the interstitial popup
		InterstitialManager.Instance.tryPlayVideo();
	}
	
	private IEnumerator PlayOpen()
	{
        // The X button is moved far away instead of being deactivated, and its saved position is
        // restored after the delay.
        Vector3 xButtonOriginalPosition = xButton.localPosition;
        xButton.localPosition = new Vector3(0, 10000, 0);
        
        // Waits one frame before the open animation starts.
        yield return null;
        
		openAnimation.Play();
				
        yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["TIME_BEFORE_X_BUTTON_POPS_UP"]);

		xButton.localPosition = xButtonOriginalPosition;
		xButtonAnimation.Play();
	}

    public void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_X":
                OmnitureUtilities.Instance.OmnitureAdEvent("dismiss_interstitial_ad", "", intersitialToShow.getOnTapURL());
                // Destroy takes effect at the end of the frame, so the rest of this handler still
                // runs.
                Destroy(gameObject);
                break;
            case "image":
				Debug.Log("user tapped on image, can go to url: " + intersitialToShow.hasOnTapURL());
				// A tap is ignored only when the listing has no URL and the video is done. While a
				// video is still playing, the confirmation opens even without a URL.
				if(!intersitialToShow.hasOnTapURL() && InterstitialManager.Instance.isVideoDonePlaying)
					break;

                //open up webview with URL
				Debug.Log("Trying to make big popup window");
				YesNoPopupMenuScript popup = YesNoPopupMenuScript.makeNewPopupBig("You are now leaving KRE-O CityVille Invasion!",
				 																"Don't forget to check with an adult before you visit other websites! Other websites may not have the same privacy policies as Wellezo, so please do not share any information about yourself without your parent???s permission.",
				 																"OK",
				 																"CANCEL");
				// The handlers read the stored listing when the user answers. Each handler logs
				// its event before destroying the popup.
				popup.yesButtonPressed += () => {
					OmnitureUtilities.Instance.OmnitureAdEvent("tap_through_interstitial_ad", "", intersitialToShow.getOnTapURL());
					
					Debug.Log("Opening up URL!");
					EtceteraAndroid.showWebView(intersitialToShow.getOnTapURL());
                	Destroy(gameObject);
				};
				popup.noButtonPressed += () => {
					OmnitureUtilities.Instance.OmnitureAdEvent("dismiss_interstitial_ad", "", intersitialToShow.getOnTapURL());
                	Destroy(gameObject);
				};
                break;
        }
    }
}
