/*
 * Plays a slow-motion camera moment around this object, then removes itself. After a delay,
 * DoEffect moves the main camera onto a temporary rig placed near this object, ramps
 * Time.timeScale down in steps, and holds it there. It then puts the camera back, ramps time back
 * to normal, sets hasFinished, and finally destroys the rig and this component.
 */
using UnityEngine;
using System.Collections;

public class MatrixEffect : MonoBehaviour {
	public bool hasFinished = false;
	
	public float delay = 0.5F;
	public float timeScaleFactor = 0.2F;
	public float timeScaleDuration = 3f;
	
	public int stepsToChangeSpeed = 1;
	public float timeToChangeSpeed = 0.5F;
	
	public float zoom = 0.75f;
	
	public int currentBuilding;
	public int maxBuildings;
	public bool isBuildingType = false;
	
	void Start (){
		hasFinished = false;
		StartCoroutine("DoEffect");
	}

	public void SetupForBuildings(int currentBuilding, int maxBuildings) {
	}
	
	IEnumerator DoEffect () {
		float baseDelta = timeToChangeSpeed / stepsToChangeSpeed;
		yield return new WaitForSeconds (delay);
		Transform backupCameraParent = MapManager.Instance.mainCamera.transform.parent;
		Vector3 backupCameraLocalPosition = MapManager.Instance.mainCamera.transform.localPosition;
		// The rig sits at zoom times the camera parent's offset from the player; with zoom 0.75
		// the camera ends up three quarters as far from this object.
		Vector3 relativeCameraPosition = zoom*(backupCameraParent.position - PlayerCharacter.Instance.transform.position);
		GameObject newRig = new GameObject ("temporaryRig");
		newRig.transform.parent = this.transform;
		newRig.transform.rotation = MapManager.Instance.mainCamera.transform.rotation;
		newRig.transform.position = this.transform.position + relativeCameraPosition;
		MapManager.Instance.mainCamera.transform.parent = newRig.transform;
		MapManager.Instance.mainCamera.transform.localPosition = Vector3.zero;
		for (int i = 0; i < stepsToChangeSpeed; i++) {
			// With stepsToChangeSpeed 1, the only step uses i = 0, which gives full speed; the
			// scale then jumps straight to timeScaleFactor.
			Time.timeScale = Mathf.Lerp (1F, timeScaleFactor, ((float) i)/stepsToChangeSpeed);
			yield return new WaitForSeconds (baseDelta*Time.timeScale);
		}
		Time.timeScale = timeScaleFactor;
		// WaitForSeconds counts scaled time, so multiplying by timeScale gives real-time length:
		// factor 0.2 and duration 3 wait 0.6 scaled seconds, which is 3 real seconds.
		yield return new WaitForSeconds (timeScaleDuration*Time.timeScale);
		MapManager.Instance.mainCamera.transform.parent = backupCameraParent;
		MapManager.Instance.mainCamera.transform.localPosition = backupCameraLocalPosition;
		for (int i = 0; i < stepsToChangeSpeed; i++) {
			Time.timeScale = Mathf.Lerp (timeScaleFactor, 1F, ((float) i)/stepsToChangeSpeed);
			yield return new WaitForSeconds (baseDelta*Time.timeScale);
		}
		Time.timeScale = 1F;
		yield return new WaitForSeconds (1.5f);
		hasFinished = true;
		yield return new WaitForSeconds (3F);
		// The camera was moved back off the rig earlier, so destroying the rig does not take the
		// camera with it.
		Destroy (newRig);
		Destroy (this);
	}
}
