using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Keeps a stack of popup systems; each one gets its own camera and layer, and the last one in the
/// list is the top.
/// </summary>
public class PopupManager : MonoBehaviour
{
	private static PopupManager instance;
	private List<GameObject> currentPopups = new List<GameObject>();
	
	public GameObject popupSystemPrefab;
	
	private Transform myTransform;
	
	private bool popupLastFrame;
	
	public Action gamePaused;
	public Action gameUnpaused;
	
	public static PopupManager Instance {
		get {
			return instance;
		}
	}
	
	/// <summary>
	/// This is the popup object itself, child 0 of the top popup system, or null when the stack is
	/// empty.
	/// </summary>
	public GameObject ActivePopup { 
		get { 
			if(currentPopups.Count > 0)
				return currentPopups[GetCurrentPopupCount() - 1].transform.GetChild(0).gameObject;
			return null; 	
		}
	}
	
	/*
	 * Initialize the singleton
	 */
	private void Awake()
	{
		// The last instance to run Awake becomes the singleton; an earlier one is replaced without
		// a check.
		instance = this;
		
		myTransform = transform; //Cache transform
		
	}
	
	/*
	 * Check if there was a popup last frame
	 * This is used by original_fingerscript to prevent
	 * gestures from leaking through behind the popup
	 */		
	public bool WasTherePopUpLastFrame() {
		return popupLastFrame;
	}
	
	/*
	 * Check if there's any popups
	 */
	public bool HasPopups() {
		return currentPopups.Count > 0;	
	}
	
	/*
	 * Get current popup count
	 */
	public int GetCurrentPopupCount() {
		return currentPopups.Count;
	}
	
	/*
	 * Add a popup to the system
	 */
	public void OnAddPopup(GameObject newPopup, bool disableFader){
		//Get the top popup		
		int topDepth = 0;
		if(currentPopups.Count > 0) {
			foreach(GameObject aPopup in currentPopups) {
				// Depth is read back from the name set below, so the "Popup - N" naming must stay
				// in step with this parse; a renamed system makes int.Parse throw.
				int depth = int.Parse(aPopup.name.Replace("Popup - ",string.Empty));
				if(depth > topDepth) {
					topDepth = depth;
				}
			}
		}
		// The new popup goes one above the highest existing depth, not above the count; with
		// depths 1 and 3, it gets 4.
		topDepth++;
		
		//Create a new popup system
		GameObject instantiatedPopupSystem = Instantiate(popupSystemPrefab) as GameObject;
		instantiatedPopupSystem.transform.parent = myTransform;
		// Each system sits 20000 units apart along x so that the cameras never see each other's
		// content; depth 2 lands at (40000, 20000, 0).
		instantiatedPopupSystem.transform.localPosition = new Vector3(topDepth*20000,20000,0);
		instantiatedPopupSystem.transform.localEulerAngles = new Vector3(0,0,0);
		instantiatedPopupSystem.name = "Popup - " + topDepth;
		
		popupLastFrame = true;
		
		//Change the camera's depth, weird hack, the default depth is ignored since the cameras are in different positions
		Camera popupCamera = instantiatedPopupSystem.camera;
		// Raises camera depth by 0.1 per level so that higher popups draw on top; depth 3 adds
		// 0.3.
		popupCamera.depth += topDepth * 0.1f;
		
		//Add the actual popup to the correct position
		newPopup.transform.parent = instantiatedPopupSystem.transform;
		newPopup.transform.SetAsFirstSibling(); //The popup is child 0, ahead of the system's own fader
		// Puts the popup halfway to the far clip plane so that it stays inside the camera's view
		// range.
		newPopup.transform.localPosition = new Vector3(0, 0, popupCamera.farClipPlane / 2); //Position
		newPopup.transform.localRotation = Quaternion.identity; //Its rotation needs to match the damn camera
		
		if(disableFader) {
			Destroy(instantiatedPopupSystem.transform.Find("fader").gameObject);
		}

		//Update aspect ratio
		ScreenPinner[] sp = newPopup.GetComponentsInChildren<ScreenPinner>();
		foreach(ScreenPinner s in sp) {
			s.myCamera = popupCamera;
			s.updateRightNow = true; //Force update
		}
		
		//Add it to the list
		currentPopups.Add(instantiatedPopupSystem);
		
		// HUD elements are hidden against the new top popup before camera control is worked out
		// again.
		if(HUD.Instance != null)
			HUD.Instance.disableHudElementsForMenu(instantiatedPopupSystem.transform.GetChild(0).gameObject);
		
		updateHUDState();
		
		//Tell the new popup it was added
		newPopup.BroadcastMessage("OnPopupAdded",SendMessageOptions.DontRequireReceiver);
	}
	
