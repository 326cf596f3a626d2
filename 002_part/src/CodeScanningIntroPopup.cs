/*
 * Both buttons ask the object to close itself via `ClosePopup`; `btn_continue` starts the QR
 * scanner first.
 */
using UnityEngine;

public class CodeScanningIntroPopup : MonoBehaviour {
	
	void OnGUIButtonClicked(GUIButton b){
		switch(b.name){
		
		case "CloseButton":
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			break;
		
		case "btn_continue":
			QRManager.Instance.StartScanner();
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			break;
		}
		
	}
}
