/*
 * Drives a boss boat that is pulled toward the player by impulse forces, switches between rushing
 * and cruising on a timer, gets stunned when it rushes into an "Impenetrable" collider, and takes
 * damage from messages and collisions until it dies. Start loads the "sharktooth" entry from
 * GameDataManager into the stat fields. It then starts coroutines that refresh the target, toggle
 * isRushing and show the health ratio on the boss HUD meter. FixedUpdate reads isRushing and
 * isStunned, which the coroutines and the collision handler set, to choose the speed cap, the
 * impulse size and whether to play the attack clip. Weapons are found by child name on first use
 * and fired through SendMessage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoatBoss : MonoBehaviour
{
	public string attackAnimationName = "sharktooth_attack";
	public string stunnedAnimationName = "sharktooth_stunned";
	public string unstunAnimationName = "sharktooth_unstun";
	public float stoppingDistance = 20.0f;
	public float healthPoints = 50.0f;
	public float maxHealthPoints = 50.0f;
	public float rewardProbability = 0.1f;
	public float attackPower = 10.0f;
	public float attackRechargeTime = 0.8f;
	public float attackRadius = 2.0f;

	public GameObject deathPrefab;

	/// <summary>
	/// Starting as dead makes OnTakeDamage ignore any hit that arrives before Start has loaded the
	/// stats.
	/// </summary>
	bool isDead = true; // mark as "true" so we get resurrected ;)
	private Animation attackAnim;

	private int xpToGive;

	public EnemyData enemyData;
	private Dictionary<string, GameObject> specialAttackWeapons = new Dictionary<string, GameObject>();

	private ShootingHUD myHUD;
	private Transform seekingTarget;

	public float acceleration;
	public float speed;

	public float directionalBoostPercent = 0.3f;
	public float topSpeed;
	public float rushTopSpeed;

	public bool isRushing = false;
	/// <summary>
	/// Set only by BeStunned; while true, FixedUpdate applies no thrust and contact with the player
	/// deals damage to the boss.
	/// </summary>
	private bool isStunned = false;

	private void Awake()
	{

	}

	// init stuff
	private void Start()
	{
		myHUD = HUD.Instance as ShootingHUD;
		attackAnim = GetComponentInChildren<Animation>();
		if (attackAnim != null)
		{
			// The stunned and attack clips share layer 2 and the unstun clip is on layer 3, so
			// unstun takes precedence over a stunned clip still playing; WrapMode.Once makes each
			// clip play a single time.
			attackAnim[attackAnimationName].layer = 2;
			attackAnim[attackAnimationName].wrapMode = WrapMode.Once;
			attackAnim[stunnedAnimationName].layer = 2;
			attackAnim[stunnedAnimationName].wrapMode = WrapMode.Once;
			attackAnim[unstunAnimationName].layer = 3;
			attackAnim[unstunAnimationName].wrapMode = WrapMode.Once;
		}
		isDead = false;
		// Overwrites the inspector values of health, reward, attack and top speed; it must run
		// before SetUpHUDForBoss reads healthPoints.
		Initialize(GameDataManager.Instance.enemies["sharktooth"]);
		StartCoroutine("SetUpHUDForBoss");
		StartCoroutine("RushPeriodically");

		SendMessageUpwards("OnSpawnCreated", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Polls once per frame until the HUD singleton is a ShootingHUD, then shows the starting
	/// ratio, which is 1 because health and max health were both set from the same data.
	/// </summary>
	IEnumerator SetUpHUDForBoss()
	{
		myHUD = HUD.Instance as ShootingHUD;
		while (myHUD == null)
		{
			yield return null;
			myHUD = HUD.Instance as ShootingHUD;
		}
		myHUD.OnBossHealthMeterChange(healthPoints/maxHealthPoints);
	}

	public void setScaleFromTheSheets(EnemyData data)
	{
		transform.GetChild(0).localScale = data.scale * Vector3.one;
	}

	private void Initialize(EnemyData data)
	{
		enemyData = data;
		// The scale goes on the first child, whose pose and scale are also copied to the death
		// effect.
		transform.GetChild(0).localScale = data.scale * Vector3.one;
		healthPoints = enemyData.health;
		maxHealthPoints = enemyData.health;
		rewardProbability = enemyData.rewardProbability;
		attackPower = enemyData.attackDamage;
		attackRechargeTime = enemyData.attackRefreshPeriod;
		xpToGive = enemyData.boatXP;

		// Only the normal cap comes from data; rushTopSpeed and acceleration keep their inspector
		// values.
		topSpeed = enemyData.walkSpeed;

		StartCoroutine("KeepLookingForPlayer");
	}


	/// <summary>
	/// Begins in the rushing phase and then alternates forever; both durations are read again from
	/// the constants on every cycle.
	/// </summary>
	IEnumerator RushPeriodically() {
		while (true)
		{
			isRushing = true;
			yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["SHARKBOSS_TIME_SPENT_RUSHING"]);
			isRushing = false;
			yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["SHARKBOSS_TIME_BETWEEN_RUSHING"]);
		}
	}

	/// <summary>
	/// If the player instance is missing, seekingTarget keeps its last value instead of being
	/// cleared.
	/// </summary>
	IEnumerator KeepLookingForPlayer()
	{
		while (true)
		{
			if (PlayerCharacter.Instance != null)
			{
				seekingTarget = PlayerCharacter.Instance.transform;
			}
			yield return new WaitForSeconds(1.0f);
		}
	}

	private void OnDestroy()
	{
		SendMessageUpwards("OnSpawnDestroyed", SendMessageOptions.DontRequireReceiver);
		SendMessageUpwards("OnBossDestroyed", SendMessageOptions.DontRequireReceiver);
	}

	void OnStatusEffect(string effect)
	{
		// Only deals damage when the current target is the player.
		if (PlayerCharacter.Instance != null && seekingTarget == PlayerCharacter.Instance.transform)
		{
			// The effect string is not examined, so any status effect deals this fixed amount.
			float water_cannon_damage = GameDataManager.Instance.floatConstants["WATER_CANNON_DAMAGE_AGAINST_SHARKBOSS"];
			DamageEvent waterCannonDamage = new DamageEvent(DamageEvent.DamageSourceType.ENEMY_BOSS_BOAT, enemyData.id, water_cannon_damage, null, Vector3.zero);
			OnTakeDamage(waterCannonDamage);
		}
	}

	/**
	 * Someone sent a message saying I'm taking damage
	 */
	void OnTakeDamage(DamageEvent damageEvent)
	{
		if (isDead) return;
		healthPoints -= damageEvent.damageAmount;
		// On overkill the ratio passed here can be negative.
		myHUD.OnBossHealthMeterChange(healthPoints / maxHealthPoints);

		// On the killing hit, awards XP, records the kill under the enemy's groups plus its id,
		// and shows the death prefab for ten seconds. Destroy takes effect at the end of the
		// frame, so the lines after it still run, and isDead blocks any further hits in the same
		// frame.
		if (healthPoints <= 0 && !isDead)
		{
			int xpGained = AccountManager.Instance.applyMonsterKillXPBonus(xpToGive);
			RegimentRunner.Instance.updateXPGainedDuringInvasion(xpGained);
			RegimentRunner.Instance.updateEnemiesKilledDuringInvasion(Tokenizer.immutableAdd(enemyData.enemyGroups, enemyData.id));


			GameObject deathClone = Instantiate(deathPrefab, transform.GetChild(0).position, transform.GetChild(0).rotation) as GameObject;
			deathClone.transform.localScale = transform.GetChild(0).localScale;
			Destroy(deathClone, 10.0f);
			Destroy(gameObject);
			isDead = true;
			MissionManager.Instance.enemyKilled(enemyData.id, true);
		}
	}

	private void FixedUpdate()
	{
		if (!isStunned && seekingTarget != null) {
			Vector3 intentionDirection = seekingTarget.position - transform.position;
			intentionDirection = intentionDirection.normalized;
			Vector3 headingDirection = transform.Find("sharktooth").forward;

			// Squaring the dot product keeps its sign but weakens small misalignments: facing 60°
			// off target gives 0.5, then 0.25; facing straight away gives -1. With a boost of 0.3,
			// acceleration is scaled from 0.7 to 1.3.
			float angleness = Vector3.Dot(headingDirection, intentionDirection);
			angleness = angleness * angleness * Mathf.Sign(angleness);

			float angleBonus = angleness * directionalBoostPercent;

			float adjustedAccel = acceleration * (1 + angleBonus);

			float toCurrentTopSpeed = isRushing ? rushTopSpeed : topSpeed;
			float currentExtraSpeed = isRushing ? 2 * adjustedAccel : adjustedAccel; 

			// Thrust is added only while velocity plus the unit intention vector stays under the
			// current cap, so the boss stops accelerating just before reaching the cap.
			if ((rigidbody.velocity + intentionDirection).magnitude < toCurrentTopSpeed) {
				rigidbody.AddForce(intentionDirection * currentExtraSpeed, ForceMode.Impulse);
			}

			if (isRushing) {
				// Compares squared lengths to avoid a square root; the attack clip is started on
				// every physics step while rushing in range.
				if ((seekingTarget.position - transform.position).sqrMagnitude < stoppingDistance * stoppingDistance) {
					attackAnim.Play(attackAnimationName);
				}
			}
		}
	}

	void OnCollisionEnter(Collision col)
	{
		if (col.collider.tag == "Impenetrable")
		{
			// Only a rush into a wall stuns; optional self-damage is applied when the constant is
			// positive and is credited to the current player boat data id.
			if (isRushing && !isStunned) {
				Debug.Log("Oh no! I'm stunned!");
				float stunnedBoatBossFriendlyFire = GameDataManager.Instance.floatConstants["SHARKBOSS_DAMAGE_TAKEN_FROM_STUN"];
				if (stunnedBoatBossFriendlyFire > 0) {
					OnTakeDamage(new DamageEvent(DamageEvent.DamageSourceType.PLAYER_BOAT, DravotixManager.Instance.GetCurrentDravotixData().id, stunnedBoatBossFriendlyFire, col.gameObject, col.contacts[0].point));
				}

				StartCoroutine("BeStunned");
			} else {
				Debug.Log("Doh! I hit a wall! I'm okay, though");
			}
		} else if (isStunned && col.collider.tag == "Player") {
			OnTakeDamage(new DamageEvent(DamageEvent.DamageSourceType.PLAYER_BOAT, DravotixManager.Instance.GetCurrentDravotixData().id, GameDataManager.Instance.floatConstants["SHARKBOSS_DAMAGE_TAKEN_WHILE_STUNNED"], col.gameObject, col.contacts[0].point));
		}
	}	

	/// <summary>
	/// With a 2 s stunned clip and a 1 s unstun clip, the waits are 1.5 s and 1.5 s, so the total
	/// matches the 3 s of the clips combined.
	/// </summary>
	IEnumerator BeStunned() {
		isStunned = true;
		ComplexGuiUtilities.PlayAnimationForwards(attackAnim, stunnedAnimationName);
		// + 0.5f is to make up for the 0.5f latency in between play back and forth
		yield return new WaitForSeconds(attackAnim[stunnedAnimationName].length - 0.5f);
		ComplexGuiUtilities.PlayAnimationBackwards(attackAnim, unstunAnimationName);
		yield return new WaitForSeconds(attackAnim[unstunAnimationName].length + 0.5f);
		isStunned = false;
	} 

	void OnInitializeWeapon(string weaponToUse)
	{
		WeaponStats weaponData = GameDataManager.Instance.GetWeaponData(weaponToUse).ToWeaponStats();
		weaponData.isFriendly = false;
		// The approach distance only grows, to cover the largest weapon swing radius seen.
		stoppingDistance = Mathf.Max(stoppingDistance, weaponData.swingRadius);
		// The weapon object is the child whose name equals the weapon id; it is cached in the
		// dictionary by that id.
		specialAttackWeapons[weaponToUse] = ComplexGuiUtilities.FindRecursively(transform, weaponToUse).gameObject;
		specialAttackWeapons[weaponToUse].SendMessage("Initialize", weaponData);
	}


	/// <summary>
	/// Initializes the weapon on first use, pulls the trigger, and releases it 0.5 s later through
	/// Delayed.
	/// </summary>
	void OnUseWeapon(string weaponToUse)
	{
		if (!specialAttackWeapons.ContainsKey(weaponToUse))
		{
			OnInitializeWeapon(weaponToUse);
		}
		Debug.Log("Pulling trigger on Boss Weapon " + weaponToUse);
		specialAttackWeapons[weaponToUse].SendMessage("OnPullTrigger");
		StartCoroutine(Delayed(0.5f, () => OnFinishWeapon(weaponToUse)));
	}

	void OnFinishWeapon(string weaponToUse)
	{
		Debug.Log("Releasing trigger on Boss Weapon " + weaponToUse);
		specialAttackWeapons[weaponToUse].SendMessage("OnReleaseTrigger");
	}

	IEnumerator Delayed(float delay, System.Action action)
	{
		yield return new WaitForSeconds(delay);
		action();
	}

	private void OnDrawGizmosSelected()
	{
	}
}
