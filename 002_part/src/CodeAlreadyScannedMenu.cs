/*
 * Handles a scan menu's two buttons: both report `true` to `QRManager` and destroy the menu, and
 * `btn_again` restarts the scanner first.
 */
using UnityEngine;

public class CodeAlreadyScannedMenu : MonoBehaviour {

    public void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_close":
                QRManager.Instance.codeScannedWindowClosed(true);
                Destroy(gameObject);
                break;
            case "btn_again":
                QRManager.Instance.codeScannedWindowClosed(true);
                QRManager.Instance.StartScanner();
                Destroy(gameObject);
                break;
        }
    }
}
