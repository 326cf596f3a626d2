/*
 * Shows a new item's name unlocalized; closing reports `false` to `QRManager` and destroys the
 * menu.
 */
using UnityEngine;

public class CodeScannedSuccesfullyMenu : MonoBehaviour {

    public Renderer displaySpot;
    public TextProcessor newTextToDisplayTextProcessor;

    public void setupMenu(string newItemName) {
        newTextToDisplayTextProcessor.OnSetTextNoLocalizing (newItemName);
	}

    public void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        { 
            case "btn_close":
                QRManager.Instance.codeScannedWindowClosed(false);
                Destroy(gameObject);
                break;
        }
    }
}
