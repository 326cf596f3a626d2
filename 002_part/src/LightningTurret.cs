/*
 * Runs a turret that strikes enemies with chained lightning at a fixed rate. Init copies range and
 * stats from an InstallableData and hands them to UpdateStats, which adds the player's saved
 * upgrade bonuses and derives the shot period. ApplyBonus later rebuilds the rate and damage from
 * those base values plus the public bonus fields. Each frame Update counts the shot timer down;
 * once it reaches zero and the building is working, it starts DoZapping. DoZapping uses
 * FindTargetFromPoint to pick a first target and then hops from enemy to enemy, sending damage and
 * spawning a short-lived line for each hop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightningTurret : MonoBehaviour {
	public AudioClip firingClip;
	public float secondsBetweenShots = 3;
	public Animation idleFireAnimation;
	public float pollingPeriod = 2;
	
	public GameObject projectilePrefab;
	public Transform[] projectileSpawnpoints; // Use this to create spawn points for bullets
	
	public float minDistance = 50; // can't hit zombies closer than this
	
	private float damage = 10;
	
	private float targetRadius = 300;
	private float splashRadius = 100;
	
	public float idleSpeed = 0.2F;
	
	public LayerMask enemyLayers;
	public Transform sight;
	
	private float firingRate = 0;
	private float baseDamage = 0;
	private float baseFiringRate = 0;
	private DamagableBuilding buildingStatus;
	
	public float bonusDamage = 0;
	public float bonusFiringRate = 0;
	
	private InstallableData myData;
	
	void ConfigureMinDistance (float d) {
		minDistance = d;
	}
	
	/// <summary>
	/// Must run before any zap lands, because UpdateStats and DoZapping both read myData. The local
	/// health, damage and fireRate are only passed on to UpdateStats, not stored here.
	/// </summary>
	public void Init (InstallableData data)
	{
		myData = data;
		float health = data.health;
		float damage = data.damage;
		float fireRate= data.fireRate;
		
		splashRadius = data.splashRadius;
		targetRadius = data.targetRadius;
		float projectileSpeed = data.projectileSpeed;
		
		ConfigureMinDistance(myData.targetMinRadius);
		
		UpdateStats(health, damage, fireRate, projectileSpeed);
	}
	
	public void UpdateStats(float health, float dmg, float speed, float projectileSpeed) {
		// If there is no DamagableBuilding child, buildingStatus stays null and Update treats the
		// turret as always working.
		this.buildingStatus = GetComponentInChildren<DamagableBuilding>();

		float bonusDmg = 0;
		// This local hides the public bonusFiringRate field, so only the upgrade bonus is added
		// here; ApplyBonus is what adds the public field.
		float bonusFiringRate = 0;
		if(PlayerStateManager.Instance.Data.weapon_upgrades.ContainsKey(myData.GetName())) {
			UpgradeStats stats = PlayerStateManager.Instance.Data.weapon_upgrades[myData.GetName()];
			// Upgrade levels scale per-item modifiers; for example, power 2 with bonusDamage 5
			// adds 10 damage.
			bonusDmg = stats.power*myData.bonusDamage;
			bonusFiringRate = stats.fireRate*myData.fireRateMod;
		}

		damage = dmg + bonusDmg;
		baseDamage = dmg+bonusDmg;
		firingRate = speed + bonusFiringRate;
		baseFiringRate = speed+bonusFiringRate;
		// Uses firingRate, so upgrade fire-rate bonuses shorten the period. For example, a
		// firingRate of 2 gives 0.5 s.
		secondsBetweenShots = 1/firingRate;
	}
	
	void OnParentSet (InstallableLocation parent) {}
	
	public void ApplyBonus () {
		// Rebuilt from the base values rather than the current ones, so calling this again does
		// not stack bonuses. For example, baseFiringRate 1.5 plus 0.5 gives a rate of 2 and a
		// period of 0.5 s.
		firingRate = baseFiringRate + bonusFiringRate;
		secondsBetweenShots = 1/firingRate;
		damage = baseDamage+bonusDamage;
		Debug.Log ("Giving Some Bonus Damage"+bonusDamage);
		Debug.Log(string.Format("fire-rate:{0} period:{1}", firingRate, secondsBetweenShots));
	}
		
	private Collider FindTargetFromPoint (Vector3 position, float radius, List<Collider> exclusions) {
		Collider target = null;
		float targetDist = 0;
		foreach (Collider col in Physics.OverlapSphere (position, radius, enemyLayers)) {
			if(exclusions.Contains(col)) {
				continue;
			}
			if (col.GetComponent<Zombie>() == null && col.GetComponent<BossEnemy>() == null) {
				continue;
			}
			// Distance is measured from the turret, not from the search centre. A chain hop
			// therefore picks, among enemies within splashRadius of the last hit, the one closest
			// to the turret; squared distance keeps the same order without a square root.
			float newDist = (col.transform.position - this.transform.position).sqrMagnitude;
			if (newDist < targetDist || target == null) {
				target = col;
				targetDist = newDist;
			}
		}
		
		return target;
	}
	
	private float timeUntilNextShot = 0;

	void Update () {
		bool shouldPollForPlayer = false;
		// The clamp keeps the timer between zero and one period, so it does not go negative while
		// the turret sits idle.
		timeUntilNextShot = Mathf.Clamp (timeUntilNextShot - Time.deltaTime, 0, secondsBetweenShots);
		if (timeUntilNextShot <= 0) {
			shouldPollForPlayer = true;
		}
		if(idleFireAnimation != null) {
			float speed = idleFireAnimation[idleFireAnimation.clip.name].speed;
			// The idle animation eases toward speed 1 while cooling down and toward idleSpeed
			// while ready, closing about a deltaTime fraction of the gap each frame.
			speed = Mathf.Lerp(speed, (timeUntilNextShot>0 ? 1 : idleSpeed), Time.deltaTime);
			idleFireAnimation[idleFireAnimation.clip.name].speed = speed;
		}
		if (shouldPollForPlayer) {
			if(buildingStatus == null || buildingStatus.IsWorking) {
				// If no enemy is in range, the coroutine ends without resetting the timer, so a
				// fresh search starts on every frame until one is found.
				StartCoroutine(DoZapping ());
			}
		}
	}
	
	IEnumerator DoZapping () {
		int zapCount = 4;
		// Four chains per volley, each with its own exclusion list, so one enemy can be struck by
		// several chains.
		for (int j = 0; j < zapCount; j++) {
			List<Collider> exclusions = new List<Collider>();
			Collider target = FindTargetFromPoint(sight.position, targetRadius, exclusions);
			Vector3 lastPosition = sight.position;
			// Each chain makes at most three hops, so a volley deals at most twelve hits of
			// damage/4 each; damage 10 gives 2.5 per hit.
			int zapTTL = 3;
			if (target != null && firingClip != null) {
				SoundManager.Instance.PlayClipAtPoint(firingClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			}
			while (target != null && zapTTL > 0) {
				DamageEvent toSend = new DamageEvent(
					DamageEvent.DamageSourceType.PLAYER_TURRET, myData.id, damage/zapCount, base.gameObject, base.transform.position);
				target.gameObject.SendMessage("OnTakeDamage", toSend);

				// The timer is set before the first yield, so on the next frame Update sees a
				// cooldown and does not start another volley.
				timeUntilNextShot = secondsBetweenShots;
				GameObject newBullet = Instantiate(projectilePrefab) as GameObject;
				LineRenderer lightning = newBullet.GetComponent<LineRenderer>();
				lightning.SetPosition(0, lastPosition);
				// The middle vertex is the midpoint pushed up to 10 units in a random direction,
				// which makes the bolt look jagged.
				lightning.SetPosition(1, Vector3.Lerp(lastPosition, target.transform.position, 0.5f)+Random.insideUnitSphere * 10);
				lightning.SetPosition(2, target.transform.position);
				Destroy(newBullet, 0.5F);
				exclusions.Add(target);
				lastPosition = target.transform.position;
				yield return new WaitForSeconds(0.2F);
				// Enemies destroyed during the 0.2 s wait compare equal to null, so they are
				// dropped from the exclusions.
				exclusions.RemoveAll(x => x == null);
				target = FindTargetFromPoint(lastPosition, splashRadius, exclusions);
				zapTTL--;
			}
		}
	}
}
