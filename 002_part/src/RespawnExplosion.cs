/*
 * Builds a short-lived trigger burst around the player's respawn point. It damages and pushes away
 * whatever it touches. Push strength and damage come from game constants when it starts, and the
 * object destroys itself after lingeringDuration seconds.
 */
using UnityEngine;

public class RespawnExplosion : MonoBehaviour {
	public float lingeringDuration = 1.0f;
	private float pushFactor;
	private float damage = 10.0f;
	
	void Start () {
		// Boat missions use their own push constant, so the same prefab can shove objects with a
		// different strength on water.
		if(PlayerCharacter.Instance.isBoatMission)
		{
			pushFactor = GameDataManager.Instance.floatConstants["BOAT_RESPAWN_PUSH_POWER"];
		}
		else
		{
			pushFactor = GameDataManager.Instance.floatConstants["RESPAWN_PUSH_POWER"];
		}
		damage = GameDataManager.Instance.floatConstants["RESPAWN_DAMAGE"];
		Destroy( gameObject, lingeringDuration);
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Both checks are separate, so a tagged Player or Impenetrable object with a non-kinematic
		// body still gets pushed even though it takes no damage.
		if(other.tag != "Player" && other.tag != "Impenetrable" )
		{
			// Anything but the player and impenetrable objects takes damage, credited to the
			// player and the current dravotix.
			DamageEvent ding = new DamageEvent(DamageEvent.DamageSourceType.PLAYER_ITEM,
				DravotixManager.Instance.GetCurrentDravotixData().id,
				damage,
				PlayerCharacter.Instance.gameObject,
				PlayerCharacter.Instance.transform.position);
			
			other.gameObject.SendMessage("OnTakeDamage",ding, SendMessageOptions.DontRequireReceiver);
		}
		if(other.attachedRigidbody != null && !other.attachedRigidbody.isKinematic)
		{
			// The push runs along the flat line from the player to the object, so the object is
			// set to a speed of pushFactor, not accelerated.
			Vector3 explosionForceDirection  = (other.transform.position - PlayerCharacter.Instance.transform.position);
			explosionForceDirection.y = 0;
			explosionForceDirection.Normalize();
			other.attachedRigidbody.velocity = pushFactor*explosionForceDirection;
		}
	}
}
