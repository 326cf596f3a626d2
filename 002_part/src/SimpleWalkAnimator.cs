/*
 * Switches a legacy Animation between looping "<prefix>_walk" and "<prefix>_idle" clips according
 * to how far a tracked transform moves. Awake puts both clips on layer 1 and makes them loop.
 * Start or OnReset either plays idle at once or starts a coroutine that samples the position every
 * animateCheckInterval seconds. Each sample passes the displacement to AnimateForMovement, which
 * crossfades to a speed-scaled walk or back to idle. LateUpdate can also turn this object toward
 * the latest displacement.
 */
using UnityEngine;
using System.Collections;

public class SimpleWalkAnimator : MonoBehaviour {
	
	private Animation myAnimator;
	public Transform playerTransform;
	public float animateCheckInterval = 0.1f;
	public float unitsPerWalk = 20.0f;
	public float idleThreshold = 0.5f;
	public string prefix = "player";
	
	private Vector3 lastPos;
	private string idleAnimationName = string.Empty;
	
	public bool isDisabled = false;
	private bool isIdle = false;
	
	public bool doOrientation = false;
	public bool doPersist = false;
	
	void Awake () {
		myAnimator = animation;
		// Without an assigned target, the parent's position is tracked.
		if (playerTransform == null)
			playerTransform = transform.parent;

		foreach (string direction in new string[] { "walk" })
		{
			string key = string.Join("_", new string[] { prefix, direction });
			myAnimator[key].layer = 1;
			myAnimator[key].wrapMode = WrapMode.Loop;
		}
		
		idleAnimationName = string.Join("_", new string[] { prefix, "idle" });
		myAnimator[idleAnimationName].layer = 1;
		myAnimator[idleAnimationName].wrapMode = WrapMode.Loop;
	}
	
	public void Start () {
		// Unless doPersist is set, no sampling runs when there is no MapManager or the map is in
		// PAN mode, and idle plays instead.
		if (!doPersist) {
			if (MapManager.Instance == null || 
				(MapManager.Instance != null && MapManager.Instance.CurrentMapMode == MapMode.PAN)) {
				myAnimator.Play(idleAnimationName);
				return;
			}
		}
			
		StartCoroutine(MovementSampler());
	}

	public void OnReset() {
		// Unlike Start, this checks the map mode whatever doPersist is set to.
		StopAllCoroutines();

				if (MapManager.Instance == null || 
				(MapManager.Instance != null && MapManager.Instance.CurrentMapMode == MapMode.PAN)) {
			myAnimator.Play(idleAnimationName);
			return;
		}

		StartCoroutine (MovementSampler ());
	}
	
	private IEnumerator MovementSampler() {
		lastPos = playerTransform.position;
		 // samples position over time to find the net deviation in order to calculate the movement speed.
		while (true) {
			if (!isDisabled)
				AnimateForMovement (playerTransform.position - lastPos, animateCheckInterval);

			// Updated after every sample, so each displacement covers one interval; LateUpdate
			// also measures from this value.
			lastPos = playerTransform.position;
			yield return new WaitForSeconds(animateCheckInterval);
		}
	}
	
	private void LateUpdate() {
		Vector3 movement = playerTransform.position - lastPos;
		// Skips displacements under 0.01 units, for which there is no usable direction; the Lerp
		// factor 3*deltaTime turns the object gradually over several frames.
		if (doOrientation && movement.sqrMagnitude > 0.0001f) {
			var orientation = Quaternion.LookRotation(movement, Vector3.up); 
			transform.rotation = Quaternion.Lerp (transform.rotation, orientation, 3.0f*Time.deltaTime);
		}
	}
	
	private void AnimateForMovement(Vector3 movement, float deltaTime) {
		movement.y = 0.0f;
		
		// Only horizontal forward motion counts: backward motion clamps to 0, and anything below
		// idleThreshold per interval is treated as idle.
		float upness = Vector3.Dot (movement, transform.forward);
		if (upness < 0f) {
			upness = 0f;
		}
		if (upness < idleThreshold) {
			isIdle = true;
			movement = Vector3.zero;
		} else {
			isIdle = false;
		}

		if (!isIdle) {
			string upKey = string.Join("_", new string[] { prefix, "walk" });
			// Makes one walk cycle cover unitsPerWalk units: with upness 1, clip length 1 s,
			// unitsPerWalk 20 and interval 0.1 s, speed is 1*1/(20*0.1) = 0.5.
			myAnimator[upKey].speed = upness*myAnimator[upKey].length/(unitsPerWalk*deltaTime);
			// Fades the idle clip's weight to 0 over 0.3 seconds while the walk clip fades in.
			myAnimator.Blend(idleAnimationName, 0.0f, 0.3f);
			myAnimator.CrossFade(upKey);
		} else {
			myAnimator.CrossFade(idleAnimationName);
		}
	}
}
