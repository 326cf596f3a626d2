/*
 * Rescales an object every frame in proportion to the main camera's local z distance, so it keeps
 * a steady on-screen size as the camera zooms in and out.
 */
using UnityEngine;

public class ConstantScale : MonoBehaviour 
{
	private Transform myTransform;

	private Transform cameraTransform;
	public float desiredSizeCameraDistance = 100.0f;
	private Vector3 originalScale;
	
	private void Awake() 
	{
		myTransform = transform;
		initializeCamera();
		originalScale = myTransform.localScale;
	}
	
	private void initializeCamera() 
	{
		if ( cameraTransform == null && Camera.main != null )
			cameraTransform = Camera.main.transform;
	}
	
	private void LateUpdate() 
	{
		if ( cameraTransform == null ) 
		{
			initializeCamera();
		}

		// Uses the local z, so this is the distance along the camera's parent axis, not a
		// world-space distance.
		float distance = Mathf.Abs(cameraTransform.localPosition.z);

		Vector3 newScale = myTransform.localScale;
		// Example: at distance 50 with the default 100, the object shows at half the scale it had
		// in Awake.
		newScale = originalScale * (distance / desiredSizeCameraDistance);
		myTransform.localScale = newScale;
	}
}
