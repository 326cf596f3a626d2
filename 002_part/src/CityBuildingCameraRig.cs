/*
 * Drives the city-building camera rig. Finger touches pan it over a horizontal floor plane and
 * pinches zoom it. startAnimatingToPosition takes over to glide the rig to a point and blocks
 * touch handling until it arrives. Start reads zoom limits for the current district, then waits
 * for the map's main camera before reparenting it. Any change in touches hides the payout box and
 * closes an open building context menu. While SetOnTarget holds the camera under a target, touches
 * only refresh their baselines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CityBuildingCameraRig : TouchCameraController {
    
    public float floorY;	
    
    Vector3 averagePosition;
    float touchDeviation;
    
    bool fittingTarget = false;
    Transform originalCameraParent;
    private float distanceToStopMovingCamera = 16;
    
    public static CityBuildingCameraRig Instance {
        get;
        private set;
    }

    public bool skipTouchInput {
        get;
        private set;
    }
    
    public Vector3 startingLocation;
    
    private float lerpSpeed;
    
    public BuildingContextHUD contextHUD;

    void Awake() {
        Instance = this;
    }
    
    protected override void Start () {
        base.Start();
        fittingTarget = false;
	    // Kept so SetOffTarget and setCameraRigParent can return the camera to this parent.
	    originalCameraParent = zoomMover;
        DistrictData district = GameDataManager.Instance.districts[MapManager.Instance.name];
        zoomDistanceMin = district.buildZoomDistanceMin;
        zoomDistanceMax = district.buildZoomDistanceMax;
        
        contextHUD = (HUD.Instance as MapCustomizationHud).BuildingContextHUD.GetComponent<BuildingContextHUD>();
        
        StartCoroutine("waitForCameraToBeAvailable");
    }
    
    public void SetTargetPosition (Vector3 position) {
		Vector3 clampedPosition = position;
        // Each axis is clamped separately, so a point outside the bounds moves to the nearest
        // point of the box.
        clampedPosition.x = Mathf.Clamp(clampedPosition.x, boundsMin.x, boundsMax.x);
        clampedPosition.y = Mathf.Clamp(clampedPosition.y, boundsMin.y, boundsMax.y);
        clampedPosition.z = Mathf.Clamp(clampedPosition.z, boundsMin.z, boundsMax.z);
        targetPosition = clampedPosition;
	}
    
	public bool checkDistance()
	{
		return true;
	}
    
    public void startAnimatingToPosition(Vector3 target, Vector3 cameraBaseOffset, float lerpSpeed = 3) {
        this.lerpSpeed = lerpSpeed;
        targetPosition = target + cameraBaseOffset;
        skipTouchInput = true;
        // This value replaces the default of 16 as the squared-distance threshold used in Update.
        distanceToStopMovingCamera = GameDataManager.Instance.floatConstants["DISTANCE_TO_STOP_FOCUSING_ON_PLOT"];
    }
    
    protected override void Update() {
        if (skipTouchInput) {
            // Dividing the scaled deltaTime by timeScale keeps the glide speed the same at any
            // game speed. With lerpSpeed 3 and a 0.016 second frame, the rig covers about 4.8% of
            // the remaining distance.
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime*lerpSpeed/Time.timeScale);
            // Compares squared distance, so a threshold of 16 stops the glide within 4 units. The
            // rig then snaps onto the target and hands control back to touch input.
            if ((transform.position - targetPosition).sqrMagnitude < distanceToStopMovingCamera) {
                skipTouchInput = false;
                transform.position = targetPosition;
            }
        } else {
            base.Update();
        }
    }
    
    void OnEnable () {
        StartCoroutine("waitForCameraToBeAvailable");
    }
    
    IEnumerator waitForCameraToBeAvailable () {
        // Polls once per frame because the map's camera may not exist yet when the rig starts or
        // is enabled.
        while (MapManager.Instance.mainCamera == null) {
            yield return null;
        }
        myCamera = MapManager.Instance.mainCamera;
        MapManager.Instance.setCameraRigParent(originalCameraParent, this);
        if (!AccountManager.Instance.isTunnelAnimator) {
            StartCoroutine("enableCameraToBeSafe");
        }
    }
    
    IEnumerator enableCameraToBeSafe () {
        yield return new WaitForSeconds(0.1f);
        myCamera.gameObject.SetActive(true);
        Debug.Log("CAM SET TO TRUE!");
    }
    
    protected override void OnFingerChanged(List<Touch> touchesToApply) {
        if((HUD.Instance as MapCustomizationHud)!=null
           &&(HUD.Instance as MapCustomizationHud).PayOutMenu!=null){
            (HUD.Instance as MapCustomizationHud).hidePayoutBox();
        }
        
        if((HUD.Instance as MapCustomizationHud)!=null
           &&(HUD.Instance as MapCustomizationHud).BuildingContextHUD!=null)
        {
            contextHUD = (HUD.Instance as MapCustomizationHud).BuildingContextHUD.GetComponent<BuildingContextHUD>();
        }
        
        List<Vector3> touchToWorldPoints = TouchPointsFromTouches(touchesToApply);


        // Resets the pan and pinch baselines so the next OnFingerTracking delta measures movement
        // from this set of touches. Without this, adding or lifting a finger would cause a jump.
        averagePosition = GetAveragePoint(touchToWorldPoints);
        
        touchDeviation = GetPointDeviation(touchesToApply.Select(x => (Vector3)x.position).ToList());
        

        if (contextHUD.isContextUp)
        {
            if(contextHUD.parentInstallableLocation!=null)
                contextHUD.parentInstallableLocation.GetComponent<InstallableLocation>().removeSelectionHightlight();
            contextHUD.CleanUp();
            contextHUD.parentInstallableLocation = null;
            contextHUD.animation.Play("context_menu_outro");
            contextHUD.isContextUp = false;
            
        }
        
    }

    IEnumerator delayedContextRemove () {
        yield return new WaitForSeconds(0.1f);
        if (!contextHUD.buttonPressed)
        {
            contextHUD.CleanUp();
            contextHUD.parentInstallableLocation.GetComponent<InstallableLocation>().removeSelectionHightlight();
            contextHUD.parentInstallableLocation = null;
            contextHUD.animation.Play("context_menu_outro");
        }
        else 
        {
            contextHUD.buttonPressed = false;
            StopCoroutine("delayedContextRemove");
        }
    }

    protected override void OnFingerTracking(List<Touch> touchesToApply) {

        if (!fittingTarget) {
                    
            List<Vector3> touchToWorldPointsRight = TouchPointsFromTouches(touchesToApply);
            
            Vector3 newAveragePosition = GetAveragePoint(touchToWorldPointsRight);
            
            // Passes the old average minus the new one, so dragging the fingers one way gives an
            // offset in the opposite direction.
            MoveCamera(averagePosition - newAveragePosition);
            averagePosition = newAveragePosition;
            
            if (touchesToApply.Count > 1) {
                float deviation = GetPointDeviation(touchesToApply.Select(x => (Vector3)x.position).ToList());

                // Spreading the fingers raises the deviation, so the value passed is negative;
                // pinching in makes it positive.
                ZoomCamera( zoomReactSpeed * (touchDeviation - deviation));
                touchDeviation = deviation;
            }
        } else {
            List<Vector3> touchToWorldPoints = TouchPointsFromTouches(touchesToApply);
            
            averagePosition = GetAveragePoint(touchToWorldPoints);
            
            touchDeviation = GetPointDeviation(touchesToApply.Select(x => (Vector3)x.position).ToList());
        }
    }

    List<Vector3> TouchPointsFromTouches (List<Touch> touchesToApply) {
        List<Vector3> touchToWorldPoints = new List<Vector3>();
        foreach (Touch touch in touchesToApply) {


            Ray touchCastRay =   myCamera.ScreenPointToRay(touch.position);
			Vector3 directionToTouchPoint = touchCastRay.direction.normalized;
			
            // Intersects the touch ray with the plane y = floorY. A ray starting at height 100
            // with direction y of -0.5 meets floorY 0 after 200 units. The rig position is then
            // subtracted, so the points are relative to the rig.
            touchToWorldPoints.Add(touchCastRay.origin
                + directionToTouchPoint * ((floorY - touchCastRay.origin.y)/directionToTouchPoint.y)
                - transform.position);
        }
        return touchToWorldPoints;
    }

    public void SetOnTarget (Transform target) {
        // Reparents only on the first call, until SetOffTarget clears fittingTarget.
        if (!fittingTarget) {

            fittingTarget = true;
            myCamera.transform.parent = target;
        }
    }
    public void SetOffTarget () {
        fittingTarget = false;
        myCamera.transform.parent = originalCameraParent;
    }
    
    protected override void OnDrawGizmosSelected () {
        base.OnDrawGizmosSelected();
        
        Gizmos.color = Color.gray;
        // averagePosition is relative to the rig, so the rig position is added back to draw it in
        // world space.
        Gizmos.DrawWireSphere(transform.position + averagePosition, 5);
    }
}
