using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A single-camera variant: popups stack along z toward the camera, with one click blocker placed
/// behind the top popup.
/// </summary>
public class PopupManagerSingleCamera : MonoBehaviour {
	
	private static PopupManagerSingleCamera instance;
	private List<GameObject> currentPopups = new List<GameObject>();
	
	public static PopupManagerSingleCamera Instance {
		get {
			return instance;
		}
	}
	
	/*
	 * This is where we add the click blocker
	 */
	public GameObject clickBlocker;
	/*
	 * Camera used to place the first popup
	 */
	public Camera popupCamera;
	
	/*
	 * Initialize the singleton
	 */
	private void Awake()
	{
		instance = this;
		
		//Hide the clickblocker by default
		clickBlocker.SetActive(false);
	}
	
	/*
	 * Check if there's any popups
	 */
	public bool HasPopups() {
		return currentPopups.Count > 0;	
	}
	
	/*
	 * Add a popup to the system
	 */
	public void OnAddPopup(GameObject newPopup) {
		//First popup? Make the clickblocker visible
		if(currentPopups.Count == 0)
			clickBlocker.SetActive(true);
		//Easier to manage z
		float currentMinZ = getClosestPointToCamera();
		//Set clickblocker
		Vector3 position = clickBlocker.transform.position;
		// The blocker moves first to the new front z, and the popup is then pulled further forward
		// to clear it.
		position.z = currentMinZ;
		clickBlocker.transform.position = position;
		
		//Reset popup default positions
		newPopup.transform.localPosition = Vector3.zero;
		newPopup.transform.localEulerAngles = Vector3.zero;
		
		//Place popup in front of the current one (with the click blocker in front)
		position = newPopup.transform.position;
		position.z = currentMinZ;
		newPopup.transform.position = position;
		
		//Get the furthest point from the camera (limit for the popup cap limit)
		float maxZ = getFurthestPointFromCamera(newPopup);
		
		//Fit the popup into the cap
		//If it was to be placed in front of the furthest point from the camera
		//It would go beyond the clickblocker
		position = newPopup.transform.position;
		// Shifts the popup toward the camera by how far its deepest point goes past currentMinZ,
		// so that its back face lands on the blocker plane.
		position.z += currentMinZ - maxZ;
		newPopup.transform.position = position;
		
		currentPopups.Add(newPopup);
	}
	
	/*
	 * Remove a popup from the system
	 */
	public void OnRemovePopup(GameObject newPopup) {
		currentPopups.Remove(newPopup);
		//If there's 0 popups, hide the clickblocker
		if(currentPopups.Count == 0) {
			// Null check covers teardown, when the blocker may already be destroyed.
			if(clickBlocker != null)
				clickBlocker.SetActive(false);
		}
		//Otherwise set it to the furthest position of the current top popup
		else {
			Vector3 position = clickBlocker.transform.position;
			position.z = getFurthestPointFromCamera(currentPopups[currentPopups.Count-1]);
			clickBlocker.transform.position = position;
		}
	}
	
	/*
	 * Get the closest point to the camera
	 */
	private float getClosestPointToCamera() {
		if(currentPopups.Count == 0) {
			// The first popup starts 10 units in front of the far clip plane.
			return popupCamera.transform.position.z + popupCamera.farClipPlane - 10f;
		}
		// If the top popup has no colliders or renderers, this stays infinite and so does the
		// result.
		float minimumZ = float.PositiveInfinity;
		
		Collider[] colliders = currentPopups[currentPopups.Count-1].GetComponentsInChildren<Collider>();
		
		//Get lowest z from all colliders in the object
		foreach(Collider c in colliders)
			if(c.bounds.min.z < minimumZ)
				minimumZ = c.bounds.min.z;
		
		Renderer[] renderers = currentPopups[currentPopups.Count-1].GetComponentsInChildren<Renderer>();
		
		//Get lowest z from all renderers in the object
		foreach(Renderer r in renderers)
			if(r.transform.position.z < minimumZ)
				minimumZ = r.transform.position.z;
		
		// Leaves a 10-unit gap in front of the top popup.
		return minimumZ - 10;
	}
	
	/*
	 * Get furthest available point on an object
	 */
	private float getFurthestPointFromCamera(GameObject obj) {
		float maximumZ = float.NegativeInfinity;
		
		Collider[] colliders = obj.GetComponentsInChildren<Collider>();
		
		//Get highest z from all colliders in the object
		foreach(Collider c in colliders)
			if(c.bounds.max.z > maximumZ)
				maximumZ = c.bounds.max.z;
		
		Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
		
		//Get highest z from all renderers in the object
		foreach(Renderer r in renderers)
			if(r.transform.position.z > maximumZ)
				maximumZ = r.transform.position.z;
		
		return maximumZ;
	}
}
