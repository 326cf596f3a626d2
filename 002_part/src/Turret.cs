/*
 * Aims and fires a turret at enemies inside its trigger sphere. OnTriggerStay passes each Zombie
 * or BossEnemy collider to OnTryAttack, which keeps the candidate closest to the current aim in
 * bestTarget. Update then drops targets that are out of range, turns pivotY (yaw) and pivotX
 * (pitch) toward the target, measures the remaining aim error and fires a volley from every spawn
 * point once that error is below aimThreshold. Direct-fire turrets need a clear raycast, while
 * turrets with weighted bullets solve a ballistic arc with the fixed launch speed magConstant.
 * Init must run first, since UpdateStats and Update read myData and minDistanceSqr.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Turret : MonoBehaviour
{
	#region Object Accessor Designers
	public AudioClip firingClip;
	public GameObject projectilePrefab;
	public GameObject fireParticle;

	public float secondsBetweenShots;

	public Transform[] projectileSpawnpoints;
	public LayerMask layersToIgnoreForLOS;

	#endregion

	#region Special details/properties

	public float arcConstant = 20f;
	public float magConstant = 80f;
	public float minDistance = 50f;

	#endregion

	#region Internal Accessors
	public Transform pivotY;
	public Transform pivotX;
	public Transform sight;

	public bool freezePivotX = false;
	public bool hasWeightedBullets;
	
	public float aimSpeed;
	public float aimThreshold;

	/// <summary>
	/// Square of minDistance, kept in step by ConfigureMinDistance so range checks can compare
	/// squared distances without a square root.
	/// </summary>
	float minDistanceSqr;

	float baseDamage;
	float baseFiringRate;

	public float bonusDamage;
	public float bonusFiringRate;

	float firingRate;

	/// <summary>
	/// sustainedFirePeriod is a budget of seconds of firing. Each volley spends secondsBetweenShots
	/// from susFireTracker, and the budget refills only after cooldownTracker, reset to
	/// cooldownPeriod on every volley, counts down to zero. Example: a budget of 3 with 0.5 s
	/// between shots gives six volleys before the turret must wait out a cooldown.
	/// </summary>
	float sustainedFirePeriod;
	float cooldownPeriod;
	float susFireTracker;
	float cooldownTracker;

	/// <summary>
	/// Cleared after each volley and set again by the Delayed coroutine, which enforces
	/// secondsBetweenShots.
	/// </summary>
	bool isShotReady = true;
	/// <summary>
	/// True while a target is aimed within threshold and being fired on; OnTryAttack does not
	/// switch targets while it is set.
	/// </summary>
	bool isTrackingTarget;

	/// <summary>
	/// Current target, chosen by OnTryAttack and cleared by Update when it leaves range, loses line
	/// of sight or cannot be reached.
	/// </summary>
	SphereCollider bestTarget;

	Animation recoilAnim;
	private DamagableBuilding buildingStatus;

	private InstallableData myData;
	private ProjectileData myProjectileData;

	private Quaternion standbyTarget;
	private Quaternion standbyVertTarget;
	#endregion

	void Awake() 
	{
		StartCoroutine ("StandByTargetToggle");
		// Idle pitch: weighted-bullet turrets rest tilted 45 degrees about the x axis, the others
		// level.
		standbyVertTarget = hasWeightedBullets ? Quaternion.AngleAxis (-45, Vector3.right) : Quaternion.identity;
	}

	void ConfigureMinDistance(float d)
	{
		minDistance = d;
		minDistanceSqr = minDistance * minDistance;
	}

	// Use this for initialization
	public void Init(InstallableData data)
	{
		ConfigureMinDistance (data.targetMinRadius);
		myData = data;
		(this.collider as SphereCollider).radius = data.targetRadius;
		if (hasWeightedBullets) {
			Debug.Log ("magConstant was: " + magConstant);
			// Launch speed for a 45-degree shot whose flat-ground range, v squared over g, equals
			// targetRadius less the sight-to-pivot distance divided by the square root of two.
			// Example: a radius of 100, an offset near zero and g of 9.81 give about 31.3.
			magConstant = Mathf.Sqrt ((data.targetRadius - (sight.position - pivotX.position).magnitude / Mathf.Sqrt (2)) * Physics.gravity.magnitude);
			Debug.Log ("magConstant is: " + magConstant);
		}

		recoilAnim  = GetComponentInChildren<Animation>();
		UpdateStats(data.health, data.damage, data.fireRate, data.projectileSpeed);
	}

	public void UpdateStats(float health, float damage, float firingRate, float projectileSpeed)
	{
		buildingStatus = GetComponentInChildren<DamagableBuilding>();

		float addedDamage = 0;
		float addedRate = 0;
		// Upgrade power from the saved player state scales the per-level bonuses; with no entry
		// for this turret name both additions stay zero.
		if (PlayerStateManager.Instance.Data.turret_upgrades.ContainsKey(myData.GetName()))
		{
			UpgradeStats upStat = PlayerStateManager.Instance.Data.turret_upgrades[myData.GetName()];
			addedDamage = upStat.power * myData.bonusDamage;
			addedRate = upStat.power * myData.fireRateMod;
		}
		baseDamage = damage + addedDamage;
		baseFiringRate = firingRate + addedRate;
		this.secondsBetweenShots = 1f / baseFiringRate;
		// The cooldown shrinks in proportion as upgrades raise the rate. Example: a data cooldown
		// of 4 s at rate 2 with an upgraded rate of 4 gives 2 s.
		this.cooldownPeriod = myData.cooldownPeriod * myData.fireRate / baseFiringRate;
		// With no cooldown configured, the budget is 100 seconds and cooldownPeriod is zero, so
		// Update refills the budget on the frame after every volley.
		this.sustainedFirePeriod = myData.cooldownPeriod > 0 ? myData.sustainedFirePeriod : 100;
		this.susFireTracker = sustainedFirePeriod;
		this.cooldownTracker = 0;

		myProjectileData = new ProjectileData();
		// Uses the passed damage; ApplyBonus later sets it to baseDamage plus bonusDamage.
		myProjectileData.damage = damage;
		myProjectileData.hitOnlyOne = true;
		myProjectileData.knockBack = 0;
		myProjectileData.statusEffect = myData.statusEffect;
		myProjectileData.splashRadius = myData.splashRadius;
		// Weighted projectiles start at speed zero because Update adds magConstant along
		// sight.forward to their rigidbody at firing.
		myProjectileData.speed = hasWeightedBullets ? 0 : myData.projectileSpeed;
		myProjectileData.sourceToSend = DamageEvent.DamageSourceType.PLAYER_TURRET;
		myProjectileData.idOfSender = myData.id;
		myProjectileData.objectToSend = this.gameObject;
	}

	IEnumerator StandByTargetToggle()
	{
		while (true) 
		{
			// Random idle yaw, replaced every 5 to 7 seconds for the whole life of the object.
			standbyTarget = Quaternion.AngleAxis (Random.Range (-180f, 180f), Vector3.up);
			yield return new WaitForSeconds (Random.Range (5f, 7f));
		}
	}

	void OnParentSet(InstallableLocation parent)
	{
	}

	public void ApplyBonus()
	{
		// Recomputes rate and damage from the stored bases, so calling it again with new bonuses
		// does not stack them; cooldownPeriod is left as UpdateStats set it.
		this.firingRate = baseFiringRate + bonusFiringRate;
		this.secondsBetweenShots = 1.0f / this.firingRate;
		myProjectileData.damage = baseDamage + bonusDamage;
	}

	//If the bot is within the radius, the turret will automatically
	//aim at the bot
	void OnTryAttack(Collider potentialTarget)
	{
		// A target being fired on is kept until Update clears isTrackingTarget.
		if (isTrackingTarget)
			return;
		if (hasWeightedBullets)
		{
			if (bestTarget == null)
				bestTarget = potentialTarget as SphereCollider;
			else
			{
				// Weighted-bullet candidates skip the line-of-sight and minimum-distance checks;
				// they are ranked only by the horizontal part of the difference between the unit
				// direction to them and the sight's forward vector.
				Vector3 up = Vector3.Normalize (bestTarget.transform.position - sight.position) - sight.forward;
				up.y = 0;
				float sqrMagOld = up.sqrMagnitude;
				Vector3 upnew = Vector3.Normalize (potentialTarget.transform.position - sight.position) - sight.forward;
				upnew.y = 0;
				float sqrMagNew = upnew.sqrMagnitude;
				if (sqrMagNew < sqrMagOld)
					bestTarget = potentialTarget as SphereCollider;
			}
		} else
		{
			RaycastHit hit;

			SphereCollider potSphere = potentialTarget as SphereCollider;
			Vector3 potCenter = potSphere == null ? Vector3.zero : potSphere.center;

			// Aims at the collider centre in world space: the position plus the rotated local
			// centre.
			Vector3 dir = potentialTarget.transform.position + potentialTarget.transform.rotation * potCenter - sight.position;
			if (Physics.Raycast (sight.position, dir, out hit, dir.magnitude, ~layersToIgnoreForLOS.value))
			{
				// Accepted only if the ray's first hit, with the ignored layers masked out, is
				// this collider and the collider lies beyond the minimum distance from the yaw
				// pivot.
				if (hit.collider == potentialTarget && (potentialTarget.transform.position - pivotY.transform.position).sqrMagnitude > minDistanceSqr)
				{
					Debug.DrawLine (sight.position, hit.point, Color.cyan);

					if (bestTarget == null)
						bestTarget = potentialTarget as SphereCollider;
					else
					{
						// The squared distance between two unit vectors is 2 - 2cos of their
						// angle, so a smaller value means a smaller turn: 0 straight ahead, 2 at
						// 90 degrees. With freezePivotX only the flattened direction to each
						// target counts.
						float sqrMagOld, sqrMagNew;
						if (freezePivotX)
						{
							Vector3 up = bestTarget.transform.position - sight.position;
							up.y = 0;
							up.Normalize ();
							sqrMagOld = Vector3.SqrMagnitude (up - sight.forward);
							Vector3 upnew = potentialTarget.transform.position - sight.position;
							upnew.y = 0;
							upnew.Normalize ();
							sqrMagNew = Vector3.SqrMagnitude (upnew - sight.forward);
						} else
						{
							sqrMagOld = Vector3.SqrMagnitude (Vector3.Normalize (bestTarget.transform.position - sight.position) - sight.forward);
							sqrMagNew = Vector3.SqrMagnitude (Vector3.Normalize (potentialTarget.transform.position - sight.position) - sight.forward);
						}
						if (sqrMagNew < sqrMagOld)
							bestTarget = potentialTarget as SphereCollider;
					}
				} else
				{
					Debug.DrawLine (sight.position, hit.point, Color.red);
					Debug.DrawLine (potentialTarget.transform.position, hit.collider.transform.position, Color.red);
				}
			}
		}
	}

	void Update()
	{
		// A building that is not working freezes aiming, firing and all timers.
		if (buildingStatus != null && !buildingStatus.IsWorking)
		{
			return;
		}

		// Refills the firing budget once the cooldown since the last volley has run out.
		if (cooldownTracker <= 0f)
		{
			susFireTracker = sustainedFirePeriod;
			cooldownTracker = 0;
		} else
		{
			cooldownTracker -= Time.deltaTime;
		}
	
		// v is the launch speed added at firing and stays zero for direct fire; sse is the aim
		// error, left at MaxValue when no shot should be taken.
		float v = 0;
		float sse = float.MaxValue;

		if (bestTarget != null && bestTarget.gameObject != null)
		{
			float sqrDist = (bestTarget.transform.position - pivotY.transform.position).sqrMagnitude;
			// Drops targets inside the dead zone or beyond the trigger radius.
			if (sqrDist <= minDistanceSqr || sqrDist > myData.targetRadius * myData.targetRadius)
				bestTarget = null;
		}

		if (bestTarget != null && bestTarget.gameObject != null) 
		{
			Vector3 dir = Vector3.Normalize(bestTarget.transform.rotation * bestTarget.center + bestTarget.transform.position - sight.position);
			Vector3 dirFlat = dir;
			dirFlat.y = 0;
			dirFlat.Normalize ();

			if (!hasWeightedBullets)
			{
				RaycastHit hit;
				Vector3 dir2 = bestTarget.transform.position + bestTarget.transform.rotation * bestTarget.center - sight.position;
				// If something else blocks the ray, the target is kept but sse stays at MaxValue,
				// so nothing fires; if the ray hits nothing, the target is dropped.
				if (Physics.Raycast (sight.position, dir2, out hit, dir2.magnitude, ~layersToIgnoreForLOS.value))
				{
					if (hit.collider == bestTarget)
					{
						if ((bestTarget.transform.position - pivotY.transform.position).sqrMagnitude > minDistanceSqr)
						{
							// Unsigned elevation of the target above or below the horizontal, used
							// as pivotX's pitch.
							float deltaAngle = Vector3.Angle (dir, dirFlat);

							Vector3 euler = pivotX.localEulerAngles;

							if (!freezePivotX)
							{
								euler.x = Mathf.LerpAngle (euler.x, deltaAngle, aimSpeed * Time.deltaTime);
								pivotX.localEulerAngles = euler;
							}

							pivotY.rotation = Quaternion.Lerp (pivotY.rotation, Quaternion.LookRotation(dirFlat, Vector3.up), aimSpeed * Time.deltaTime);

							// Aim error: the squared sine of the remaining pitch error plus the
							// squared chord between the wanted and the current yaw. Example: with
							// pitch on target and 10 degrees of yaw left, it comes to about 0.03.
							sse = new Vector3(Mathf.Sin(Mathf.DeltaAngle(deltaAngle, euler.x) * Mathf.Deg2Rad), (dirFlat - pivotY.forward).magnitude, 0).sqrMagnitude;
						}
					}
				} else
				{
					bestTarget = null;
				}
			} else
			{
				pivotY.rotation = Quaternion.Lerp (pivotY.rotation, Quaternion.LookRotation (dirFlat, Vector3.up), aimSpeed * Time.deltaTime);
				Vector3 velocity = Vector3.zero;
				// p runs from the target to the sight; a zero result means no arc at speed
				// magConstant reaches the target, so the target is dropped.
				if (FixedMagnitudeVelocity(Physics.gravity, sight.position - bestTarget.transform.position, magConstant, out velocity) == 0)
				{
					bestTarget = null;
				} else
				{
					// Pitch is the negated unsigned angle between the horizontal aim and the
					// launch velocity.
					float angle = - Vector3.Angle (dirFlat, velocity);
					v = magConstant;

					Vector3 euler = pivotX.localEulerAngles;
					euler.x = Mathf.LerpAngle (euler.x, angle, aimSpeed * Time.deltaTime);
					pivotX.localEulerAngles = euler;

					sse = new Vector3(Mathf.Sin(Mathf.DeltaAngle(angle, euler.x) * Mathf.Deg2Rad), (dirFlat - pivotY.forward).magnitude, 0).sqrMagnitude;
				}
			}
		} 
		#region Shooting code
		if (bestTarget != null && isShotReady)
		{
			if (susFireTracker > 0)
			{
				// Fires only with budget left and aim error under aimThreshold; otherwise tracking
				// is released so OnTryAttack can pick a better target.
				if (sse < aimThreshold)
				{
					isTrackingTarget = true;
					SendMessage("OnBeforeShotFired", SendMessageOptions.DontRequireReceiver);
					                             
					if (firingClip != null)
					{
						SoundManager.Instance.PlayClipAtPoint(firingClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
					}

					foreach (Transform sp in projectileSpawnpoints)
					{
						GameObject spawned = Instantiate(projectilePrefab, sp.position, sp.rotation) as GameObject;
						// With the pitch pivot frozen the barrel cannot point at the target, so
						// the projectile is turned straight toward the target's centre instead.
						if (freezePivotX)
						{
							Vector3 dir = Vector3.Normalize(bestTarget.transform.rotation * bestTarget.center + bestTarget.transform.position - sight.position);
							spawned.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
						}
						// Every projectile of the volley is passed the same myProjectileData
						// object.
						spawned.SendMessage("Init", myProjectileData, SendMessageOptions.DontRequireReceiver);

						if(spawned.rigidbody != null)
						{
							spawned.rigidbody.velocity += sight.forward * v;
						}

						// Particles and recoil are restarted once per spawn point, inside the
						// loop.
						if(fireParticle != null)
						{
							fireParticle.particleSystem.Play ();
						}
						
						if(recoilAnim != null)
						{
							recoilAnim.Play();
						}
					}
					// Spends budget for the volley and restarts the cooldown, so the budget
					// refills only after a full cooldownPeriod with no volleys.
					susFireTracker -= secondsBetweenShots;
					cooldownTracker = cooldownPeriod;

					isShotReady = false;
					StartCoroutine(Delayed( secondsBetweenShots, () => { isShotReady = true; }));
				} else
				{
					isTrackingTarget = false;
				}
			}
		}
		#endregion

		if (bestTarget != null && bestTarget.gameObject == null)
			bestTarget = null;

		// With no target, the turret drifts at a quarter of aimSpeed toward the random idle yaw
		// and the standby pitch.
		if (bestTarget == null) 
		{
			pivotY.localRotation = Quaternion.Lerp (pivotY.localRotation, standbyTarget, aimSpeed / 4 * Time.deltaTime);
			pivotX.localRotation = Quaternion.Lerp (pivotX.localRotation, standbyVertTarget, aimSpeed / 4 * Time.deltaTime);
			isTrackingTarget = false;
		}
	}

	/// <summary>
	/// Runs each physics step for every collider in the trigger; only objects with a Zombie or
	/// BossEnemy component become candidates.
	/// </summary>
	void OnTriggerStay(Collider col)
	{
		// don't attack stuff in training mode
		if (MapManager.Instance.CurrentMapMode == MapMode.MM_TRAINING)
			return;
		if (col.gameObject.GetComponent<Zombie> ()!= null || col.gameObject.GetComponent<BossEnemy> () != null)
		{
			OnTryAttack (col);
		}
	}

	IEnumerator Delayed( float delay, System.Action action)
	{
		yield return new WaitForSeconds( delay );
		action.Invoke();
	}

	/// <summary>
	/// Solves p + v0 t + g t²/2 = 0 for a launch velocity v0 of length mag. Squaring gives a
	/// quadratic in T = t²: |g|²T²/4 + (g·p - mag²)T + p·p = 0. With two roots, the larger |T|, the
	/// longer and higher arc, is used, and v0 then follows from the first equation. A negative
	/// discriminant means mag is too slow to reach, giving 0 and a zero vector.
	/// </summary>
	static int FixedMagnitudeVelocity(Vector3 g, Vector3 p, float mag, out Vector3 v0)
	{
		float mag2 = mag * mag;
		float t1;
		float t2;
		int rootCount = QuadraticRoot(0.25f * Vector3.Dot(g, g), Vector3.Dot(g, p) - mag2, Vector3.Dot(p, p), out t1, out t2);
		if (rootCount == 1)
		{
			float t = Mathf.Sqrt(Mathf.Abs(t1));
			v0 = (-0.5f * t * t * g - p) * (1f / t);
			return 1;
		}
		else if (rootCount == 2)
		{
			float t = Mathf.Sqrt(Mathf.Max(Mathf.Abs(t1), Mathf.Abs(t2)));
			v0 = (-0.5f * t * t * g - p) * (1f / t);
			return 1;
		}
		v0 = Vector3.zero;
		return 0;
	}

	/// <summary>
	/// Quadratic formula; returns the number of real roots, with t1 ≤ t2 when a is positive.
	/// </summary>
	static int QuadraticRoot(float a, float b, float c, out float t1, out float t2)
	{
		float sqrArg = b * b - 4 * a * c;
		if (sqrArg < 0)
		{
			t1 = 0;
			t2 = 0;
			return 0;
		}
		if (sqrArg == 0)
		{
			t1 = -b / (2 * a);
			t2 = 0;
			return 1;
		}
		else
		{
			float sqrt = Mathf.Sqrt(sqrArg);
			t1 = (-b - sqrt) / (2 * a);
			t2 = (-b + sqrt) / (2 * a);
			return 2;
		}
	}

	void OnDrawGizmosSelected()
	{
		ComplexGuiUtilities.DrawGizmoCylinder(transform.position, minDistance, 20, 2, Color.white);
		int steps = 10;
		if (hasWeightedBullets)
		{
			Gizmos.color = Color.green;
			// Time until the vertical velocity reaches zero at the apex. Example: speed 30,
			// forward y of 0.707 and gravity of -9.81 give about 2.16 s. The drawn path spans
			// three times that in ten segments, with a sphere at the apex.
			float time = -magConstant * pivotX.forward.y / Physics.gravity.y;
			Vector3 pos = 0.5f * time * time * Physics.gravity + magConstant * time * sight.forward + sight.position;
			Vector3 lastpos = sight.position;
			float current = 0;
			float increment = 3*  time / (float) steps;
			for (int i = 0; i < steps; i++)
			{
				current += increment;
				Vector3 pos2 = 0.5f * current * current * Physics.gravity + magConstant * current * sight.forward + sight.position;
				Gizmos.DrawLine (lastpos, pos2);
				lastpos = pos2;
			}
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere (pos, 10);
		}
		if (bestTarget != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere (bestTarget.transform.position, 20);
		}
	}
}
