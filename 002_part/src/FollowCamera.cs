/*
 * Glides a camera rig toward a target transform, easing its position, the rotate_x pivot's pitch
 * toward 55 degrees, and the child camera's local rotation toward zero.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour 
{
	private Transform myTransform;

	private Transform cameraTransform;
	private Transform rotateTransformY;
	private Transform rotateTransformX;
	private Transform currentTarget;
	private Camera myCamera;
	private float targetXRotation = 55.0f;
	private float lerpSpeed = 2.0f;

	public Camera Camera { get { return myCamera; } }

	private void Awake() 
	{
		myTransform = transform;
		myCamera = GetComponentInChildren<Camera>();
		cameraTransform = myCamera.transform;
		rotateTransformY = myTransform.Find("rotate_y");
		rotateTransformX = rotateTransformY.Find("rotate_x");

		// Stays disabled, and so skips LateUpdate, until OnSetTarget supplies a target.
		this.enabled = false;
	}

	public void OnSetTarget(Transform target, float speed = 2.0f)
	{
		// speed multiplies Time.deltaTime in each lerp, so higher values close the gap faster.
		lerpSpeed = speed;
		currentTarget = target;
		this.enabled = true;
	}

	private void OnDestroy()
	{
		enabled = false;
	}

	private void LateUpdate()
	{
		if (PopupManager.Instance.isPlaying())
		{
			myTransform.position = Vector3.Lerp(myTransform.position, currentTarget.position, Time.deltaTime * lerpSpeed);
			Vector3 localA = rotateTransformX.localEulerAngles;
			// LerpAngle takes the shortest way round, so the pitch does not spin through 360 when
			// the angle wraps.
			localA.x = Mathf.LerpAngle (localA.x, targetXRotation, Time.deltaTime * lerpSpeed);
			rotateTransformX.localEulerAngles = localA;
			
			cameraTransform.localEulerAngles = Vector3.Lerp (cameraTransform.localEulerAngles, Vector3.zero, Time.deltaTime * lerpSpeed);
		}
	}
}
