using UnityEngine;
using System.Collections;

/// <summary>
/// Rotate draw gun.
/// 
/// This is the complicated gameplay behaviour of the player
/// character rotating towards the boat police, equipping 
/// their gun, and asking the camera to accomodate for the action.
/// 
/// </summary>
public class RotateDrawGun : MonoBehaviour
{
	public Transform rotater;
	public Transform weaponRoot;
	public float rotateSpeed = 1f;
	public GameObject playerShadow;
	public Transform cameraHolder;
	
	
	public void RotateAndDrawGun()
	{
		weaponRoot.gameObject.SetActive(true);
		// This message has no DontRequireReceiver, so Unity logs an error if no handler exists up
		// the hierarchy.
		SendMessageUpwards ("InitializeWeapon");
		
		playerShadow.SetActive (true);
		
		var cameraHolderVector = cameraHolder.localPosition;
		// Both camera values come from the current district's data, looked up by MapManager's
		// name. The zoom distance is negated because the camera sits behind the holder on its
		// local z.
		cameraHolderVector.z = -GameDataManager.Instance.districts[MapManager.Instance.name].combatZoomDistance;
		cameraHolder.localPosition = cameraHolderVector;
		
		var cameraAngle = cameraHolder.parent.localEulerAngles;
		cameraAngle.x = GameDataManager.Instance.districts[MapManager.Instance.name].combatCameraAngle;
		
		cameraHolder.parent.localEulerAngles = cameraAngle;
		
		MapManager.Instance.parentCameraTo(cameraHolder);
		StartCoroutine( rotate ());
		// The component removes itself after 2 seconds, which also ends the rotate coroutine if it
		// is still running.
		Destroy (this, 2);
	}
	
	IEnumerator rotate ()
	{
		var lastLEA = rotater.localEulerAngles;
		// The loop runs while the angle changed in the last step. Once a lerp step leaves it
		// unchanged, which can happen when a frame's delta is too small to move it, it stops. It
		// can stop before reaching 180.
		while (lastLEA == rotater.localEulerAngles) {
			// A fraction of the remaining gap is closed each frame. With deltaTime 0.02 and speed
			// 1, about 2% of the way to 180 is covered per frame.
			rotater.localEulerAngles = new Vector3(0, Mathf.LerpAngle (rotater.localEulerAngles.y, 180f, Time.deltaTime * rotateSpeed), 0);
		lastLEA = rotater.localEulerAngles;
			yield return null;
		}
	}
}
