/*
 * An on/off button that shows one of four objects for its on, off, greyed and pressed states. Any
 * object left unset is filled in Start from the first child whose lowercase name starts with
 * active, inactive, grey or press. A click flips the state through SendMessage, notifies parents
 * and plays a click sound; holding shows the press object, and releasing restores the on or off
 * look. While disabled, state changes are ignored and the grey object is shown.
 */
using UnityEngine;

public class GUIToggleButton : MonoBehaviour {
	private bool isOn;
	public GameObject onObj;
	public GameObject offObj;
	public GameObject greyObj;
	public GameObject pressObj;
	public bool allowHold;
	protected bool disabled;
	private Transform myTransform;
	private bool isInitialized;
	public bool startOn;

	public bool IsOn {
		get {return isOn;}
	}

	public bool IsDisabled {
		get { return disabled; }
	}

	public AudioClip btnDownSfx;

	protected virtual void Awake() {
		myTransform = transform;

		// Falls back to the shared global click sound when none is set in the inspector.
		if (btnDownSfx == null) {
			btnDownSfx = GameDataManager.globalButtonDownSfx;
		}
	}
	
	protected virtual void Start () {
		if (onObj == null) {
			foreach (Transform child in myTransform) {
				if (child.name.ToLower().StartsWith("active")) {
					onObj = child.gameObject;
					break;
				}
			}
		}
		
		if (offObj == null) {
			foreach (Transform child in myTransform) {
				if (child.name.ToLower().StartsWith("inactive")) {
					offObj = child.gameObject;
					break;
				}
			}
		}

		if (greyObj == null) {
			foreach (Transform child in myTransform) {
				if (child.name.ToLower().StartsWith("grey")) {
					greyObj = child.gameObject;
					break;
				}
			}
		}

		if (pressObj == null) {
			foreach (Transform child in myTransform) {
				if (child.name.ToLower().StartsWith("press")) {
					pressObj = child.gameObject;
					break;
				}
			}
		}

		// startOn decides the look only if no earlier call has already turned the button on or
		// disabled it.
		if (disabled) {
			disable();
		} else if (!isOn) {
			if (startOn) {
				setOn();
			} else {
				setOff();
			}
		} else {
			setOn();
		}
		// OnEnable runs before Start on first activation, so this flag keeps it from applying
		// state before the state objects are found.
		isInitialized = true;
	}

	public void setOn() {
		if (disabled) {
			Debug.Log("Disabled!");
			return;
		}
		isOn = true;
		if (pressObj != null) {
			pressObj.gameObject.SetActive(false);
		}
		if (greyObj != null) {
			greyObj.gameObject.SetActive(false);
		}
		if (onObj != null) {
			onObj.gameObject.SetActive(true);
		}
		if (offObj != null) {
			offObj.gameObject.SetActive(false);
		}
	}

	public void setOff() {
		if (disabled) {
			return;
		}
		isOn = false;
		if (pressObj != null) {
			pressObj.gameObject.SetActive(false);
		}
		if (greyObj != null) {
			greyObj.gameObject.SetActive(false);
		}
		if (onObj != null) {
			onObj.gameObject.SetActive(false);
		}
		if (offObj != null) {
			offObj.gameObject.SetActive(true);
		}
	}

	public void OnSetPressState() {
		if (disabled) {
			return;
		}
		if (onObj != null) {
			onObj.SetActive(false);
		}
		if (offObj != null) {
			offObj.SetActive(false);
		}
		if (pressObj != null) {
			pressObj.SetActive(true);
		}
	}
	
	public void toggle() {
		if (disabled) {
			return;
		}
		if (IsOn) {
			// SendMessage calls the named method on every component of this GameObject that has
			// it, not only on this one.
			SendMessage("setOff");
		} else {
			SendMessage("setOn");
		}
	}

	public void disable() {
		disabled = true;
		if (onObj != null) {
			onObj.gameObject.SetActive(false);
		}
		if (offObj != null) {
			offObj.gameObject.SetActive(false);
		}
		if (greyObj != null) {
			greyObj.gameObject.SetActive(true);
		}
	}
	
	public void enable() {
		disabled = false;
		if (isOn) {
			setOn();
		} else {
			setOff();
		}
		if (greyObj) {
			greyObj.gameObject.SetActive(false);
		}
	}


	public void greyify() {
		if (greyObj != null) {
			if (pressObj != null) {
				// Copies the grey material onto the press and on objects; nothing in this class
				// puts the old materials back.
				pressObj.renderer.material = greyObj.renderer.material;
			}
			if (onObj != null) {
				onObj.renderer.material = greyObj.renderer.material;
			}
		}
	}

	private void OnEnable() {
		if (isInitialized) {
			if (disabled) {
				disable();
			} else {
				enable();
			}
		}
	}

	public void OnButtonClicked() {
		if (!disabled) {
			toggle();
			SendMessageUpwards("OnGUIButtonToggleClicked", this, SendMessageOptions.DontRequireReceiver);

			if (btnDownSfx) {
				SoundManager.Instance.PlayClipAtPoint(
					btnDownSfx, 
					Vector3.zero, 
					SoundManager.AudioType.SOUND_EFFECT
				);
			}
		}
	}

	public void OnButtonHeld() {
		if (disabled) {
			return;
		}
		OnSetPressState();
		SendMessageUpwards("OnGUIToggleButtonHeld", this, SendMessageOptions.DontRequireReceiver);
	}

	public void OnButtonDepressed() {
		// Release restores the current on or off look and hides the press object; on a disabled
		// button, setOn and setOff return early.
		if (isOn) {
			setOn();
		} else {
			setOff();
		}
	}
}
