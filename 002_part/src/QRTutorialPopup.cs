/*
 * Handles the QR tutorial popup: tapping the popup marks the QR tutorial seen and starts the
 * scanner before closing, while CloseButton only closes it.
 */
using UnityEngine;

public class QRTutorialPopup : MonoBehaviour {
	
	void OnGUIButtonClicked(GUIButton b){
		switch(b.name){
		case "QRTutorialPopup":
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.QR_TUTORIAL, true);
			QRManager.Instance.StartScanner();
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			break;
		case "CloseButton":
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			break;
		}
		
	}
}
