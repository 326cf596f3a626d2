/*
 * Steers an AI boat by writing a direction into its BoatMotor every polling period. DriveMotor
 * chooses between charging and an evasive flank from the tier gap to the player and crate
 * ownership. It then blends in current momentum, pushes away from walls found by a sphere cast,
 * and compensates for drift. TrackMomentum samples position on the same period to supply
 * moveDirection, which both the steering and the wall check read. Rams send OnRammed to the
 * player, and incoming rams look up damage and tier changes from a table keyed by tier difference.
 */
using UnityEngine;
using System.Collections;

public class EnemyBoat : MonoBehaviour
{
	public BoatMotor myMotor;
	public float pollingPeriod = 0.11f;


	private Vector3 moveDirection; //for figuring out my movement direction
	public float boatRadius = 50; //used by WallCheck

	public float cowardice;
	// 1 - full retreat, use any means necessary 
	// 0 - we want to charge and kill the player ASAP

	private float cowardiceThreshold = 0.15f;

	public bool hasMolotov = true;
	public LayerMask wallLayers;

	public Transform supplyAnchor;
	private BoatSupplyCrate myCrate;

	void Start()
	{
		// Forced false at start whatever the inspector says, so HuckMolotov runs only if something
		// else sets it true.
		hasMolotov = false;
		// The wall check sphere-casts against the Floor layer only.
		wallLayers = (1 << LayerMask.NameToLayer("Floor"));

		if (myMotor == null) {
			myMotor = GetComponent<BoatMotor>();
		}

		// Falls back to children named "lil_boat" and then "boss_boat" as the part that wobbles.
		if (myMotor.wobbler == null) {
			myMotor.wobbler = ComplexGuiUtilities.FindRecursively(transform, "lil_boat");	
			if (myMotor.wobbler == null) {
				myMotor.wobbler = ComplexGuiUtilities.FindRecursively(transform, "boss_boat");
			}
		}

		cowardice = 1f;

		supplyAnchor = ComplexGuiUtilities.FindRecursively(transform, "SupplyAnchor");
		StartCoroutine(TrackMomentum());
		StartCoroutine(DriveMotor());
	}

	void OnCollisionEnter(Collision col) {	
		
		if (col.gameObject.tag == "Player") {
			var otherMotor = col.gameObject.GetComponent<BoatMotor>();

			//heavier things bump lighter things, never the other way around
			if (otherMotor != null && otherMotor.speedTier <= myMotor.speedTier) {
				// Pushes the player along the line between the two centres with an instant
				// velocity change that ignores its mass.
				Vector3 forceDirection = col.transform.position - transform.position;
				forceDirection = forceDirection.normalized;
				col.rigidbody.AddForce(forceDirection * GameDataManager.Instance.floatConstants["BOAT_RAMMING_FORCE"], ForceMode.VelocityChange);
			}

			Zombie zombie = GetComponent<Zombie>();
			BoatRamEvent brEvent = new BoatRamEvent(myMotor.speedTier, DamageEvent.DamageSourceType.ENEMY_NORMAL_BOAT, zombie.enemyData.id, gameObject, col.contacts[0].point);
			col.gameObject.SendMessage("OnRammed", brEvent, SendMessageOptions.DontRequireReceiver);
		}

		// Wobbles on every collision, not only on collisions with the player.
		myMotor.DoWobble(col.impactForceSum);
	}	
	
	void OnTriggerEnter(Collider other)
	{
		var building = other.GetComponent<DamagableBuilding>();
		if (hasMolotov && building != null && building.IsWorking) {
			HuckMolotov(other.transform.position);
		}
	}

	void HuckMolotov(Vector3 target) {
		Vector3 idealTrajectory = ComplexGuiUtilities.GetInitialTrajectoryForFiringSolution(transform.position, target, 400.0f, Physics.gravity);

		GameObject molotov = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Projectiles/EnemyMolotov");
		molotov.transform.position = transform.position + Vector3.up * 50.0f;
		molotov.rigidbody.velocity = idealTrajectory;
		Debug.DrawRay(transform.position, idealTrajectory, Color.green, 10.0f);
		hasMolotov = false;
	}

	void OnRammed(BoatRamEvent ramEvent) {
		// The key is the player's tier minus this boat's tier, the same key PlayerBoat uses, so it
		// can be negative: a tier-3 player hitting this tier-1 boat uses entry 2.
		var damageFactorData = GameDataManager.Instance.speedTierDamage[ramEvent.otherSpeedTier - myMotor.speedTier];
		var damageToMe = damageFactorData.damageToEnemy;
		
		if (damageToMe > 0f) {
			// Any damaging ram drops a carried crate.
			if (myCrate != null) {
				myCrate.attachedTarget = null;
				myCrate = null;
			}
			DamageEvent damageEvent = new DamageEvent(ramEvent.otherSourceType, ramEvent.objectId, damageToMe, ramEvent.otherGameObject, ramEvent.collisionPoint);
			SendMessageUpwards("OnTakeDamage", damageEvent, SendMessageOptions.DontRequireReceiver);
			myMotor.GrantSlowGracePeriod(GameDataManager.Instance.floatConstants["BOAT_SLOW_EFFECT_GRACE_PERIOD_AFTER_RAM"]);
		}

		int speedChange = damageFactorData.enemyTierChange;
		if (speedChange != 0) {
			int newSpeedTier = myMotor.speedTier + speedChange;
			// A change that would leave the range 1 to the tier count is ignored entirely rather
			// than clamped.
			if (newSpeedTier > 0 && newSpeedTier <= GameDataManager.Instance.speedTiers.Count) {
				myMotor.OverrideTier(myMotor.speedTier + speedChange);	
			}
		}
	}

