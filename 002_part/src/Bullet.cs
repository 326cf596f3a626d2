using UnityEngine;

/// <summary>
/// Projectile that flies forward, damages and knocks back enemies when friendly or hits the player
/// when not, then plays impact effects.
/// </summary>
public class Bullet : MonoBehaviour
{

		public AudioClip soundOnImpact;
		public GameObject spawnOnImpact;
		public bool canOnlyHitOne = false;
		private ProjectileData stats;
		public float damage = 10;
		public float lifeSeconds = 1.5f;
		public float projectileSpeed = 30;

		/// <summary>
		/// Fields filled here from data override the inspector values; damage, speed and hit-once
		/// keep their defaults when data is null, and no upward speed is added then.
		/// </summary>
		private void Init (ProjectileData data)
		{
				if (data != null)
				{
						stats = data;
						damage = data.damage;
						projectileSpeed = data.speed;
						canOnlyHitOne = data.hitOnlyOne;
				}

				
				// only set velocity *after* having received stats
				Vector3 vel = this.projectileSpeed * this.transform.forward + (data != null ? data.upSpeed : 0f) * this.transform.up;
		
				this.rigidbody.velocity = vel;
		
				// self delete after lifeSeconds
				Object.Destroy (this.gameObject, this.lifeSeconds);
		}
		/// <summary>
		/// stats is only set by Init, so a bullet that collides before Init has run has no stats to
		/// read here.
		/// </summary>
		void OnTriggerEnter (Collider other)
		{
				// an Impenetrable object destroys the bullet
				if (other.gameObject.tag == "Impenetrable")
				{
						Destroy (this.gameObject);

						//don't do damage, escape from this collision		
				} else
				{
						//run the scripts below		
						if (stats.isFriendly)
						{
								if ((other.gameObject.GetComponent<Zombie> () != null) || (other.gameObject.GetComponent<BossEnemy> () != null))
								{
										if(other.attachedRigidbody != null && !other.attachedRigidbody.isKinematic)
										{
												//knockback should be away from the player (at least for now)
												Vector3 worldKnockbackDirection = (other.transform.position - PlayerCharacter.Instance.transform.position);
												// Flattening before Normalize keeps the push
												// horizontal, so a target standing higher than the
												// player is not lifted.
												worldKnockbackDirection.y = 0;
												worldKnockbackDirection.Normalize();
												
												// VelocityChange ignores the target's mass, so every
												// enemy gets the same speed change of knockBack
												// units per second.
												other.attachedRigidbody.AddForce(stats.knockBack*worldKnockbackDirection, ForceMode.VelocityChange);
										}	
										
										// Friendly hits use the damage field, while hits on the
										// player read stats.damage directly.
										DamageEvent info = new DamageEvent (stats.sourceToSend, stats.idOfSender, stats.idOfWeapon, damage, stats.objectToSend, stats.objectToSend.transform.position);
							
										// Send message multiple times if zombie has the same
										// script twice attached (one for lod0, one for lod2)
										other.gameObject.SendMessage ("OnTakeDamage", info, SendMessageOptions.DontRequireReceiver);		
										// Destroy only takes effect at the end of the frame, so
										// the status effect and impact spawn below still run on
										// this hit.
										if (canOnlyHitOne)
										{
												Destroy (gameObject);
										}
										
										if (!string.IsNullOrEmpty(stats.statusEffect)) {
											other.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
										}

										TrySpawnOnImpact();
								}
						} else
								if (other.gameObject.tag == "Player")
								{
										DamageEvent info = new DamageEvent (stats.sourceToSend, stats.idOfSender, stats.idOfWeapon, stats.damage, stats.objectToSend, stats.objectToSend.transform.position);
										other.gameObject.SendMessage ("OnTakeDamage", info, SendMessageOptions.DontRequireReceiver);
										if (canOnlyHitOne)
										{
												Destroy (gameObject);
										}

										if (!string.IsNullOrEmpty(stats.statusEffect)) {
											other.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
										}

										TrySpawnOnImpact();
								}
						}
		}

		private void TrySpawnOnImpact() {
			if (soundOnImpact != null) {
				// The clip plays at the world origin, not at the bullet's position.
				SoundManager.Instance.PlayClipAtPoint(soundOnImpact, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			}

			if (spawnOnImpact != null) {
				GameObject spawned = Instantiate(spawnOnImpact, transform.position, transform.rotation) as GameObject;
				// Impact effects are removed after 5 seconds whether or not they have finished.
				Destroy(spawned, 5f);
			}
		}
}
