using UnityEngine;

/// <summary>
/// Push button that shows one of its up, pressed or grey (disabled) child objects and tells its
/// receivers with SendMessageUpwards("OnGUIButtonPressed" / "OnGUIButtonHeld" / "OnGUIButtonUp" /
/// "OnGUIButtonClicked", this). GUIController feeds it OnButtonPressed, OnButtonHeld,
/// OnButtonDepressed and OnButtonClicked.
/// </summary>
public class GUIButton : MonoBehaviour {
	public GameObject upObj;
	public GameObject pressObj;
	public GameObject greyObj;
	public AudioClip btnDownSfx;
	/// <summary>
	/// An inactive button keeps its look but ignores touches and sends nothing.
	/// </summary>
	public bool inactive;
	/// <summary>
	/// Set by a receiver (Scroller) that took the press over; the release then sends no click. A
	/// new press clears it.
	/// </summary>
	public bool forcedUp;
	protected bool disabled;
	private bool isInitialized;

	protected virtual void Awake() {
		if (btnDownSfx == null) {
			btnDownSfx = GameDataManager.globalButtonDownSfx;
		}
	}

	protected virtual void Start() {
		// Unassigned state objects come from the first child whose lowercased name starts with the
		// prefix, as in GUIToggleButton.
		if (upObj == null) {
			upObj = findChild("up");
		}
		if (pressObj == null) {
			pressObj = findChild("press");
		}
		if (greyObj == null) {
			greyObj = findChild("grey");
		}
		// A disable() made before Start is kept.
		if (disabled) {
			disable();
		} else {
			OnSetUpState();
		}
		isInitialized = true;
	}

	private GameObject findChild(string prefix) {
		foreach (Transform child in transform) {
			if (child.name.ToLower().StartsWith(prefix)) {
				return child.gameObject;
			}
		}
		return null;
	}

	private void OnEnable() {
		if (isInitialized) {
			if (disabled) {
				disable();
			} else {
				OnSetUpState();
			}
		}
	}

	public bool isDisabled() {
		return disabled;
	}

	public void OnSetUpState() {
		if (disabled) {
			return;
		}
		setStateObjects(true, false, false);
	}

	public void OnSetPressState() {
		if (disabled) {
			return;
		}
		setStateObjects(false, true, false);
	}

	public void disable() {
		disabled = true;
		setStateObjects(false, false, true);
	}

	public void enable() {
		disabled = false;
		OnSetUpState();
	}

	private void setStateObjects(bool up, bool press, bool grey) {
		if (upObj != null) {
			upObj.SetActive(up);
		}
		if (pressObj != null) {
			pressObj.SetActive(press);
		}
		if (greyObj != null) {
			greyObj.SetActive(grey);
		}
	}

	public void OnButtonPressed() {
		if (disabled || inactive) {
			return;
		}
		forcedUp = false;
		OnSetPressState();
		SendMessageUpwards("OnGUIButtonPressed", this, SendMessageOptions.DontRequireReceiver);
	}

	public void OnButtonHeld() {
		if (disabled || inactive || forcedUp) {
			return;
		}
		OnSetPressState();
		SendMessageUpwards("OnGUIButtonHeld", this, SendMessageOptions.DontRequireReceiver);
	}

	public void OnButtonDepressed() {
		OnSetUpState();
		if (disabled || inactive) {
			return;
		}
		SendMessageUpwards("OnGUIButtonUp", this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// A disabled, inactive or forced-up button sends no click and plays no sound.
	/// </summary>
	public void OnButtonClicked() {
		if (disabled || inactive || forcedUp) {
			return;
		}
		SendMessageUpwards("OnGUIButtonClicked", this, SendMessageOptions.DontRequireReceiver);
		if (btnDownSfx) {
			SoundManager.Instance.PlayClipAtPoint(btnDownSfx, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}
}
