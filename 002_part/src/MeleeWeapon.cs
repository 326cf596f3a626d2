/*
 * Drives a melee weapon through Unity messages. Initialize stores the stats and picks the aim
 * transform: the player's PlayerRotater for friendly weapons, the weapon itself otherwise.
 * OnPullTrigger starts AutoShoot once; it swings at fireRate while the trigger is held and keeps
 * running while there is enough energy or the weapon is primary. CommitSwing either calls OnSwing
 * directly or asks a parent to play the melee animation. OnSwing hits everything in a horizontal
 * arc and applies damage, projectiles, knockback and status effects. Secondary weapons spend
 * energy only on swings that hit something.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MeleeWeapon : MonoBehaviour {
	public AudioClip swingSound;
	public AudioClip hitSound;
	public Transform impactPoint; // For when some projectiles come out of it

	public GameObject spawnOnImpact;
	public string animationOnHit;

	private WeaponStats stats;
	private float weaponDrain = 10;


	private bool triggerPulled;
	private bool autoShootRunning;

	private Transform aim;
	public string meleeAnimation = "player_melee_slash";
	// Use this for initialization
	void Awake () {
		if (impactPoint == null) {
			impactPoint = transform;
		}
	}

	void Start () {
		// Energy cost per hit comes from a game constant, overriding the field default.
		weaponDrain = GameDataManager.Instance.floatConstants["BASE_ENERGY_PER_SHOT"];
	}

	void Initialize (WeaponStats newStats) {
		this.stats = newStats;
		if (stats.isFriendly) {
			aim = PlayerCharacter.Instance.transform.Find("PlayerRotater");
		}
		else {
			aim = this.transform;
		}
	}
	void SetupForBoxDisplay () {
		this.enabled = false;
	}

	void OnPullTrigger () {
		triggerPulled = true;
		// The flag stops repeated trigger pulls from starting a second AutoShoot.
		if (!autoShootRunning) {
			StartCoroutine("AutoShoot");
			autoShootRunning = true;
		}
	}
	void OnReleaseTrigger () {
		triggerPulled = false;
	}

	IEnumerator AutoShoot () {
		float resetCounter = 0;
		// A secondary weapon stops once its energy falls below one hit's cost; a primary weapon
		// never runs out.
		while (stats.energy >= weaponDrain || stats.weaponType == WeaponStats.WEAPON_TYPE.PRIMARY) {
			if (triggerPulled) {
				CommitSwing();
				// The wait is one period; fireRate 2 gives 0.5 s between swings.
				yield return new WaitForSeconds (1F/(stats.fireRate));
				// After each swing the counter equals a full period, so releasing the trigger ends
				// the loop at the next check. The 0.25 s polling only runs while the counter is
				// below one period.
				resetCounter = 1F/(stats.fireRate);
			}
			else {
				if (resetCounter >= 1F/(stats.fireRate)) {
					autoShootRunning = false;
					yield break;
				}
				else {
					yield return new WaitForSeconds(0.25F);
					resetCounter += 0.25F;
				}
			}
		}
		// Reached only when energy runs out, not when the trigger is released.
		SendMessageUpwards("OnWeaponDrained");
		autoShootRunning = false;
	}

	
	void CommitSwing () {
		if (string.IsNullOrEmpty(meleeAnimation)) {
			OnSwing ();
		} else  {
			SendMessageUpwards("OnAnimationOverride", meleeAnimation, SendMessageOptions.DontRequireReceiver);
		}
		if (swingSound != null) {
			SoundManager.Instance.PlayClipAtPoint(swingSound, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}
	
	
	void OnSwing () {
		Vector3 normal = aim.forward;
		normal.y = 0;
		
		ComplexGuiUtilities.DrawDebugArc(aim.position, normal, stats.swingRadius, stats.spreadAngle, 6, Color.cyan, 5F);
		
		bool didHitSomething = false;
		// The mask is the bit for the Default layer, so only colliders on that layer are
		// considered.
		foreach (Collider col in Physics.OverlapSphere(aim.position, stats.swingRadius, 1 << (LayerMask.NameToLayer("Default")))) {
			
			// The direction is taken from the weapon, not from aim, and is flattened so height
			// does not change the angle test.
			Vector3 contactDir = col.transform.position-this.transform.position;
			contactDir.y = 0;
			contactDir.Normalize();
			
			// Half the spread on each side: spreadAngle 90 accepts targets within 45 degrees of
			// the aim direction.
			if (Vector3.Angle(contactDir, normal) < stats.spreadAngle/2) {
				
				// Friendly swings skip the player, and hostile swings skip everything except the
				// player.
				if ((!stats.isFriendly && col.tag != "Player") || (stats.isFriendly && col.tag == "Player")) {//Look for any colliders in our trigger not tagged as the player
					continue;
				}
				didHitSomething = true;
				Debug.DrawLine(this.transform.position, col.transform.position, Color.red, 1);
				DamageEvent damageEvent = new DamageEvent(
					DamageEvent.DamageSourceType.PLAYER_WEAPON, DravotixManager.Instance.GetCurrentDravotixData().id, 
					stats.id, stats.damage, PlayerCharacter.Instance.gameObject, PlayerCharacter.Instance.transform.position);
				col.gameObject.SendMessage("OnTakeDamage", damageEvent, SendMessageOptions.DontRequireReceiver);
				if (!string.IsNullOrEmpty(stats.projectileType)) {
						GameObject newBullet = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Projectiles/"+stats.projectileType);
						newBullet.SendMessage("Init", stats.GetProjectileData(DamageEvent.DamageSourceType.PLAYER_WEAPON, PlayerCharacter.Instance.gameObject, DravotixManager.Instance.GetCurrentDravotixData().id, stats.id));
						newBullet.transform.position = col.transform.position;
				}
				if (col.attachedRigidbody != null && !col.attachedRigidbody.isKinematic) {
					Vector3 forceDir = col.transform.position-this.transform.position;
					forceDir.y = 0;
					forceDir.Normalize();
					// VelocityChange ignores mass, so every body gets the same speed change of
					// knockBack.
					col.attachedRigidbody.AddForce(stats.knockBack*forceDir, ForceMode.VelocityChange);
				}
				if (!string.IsNullOrEmpty(stats.statusEffect)) {
					col.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
				}
				
			}
		}
		// The energy cost and the HUD update happen once per swing that hits anything, however
		// many targets it struck.
		if (didHitSomething && stats.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY) {
			SendMessageUpwards("SecondaryWeaponFired");
			stats.energy -= weaponDrain;
			(HUD.Instance as ShootingHUD).OnEnergyChange(stats.energy/stats.maxEnergy);
		}
		if (didHitSomething && !string.IsNullOrEmpty(animationOnHit)) {
			animation[animationOnHit].layer = 2;
			animation.Play (animationOnHit);
		}

		if (didHitSomething && spawnOnImpact != null) {
			GameObject newGo = Instantiate(spawnOnImpact, impactPoint.position, impactPoint.rotation) as GameObject;
			Destroy (newGo, 5F);
		}
		if (didHitSomething && hitSound != null) {
			SoundManager.Instance.PlayClipAtPoint(hitSound, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}
	
	private void TrySpawnOnImpact () {

	}
}