	IEnumerator TrackMomentum() {
		Vector3 lastPos = transform.position;
		while (true) {
			// When the boat has not moved since the last sample, the normalized difference is the
			// zero vector.
			moveDirection = (transform.position - lastPos).normalized;
			lastPos = transform.position;
			yield return new WaitForSeconds(pollingPeriod);
		}
	}

	/// <summary>
	/// Weights current motion by √2 against the intention: moving east while intending north gives
	/// about 35° north of east.
	/// </summary>
	static Vector3 ClampIntentionToMaintainSpeed(Vector3 movementDirection, Vector3 intendedDirection) {
		return (movementDirection * Mathf.Sqrt(2) + intendedDirection).normalized;
	}

	Vector3 ModifyIntentionByWallCheck(Vector3 intendedDirection, float wallStrength, float distance) {
		Ray moveRay = new Ray(transform.position, moveDirection);

		Vector3 modIntent = intendedDirection;
		foreach (RaycastHit hit in Physics.SphereCastAll(moveRay, boatRadius, distance, wallLayers)) {
			if (hit.distance <= 0f) {
				continue;
			}
			// A closer wall pushes harder: strength 100 at distance 50 adds twice the hit normal.
			// Hits at distance 0, already overlapping when the cast starts, are skipped.
			modIntent += hit.normal * wallStrength / hit.distance;
			Debug.DrawLine(moveRay.origin, hit.point, Color.magenta, pollingPeriod);
		}

		return modIntent.normalized;
	}

	/// <summary>
	/// Aims beyond the intention by subtracting current motion: intending north while moving east
	/// gives (-1, √2), about 35° west of north, which counters the eastward drift.
	/// </summary>
	static Vector3 GetCompensatedThrustForMovement(Vector3 intendedDirection, Vector3 movementDirection) {
	    return (intendedDirection.normalized * Mathf.Sqrt(2) - movementDirection.normalized).normalized;
	}

	IEnumerator DriveMotor() {
		while (true) {
			if (myCrate == null) {
				// The tier gap divided by 5 and clamped: player tier 3 against this boat's tier 2
				// gives 0.2, above the 0.15 threshold, so the boat evades; an equal or lower
				// player tier gives 0, so it charges.
				cowardice = Mathf.Clamp((PlayerCharacter.Instance.boatMotor.speedTier - myMotor.speedTier) / 5.0f, 0f, 1f);
			} else {
				cowardice = 1f;
			}
			Vector3 nTargetDirection = (PlayerCharacter.Instance.transform.position - transform.position).normalized;
			var playerDirection = nTargetDirection;

			if (cowardice > cowardiceThreshold) {
				// Flanks at right angles to the player on the side the boat is already drifting
				// toward, backing off slightly with the -0.3 term.
				var nTargetRight = Quaternion.AngleAxis(-90, Vector3.up) * nTargetDirection;
				var rightness = Vector3.Dot(moveDirection, nTargetRight);
				var holdingDirection = Mathf.Sign(rightness) * nTargetRight - 0.3f * nTargetDirection;
				nTargetDirection = holdingDirection.normalized;	
			}
			
			Debug.DrawRay(transform.position + Vector3.up * 50f, nTargetDirection * 100f, Color.white, pollingPeriod);

			nTargetDirection = ClampIntentionToMaintainSpeed(moveDirection, nTargetDirection);
			
			Debug.DrawRay(transform.position + Vector3.up * 50f, nTargetDirection * 100f, Color.yellow, pollingPeriod);

			nTargetDirection = ModifyIntentionByWallCheck(nTargetDirection, 100f, 500f);

			Debug.DrawRay(transform.position + Vector3.up * 50f, nTargetDirection * 100f, Color.green, pollingPeriod);

			// If the adjusted heading still points within about 32° of the player (cos 0.85), an
			// evading boat reverses it.
			if (cowardice > cowardiceThreshold && Vector3.Dot(nTargetDirection, playerDirection) > 0.85f) {
				nTargetDirection = -nTargetDirection;
			}

			nTargetDirection = GetCompensatedThrustForMovement(nTargetDirection, moveDirection);
			
			Debug.DrawRay(transform.position + Vector3.up * 50f, nTargetDirection * 100f, Color.red, pollingPeriod);
			myMotor.inputMoveDirection = nTargetDirection;
			
			yield return new WaitForSeconds(pollingPeriod);
		}
	}

	/// <summary>
	/// Claiming a crate forces full cowardice until a damaging ram drops it.
	/// </summary>
	void OnSupplyCrate(BoatSupplyCrate crate) {
		if (myCrate == null) {
			myCrate = crate;
			crate.attachedTarget = supplyAnchor;
			cowardice = 1f;
		}
	}
}
