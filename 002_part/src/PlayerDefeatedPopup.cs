/*
 * Routes the defeat popup's buttons: return-to-city and close fire onReturnToCity, the crew button
 * fires onUseCrew, and either then removes the popup.
 */
using System;
using UnityEngine;

public class PlayerDefeatedPopup : MonoBehaviour {

	public System.Action onReturnToCity;
	public System.Action onUseCrew;

	void OnGUIButtonClicked(GUIButton b){
		if(b.name =="btn_ReturnCity" || b.name == "btn_X"){
			if(onReturnToCity != null){
				onReturnToCity();
			}
			PopupManager.Instance.OnRemovePopup(this.gameObject);
		}
		if(b.name=="btn_UseCrew"){
			if(onUseCrew != null){
				onUseCrew();
			}
			PopupManager.Instance.OnRemovePopup(this.gameObject);
		}
	}

}
