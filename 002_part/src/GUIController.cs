using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns touches (or the mouse, when there are none) into button messages. Each pointer is cast
/// from the cameras, highest depth first, and the first collider hit is its target. The target is
/// sent OnButtonPressed and OnButtonHeld when the pointer comes down, OnButtonHeld while it stays
/// on it, OnButtonClicked when it lifts on it, and OnButtonDepressed when it lifts or slides off.
/// While IsActive is false nothing is sent.
/// </summary>
public class GUIController : MonoBehaviour {
	private const int MOUSE_POINTER_ID = -1;

	private static GUIController instance;
	private bool isActive = true;
	private Dictionary<int, GameObject> pressedObjects = new Dictionary<int, GameObject>();

	public static GUIController Instance {
		get { return instance; }
	}

	/// <summary>
	/// Switching it forgets the pointers held so far, so a touch begun before never clicks after.
	/// </summary>
	public bool IsActive {
		get { return isActive; }
		set {
			isActive = value;
			pressedObjects.Clear();
		}
	}

	void Awake() {
		instance = this;
	}

	void Update() {
		if (!isActive) {
			return;
		}
		if (Input.touchCount > 0) {
			foreach (Touch touch in Input.touches) {
				handlePointer(touch.fingerId, touch.phase, touch.position);
			}
		} else if (Input.GetMouseButtonDown(0)) {
			handlePointer(MOUSE_POINTER_ID, TouchPhase.Began, Input.mousePosition);
		} else if (Input.GetMouseButton(0)) {
			handlePointer(MOUSE_POINTER_ID, TouchPhase.Moved, Input.mousePosition);
		} else if (Input.GetMouseButtonUp(0)) {
			handlePointer(MOUSE_POINTER_ID, TouchPhase.Ended, Input.mousePosition);
		}
	}

	private void handlePointer(int pointerId, TouchPhase phase, Vector3 screenPosition) {
		GameObject hit = findTouchedObject(screenPosition);
		GameObject pressed = null;
		pressedObjects.TryGetValue(pointerId, out pressed);

		if (phase == TouchPhase.Began) {
			pressedObjects.Remove(pointerId);
			if (hit != null) {
				pressedObjects[pointerId] = hit;
				hit.SendMessage("OnButtonPressed", SendMessageOptions.DontRequireReceiver);
				hit.SendMessage("OnButtonHeld", SendMessageOptions.DontRequireReceiver);
			}
		} else if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) {
			pressedObjects.Remove(pointerId);
			if (pressed != null) {
				if (phase == TouchPhase.Ended && hit == pressed) {
					pressed.SendMessage("OnButtonClicked", SendMessageOptions.DontRequireReceiver);
				}
				pressed.SendMessage("OnButtonDepressed", SendMessageOptions.DontRequireReceiver);
			}
		} else if (pressed != null) {
			if (hit == pressed) {
				pressed.SendMessage("OnButtonHeld", SendMessageOptions.DontRequireReceiver);
			} else {
				// Sliding off releases the button for good, as FireButton does.
				pressedObjects.Remove(pointerId);
				pressed.SendMessage("OnButtonDepressed", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private GameObject findTouchedObject(Vector3 screenPosition) {
		List<Camera> cameras = new List<Camera>(Camera.allCameras);
		cameras.Sort(delegate(Camera c1, Camera c2) { return c2.depth.CompareTo(c1.depth); });
		foreach (Camera cam in cameras) {
			Ray ray = cam.ScreenPointToRay(screenPosition);
			RaycastHit hitInfo;
			if (Physics.Raycast(ray.origin, ray.direction, out hitInfo, cam.farClipPlane, cam.cullingMask)) {
				return hitInfo.collider.gameObject;
			}
		}
		return null;
	}
}
