using UnityEngine;

/// <summary>
/// Plays a clip for each BUTTON_STATE on the object's Animation. stateClips is indexed by the
/// state's value. A GUIToggleButton on the same object reaches it through its setOn/setOff
/// messages; direct calls to the toggle's setOn/setOff do not.
/// </summary>
public class AnimatedButton : MonoBehaviour {
	public AnimationClip[] stateClips;
	public BUTTON_STATE lastState;

	public void PlayAnimationForState(BUTTON_STATE state) {
		lastState = state;
		int index = (int)state;
		if (stateClips != null && index < stateClips.Length && stateClips[index] != null) {
			animation.Play(stateClips[index].name);
		}
	}

	private void setOn() {
		PlayAnimationForState(BUTTON_STATE.ON);
	}

	private void setOff() {
		PlayAnimationForState(BUTTON_STATE.OFF);
	}
}
