/*
 * Moves a bullet in a straight line on the ground plane and reacts to triggers from
 * Impenetrable-tagged objects, Zombies or BossEnemies. On such a hit it either spawns the
 * instantiateOnCollide prefab and hands it the same ProjectileData through Init, or runs its own
 * splash via DoExplosion. Unhit bullets expire after 15 seconds.
 */
using UnityEngine;

public class ExplosiveBullet : MonoBehaviour {
	
	public AudioClip soundOnImpact;
	public LayerMask enemyLayers;
	public GameObject instantiateOnCollide;
	
	//Projectile stats
	private ProjectileData stats;
	public float projectileSpeed = 30.0f;
	
	private void Init(ProjectileData data){
		stats = data;
			
		// Y is removed after scaling, so a tilted forward gives a horizontal speed below
		// data.speed.
		Vector3 rotatedVelocity = data.speed * transform.forward;
		rotatedVelocity.y = 0.0f;
		rigidbody.velocity = rotatedVelocity;
		
		Destroy(gameObject, 15.0f);
	}
	
	private void OnTriggerEnter(Collider other){
		// Any other trigger, such as pickups or the player, is ignored and the bullet flies on.
		if(other.gameObject.tag == "Impenetrable" || other.gameObject.GetComponent< Zombie >() != null || other.gameObject.GetComponent< BossEnemy >() != null)
		{
			if(soundOnImpact != null){
				SoundManager.Instance.PlayClipAtPoint(soundOnImpact, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			}
			
			//Just do explosion here, feed it the stats we had originally
			if(instantiateOnCollide != null){
					GameObject clone = Instantiate(instantiateOnCollide, transform.position, Quaternion.identity) as GameObject;
					// The clone (for example an Explosion) does its own area work with the
					// original stats.
					clone.SendMessage("Init", stats, SendMessageOptions.DontRequireReceiver);
			}
			else{
				// If it has no explosive on collide, the non-instantiated version handles the on collide
				DoExplosion(transform.position);
			}
				
			// Without hitOnlyOne the bullet passes through enemies and can trigger again on each
			// one. It always stops on Impenetrable.
			if(stats.hitOnlyOne || other.gameObject.tag == "Impenetrable") {
				Destroy(gameObject);
			}
		}
	}
	
	private void DoExplosion(Vector3 position){
		//Query for all colliders within the radius
		Collider[] colliders = Physics.OverlapSphere(position, stats.splashRadius, enemyLayers);
		
		foreach(Collider other in colliders){
			//Knockback
			if(other.attachedRigidbody != null && !other.attachedRigidbody.isKinematic){
				// Knockback points away from the player, not from the impact point, so
				// PlayerCharacter.Instance must exist whenever a non-kinematic rigidbody is in
				// range.
				Vector3 dir = other.transform.position - PlayerCharacter.Instance.transform.position;
				dir.y = 0.0f;
				dir.Normalize();
				
				//Apply knockback
				other.attachedRigidbody.AddForce(stats.knockBack * dir, ForceMode.Impulse);
				Debug.Log("Knockback!");
			}
			
			//Apply dmg
			DamageEvent e = new DamageEvent(stats.sourceToSend, stats.idOfSender, stats.idOfWeapon, stats.damage, stats.objectToSend , stats.objectToSend.transform.position);
			other.gameObject.SendMessage("OnTakeDamage", e, SendMessageOptions.DontRequireReceiver);
			
			//Apply status effect
			if(!string.IsNullOrEmpty(stats.statusEffect)){
				other.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
