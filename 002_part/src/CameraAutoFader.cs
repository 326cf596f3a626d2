/*
 * Fades out renderers that lie between the camera and a followed transform, and fades them back in
 * once they stop blocking it. startFadingFor enables the component and sets the transform, the
 * cast radius and the minimum alpha. FixedUpdate sphere casts at most every 0.3 real seconds,
 * creates or reverses a FadeGroup for each object hit, and starts a fade-in for groups no longer
 * hit. Each FadeGroup changes alpha over 0.5 real seconds and is dropped once its fade-in ends.
 * After stopFading, all groups fade in and the component disables itself when none remain.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraAutoFader : MonoBehaviour {
	private const float TIME_BETWEEN_SPHERE_CASTS = 0.3f;
	private const float DISTANCE_BACK_TO_START_SPHERE_CAST_AT = 500f;
	public LayerMask layersToTryToFade;
	
	public Transform objectToFilterAround;
	
	public float objectSize = 0;
	
	public float minimumAlphaToFadeTo;
	public const float MAXIMUM_ALPHA_TO_FADE_TO = 1.0f;
	public const float STANDARD_MINIMUM_ALPHA_TO_FADE_TO = 0.2f;
	
	public const float STANDARD_AREA_SIZE = 10;
	
	private enum FadeDirection {
		FADE_OUT,
		FADE_IN,
	}
	
	/// <summary>
	/// FadeGroup reads the minimum alpha through the static Instance, so it follows whichever fader
	/// last ran Awake.
	/// </summary>
	private class FadeGroup {
		const float FADE_TIME = 0.5f;
		public FadeDirection fadeDrection;
		public Transform parentTransform;
		private float startFadeTime;
		private Renderer[] renderersToFade;
	
		public bool isActive = true;
		
		public FadeGroup(Transform newParentTransform) {
			parentTransform = newParentTransform;
			startFadeTime = Time.realtimeSinceStartup;
			fadeDrection = FadeDirection.FADE_OUT;
			// Renderers are collected once here, so children added afterwards are not faded.
			renderersToFade = parentTransform.GetComponentsInChildren<Renderer>();
			isActive = true;
		}
		
		public void StartFadeIn() {
			float alpha_progress = Time.realtimeSinceStartup - startFadeTime;
			if (alpha_progress < FADE_TIME) {
				// Reversing mid-fade keeps the current alpha. With a 0.2 minimum, 0.2 seconds into
				// a fade-out gives alpha 0.68. Moving startFadeTime so that progress reads 0.3
				// makes the fade-in also start at 0.68.
				startFadeTime = Time.realtimeSinceStartup -  (FADE_TIME -alpha_progress);
			} else {
				startFadeTime = Time.realtimeSinceStartup;
			}
			fadeDrection = FadeDirection.FADE_IN;			
			isActive = true;
		}
		
		public void StartFadeOut() {
			float alpha_progress = Time.realtimeSinceStartup - startFadeTime;
			if (alpha_progress < FADE_TIME) {
				startFadeTime = Time.realtimeSinceStartup - (FADE_TIME - alpha_progress);
			} else {
				startFadeTime = Time.realtimeSinceStartup;
			}
			fadeDrection = FadeDirection.FADE_OUT;			
			isActive = true;
		}
		
		public void UpdateFading() {
			float alpha_progress = Time.realtimeSinceStartup - startFadeTime;
			float target_alpha = fadeDrection == FadeDirection.FADE_OUT ? CameraAutoFader.Instance.minimumAlphaToFadeTo : MAXIMUM_ALPHA_TO_FADE_TO;
			if (alpha_progress < FADE_TIME) {
				if (fadeDrection == FadeDirection.FADE_OUT) {
					target_alpha = Mathf.Lerp(MAXIMUM_ALPHA_TO_FADE_TO, CameraAutoFader.Instance.minimumAlphaToFadeTo, alpha_progress/FADE_TIME );
				} else {
					target_alpha = Mathf.Lerp(CameraAutoFader.Instance.minimumAlphaToFadeTo, MAXIMUM_ALPHA_TO_FADE_TO, alpha_progress/FADE_TIME);
				}
			} else {
				// On this call the final alpha is still written below before the group is treated
				// as finished.
				isActive = false;
			}
			foreach (Renderer renderer in renderersToFade) {
				Color alphafied_color = renderer.material.color;
				alphafied_color.a = target_alpha;
				renderer.material.color = alphafied_color;
			}
		}
	}
	
	
	private float lastSphereCastTime;
	private Dictionary<Transform, FadeGroup> currentFadeGroups = new Dictionary<Transform, FadeGroup>();
	
	private static CameraAutoFader instance;
	
	public Transform ourTransform;
	
	public static CameraAutoFader Instance {
		get {
			return instance;
		}
	}
	
	public void Awake() {
		instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		ourTransform = transform;
	}
	
	public void startFadingForWithMinAlpha(Transform toFadeFor, float minimumAlphaToFadeTo) {
		startFadingFor(toFadeFor, STANDARD_AREA_SIZE, minimumAlphaToFadeTo);
	}
	
	public void startFadingFor(Transform toFadeFor, float fadeAreaSize = STANDARD_AREA_SIZE, float minimumAlphaToFadeTo = STANDARD_MINIMUM_ALPHA_TO_FADE_TO) {
		objectToFilterAround = toFadeFor;
		objectSize = fadeAreaSize;
		enabled = true;
		
		// Zero makes the next FixedUpdate cast at once instead of waiting out the 0.3 second
		// interval.
		lastSphereCastTime = 0;
		
		this.minimumAlphaToFadeTo = minimumAlphaToFadeTo;
	}
	
	public void stopFading() 
	{
		objectToFilterAround = null;
	}
	
	void FixedUpdate () 
	{
		if (objectToFilterAround != null) {
			if (Time.realtimeSinceStartup - lastSphereCastTime > TIME_BETWEEN_SPHERE_CASTS) {
				performASphereCastUpdate();
				lastSphereCastTime = Time.realtimeSinceStartup;
			}
		} else {
			foreach (FadeGroup fadeGroup in currentFadeGroups.Values) {
				if (fadeGroup.fadeDrection == FadeDirection.FADE_OUT) {
					fadeGroup.StartFadeIn ();
				}
			}
		}
		
		// Iterates a copy because removing from the dictionary while enumerating its values would
		// throw.
		List<FadeGroup> groupsToModify = new List<FadeGroup>(currentFadeGroups.Values);
		
		foreach (FadeGroup fadeGroup in groupsToModify) {
			fadeGroup.UpdateFading();
			if (! fadeGroup.isActive && fadeGroup.fadeDrection == FadeDirection.FADE_IN) {
				currentFadeGroups.Remove(fadeGroup.parentTransform);
			}
		}
		
		// stopFading does not disable the component by itself; it stays on until every fade-in has
		// finished.
		if (objectToFilterAround == null && currentFadeGroups.Count <= 0) {
			enabled = false;
		}
	}
	
	private void performASphereCastUpdate () 
	{
		// The cast begins 500 units behind the camera on the camera-to-target line and runs
		// through to the target, so objects slightly behind the camera are caught too.
		Vector3 offset_from_player_tocamera = (objectToFilterAround.position - ourTransform.position).normalized * DISTANCE_BACK_TO_START_SPHERE_CAST_AT;
		RaycastHit[] allHitsThisFrame = Physics.SphereCastAll(new Ray(ourTransform.position - offset_from_player_tocamera, objectToFilterAround.position - ourTransform.position), objectSize, (objectToFilterAround.position - ourTransform.position).magnitude + DISTANCE_BACK_TO_START_SPHERE_CAST_AT, layersToTryToFade);
		foreach (RaycastHit hitInfo in allHitsThisFrame) {
			Transform hitObject = hitInfo.transform;
			if (hitObject.IsChildOf(objectToFilterAround)) {
				continue;
			}
			// A transform hit twice in one cast gets a single group, because the first hit already
			// added it.
			if (currentFadeGroups.ContainsKey(hitObject)) {
				FadeGroup correspondingGroup = currentFadeGroups[hitObject];
				if (correspondingGroup.fadeDrection == FadeDirection.FADE_IN) {
					correspondingGroup.StartFadeOut();
				}
			} else {
				FadeGroup freshFadeGroup = new FadeGroup(hitObject);
				currentFadeGroups.Add(hitObject, freshFadeGroup);
			}
		}
		
		foreach (FadeGroup fadeGroup in currentFadeGroups.Values) {
			bool needsToClear = false;
			// needsToClear is true while the group's object was hit in this cast. Any other group
			// that is fading out starts fading back in.
			if (! fadeGroup.parentTransform.IsChildOf(objectToFilterAround)) {
				foreach (RaycastHit hitInfo in allHitsThisFrame) {
					if (fadeGroup.parentTransform == hitInfo.transform) {
						needsToClear = true;
						break;
					}
				}
			}
			if (! needsToClear && fadeGroup.fadeDrection == FadeDirection.FADE_OUT) {
				fadeGroup.StartFadeIn ();
			}
		}
		
	}
	
	void OnDrawGizmosSelected () {
		if (! enabled) {
			return;
		}
		if (objectToFilterAround == null) {
			return;
		}
		
		Gizmos.color = Color.cyan;
		
		Vector3 offset_from_player_tocamera = (objectToFilterAround.position - ourTransform.position).normalized * DISTANCE_BACK_TO_START_SPHERE_CAST_AT;
		
		for (float i = 0; i < 1; i += 0.1f) {
			Gizmos.DrawWireSphere(Vector3.Lerp (ourTransform.position - offset_from_player_tocamera, objectToFilterAround.position, i), objectSize);
		}
		
		Gizmos.DrawLine(ourTransform.position, ((objectToFilterAround.position - ourTransform.position) * 1000f));
 
	}
}
