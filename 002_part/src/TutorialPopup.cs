/*
 * Tutorial popup that, on Close or Accept, opens the pause menu in front of the HUD's MidM anchor
 * and then destroys itself.
 */
using UnityEngine;

public class TutorialPopup : MonoBehaviour
{
	void Awake() {
		Animation[] animations = gameObject.GetComponentsInChildren<Animation>();
		foreach (Animation anim in animations) {
			foreach (AnimationState animState in anim) {
				// Each animation state's speed is set to PopupManager's inverse of the time scale.
				animState.speed = PopupManager.Instance.getInverseOfTimeScale();
			}
		}
	}
	
	void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name == "CloseButton" || b.name == "AcceptButton")
		{
			Transform references = HUD.Instance.transform.Find("MidM");
			GameObject.Instantiate(ResourceManager.Instance.Load("Prefabs/Menus/PauseMenu", true), 
				references.position + 100f * Vector3.forward, references.rotation);
			Destroy(gameObject);
		}
	}
}
