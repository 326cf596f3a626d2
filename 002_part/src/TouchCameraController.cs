using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Base rig with the hierarchy root for position, rotate_y for yaw, rotate_x for pitch and the
/// camera for zoom. Input only changes targets, and Update eases toward them.
/// </summary>
public abstract class TouchCameraController : MonoBehaviour 
{
	public LayerMask blockingLayers;

	// How close the camera may zoom in while auto rotating.
	public float autoZoomDistanceMin = 5.0f;

	// Base camera objects.
	public Camera myCamera;
	/// <summary>
	/// Optional; when left empty, Start finds these by child name.
	/// </summary>
	public Transform rotateY;
	public Transform rotateX;
	public Transform zoomMover;

	// How close and far are we allowed to zoom to in the scene.
	public float zoomDistanceMin = 5.0f;
	public float zoomDistanceMax = 45.0f;

	// How far away from the scene is the camera allowed to travel.
	public Vector3 boundsMin;
	public Vector3 boundsMax;

	// How fast will zooming/rotating react when fingers are moved.
	public float zoomReactSpeed = 0.5f;
	public float rotateYReactSpeed = 0.5f;
	public float rotateXReactSpeed = 0.5f;

	// How fast will zooming/movement/rotating chase the target.
	public float movementChaseSpeed = 8.0f;
	public float zoomChaseSpeed = 3.0f;
	public float rotateYChaseSpeed = 3.0f;
	public float rotateXChaseSpeed = 3.0f;

	// How much will zooming/movement/rotating momentum decay.
	public float movementMomentum = 0.5f;
	public float zoomMomentum = 0.3f;
	public float rotateYMomentum = 0.4f;
	public float rotateXMomentum = 0.001f;

	// How far X angle is allowed to turn around this point.
	public float xRotationMin = 0f;
	public float xRotationMax = 90f;

	// Current target values for zoom parameters
	protected Vector3 targetPosition;
	protected float targetZoom;
	protected float targetRotateY;
	protected float targetRotateX;

	// Which fingers are we actually tracking for the camera.
	protected List<int> trackedFingers;
    private List<Camera> interferingCameras = new List<Camera>();

	protected virtual void Start()
	{
		if( rotateY == null )
			rotateY = transform.Find("rotate_y");

		if( rotateX == null && rotateY != null )
			rotateX = rotateY.Find("rotate_x");
		
		if( zoomMover == null && rotateX != null )
			zoomMover = rotateX.GetComponentInChildren<Camera>().transform;
		
		// Initialize targets at current values.
		targetPosition = transform.position;
		// Zoom is stored as a negative local z, so the camera sits behind the pivot.
		targetZoom = zoomMover.localPosition.z;
		targetRotateX = rotateX.localEulerAngles.x;
		// The Y target is a rotation still to apply, not an absolute angle, so it starts at zero.
		targetRotateY = 0.0f;

		// Initialize tracked fingers.
		trackedFingers = new List<int>();
	}

	protected abstract void OnFingerChanged(List<Touch> touchesToApply);
	protected abstract void OnFingerTracking(List<Touch> touchesToApply);

	public void AddInterferringCamera(Camera camera)
	{
		interferingCameras.Add(camera);
	}

	public void ClearInterferringCamera()
	{
		interferingCameras.Clear();
	}

