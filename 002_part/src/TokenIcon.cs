/*
 * Shows one token icon in a popup. setIcon puts one texture on both the colour and grey views and
 * ends initialization. unlockIcon acts only on a matching name: it shows the check mark, shows the
 * poof unless still initializing, and adds a coin spray when the ancestor TokenPopupItem reports
 * the icon as already unlocked.
 */
using UnityEngine;

public class TokenIcon : MonoBehaviour {
	public GameObject checkMark;
	public GameObject topRing;
	public GameObject bottomRing;
	public GameObject charIcon;
	public string iconName;
	public GameObject greyIcon;
	public GameObject poof;
	public GameObject coinSpray;
	public GameObject textAmount;
	bool initializing = true;

	void Start() {

	}

	public void unlockIcon(string iconToUnlock) {
		if (iconName.Equals(iconToUnlock)) {
			poof.SetActive(false);
			checkMark.SetActive(true);
			topRing.SetActive(false);
			bottomRing.SetActive(false);
			greyIcon.SetActive(false);
			poof.transform.position = transform.position;
			coinSpray.transform.position = transform.position;
			textAmount.transform.position = transform.position;
			// Until setIcon has run, initializing stays true, so an unlock leaves the poof hidden.
			if (!initializing) {
				poof.SetActive(true);
			}
			// This needs TokenPopupItem and TokenPopup ancestors. The text shown is "+" followed
			// by TokenPopup's coinIncreaseAmount.
			if (ComplexGuiUtilities.GetComponentInAncestors<TokenPopupItem>(transform).iconAlreadyUnlocked) {
				coinSpray.SetActive(true);
				textAmount.SetActive(true);
				textAmount.animation.Play ();
				textAmount.GetComponentInChildren<TextMesh>().text = "+" + ComplexGuiUtilities.GetComponentInAncestors<TokenPopup>(transform).coinIncreaseAmount;
			}
		}
	}

	public void setIcon(Texture2D newIcon) {
		charIcon.renderer.material.mainTexture = newIcon;
		greyIcon.renderer.material.mainTexture = newIcon;
		initializing = false;
	}
}
