/*
 * Runs one boss enemy: it picks buildings to walk toward, hits buildings and the player, starts
 * near or far special attacks when damaged, reports health to the HUD, and handles death and
 * rewards. Awake caches components, Initialize applies the enemy data, and Start (skipped on menu
 * maps) sets up animation layers and launches the Targeting coroutine that calls SetTarget again
 * and again. Other objects drive it through SendMessage handlers such as OnTakeDamage, OnTryAttack
 * and OnUseWeapon. The isDoingSpecial flag is shared by OnTakeDamage, Update, OnTriggerEnter and
 * the special-attack coroutines, and it keeps retargeting and building attacks from breaking into
 * a special.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BossEnemy : MonoBehaviour {
	
	public GameObject deathPrefab;
	public GameObject rewardPrefab;
	public string specialAttackNear;
	public string specialAttackFar;
	public string specialAttackBatcakes;
	/// <summary>
	/// Set from the enemy data in Initialize. OnTakeDamage squares this and compares it with the
	/// squared distance to the player.
	/// </summary>
	private float specialNearDistance;
	private float specialFarDistance;
	/// <summary>
	/// Holds the attack clip that was replaced, from OnAttackAnimationOverride until
	/// OnAttackAnimationReset, which sets it back to null.
	/// </summary>
	private string prevAttackAnimationName;
	/// <summary>
	/// Maps a weapon name to the child object of that name. OnUseWeapon fills it on first use, so
	/// each weapon gets its Initialize message once.
	/// </summary>
	Dictionary<string, GameObject> specialAttackWeapons = new Dictionary<string, GameObject>();
	
	public string attackAnimationName = "ZombieAttack";
	public float healthPoints = 50.0f;
	public float maxHealthPoints = 50f;
	public float rewardProbability = .1f;
	public float attackPower = 10f;
	public float attackRechargeTime = 0.8f;
	public float attackRadius = 2f;
	/// <summary>
	/// Computed only in Awake, so a later change to attackRadius does not change the reach of
	/// OnTryAttack.
	/// </summary>
	private float attackRadiusSqr;
	
	/// <summary>
	/// Cleared by OnTryAttack and set back to true by a Delayed call after attackRechargeTime.
	/// </summary>
	private bool isAttackReady = true;
	
	private Animation attackAnim;
	
	private GameObject nonPlayerTarget;
	private SeekDynamic mySeeker;
	private NavMeshAgent myAgent;
	private int xpToGive;
	/// <summary>
	/// Starts as true so OnTakeDamage ignores hits until Start clears it. If Start bails out on a
	/// menu map, it stays true.
	/// </summary>
	private bool isDead = true;
	/// <summary>
	/// True from the start of a near or far special until its coroutine finishes. While it is set,
	/// no other special starts, Update skips retargeting and OnTriggerEnter ignores buildings.
	/// </summary>
	private bool isDoingSpecial;
	
	public EnemyData enemyData;
	private ShootingHUD myHUD;
	
	private float retargetingRadius;
	/// <summary>
	/// Counts down in Update. Once it reaches zero or less, SetTarget clears the target and Update
	/// switches to DoFinalTarget.
	/// </summary>
	private float secondsUntilFinalTarget;
	
	BuildingJumper myJumper;
	private Transform quipMount;

	// Use this for initialization
	void Awake () {
		attackRadiusSqr = attackRadius * attackRadius;
		mySeeker = gameObject.GetComponent<SeekDynamic>();
		myAgent = gameObject.GetComponent<NavMeshAgent>();
		myJumper = GetComponent<BuildingJumper>();
	}
	
	void Start() {
		// With no map, or on a menu map, the component disables itself before any coroutine starts
		// or the HUD is touched.
		if ((MapManager.Instance == null) || (MapManager.Instance.CurrentMapMode == MapMode.Menu)) {
			enabled = false;
			return;
		}
		
		myHUD = HUD.Instance as ShootingHUD;
		attackAnim = GetComponentInChildren<Animation>();
		if (attackAnim != null) {
			// The attack clips go on layer 2 so they play over the movement animation. The normal
			// attack plays once per trigger.
			attackAnim[attackAnimationName].layer = 2;
			attackAnim[attackAnimationName].wrapMode = WrapMode.Once;
			
			if (!string.IsNullOrEmpty(specialAttackNear)) {
				attackAnim[specialAttackNear].layer = 2;
			} 
			if (!string.IsNullOrEmpty(specialAttackFar)) {
				attackAnim[specialAttackFar].layer = 2;
			}
			if (!string.IsNullOrEmpty(specialAttackBatcakes)) {
				attackAnim[specialAttackBatcakes].layer = 2;
			}
		}
		
		isDead = false;
		// Sends the health ratio to the HUD meter, 1 at full health.
		myHUD.OnBossHealthMeterChange(healthPoints / maxHealthPoints);
		StartCoroutine("Targeting");
		SendMessageUpwards("OnSpawnCreated", SendMessageOptions.DontRequireReceiver);
		if (MapManager.Instance.name.Contains("mansion")) {
			StartCoroutine("mansionAttackTimer");
		}
		
	}
	/// <summary>
	/// Waits a random whole number of seconds, then hits itself with a default DamageEvent so the
	/// distance checks in OnTakeDamage can start a special. Unity's integer Random.Range leaves out
	/// the maximum, so a minimum of 5 and a maximum of 10 gives waits of 5 to 9 seconds.
	/// </summary>
	private IEnumerator mansionAttackTimer() {
		int attackTimerMin = GameDataManager.Instance.integerConstants["BOSS_ATTACK_TIMER_MIN"];
		int attackTimerMax = GameDataManager.Instance.integerConstants["BOSS_ATTACK_TIMER_MAX"];
		while(true){
			yield return new WaitForSeconds(UnityEngine.Random.Range(attackTimerMin, attackTimerMax));
			OnTakeDamage(new DamageEvent());
			if (isDoingSpecial) {
				yield return new WaitForEndOfFrame();
			}
		}
	}
	
	public void setScaleFromTheSheets(EnemyData data) {
		// Resetting the scale to one before parenting keeps the new mount's own scale at one. The
		// 37-unit offset then grows with data.scale, so a scale of 2 puts the mount 74 units above
		// the model pivot. Each call adds another mount object.
		var anim = GetComponentInChildren<Animation>().transform;
		anim.localScale = Vector3.one;
		GameObject xxx = new GameObject("quipMount");
		quipMount = xxx.transform;
		quipMount.parent = anim;
		quipMount.localPosition = Vector3.up * 37;
		
		anim.localScale = (data.scale * Vector3.one);
		Debug.Log("MOUNT NAME " + anim.name);
	}
	
	public void Initialize(EnemyData data, float retargetingRadius, float secondsUntilFinalTarget) {
		enemyData = data;
		
		setScaleFromTheSheets(data);
		
		// Both health and attack damage are scaled by a factor taken from the player's level.
		// Health starts full.
		maxHealthPoints =  enemyData.health * GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_HEALTH_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
		healthPoints = maxHealthPoints;
		rewardProbability = enemyData.rewardProbability;
		attackPower = enemyData.attackDamage * GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_DMG_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
		attackRechargeTime = enemyData.attackRefreshPeriod;
		specialNearDistance = enemyData.special1Radius;
		specialFarDistance = enemyData.special2Radius;
		
		xpToGive = enemyData.xp;
		
		mySeeker.Initialize(enemyData);
		
		this.retargetingRadius = retargetingRadius;
		this.secondsUntilFinalTarget = secondsUntilFinalTarget;
	}

	void OnDestroy() {
		SendMessageUpwards("OnSpawnDestroyed", SendMessageOptions.DontRequireReceiver);
		SendMessageUpwards("OnBossDestroyed", SendMessageOptions.DontRequireReceiver);
	}
	
	//You ... targeting...
	void SetTarget() {
		
		
		//Special Case! If after some amount of time, you can not find a target, go towards the main target
		if (secondsUntilFinalTarget <= 0) {
			// With no target, the seeker is left to its default heading, and Update then calls
			// DoFinalTarget.
			mySeeker.target = null; //Clear your target. if you are far away, when you get close to the main target, then go for the target.
			return;
		}
		
		// Picks a new target only when there is none or the current building has stopped working.
		if (mySeeker.target == null || !mySeeker.target.gameObject.GetComponent<DamagableBuilding>().IsWorking) {
			//1 - Get the list of all buildings in the game
			List<DamagableBuilding> inGameBuildings = new List<DamagableBuilding>(MapManager.Instance.targetablesRoot.GetComponentsInChildren<DamagableBuilding>());
			
			//2 - Get the list of all buildings in the regiment
			Transform regimentTarget = RegimentRunner.Instance.target;
			
			// Buildings under the regiment target are left out, so the random picks below only
			// choose other working buildings.
			DamagableBuilding[] regimentBuildingsTemp = regimentTarget.GetComponentsInChildren<DamagableBuilding>();
			List<DamagableBuilding> regimentBuildings = new List<DamagableBuilding>(regimentBuildingsTemp);
			
			//3 - the list of targets should be 1-2
			List<DamagableBuilding> allTargets = new List<DamagableBuilding>();
			foreach (DamagableBuilding db in inGameBuildings) {
				if (db.IsWorking && !regimentBuildings.Contains(db)) {
					allTargets.Add(db);
				}
			}
			
			//4 - First choice is to look for something with an ideal distance
			List<DamagableBuilding> idealTargets = new List<DamagableBuilding>();
			foreach (DamagableBuilding db in allTargets) {
				// The squares are compared, so no root is taken. A radius of 50 accepts buildings
				// closer than 2500 squared units.
				if ((retargetingRadius * retargetingRadius)  >
						Vector3.SqrMagnitude(db.transform.position - transform.position)) {
					idealTargets.Add(db);
				}
			}
			
			//5 - If you ain't bringing no Ideal Distance targets, let's find some 2nd choice targets
			if (idealTargets.Count > 0 && !MapManager.Instance.name.Contains("mansion")) {
				Debug.Log("boss is picking a target in range");
				mySeeker.target = idealTargets[UnityEngine.Random.Range(0, idealTargets.Count)].transform;
			}
			else if (allTargets.Count > 0 && !MapManager.Instance.name.Contains("mansion")) {
				Debug.Log("boss is picking some other working building");
				mySeeker.target = allTargets[UnityEngine.Random.Range(0, allTargets.Count)].transform;
			}
			else {
				Debug.Log("Boss is unable to find a target. Picking final target");
				DoFinalTarget();
			}
			
			
		}
	} //settarget
	
	void DoFinalTarget() {
		Debug.Log("RegimentRunner.Instance.target = " + RegimentRunner.Instance.target);
		
		Transform trxF;
		// A targeted plot wins over the regiment target and sends the boss at the first building
		// inside it.
		if (MapManager.Instance.targetedPlot != null) {//custim invasion!
			trxF = MapManager.Instance.targetedPlot.GetComponentInChildren<DamagableBuilding>().transform;
		}
		else{ 
			trxF = RegimentRunner.Instance.target;
		}
			
		Transform parentTarget = trxF;
		// If the final target has a child named "zape_jumpPad", the boss heads there, and other
		// components are told through OnTargetingJumpPad.
		Transform trx = parentTarget.Find("zape_jumpPad");
		if (trx != null) {
			mySeeker.target = trx;
			SendMessage("OnTargetingJumpPad", trx, SendMessageOptions.DontRequireReceiver);
		}
		else {
			mySeeker.target = parentTarget;
		}		
		
	} //dofinaltarget
	
	
	//targetin'
	private IEnumerator Targeting() {
		// The first SetTarget waits a tenth of a second, and later runs come once per retargeting
		// period read from the game constants.
		yield return new WaitForSeconds(.1f); //Lets let the map load...
		while (true) {
			SetTarget();
			yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["BOSS_RETARGETING_PERIOD"]);
		}
	}
	
	/// <summary>
	/// Swaps in a new attack clip on the old clip's layer and restarts it if the old one was
	/// playing. A second override before a reset stores the first override as the previous clip.
	/// </summary>
	private void OnAttackAnimationOverride(string name) {
		prevAttackAnimationName = attackAnimationName;
		
		attackAnimationName = name;
		attackAnim[name].layer = attackAnim[prevAttackAnimationName].layer;
		if (attackAnim.IsPlaying(prevAttackAnimationName)) {
			attackAnim.Stop(prevAttackAnimationName);
			attackAnim.Play(attackAnimationName);
		}
	}
	
	/// <summary>
	/// Undoes OnAttackAnimationOverride. If the override clip is still playing, it switches back to
	/// the stored clip.
	/// </summary>
	private void OnAttackAnimationReset() {
		if (attackAnim.IsPlaying(attackAnimationName)) {
			attackAnim.Stop(attackAnimationName);
			attackAnim.Play(prevAttackAnimationName);
		}
		
		attackAnimationName = prevAttackAnimationName;
		prevAttackAnimationName = null;
	}
	
	/// <summary>
	/// Stops the current attack clip and any building attack loop, but does not clear
	/// nonPlayerTarget.
	/// </summary>
	private void OnInterruptAttack() {
		attackAnim.Stop(attackAnimationName);
		StopCoroutine("AttackNonPlayer");
	}
	
	/// <summary>
	/// OnMotionOverride and OnMotionAuto switch the seeker and the NavMeshAgent off and on
	/// together.
	/// </summary>
	private void OnMotionOverride() {
		Debug.Log("Disabled auto-motion");
		mySeeker.enabled = false;
		myAgent.enabled = false;
	}
	
	private void OnMotionAuto() {
		Debug.Log("Enabled auto-motion");
		mySeeker.enabled = true;
		myAgent.enabled = true;
	}
	
	/// <summary>
	/// The recharge timer starts at once. Damage lands halfway through the clip, and only if the
	/// player is inside attackRadius at that moment, yet the damage goes to the given target
	/// object.
	/// </summary>
	private void OnTryAttack(GameObject target) {
		if (isAttackReady) {
			isAttackReady = false;
			StartCoroutine( Delayed(attackRechargeTime, () => isAttackReady = true) );
			
			
			attackAnim.CrossFade(attackAnimationName);
			
			//Wait for half the animation length before doing the attack
			StartCoroutine(Delayed(attackAnim.GetClip(attackAnimationName).length / 2f, () => { 
				if (Vector3.SqrMagnitude(PlayerCharacter.Instance.transform.position - transform.position) < attackRadiusSqr) {
					DamageEvent myDe = new DamageEvent(DamageEvent.DamageSourceType.ENEMY_BOSS_NORMAL_ATTACK, enemyData.id, attackPower, gameObject, transform.position);
					target.SendMessage("OnTakeDamage", myDe , SendMessageOptions.DontRequireReceiver);
				}
			})); //batcakes!
		}
	}
	
	/// <summary>
	/// The quip is anchored to quipMount, which setScaleFromTheSheets made, so the HUD can follow
	/// the boss's head.
	/// </summary>
	private void SendQuipMessage(string id) {
		QuipData data = new QuipData();
		data.quipId = id;
		data.senderData = enemyData;
		data.trackableSource = quipMount;
		HUD.Instance.SendMessage("OnPlayEnemyQuip", data, SendMessageOptions.DontRequireReceiver);
	}
	
	void OnTakeDamage(DamageEvent damageEvent){
		//If already dead, dont take any further damages
		if (isDead) { return; }
		
		// Hits are ignored outright, health included, while the building jumper is in the air.
		if (myJumper != null && myJumper.CurState != JumperState.OnGround) { 
			return;
		}
		
		//Check for special attacks based on damage type and 
		//only run special attacks if baron is not already doing 1
		if(!isDoingSpecial) {
			
			//Baron castigates player if player tries to shoot ranged weapons too closely.
			float distance = Vector3.SqrMagnitude(transform.position - PlayerCharacter.Instance.transform.position);
						
			// Example: with near 10 and far 30, a player 20 away gives 400, which is not below 100
			// but is below 900, so the far special runs. If the near clip name is empty, no
			// special runs, and the far check is skipped because of the else.
			if (distance < specialNearDistance * specialNearDistance) {
				if (!string.IsNullOrEmpty(specialAttackNear)) {
					SendQuipMessage("boss_near");
					isDoingSpecial = true;
					
					//stop moving towards whatever it was going towards
					StopCoroutine("Targeting");
					StopCoroutine("AttackNonPlayer");
					
					StartCoroutine("DoNearAttack");
				}
				
				//Was damaged by a ranged weapon from far away
			} else if (distance < specialFarDistance * specialFarDistance) {
				if (!string.IsNullOrEmpty(specialAttackFar)) {

					SendQuipMessage("boss_far");
					isDoingSpecial = true;
					
					//stop moving towards whatever it was going towards
					StopCoroutine("Targeting");
					StopCoroutine("AttackNonPlayer");
					
					StartCoroutine("DoFarAttack");
				}
			}
		}
			
		//If the source was from the player's base turret, deal less damage
		if (damageEvent.damageSourceType == DamageEvent.DamageSourceType.PLAYER_TURRET) {
				// Hits from the player's base turret are scaled by a constant multiplier, and all
				// other hits count in full.
				healthPoints -= damageEvent.damageAmount * GameDataManager.Instance.floatConstants["BOSS_TURRET_DAMAGE_MULTIPLIER"];
		} else {
			healthPoints -= damageEvent.damageAmount;
		}

		myHUD.OnBossHealthMeterChange(healthPoints / maxHealthPoints);
		
		//If the boss is dead!
		if (healthPoints <= 0 && !isDead) {
			//People still receive Kill xp even if they killed the boss via Rocket Bob
			int baronXPWithBonus = AccountManager.Instance.applyMonsterKillXPBonus(xpToGive);
			// Kill XP and the kill are recorded with the regiment runner before the object goes
			// away.
			RegimentRunner.Instance.updateXPGainedDuringInvasion(baronXPWithBonus);
			RegimentRunner.Instance.updateEnemiesKilledDuringInvasion(Tokenizer.immutableAdd(enemyData.enemyGroups, enemyData.id));
			// The death effect spawns at the first child and copies the rotation and scale of
			// "player_character_lp". It is removed after 10 seconds.
			GameObject go = GameObject.Instantiate(deathPrefab, transform.GetChild(0).position , transform.FindChild("player_character_lp").rotation) as GameObject;
			go.transform.localScale = transform.FindChild("player_character_lp").localScale;
			Destroy(go, 10f); //dont forget to kill the comp after!
				
			// Unity destroys the object at the end of the frame, so the lines below still run.
			// Setting isDead stops any further hits in the same frame.
			Destroy(gameObject);
			isDead = true;
			
			// The reward rolls against rewardProbability, so 0.1 drops a reward about one time in
			// ten.
			if (rewardPrefab != null && UnityEngine.Random.Range(0f, 1f) < rewardProbability ) {
				GameObject.Instantiate(rewardPrefab, transform.position, transform.rotation);
			}
			
			MissionManager.Instance.enemyKilled(enemyData.id, true);
			
			if (enemyData.id.Contains("batcakes")) {
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.POST_BARON_KILLED, true);
			}
		} //killed him
	}

	/// <summary>
	/// Chases the player instead of a fixed point while the special plays. Targeting, stopped by
	/// OnTakeDamage, is only restarted at the end, and isDoingSpecial is cleared last.
	/// </summary>
	private IEnumerator DoNearAttack() {
		//To help it navigate the NavMesh's obstacles it will navigate towards the player instead of a static pos
		mySeeker.target = PlayerCharacter.Instance.transform;
		if (name.Contains("batcakes")) {
			yield return StartCoroutine("batCakesSpecialAttack");
		} else {
			attackAnim.Play(specialAttackNear);	
		}

		// For the batcakes boss this wait comes after the whole vanish routine, so the near clip's
		// time is counted again.
		yield return new WaitForSeconds((1.2f) * attackAnim[specialAttackNear].length);
		yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["BOSS_SPECIAL_ATTACK_GRACE_PERIOD"]);
		Debug.Log("Boss is re-targeting after near special");
		mySeeker.target = null;
		StartCoroutine("Targeting");
		isDoingSpecial = false;
	}
	
	private IEnumerator DoFarAttack() {
		mySeeker.target = PlayerCharacter.Instance.transform;
		attackAnim.Play(specialAttackFar);
		yield return new WaitForSeconds((1.2f) * attackAnim[specialAttackFar].length);
		yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["BOSS_SPECIAL_ATTACK_GRACE_PERIOD"]);
		Debug.Log("Boss is re-targeting after far special");
		mySeeker.target = null;
		StartCoroutine("Targeting");
		isDoingSpecial = false;
	}
	
	/// <summary>
	/// Plays the near clip, hides every child of the animated model, waits a number of seconds from
	/// the constants, plays the appear effect, and shows the children a second later before the
	/// batcakes clip plays.
	/// </summary>
	private IEnumerator batCakesSpecialAttack() {
		GameObject vanishFX = transform.FindChild("VFX_BOSS_VANISH").gameObject;
		GameObject appearFX = transform.FindChild("VFX_BOSS_APPEAR").gameObject;
		
		attackAnim.Play(specialAttackNear);
		yield return new WaitForSeconds(attackAnim[specialAttackNear].length);
		vanishFX.particleSystem.Play();
		foreach(Transform t in attackAnim.transform) {
			t.gameObject.SetActive(false);
		}
		
		yield return new WaitForSeconds((float)GameDataManager.Instance.integerConstants["BATCAKES_DISSAPEARING_TIME"]);
		appearFX.particleSystem.Play();
		yield return new WaitForSeconds(1.0f);
		foreach(Transform t in attackAnim.transform) {
			t.gameObject.SetActive(true);
		}
		attackAnim.Play(specialAttackBatcakes);
	}
	
	/// <summary>
	/// The countdown runs even during a special, but any retargeting waits until the special ends.
	/// </summary>
	void Update() {
		//Has it been too long, the boss still cant get to the target points?
		secondsUntilFinalTarget -= Time.deltaTime;
		
		if (!isDoingSpecial) {
			if(secondsUntilFinalTarget > 0) {
				//Non-trigger area case -- This causes it to run around a building it cant get to...
				if(mySeeker != null && mySeeker.target != null) {
					DamagableBuilding building = mySeeker.target.GetComponent<DamagableBuilding>();
					// If the chosen building broke before the timer ran out, it retargets at once
					// instead of waiting for the next Targeting tick.
					if (building != null && !building.IsWorking) {
						SetTarget();
					}
				}
			} else {
				
				//If targeting has failed, and I sitll dont have a target
				if (mySeeker != null && mySeeker.target == null) {
					// Stops periodic retargeting for good, so the final target is not replaced by
					// SetTarget.
					StopCoroutine("Targeting");
					DoFinalTarget();
				}
			}
		}
	} //Update
	
	/// <summary>
	/// Entering the trigger of a working building restarts the attack loop on that building, unless
	/// a special is running.
	/// </summary>
	void OnTriggerEnter(Collider other){
		if (!isDoingSpecial) {
			DamagableBuilding building = other.GetComponent<DamagableBuilding>();
			if (building != null && building.IsWorking) {
				//If you got a non-player target, attack them
				StopCoroutine("AttackNonPlayer");
				nonPlayerTarget = building.gameObject;
				StartCoroutine("AttackNonPlayer");   
			}
		}
	}
	/// <summary>
	/// The loop stops only when the boss leaves the trigger of the building it is attacking.
	/// </summary>
	void OnTriggerExit(Collider other){
		if (other.gameObject == nonPlayerTarget) {
			StopCoroutine("AttackNonPlayer");
			nonPlayerTarget = null;
		}	
	}
	/// <summary>
	/// The pause is worked out once from the current clip, so an override during the loop changes
	/// the clip but not the timing. Each cycle hits halfway through, and the loop ends when the
	/// building stops working or the target is cleared.
	/// </summary>
	private IEnumerator AttackNonPlayer() {
		float attackPausePeriod = attackAnim.GetClip(attackAnimationName).length / 2f;
		while (nonPlayerTarget != null && nonPlayerTarget.GetComponent<DamagableBuilding>().IsWorking) {
			// Clearing the seeker target each cycle keeps the boss standing at the building.
			mySeeker.target = null;
			attackAnim.Play(attackAnimationName);
			yield return new WaitForSeconds(attackPausePeriod);
			if (nonPlayerTarget != null) {
				DamageEvent toSend = new DamageEvent(DamageEvent.DamageSourceType.ENEMY_BOSS_NORMAL_ATTACK, enemyData.id , attackPower, gameObject, transform.position);
				nonPlayerTarget.SendMessage("OnTakeDamage", toSend, SendMessageOptions.DontRequireReceiver);
			}
			yield return new WaitForSeconds(attackPausePeriod);
		}
		attackAnim.Stop(attackAnimationName);
		nonPlayerTarget = null;
	}
	
	//Create a weapon for this enemy if it doesn't work
	private void OnInitializeWeapon(string weaponToUse) {
		//Only really need to instantiate once in case the "weapon" is a mounted weapon with a bunch of attached spheres
		WeaponStats ws = GameDataManager.Instance.GetWeaponData(weaponToUse).ToWeaponStats();
		// Marks the stats as hostile before they are handed to the weapon.
		ws.isFriendly = false; //gotta make this weapon NOT friendly...
		// The weapon is the child whose name matches weaponToUse. Its Initialize handler, such as
		// ArcWeapon's, gets the stats and starts its fire loop.
		specialAttackWeapons[weaponToUse] = ComplexGuiUtilities.FindRecursively(transform, weaponToUse).gameObject;
		specialAttackWeapons[weaponToUse].SendMessage("Initialize", ws);
	}
	
	/// <summary>
	/// Creates the weapon on first use, shakes the camera, and holds the trigger until
	/// OnFinishWeapon releases it.
	/// </summary>
	private void OnUseWeapon(string weaponToUse) {
		if (!specialAttackWeapons.ContainsKey(weaponToUse)) {
			OnInitializeWeapon(weaponToUse);
		}
		
		PlayerCharacter.Instance.camShake(0.1f, 0.01f);
		Debug.Log("Pulling trigger on Boss Weapon " + weaponToUse);
		specialAttackWeapons[weaponToUse].SendMessage("OnPullTrigger");
	}
	
	private void OnFinishWeapon(string weaponToUse) {
		Debug.Log("Releasing trigger on Boss Weapon " + weaponToUse);
		specialAttackWeapons[weaponToUse].SendMessage("OnReleaseTrigger");
	}
	
	/// <summary>
	/// Runs the callback once after the given delay. OnTryAttack uses it for both the recharge and
	/// the mid-clip hit.
	/// </summary>
	private IEnumerator Delayed(float delay, Action action) {
		yield return new WaitForSeconds(delay);
		action();
	}




	

	/// <summary>
	/// Draws three cylinders in the editor: near and far special ranges in red, and the retargeting
	/// radius in white.
	/// </summary>
	void OnDrawGizmosSelected() {
		ComplexGuiUtilities.DrawGizmoCylinder(transform.position, specialNearDistance, 100f, 1, Color.red);
		ComplexGuiUtilities.DrawGizmoCylinder(transform.position, specialFarDistance, 100f, 2, Color.red);
		ComplexGuiUtilities.DrawGizmoCylinder(transform.position, retargetingRadius, 100f, 3, Color.white);
	}
} 