	private void ManageTouches()
	{
		if( Input.touchCount > 0 )
		{
			// Collect a list of changing touches to feed to the touch manipulations.
			List<Touch> touchesToApply = new List<Touch>();
			// This flag is true when nothing began or ended. A Began or Ended touch sets it false,
			// so the callback resets its baselines.
			bool noFingerChanged = true;
			foreach( Touch touch in Input.touches )
			{
				if( touch.phase == TouchPhase.Began )
				{
					// Don't add a new finger if it is over the UI.
                    if ((interferingCameras.Count() > 0 && interferingCameras.Any(cam => 
                        cam != null && cam.enabled && Physics.Raycast(cam.ScreenPointToRay (touch.position), Mathf.Infinity, blockingLayers)))) 
                    {
                        Debug.Log("Tracking blocked!");
                    }
					else
					{
						// Add the finger to the list of tracked fingers.
						trackedFingers.Add( touch.fingerId );
						touchesToApply.Add( touch );
						noFingerChanged = false;
					}
				}
				else if( touch.phase == TouchPhase.Ended )
				{
					// Remove the finger from the tracked list.
					trackedFingers.Remove( touch.fingerId );
					// An ended finger adds nothing to the list, so the change callback fires only
					// when other tracked fingers remain.
					noFingerChanged = false;
				}
				else if( trackedFingers.Contains( touch.fingerId ) )
					touchesToApply.Add( touch );
			}

			// Call the callback to apply the tracking info with any finger info change.
			if( touchesToApply.Count > 0 ) {
				if( noFingerChanged == false ) {
					OnFingerChanged( touchesToApply );
				}
				else {
                    OnFingerTracking( touchesToApply );
				}
			}
		}
        else if (HUD.Instance as CityHUD && (HUD.Instance as CityHUD).cameraAutoRotate)
        {
            // With no touches on the city HUD, auto-rotate spins slowly and zooms out a little
            // each frame until the zoom limit.
            RotateCameraY((-0.02f));
            ZoomCamera(-0.9f);
        }


	}
	
