using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Orbit and pinch-zoom camera for the city view; turns finger input into target deltas that the
/// base class chases each frame.
/// </summary>
public class CityViewCameraRig : TouchCameraController
{
    // What was the average position of all the fingers in the last frame.
    private Vector3 averagePosition;

    // How far are the fingers deviating from their average position.
    private float touchDeviation;

    // Starting point of the first finger; moving it too far deselects the district.
    private Touch startTouch;

    protected override void Start() 
	{
        base.Start();
    }

    protected override void OnFingerChanged(List<Touch> touchesToApply) 
	{
        averagePosition = GetAveragePoint( (from x in touchesToApply select (Vector3)x.position).ToList() );
        touchDeviation = GetPointDeviation( (from x in touchesToApply select (Vector3)x.position).ToList() );
        // Index 0 is safe because the base class only calls this with a non-empty list.
        startTouch = touchesToApply[0];
        // Once the tutorial is complete, any new finger stops auto-rotation and any running tween.
        if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
		    HUD.Instance.cameraAutoRotate = false;
            stopTween();
        }
    }

    protected override void OnFingerTracking(List<Touch> touchesToApply) 
	{
        Vector3 currentAveragePosition = GetAveragePoint( (from x in touchesToApply select (Vector3)x.position).ToList() );

        // Average finger movement since the last frame; dragging right by 10 pixels adds 5 degrees
        // of Y rotation at the default 0.5 speed.
        Vector3 positionDelta = currentAveragePosition - averagePosition;

        // Modify the camera rotations if any of the touches are moving.
        RotateCameraY( rotateYReactSpeed * positionDelta.x );
        RotateCameraX( -rotateXReactSpeed * positionDelta.y );
        averagePosition = currentAveragePosition;

        // Compares distances from the screen origin, not the distance between the two points, so a
        // drag along a circle around the origin never deselects.
        if (Mathf.Abs(touchesToApply[0].position.magnitude - startTouch.position.magnitude) >= 50f)
        {
            (HUD.Instance as CityHUD).DeselectDistrict();
        }

        // Modify the camera zoom if necessary.
        if (touchesToApply.Count > 1) {
            (HUD.Instance as CityHUD).DeselectDistrict();

            float currentTouchDeviation = GetPointDeviation( (from x in touchesToApply select (Vector3)x.position).ToList() );

            // Fingers spreading apart shrink the deviation, so the delta is negative and the
            // camera moves closer.
            ZoomCamera( zoomReactSpeed * (touchDeviation - currentTouchDeviation) );

            touchDeviation = currentTouchDeviation;
        }
    }

    protected override void OnDrawGizmosSelected() 
	{
        base.OnDrawGizmosSelected();

        Gizmos.color = Color.gray;
        Gizmos.DrawWireSphere(transform.position + averagePosition, 5.0f);
    }
}
