using UnityEngine;

/***
 * Transforms Touches on this object's collider to
 * input direction vectors.
 * */
public class Joystick : MonoBehaviour {
	private SphereCollider myCollider; // will store a reference to the sphere collider
	private Transform myTransform; /// will store a reference to this object's tranform
	public Collider inputCollider;
	public Camera joystickCamera; // the game camera
	public Transform indicator;
	public Vector3 currentDir;
	public float inputRadius = 10f; // how far joystick can be moved
	public float currentMagnitude;
	private float originalRadius = 2f;
	/// <summary>
	/// -2 marks "no finger owns the joystick"; real fingerIds are zero or above, which is why the
	/// radius check below tests touchID &gt; -1.
	/// </summary>
	private int touchID = -2;
	public bool enableTracking = true;
	public bool playAnimation;
	private bool checkAnimation;
	public Animation fadeAnimation;
	 
	private void Awake () {
		myTransform = transform;
		// get a reference to the sphere collider attached to this object (It has to have one attached!)
		myCollider = collider as SphereCollider;
		// Cached once so the enlarged radius applied while held can always be reset to this value.
		originalRadius = myCollider.radius;
		if(indicator == null) {
			indicator = myTransform.Find ("indicator");
		}
	
	}
	
	private void Update () {
		if(playAnimation && !checkAnimation) {
			fadeAnimation.Play("movebutton_fadein");
			checkAnimation = true;
		}
		else if(!playAnimation && checkAnimation) {
			fadeAnimation.Play("movebutton_fadeout");
			checkAnimation = false;
		}
		// if we have no current touch touches
		if (Input.touchCount == 0){
			touchID = -2; // remove the current touchID (-2 means no touch associated with joystick)
			// move the indicator back to the origin
			indicator.localPosition = Vector3.zero;
			// clear the current direction
			currentDir = Vector3.zero;
			// clear the magnitude
			currentMagnitude = 0f;
		}
		else { // we have at least one touch
			
			// loop over each touch
			if(touchID == -2){
				// Only a touch in its Began phase can claim the joystick, so a finger that slides
				// onto it from elsewhere is ignored.
				foreach (Touch touch in Input.touches)
				{

					if(touch.phase != TouchPhase.Began) {
						continue;
					}

					// cast a ray starting at the camera and going through the touch position
					Ray ray = joystickCamera.ScreenPointToRay (touch.position);
					
					// will hold information about what the raycast hit
					RaycastHit hit;
					
					// check to see if that ray would have hit the joystick's collider
					// if it did, then this is a touch for the joystick
					if(myCollider.Raycast(ray, out hit, 2000)){
						touchID = touch.fingerId;
						// hit will contain info about where the touch intersected the joystick's collider
						// move the indicator to the intersection point
						if(enableTracking) {
							indicator.position = hit.point;
						}
						else {
							indicator.localPosition = Vector3.zero;
						}
					}else{
						// no intersection on this touch, ignore it
					}
				}
			}
			else {
				// Once a finger owns the joystick, all other touches are skipped until that finger
				// ends or is cancelled.
				foreach (Touch touch in Input.touches) {
					// make sure this is our touch
					if(touch.fingerId != touchID) {
						continue;
					}
					if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
						indicator.localPosition = Vector3.zero;
						touchID = -2;
					}
					//The touch moved.
	                else if(touch.phase == TouchPhase.Moved){
						// cast a ray starting at the camera and going through the touch position
						Ray ray = joystickCamera.ScreenPointToRay (touch.position);
						
						// will hold information about what the raycast hit
						RaycastHit hit;
						
						// check to see if that ray would have hit the joystick's collider
						// if it did, then this is a touch for the joystick
						if(inputCollider.Raycast(ray, out hit, 2000)){
							// hit will contain info about where the touch intersected the joystick's collider
							// move the indicator to the intersection point
							if(enableTracking) {
								indicator.position = hit.point;
							}
							else {
								indicator.localPosition = Vector3.zero;
							}
						}
	                }
				}
			}
		}
		// While held, the sphere grows to 1.5x its original radius; for example 2 becomes 3, which
		// makes the touch area larger during a drag.
		if(touchID>-1){
			myCollider.radius = originalRadius*1.5f;
		}
		else{
			myCollider.radius = originalRadius;
		}
		// Runs every frame, even with no touch, so currentDir and currentMagnitude are always
		// derived from where the indicator is now.
		updateIndicatorAndDirection();
	}
	
	/// <summary>
	/// Clamps the indicator to inputRadius and maps screen-plane X/Y onto world X/Z. For example,
	/// diff (6,8) with radius 5 is clamped to (3,4), giving currentDir (0.6,0,0.8) and a magnitude
	/// of 1.
	/// </summary>
	private void updateIndicatorAndDirection(){
		Vector3 diff = indicator.position - myTransform.position;
		// Depth is dropped so only the in-plane offset counts toward the radius.
		diff.z = 0;
		if(diff.magnitude > inputRadius){
			diff.Normalize();
			diff = diff * inputRadius;
			indicator.position = myTransform.position + diff;
		}
		
		currentDir = diff.normalized;
		// The joystick's Y is moved into world Z so that callers receive a ground-plane direction.
		currentDir.z = currentDir.y;
		currentDir.y = 0;
		// Ranges from 0 to 1 because diff has already been clamped to inputRadius.
		currentMagnitude = diff.magnitude/inputRadius;
	}
	
	
	// Only used in editor, shows the radius of the joystick
	// It's a circle who's center is the center of the player
	// and draws a line to where the user has moved the joystick
	void OnDrawGizmosSelected () {
		
		// set the color
		Gizmos.color = Color.magenta;
		
		// myTransform is set in Awake, so it has to be there when the game is running,
		// but this function will be called in the editor when the component is first
		// added to an object, in that case we just use base.transform as the player's transform
		Transform player = (myTransform != null) ? myTransform : base.transform;
		
		// make sure the player and indicator are not null
		if ((player != null) && (indicator != null)) {
			
			// draw a sphere that represents the input radius
			Gizmos.DrawWireSphere (player.position, inputRadius);
			
			// draw a line from the player's position to the indicator's position
			Gizmos.DrawLine (player.position, indicator.position);
		}
	}
	
	public int getTouchID () {
		return touchID;
	}
	
	public bool IsTouched {
		// True from the frame a touch is claimed until that touch ends, or until all touches are
		// lifted.
		get { return !(touchID==-2); }
	}
}
