/*
 * Delivers a delayed area blast: after delay seconds, every collider on the chosen layers inside
 * the splash radius from the ProjectileData that Init receives gets damage, damage over time,
 * horizontal knockback and a status effect. Which targets count depends on fromPlayer. The object
 * destroys itself after lingeringDuration.
 */
using UnityEngine;
using System.Collections;

public class Explosion : MonoBehaviour {

	public LayerMask layersForEnemies;
	public GameObject splashParticle;
	
	private ProjectileData stats;	
	/// <summary>
	/// Seconds between Init and the overlap query. If lingeringDuration is shorter than this, the
	/// object is destroyed first and nothing is hit.
	/// </summary>
	public float delay = 0.2f;
	public float lingeringDuration = 5.0f;
	/// <summary>
	/// Selects the side being hit. When true, only colliders not tagged Player are affected; when
	/// false, only Player-tagged ones are.
	/// </summary>
	public bool fromPlayer = true;

	/// <summary>
	/// Received through SendMessage("Init", data) from a projectile. stats must be set before
	/// Explode reads it after the delay.
	/// </summary>
	private void Init(ProjectileData data){
		stats = data;

		if(splashParticle != null){
			splashParticle.particleSystem.Play();
		}

		//Start explosion logic
		StartCoroutine("Explode");
				
		//Kill off self
		Destroy(gameObject, lingeringDuration);
	}	
	
	private IEnumerator Explode(){
		yield return new WaitForSeconds(delay);
		
		//Our tracked data
		if(PlayerCharacter.Instance == null){
			// With no player instance the blast deals nothing, even though the player is not
			// otherwise used here.
			yield break;
		}
		
		//Query for all colliders within the radius
		Collider[] colliders = Physics.OverlapSphere(transform.position, stats.splashRadius, layersForEnemies);

		foreach(Collider other in colliders){
			//Send damage event
			if(other.tag != "Impenetrable"){
				// XOR picks the opposing side. With fromPlayer true, a Player tag gives true^true
				// = false and the collider is skipped, while an enemy gives false^true = true.
				if((other.tag == "Player") ^ fromPlayer){
					//A message to send on damage
					if(stats.damage > 0.0f){
						//Damage Source Type
						DamageEvent.DamageSourceType eventType = fromPlayer ? DamageEvent.DamageSourceType.PLAYER_WEAPON : DamageEvent.DamageSourceType.ENEMY_WEAPON;
							
						DamageEvent toSend = new DamageEvent( eventType , stats.idOfSender,  stats.damage, gameObject, transform.position);
						other.gameObject.SendMessage("OnTakeDamage", toSend, SendMessageOptions.DontRequireReceiver);
					}
				
					// A trigger count of zero means the weapon has no damage over time.
					if(stats.dotTriggerCount > 0){
						DOTStats dotStats = new DOTStats();
						
						dotStats.dotTriggerCount = stats.dotTriggerCount;
						dotStats.dotRate = stats.dotRate;
						dotStats.dotDamage = stats.dotDamage;

						other.gameObject.SendMessage("OnStartDOT", dotStats, SendMessageOptions.DontRequireReceiver);
					}
				
					//Knockback init
					//Get the direction
					if(other.attachedRigidbody != null && !other.attachedRigidbody.isKinematic){
						// Knockback points away from the blast centre and is flattened to the
						// ground plane. A target exactly at the centre normalizes to zero and gets
						// no push.
						Vector3 dir = other.transform.position - transform.position;
						dir.y = 0.0f;
						dir.Normalize();
					
						//Apply knockback
						other.attachedRigidbody.AddForce(stats.knockBack * dir, ForceMode.Impulse);
					}

					//Status effect init
					if(!string.IsNullOrEmpty(stats.statusEffect)){
						other.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}		
	}
}
