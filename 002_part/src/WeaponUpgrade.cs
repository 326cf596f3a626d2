/*
 * Removes its own object once a collider tagged Player enters its trigger.
 */
using UnityEngine;

public class WeaponUpgrade : MonoBehaviour {
	public WeaponStats myStats;

	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Player")
		{
			Destroy(this.gameObject);
		}
	}
}
