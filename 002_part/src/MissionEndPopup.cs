/*
 * Menu that runs HUDOverrideMenu's click handling, then destroys itself on any button.
 */
using UnityEngine;

public class MissionEndPopup:HUDOverrideMenu{
	protected override void Start () {
		base.Start ();
	}

	protected override void OnGUIButtonClicked(GUIButton b){
		base.OnGUIButtonClicked(b);
		Destroy( gameObject );
	}
}
