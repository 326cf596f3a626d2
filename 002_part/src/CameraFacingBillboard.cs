/*
 * Turns the object each LateUpdate so its forward axis points at the camera. It falls back to the
 * main camera and retries every frame until one exists.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour {

	public Transform cameraTransform;
	Transform myTransform;

	// Use this for initialization
	void Awake () {
		myTransform = transform;
		initializeCamera();
	}
	
	void initializeCamera () {
		if (cameraTransform == null && Camera.main != null) {
			cameraTransform = Camera.main.transform;
		}
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if (cameraTransform == null) {
			initializeCamera();
		}
		
		if (cameraTransform != null) {
			myTransform.LookAt(cameraTransform);
		}
	}
}