	protected virtual void Update()
	{
        // Input is always read before the tutorial is complete, even while the HUD blocks camera
        // movement.
        if (HUD.Instance.CanMoveCamera || TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
        {
            ManageTouches();
        }
		
		// Move to the target positions.
		Vector3 previousPosition = transform.position;
        transform.position = Vector3.Lerp( transform.position, targetPosition, movementChaseSpeed * Time.deltaTime );
        // Momentum only applies with no finger down. The movement just made is fed back into the
        // target, so the motion carries on and fades.
        if (Input.touchCount == 0)
		{	
			Vector3 positionDelta = transform.position - previousPosition;
            MoveCamera( positionDelta * movementMomentum );
		}
		
		// Lerp towards the target zoom so that target can be modified by input.
		Vector3 zoom = zoomMover.localPosition;
		float previousZoom = zoom.z;
		zoom.z = Mathf.Lerp( zoom.z, targetZoom, zoomChaseSpeed * Time.deltaTime );
		zoomMover.localPosition = zoom;
        if (Input.touchCount == 0)
		{
			float addedZoom = zoom.z - previousZoom;
            // The sign is flipped because ZoomCamera works on the positive distance, while zoom z
            // is negative.
            ZoomCamera( -addedZoom * zoomMomentum );
		}

		// Lerp towards the target y rotation so that target can be modified by input.
		float currentRotation = Mathf.Lerp( 0.0f, targetRotateY, rotateYChaseSpeed * Time.deltaTime );
		targetRotateY -= currentRotation;
		rotateY.Rotate( Vector3.up * currentRotation );
        if (Input.touchCount == 0)
		{	
            RotateCameraY( currentRotation * rotateYMomentum );
		}

		// Lerp towards the target x rotation so that target can be modified by input.
		Vector3 currentAngle = rotateX.localEulerAngles;
		currentAngle.x = Mathf.Lerp( currentAngle.x, targetRotateX, rotateXChaseSpeed * Time.deltaTime );
		// Euler x wraps to 0 through 360, so pitch stays clamped between 0 and 90 to avoid jumps.
		float addedRotation = currentAngle.x - rotateX.localEulerAngles.x;
		rotateX.localEulerAngles = currentAngle;
        if (Input.touchCount == 0)
		{
            RotateCameraX( addedRotation * rotateXMomentum );
		}
	}

	// Move the target camera position by the given amount.
	public void MoveCamera( Vector3 delta )
	{
        // no movement if can't move
        if (!HUD.Instance.CanMoveCamera)
        {
            return;
        }

		// Ignore y coordinate.
		Vector3 movement = delta;
		// Panning stays flat. y is still clamped below, so the bounds can move the target
		// vertically.
		movement.y = 0.0f;

		// Modify the target position by the delta, then apply bounds clamping.
		targetPosition += movement;
		targetPosition.x = Mathf.Clamp( targetPosition.x, boundsMin.x, boundsMax.x );
		targetPosition.y = Mathf.Clamp( targetPosition.y, boundsMin.y, boundsMax.y );
		targetPosition.z = Mathf.Clamp( targetPosition.z, boundsMin.z, boundsMax.z );
	}

	// Rotate the camera around the y axis by a given amount.
	public void RotateCameraY( float delta )
	{
        // no rotation if can't move, unless auto rotating
        if (!HUD.Instance.CanMoveCamera && !HUD.Instance.cameraAutoRotate)
        {
            return;
        }

		// Modify the target rotation by the delta.
		targetRotateY += delta;
	}

	// Rotate the camera around the x axis by a given amount.
	public void RotateCameraX( float delta )
	{
        // no rotation if can't move
        if (!HUD.Instance.CanMoveCamera)
        {
            return;
        }

		// Modify the target rotation by the delta, then apply rotation clamping.
		float targetAngle = Mathf.Clamp( targetRotateX + delta, xRotationMin, xRotationMax );
		targetRotateX = targetAngle;
	}

	// Zoom the camera along its implicit z axis by the given amount.
	public void ZoomCamera( float delta )
	{
        // no zoom if can't move, unless auto rotating
        if (!HUD.Instance.CanMoveCamera && !HUD.Instance.cameraAutoRotate)
        {
            return;
        }

        float targetZoomTemp;
        if (HUD.Instance as CityHUD && (HUD.Instance as CityHUD).cameraAutoRotate)
        {
            // With auto-rotate on, a different lower limit applies. The distance is positive here
            // and is negated back into local z.
            targetZoomTemp = Mathf.Clamp( -targetZoom + delta, autoZoomDistanceMin, zoomDistanceMax );
        }
        else
        {
		    targetZoomTemp = Mathf.Clamp( -targetZoom + delta, zoomDistanceMin, zoomDistanceMax );
        }
		targetZoom = -targetZoomTemp;
	}

    public void RotateToPoint(Vector3 newPoint, float time = 2f)
    {
        iTween.RotateTo(this.gameObject, newPoint, time);
    }

    public void stopTween()
    {
        HUD.Instance.cameraAutoRotate = false;
        // Stops every iTween in the scene, not just this rig's.
        iTween.Stop();
    }

	// Find the average point of a given list of objects.
	public static Vector3 GetAveragePoint( List<Vector3> touchPoints )
	{
		Vector3 result = Vector3.zero;
		
		foreach( Vector3 point in touchPoints )
			result += point;
			
		// An empty list gives a division by zero, producing NaN components.
		result /= touchPoints.Count;
		
		return result;
	}
	
	// Find the average distance of a list of points from their average.
	public static float GetPointDeviation( List<Vector3> touchPoints )
	{
		float result = 0.0f;
		
		if( touchPoints.Count > 1 ) 
		{
			Vector3 averageTouch = Vector3.zero;
			foreach( Vector3 touch in touchPoints )
				averageTouch += touch;
			averageTouch /= touchPoints.Count;
			
			foreach( Vector3 touch in touchPoints ) 
			{
				result += (touch - averageTouch).sqrMagnitude;
			}
			result /= touchPoints.Count;
			
			result = Mathf.Sqrt(result);
		}
		
		return result;
	}

	protected virtual void OnDrawGizmosSelected() {
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere (targetPosition, 3.0f);
		Gizmos.color = Color.blue;
		Gizmos.DrawLine (zoomMover.position, zoomMover.position - zoomMover.forward * targetZoom);
		
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube( Vector3.Lerp( boundsMin, boundsMax, 0.5f ), boundsMax - boundsMin );
	}
}
