/*
 * Plays the object's default animation clip forward to open a menu and in reverse to close it. It
 * tracks whether the menu is open, so OnButtonClicked can open, close or toggle according to the
 * inspector-set onClickAction.
 */
using UnityEngine;

// Used for when we need an animation for a menu sliding out
[RequireComponent(typeof(Animation))]
public class GUIMenuSlider : MonoBehaviour {
	public enum ON_CLICK_ACTION
	{
		OPEN,
		CLOSE,
		TOGGLE
	}
	public ON_CLICK_ACTION onClickAction;
	private Animation ourAnimation;
	private bool isOpen;
	
	// Use this for initialization
	void Start () {
		ourAnimation = animation;
	}
	
	public void Open() {
		isOpen = true;
		ourAnimation[ourAnimation.clip.name].speed = 1f;
		ourAnimation.Play();
	}
	
	public void Close() {
		isOpen = false;
		AnimationState currentState = ourAnimation[ourAnimation.clip.name];
		currentState.speed = -1f;
		// Reversing from the start would end at once, so a clip at or near time zero is jumped to
		// its end before it plays backwards.
		if (currentState.time <= 0.1f) {
			currentState.time = currentState.length;
		}
		ourAnimation.Play();
	}
	
	public void Toggle() {
		if (isOpen) {
			Close();
		} else {
			Open();
		}
	}
	
	public void OnButtonClicked() {
		switch (onClickAction) {
		case ON_CLICK_ACTION.OPEN:
			if (!isOpen) {
				Open();
			}
			break;
		case ON_CLICK_ACTION.CLOSE:
			if (isOpen) {
				Close();
			}
			break;
		case ON_CLICK_ACTION.TOGGLE:
			Toggle();
			break;
		}
	}
}
