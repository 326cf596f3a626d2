/*
 * While a supply crate stays in this trigger, walks up the parent chain of the crate's attached
 * target. If the player's transform is in that chain, it sends OnCrateCollected upward and
 * destroys the crate.
 */
using UnityEngine;

public class SupplyCrateReturn : MonoBehaviour {
	
	void OnTriggerStay(Collider other) {
		BoatSupplyCrate crate = other.GetComponent<BoatSupplyCrate>();
		if (crate != null) {
			bool playerAttached = false;
			Transform currTransform = crate.attachedTarget;
			while (currTransform != null) {
				if (currTransform == PlayerCharacter.Instance.transform) {
					playerAttached = true;
					break;
				}
				currTransform = currTransform.parent;
			}
			if (playerAttached) {
				SendMessageUpwards("OnCrateCollected", SendMessageOptions.DontRequireReceiver);
				Destroy (crate.gameObject);
			}
		}
		
		
		
	}
	
	
	
}
