/*
 * Exposes two GameObject lists set in the inspector; Start and Update are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class DravotixHQTurretUpgrades : MonoBehaviour {

  public List<GameObject> hqOnlyStuff = null;
  public List<GameObject> buyOnOnlyStuff = null;

	void Start () {
	
	}
	
	void Update () {
	
	}
	
	
}
