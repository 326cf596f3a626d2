/*
 * Lets the player spin an object about its vertical axis by dragging across its collider. Update
 * turns horizontal pointer movement into a target angle unless a ray from any other listed camera
 * hits something; LateUpdate eases the shown angle toward that target, or toward zero after
 * OnForceReturnZero. Awake caches the transform before Start reads the starting angle.
 */
using UnityEngine;

public class TouchRotator : MonoBehaviour {

	public Collider myCollider;
	private Transform myTransform;
	public Camera rayCastingCamera;
	public Camera[] allTheOtherCameras;
	
	private Vector3 lastMousePosition = new Vector3();
	
	private float currentRot, targetRot;
	private bool returnToZero = false;

	void Start () {
		currentRot = myTransform.localEulerAngles.y;
		targetRot = currentRot;
		
	
	}

	void Awake(){
		if(myCollider==null){
			myCollider = collider;
		}
		myTransform = transform;
	}
	
	Vector3 MouseDelta{
		get{
			var delta = Input.mousePosition - lastMousePosition;
			return delta;
		}
	}
	
	// Update is called once per frame
	void Update () {
		bool isOverAnotherCollider = false;
		
		if(allTheOtherCameras!=null){
			foreach(Camera cam in allTheOtherCameras){
				Ray fingerRay = cam.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(fingerRay))
				{
					isOverAnotherCollider = true;
				}
			}
		}
		
		
		if(!isOverAnotherCollider && Input.GetMouseButton(0)){
			Ray ray = rayCastingCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			
			if(myCollider.Raycast(ray, out hit, rayCastingCamera.farClipPlane))
			{
				// MouseDelta compares with last frame's position, which is refreshed every Update
				// even without a press; at 2.5 degrees per pixel, dragging right lowers the angle.
				targetRot -= MouseDelta.x*2.5f;
			}
		}
		
		lastMousePosition = Input.mousePosition;
	}
	
	public void OnForceReturnZero(){
		returnToZero = true;
		targetRot = targetRot%360;
		currentRot = currentRot%360;
	}
	
	public void OnSetTarget(float target){
		targetRot = (Mathf.Round(targetRot/target)*target) - (target - 360);
	}
	
	void LateUpdate () {
		if(returnToZero){

			// Return-to-zero ends within 5 degrees, and the target is cleared so normal easing
			// does not swing back to the old angle.
			if(Mathf.Abs (currentRot)<5f){
			returnToZero = false;
				targetRot = 0;
			}
		}
		if(!returnToZero){
		
			currentRot = Mathf.Lerp(currentRot,targetRot,Time.deltaTime*1.5f);
		}
		else{
			currentRot = Mathf.Lerp(currentRot, 0 ,Time.deltaTime*2f);
		}
		myTransform.localEulerAngles = new Vector3(0,currentRot,0);
	}
}
