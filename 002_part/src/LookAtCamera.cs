/*
 * Turns an object to face the main camera every frame, then zeroes any chosen local Euler axes to
 * keep it upright or flat.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour 
{
	private Transform cameraTransform;
	private Transform myTransform;

	public bool freezeX = false;
	public bool freezeY = false;
	public bool freezeZ = false;

	private void Awake() 
	{
		myTransform = transform;
		initializeCamera();
	}

	private void initializeCamera() 
	{
		// Camera.main may be absent at Awake, so LateUpdate retries this lookup while the
		// transform is still null.
		if ( cameraTransform == null && Camera.main != null )
			cameraTransform = Camera.main.transform;
	}

	private void LateUpdate() 
	{
		if ( cameraTransform == null ) 
		{
			initializeCamera();
		}

		myTransform.LookAt(cameraTransform);

		// Each freeze reads the angles left after LookAt and any earlier freeze.
		if(freezeX)
		{
			Vector3 freezeAngle = myTransform.localEulerAngles;
			freezeAngle.x = 0.0f;
			myTransform.localEulerAngles = freezeAngle;
		}
		if(freezeY)
		{
			Vector3 freezeAngle = myTransform.localEulerAngles;
			freezeAngle.y = 0.0f;
			myTransform.localEulerAngles = freezeAngle;
		}
		if(freezeZ)
		{
			Vector3 freezeAngle = myTransform.localEulerAngles;
			freezeAngle.z = 0.0f;
			myTransform.localEulerAngles = freezeAngle;
		}
	}
}
