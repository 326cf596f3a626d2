/*
 * Plays one animation clip forward or backward on request and remembers the last direction, so a
 * repeated request is ignored. Start takes the Animation and clip name from its own object when
 * they are not set, stops and disables the state, then applies the default start direction. With
 * animationSpeedIndependantOfPause, speeds are multiplied by PopupManager's inverse time scale,
 * and pause listeners keep them adjusted.
 */
using UnityEngine;

public class InOutAnimationPlayer : MonoBehaviour {
	
	public Animation animationToControl;
	public string animationNameToPlay;
	public AnimationDirection defaultStartAnimationDirection;
	public bool animationSpeedIndependantOfPause;
	private bool registeredPauseListenered;
	
	private AnimationClip ourAnimationClip;
	private AnimationState ourAnimationState;
	private AnimationDirection lastDirectionStarted;
	
	// Use this for initialization
	void Start () {
		if (animationToControl == null) {
			if (animation != null) {
				animationToControl = animation;
			} else {
				Debug.LogError("InOutAnimationPlayer on " + name + " wasn't given an animationToControl and isn't attached to a GameObject that has an animation");
				return;
			}
		}
		
		if (string.IsNullOrEmpty(animationNameToPlay)) {
			if (animationToControl.clip != null) {
				animationNameToPlay = animationToControl.clip.name;
			} else {
				Debug.LogError("InOutAnimationPlayer on " + name + " wasn't given an animationNameToPlay and the animation on: " + animationToControl.name + " doesn't have a default clip");
				return;
			}
		}
		
		changeAnimationName(animationNameToPlay);
		animationToControl.Stop();
		// The disabled state leaves the object unposed until a direction is chosen.
		ourAnimationState.enabled = false;
		
		// Resetting to STOPPED lets the start call in the switch pass the repeat guard.
		lastDirectionStarted = AnimationDirection.STOPPED;
		
		switch (defaultStartAnimationDirection) {
		case AnimationDirection.FORWARD:
			startPlayingForward();
			break;
		case AnimationDirection.BACKWARDS:
			startPlayingBackwards();
			break;
		case AnimationDirection.STOPPED:
			animationToControl.Stop();
			break;
		case AnimationDirection.FIRST_FRAME_HOLD:
			// The hold cases pose the object at the first or last frame through SampleAnimation
			// without playing.
			animationToControl.gameObject.SampleAnimation(ourAnimationClip, 0f);
			break;
		case AnimationDirection.LAST_FRAME_HOLD:
			animationToControl.gameObject.SampleAnimation(ourAnimationClip, ourAnimationClip.length);
			break;
		}
		lastDirectionStarted = defaultStartAnimationDirection;
		
		if (animationSpeedIndependantOfPause) {
			registeredPauseListenered = true;
			PopupManager.Instance.gamePaused += onGamePaused;
			PopupManager.Instance.gameUnpaused += onGameUnpaused;
		}
	}
	
	public void changeAnimationName(string newName) {
		animationNameToPlay = newName;
		ourAnimationState = animationToControl[animationNameToPlay];
		ourAnimationClip = ourAnimationState.clip;
	}
	
	public void startPlayingForward() {
		Debug.Log("startPlayingForward called");
		// A hold at the last frame already counts as forward, so the clip is not replayed.
		if (lastDirectionStarted == AnimationDirection.FORWARD || lastDirectionStarted == AnimationDirection.LAST_FRAME_HOLD) {
			return;
		}
		ourAnimationState.speed = 1f;
		if (animationSpeedIndependantOfPause) {
			ourAnimationState.speed *= PopupManager.Instance.getInverseOfTimeScale();
		}
		// Play runs only when time is zero or below; otherwise only the speed changes, so a clip
		// part way through carries on from its current time in the new direction.
		if (ourAnimationState.time <= 0) {
			animationToControl.Play(animationNameToPlay);
		}
		lastDirectionStarted = AnimationDirection.FORWARD;
	}
	
	public void startPlayingBackwards() {
		if (lastDirectionStarted == AnimationDirection.BACKWARDS || lastDirectionStarted == AnimationDirection.FIRST_FRAME_HOLD) {
			return;
		}
		ourAnimationState.speed = -1f;
		if (animationSpeedIndependantOfPause) {
			ourAnimationState.speed *= PopupManager.Instance.getInverseOfTimeScale();
		}
		if (ourAnimationState.time <= 0) {
			// Starting backward from zero first jumps to the clip's end, otherwise it would finish
			// at once.
			ourAnimationState.time = ourAnimationState.length;
			animationToControl.Play(animationNameToPlay);
		}
		lastDirectionStarted = AnimationDirection.BACKWARDS;
	}
	
	private void onGamePaused() {
		// Scales the current speed by PopupManager's inverse time scale while keeping its sign.
		ourAnimationState.speed *= PopupManager.Instance.getInverseOfTimeScale();
	}
	
	private void onGameUnpaused() {
		// On unpause the magnitude goes back to 1 and only the direction is kept.
		if (ourAnimationState.speed > 0) {
			ourAnimationState.speed = 1f;
		} else {
			ourAnimationState.speed = -1f;
		}
	}
	
	private void OnDestroy() {
		if (registeredPauseListenered) {
			PopupManager.Instance.gamePaused -= onGamePaused;
			PopupManager.Instance.gameUnpaused -= onGameUnpaused;
		}
	}
}
