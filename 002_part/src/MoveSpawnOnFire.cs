/*
 * Before each shot, picks one child of spawnPointOptionsRoot with equal weight, plays the
 * animation named after it, and moves the spawn point and, if set, the sight onto it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveSpawnOnFire : MonoBehaviour {
	public Transform sight;
	public Transform spawnPoint;
	public Transform spawnPointOptionsRoot;
	public Animation animator;
	
	
	void OnBeforeShotFired () {
		List<Transform> spawnOptions = new List<Transform>();
		List<float> odds = new List<float>();
		foreach (Transform child in spawnPointOptionsRoot) {
			spawnOptions.Add (child);
			// Every option gets weight 1, so each child is equally likely.
			odds.Add (1F);
		}
		Transform newChoice = ComplexGuiUtilities.GetWeightedSelection(odds, spawnOptions);
		// An animation clip must exist whose name matches each option's name.
		animator.Play (newChoice.name);
		this.spawnPoint.position = newChoice.position;
		if (sight != null) {
			sight.position = newChoice.position;
		}
	}
}
