/*
 * Hides its target ring when a mission starts and switches itself off when the mission ends.
 */
using UnityEngine;

public class InvasionCone : MonoBehaviour {
	public GameObject targetRing;
	
	public void OnMissionStarted(){
		targetRing.SetActive(false);
	}
	public void OnMissionEnded(){
		gameObject.SetActive(false);
	}
}
