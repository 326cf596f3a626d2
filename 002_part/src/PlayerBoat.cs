/*
 * Connects the player's boat to the HUD and to ramming. Start wires the speedometer and raises the
 * boat combat tutorial if it has not been seen. Collisions shove other boats and send OnRammed
 * with the player's tier. Incoming rams look up damage and tier change in the same tier-difference
 * table that enemy boats use.
 */
using UnityEngine;

public class PlayerBoat : MonoBehaviour
{
	public BoatMotor myMotor;
	public float pollingPeriod = 0.11f;

	public Transform supplyAnchor;
	private BoatSupplyCrate myCrate;

	// Use this for initialization
	void Start()
	{
		if(myMotor == null)
		{
			myMotor = GetComponent<BoatMotor>();
		}

		ShootingHUD thisHUD = HUD.Instance as ShootingHUD;
		thisHUD.ActivateSpeedometer();
		myMotor.mySpeedometer = thisHUD.speedometer;
		
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BOAT_COMBAT_TUTORIAL)) {
			HUD.Instance.SendMessage("OnTutorialTriggered", TutorialManager.TUTORIAL_STEPS.BOAT_COMBAT_TUTORIAL, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnCollisionEnter(Collision col) {	

		// Only objects with a BoatMotor are shoved and wobbled against, but every collision sends
		// OnRammed.
		var otherMotor = col.gameObject.GetComponent<BoatMotor>();
		if (otherMotor != null) {
			Vector3 forceDirection = col.transform.position - transform.position;
			forceDirection = forceDirection.normalized;
			col.rigidbody.AddForce(forceDirection * GameDataManager.Instance.floatConstants["BOAT_RAMMING_FORCE"], ForceMode.VelocityChange);
		}

		BoatRamEvent brEvent = new BoatRamEvent(myMotor.speedTier, DamageEvent.DamageSourceType.PLAYER_BOAT, DravotixManager.Instance.GetCurrentDravotixData().id, gameObject, col.contacts[0].point);
		col.gameObject.SendMessage("OnRammed", brEvent, SendMessageOptions.DontRequireReceiver);

		if (otherMotor != null) {
			myMotor.DoWobble(col.impactForceSum);
		}
	}

	void OnRammed(BoatRamEvent ramEvent) {
		// Keyed by the player's tier minus the rammer's: a tier-1 player hit by a tier-3 enemy
		// uses entry -2.
		var damageFactorData = GameDataManager.Instance.speedTierDamage[myMotor.speedTier - ramEvent.otherSpeedTier];
		var damageToMe = damageFactorData.damageToPlayer;
		if (damageToMe > 0f) {
			if (myCrate != null) {
				myCrate.attachedTarget = null;
				myCrate = null;
			}
			DamageEvent damageEvent = new DamageEvent(ramEvent.otherSourceType, ramEvent.objectId, damageToMe, ramEvent.otherGameObject, ramEvent.collisionPoint);
			SendMessageUpwards("OnTakeDamage", damageEvent, SendMessageOptions.DontRequireReceiver);
			myMotor.GrantSlowGracePeriod(GameDataManager.Instance.floatConstants["BOAT_SLOW_EFFECT_GRACE_PERIOD_AFTER_RAM"]);
		}

		int speedChange = damageFactorData.playerTierChange;
		if (speedChange != 0) {
			int newSpeedTier = myMotor.speedTier + speedChange;
			// An out-of-range tier change is skipped rather than clamped.
			if (newSpeedTier > 0 && newSpeedTier <= GameDataManager.Instance.speedTiers.Count) {
				myMotor.OverrideTier(myMotor.speedTier + speedChange);	
			}
		}
	}

	/// <summary>
	/// The first crate is kept until a damaging ram drops it; any later crates are ignored
	/// meanwhile.
	/// </summary>
	void OnSupplyCrate(BoatSupplyCrate crate) {
		if (myCrate == null) {
			myCrate = crate;
			crate.attachedTarget = supplyAnchor;
		}
	}
}
