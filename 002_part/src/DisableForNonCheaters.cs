/*
 * Deactivates its GameObject at Start unless the configuration has cheat mode enabled.
 */
using UnityEngine;

public class DisableForNonCheaters : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		if(!ConfigurationManager.Instance.cheatModeEnabled)
		{
			gameObject.SetActive(false);
		}
	}
}