	/*
	 * Remove a popup from the system
	 */
	public void OnRemovePopup(GameObject popup) {
		// The popup system is its parent; a popup with no parent is not in the stack and only
		// triggers the cleanup below.
		if(popup != null && popup.transform.parent != null) {
			currentPopups.Remove(popup.transform.parent.gameObject);
			// The HUD comes back only when no remaining popup asks to hide it and no cutscene is
			// running.
			if(HUD.Instance != null && !HUD.Instance.cutscene && !hasAPopupHidingHUD())
				HUD.Instance.enableHudElementsForMenu(popup);
			if(ActivePopup != null && HUD.Instance != null)
				HUD.Instance.disableHudElementsForMenu(ActivePopup);
			Destroy(popup.transform.parent.gameObject);
		}
		
		// Coroutines cannot start on an inactive object, so cleanup and the flag reset are skipped
		// then.
		if(instance.gameObject.activeInHierarchy) {
			StartCoroutine(WaitThenClean());
			StartCoroutine(PostponePopupCloseStatus());
		}
		updateHUDState();
	}
	
	/*
	 * Check if any of the current popups is telling the game to hide the HUD
	 */
	private bool hasAPopupHidingHUD() {
		foreach(GameObject popup in currentPopups) {
			Popup p = popup.GetComponentInChildren<Popup>();
			if(p != null && !p.allowHUDElementsToStayVisible)
				return true;
		}
		return false;
	}
	/// <summary>
	/// Waits two frames so that the destroyed popup is really gone before unused assets are
	/// unloaded.
	/// </summary>
	private	IEnumerator WaitThenClean() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	/*
	 * Get the camera from the last popup in the array
	 */
	public Camera GetActivePopupCamera() {
		if(currentPopups.Count == 0) {
			return null;
		}
		return currentPopups[currentPopups.Count-1].camera;
	}
	
	/*
	 * Delay the closing of a popup in case some release events occur late
	 */
	private IEnumerator PostponePopupCloseStatus() {
		// The wait is scaled by timeScale so that it lasts about half a real second, even when
		// paused at 0.000001.
		yield return new WaitForSeconds(0.5f*getTimeScale());
		// The flag stays set if another popup opened during the wait.
		if(!HasPopups())
			popupLastFrame = false;
	}
	
	/*
	 * Empty the manager's popups
	 */
	public void Empty() {
		// Works on a copy, because OnRemovePopup removes entries from the list during the loop.
		GameObject[] g = new GameObject[currentPopups.Count];
		currentPopups.CopyTo(g);
		
		foreach(GameObject aPopup in g) {
			OnRemovePopup(aPopup.transform.GetChild(0).gameObject);
		}
	}
	
	public string ListPopupNames() {
		List<string> names = new List<string>();
		foreach(GameObject aPopup in currentPopups) {
			names.Add(aPopup.transform.GetChild(0).gameObject.name);
		}
		
		return string.Join(", ",names.ToArray());
	}
	
	private void updateHUDState() {
		bool allow = true;
		bool allowHUD = true;
		foreach(GameObject popup in currentPopups) {
			Popup p = popup.GetComponentInChildren<Popup>();
			// Any single popup that forbids camera movement or HUD visibility wins; the loop stops
			// once both are forbidden.
			if(p != null && !p.allowCameraMovingWhileThisPopupIsActive)
				allow = false;
			if(p != null && !p.allowHUDElementsToStayVisible)
				allowHUD = false;
			if(!allow && !allowHUD)
				break;
		}
		if(allow){
			// Camera controls come back only after the tutorial is complete.
			// TutorialManager.Instance must exist here.
			if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE) && HUD.Instance != null)
				HUD.Instance.enableCameraControls();
		}
		else {
			if(HUD.Instance != null)
				HUD.Instance.disableCameraControls();
		}
	}
	
	public bool isPaused() {
		// A near-zero timeScale counts as paused, because pauseGame never sets it to exactly zero.
		return Time.timeScale < 1;
	}
	
	public bool isPlaying() {
		return isPaused() == false;	
	}
	
	public float getInverseOfTimeScale() {
		// Gives 1000000 while paused at 0.000001.
		return 1/Time.timeScale;
	}
	
	public float getTimeScale() {
		return Time.timeScale;
	}
	
	public void pauseGame() {
		
		// Pause the game without actually pausing the game, this way we can close the popup (while still snoozing the game)
		Time.timeScale = 0.000001f;
		
		if(gamePaused != null){
			gamePaused();
		}
	
	}
	
	public void unpauseGame() {
		
		// Unpause
		Time.timeScale = 1;
		
		if(gameUnpaused != null){
			gameUnpaused();
		}
	}
	
	/**
	 * This was needed when popups were getting too far apart, it would glitch and create errant touch events!
	 */
	public void Refresh() {
		for(int i = 0; i < transform.childCount; i++) {
			if(transform.GetChild(i).GetChild(0).name.Equals("popup_failure")) {
				Transform tform = transform.GetChild(i).GetChild(0);
				tform.gameObject.SetActive(true);
				tform.SendMessage("Refresh");
				break;
			}
			if(transform.GetChild(i).GetChild(0).name.Equals("popup_victory")) {
				Transform tform = transform.GetChild(i).GetChild(0);
				tform.gameObject.SetActive(true);
				tform.SendMessage("Refresh");
				break;
			}			
		}
	}
}
