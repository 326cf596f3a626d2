/*
 * Keeps a singleton list of statue objects, can reset each one to its "<name>_posed" animation,
 * and shows or hides statues by exact name match.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatueController : MonoBehaviour
{
	public List<GameObject> statues;
	public static StatueController Instance
	{
		get;
		private set;
	}
		
	private void Awake()
	{
		Instance = this;
	}

	public void resetAnimationState() {
		foreach (GameObject statue in statues) {
			statue.animation.Play (statue.name + "_posed");
		}

	}

	public void statueOnOff(string statueName, bool status) {
		foreach (GameObject statue in statues) {
			// A null or empty name matches nothing; every statue with the name is switched.
			if(!string.IsNullOrEmpty(statueName) && statue.name.Equals(statueName))
				statue.SetActive(status);
		}
	}

}
