/*
 * Drives the player character in a Unity combat scene: it turns axis or joystick input into motor
 * movement, pulls and releases the current gun's trigger by message, and tracks health,
 * secondary-weapon energy, consumables, pickups, status effects and scripted animations. Awake
 * caches sibling components and sets the static Instance. Start reads game-data constants, loads
 * the equipped consumables and starts the polling coroutines for pickups, cars and consumable use.
 * Each weapon's stats are kept twice: the values captured when the weapon was set, and live copies
 * scaled by the status modifiers, which OnStatusEffectChange rebuilds from the StatusStacker.
 * Camera, HUD and gun are shared objects that many methods write to.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayerCharacter : MonoBehaviour
{
	/// <summary>
	/// Found on the same GameObject in Awake. Start uses it to apply the current character build,
	/// and OnChangeWeapon uses it to create the gun object for a weapon name.
	/// </summary>
	public PlayerConfig Config { get; private set; }
	public Transform cameraRig;
	public GameObject parachutePrefab;
	public GameObject escapePrefab;
	Camera characterCamera;

	GameObject currentGun;

	/// <summary>
	/// Name of the clip last started through OnAnimationOverride. OnChangeWeapon and
	/// carOutTransition stop this clip before moving on.
	/// </summary>
	string lastOverrideAnimation = null;

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened PlayerCharacter.
	/// </summary>
	public static PlayerCharacter Instance { get; private set; }
	public bool playerCanMove = true;

	/// <summary>
	/// Current health. OnSetCharacter sets it to maxHealthPoints, OnGiveHealth caps it at that
	/// maximum, and OnTakeDamage floors it at 0, or keeps it at 1 while the FTUE tutorial is
	/// unseen.
	/// </summary>
	[AGAP.AGAPData("active_health", false, "*")]
	public float healthPoints = 100f;

	public float maxHealthPoints = 200.0f;
	/// <summary>
	/// Divisor for the HUD health bar. After OnSetCharacter it equals ten HEALTH_BLOCK_SIZE blocks,
	/// so with a block size of 100 a health of 350 is shown as 0.35.
	/// </summary>
	public float tenHealthSize = 1000f;

	public Animation overridingAnimation;

	public List<string> swingingClips;
	public string vaultingClip;
	/// <summary>
	/// Parsed from string constants in Start. deathAndResurrection uses them for the coin ring and
	/// the length of the invincible blink.
	/// </summary>
	int coinsToSpawn;
	float invincibilitySecs;
	float minRadius;
	float maxRadius;


	Transform techSpine;
	/// <summary>
	/// Euler offset the spine is pulled toward in LateUpdate. OnTakeDamage kicks it and LateUpdate
	/// decays it back to zero.
	/// </summary>
	Vector3 technicalSpineOverrideLEA;

	/// <summary>
	/// Any selection other than SECONDARY, including NONE, resolves to the primary weapon.
	/// </summary>
	public WeaponStats currentWeapon
	{
		get
		{
			switch(currentlySelectedWeapon)
			{
			case WeaponStats.WEAPON_TYPE.PRIMARY:
				return primaryWeapon;
			case WeaponStats.WEAPON_TYPE.SECONDARY:
				return secondaryWeapon;
			default:
				return primaryWeapon;
			}
		}
	}

	/// <summary>
	/// -1 means the secondary weapon has not fired yet, so isCharging stays false until
	/// SecondaryWeaponFired records a time.
	/// </summary>
	float lastSecondaryWeaponFireTime = -1f;

	public bool isStarPower;

	public bool isSpeedBoost;
	public bool isStealth;
	public bool isCoinMagnet;
	public bool isDoubleDamage;
	/// <summary>
	/// Multiplier on CharacterMotor input. Update sets it to SPEED_DROP_DURING_ATTACK while firing
	/// and to 1 otherwise. The boat branch of SetMotorDirection does not use it.
	/// </summary>
	private float slowFactorForAttack = 1f;
	/// <summary>
	/// Multiplies incoming damage in OnTakeDamage. MakeInvincible sets it to 0.
	/// OnStatusEffectChange overwrites it with DamageVulnerability, so a later status change
	/// replaces the zero.
	/// </summary>
	private float damageAttenuator = 1f;
	private float coinMagnetDistance;

	public GameObject invincibilityKillamajig;

	public WeaponStats primaryWeapon;
	public WeaponStats secondaryWeapon;
	string boatWeaponName = "boat_wpn_p_water_cannon";

	public ParticleSystem starPowerEffect;
	public ParticleSystem speedBoostEffect;
	public ParticleSystem damageBoostEffect;
	public ParticleSystem stealthEffect;
	public ParticleSystem magnetEffect;

	/// <summary>
	/// Weapon stats after ApplyBuffs but before status modifiers. ResetWeaponStats restores them so
	/// that repeated status changes do not compound the multipliers.
	/// </summary>
	float primaryOriginalFireRate;
	float primaryOriginalCooldown;
	float secondaryOriginalFireRate;
	float secondaryOriginalCooldown;
	float primaryOriginalDamage;
	float secondaryOriginalDamage;

	/// <summary>
	/// Built in Start only from non-empty account slots, so an index here can differ from the
	/// account's slot index. consumablePrefabs and consumableUsed hold one entry per item, in the
	/// same order.
	/// </summary>
	public List<ConsumableData> equippedConsumables;
	public List<bool> consumableUsed;

	public WeaponStats.WEAPON_TYPE currentlySelectedWeapon = WeaponStats.WEAPON_TYPE.PRIMARY;

	int healthHearts;

	public bool isDead = false;

	public float pushFactor;
	/// <summary>
	/// Requests set by useConsumable for slot 0 or slot 1. AutoConsume acts on them and clears
	/// both.
	/// </summary>
	bool usingConsumable1 = false;
	bool usingConsumable2 = false;
	List<GameObject> consumablePrefabs;
	/// <summary>
	/// Uniform scale that overridingAnimation's transform is eased toward in LateUpdate. It comes
	/// from the Scale value of the status stats.
	/// </summary>
	float scaleDestination = 1f;

	public CharacterMotor motor;
	/// <summary>
	/// Captured in Awake before any status multiplier is applied, so speed changes are rebuilt from
	/// these values instead of multiplying the current ones.
	/// </summary>
	float baseGroundAcceleration;
	float baseAirAcceleration;
	public BoatMotor boatMotor;
	public bool isBoatMission;
	RotateToTargetOrMovement myRotater;

	Joystick moveJoystick;

	/// <summary>
	/// Whether the gun was last sent OnPullTrigger (true) or OnReleaseTrigger (false). Update sends
	/// a message only when the computed state differs, so each change sends exactly one message.
	/// </summary>
	bool canShoot = false;
	ShootingHUD myHUD;
	/// <summary>
	/// Rotation captured in Start. LateUpdate re-applies it every frame, so the root never turns,
	/// and Update rotates input by it to get world movement.
	/// </summary>
	Quaternion fixedOrientation;

	/// <summary>
	/// While isHopping is true, LateUpdate moves the character along hoppingWall instead of
	/// applying the spine twitch.
	/// </summary>
	Wall hoppingWall = null;
	bool isHopping = false;

	/// <summary>
	/// When true, OnTakeDamage still plays its effects and twitch but does not subtract health.
	/// carInTransition/carOutTransition and deathAndResurrection set and clear it.
	/// </summary>
	bool invincible;

	public GameObject rewardPrefab;



	/// <summary>
	/// Camera shake state. Update jitters the camera around originPosition and lowers
	/// shake_intensity by shake_decay each frame until it reaches zero or below.
	/// </summary>
	Vector3 originPosition;
	Quaternion originRotation;
	float shake_intensity = 0f;
	float shake_decay = 0f;

	MotionAnimator myMoAnimator;

	/// <summary>
	/// Starts as the multiplicative identity and is handed to the StatusStacker, which returns the
	/// modified stats.
	/// </summary>
	CharacterStats myBaseStats = CharacterStats.MultiplicativeIdentity;

	StatusStacker myStacker;

	/// <summary>
	/// Modifiers from the last status change. SetSecondaryWeapon(string) applies them, so a weapon
	/// picked up during an effect gets the same scaling.
	/// </summary>
	float cachedAttackSpeedMod = 1f;
	float cachedDamageMod = 1f;

	/// <summary>
	/// Copied from AbilityToAttack. When false, Update disables the fire button and will not pull
	/// the trigger.
	/// </summary>
	bool canShootFromStatus = true;

	/// <summary>
	/// Runs before Start. Accelerations are saved only when a CharacterMotor exists, and a new
	/// StatusStacker is added to this GameObject on every Awake.
	/// </summary>
	void Awake()
	{
		Instance = this;
		motor = GetComponent<CharacterMotor>();
		if(motor != null)
		{
			baseGroundAcceleration = motor.movement.maxGroundAcceleration;
			baseAirAcceleration = motor.movement.maxAirAcceleration;
		}
		boatMotor = GetComponent<BoatMotor>();
		myRotater = GetComponentInChildren<RotateToTargetOrMovement>();
		Config = GetComponent<PlayerConfig>();
		myStacker = gameObject.AddComponent<StatusStacker>();
		myMoAnimator = GetComponentInChildren<MotionAnimator>();
	}

	/// <summary>
	/// Incoming damage times 0 is 0, so OnTakeDamage returns before any effect. This lasts until
	/// OnStatusEffectChange rewrites the attenuator.
	/// </summary>
	public void MakeInvincible()
	{
		damageAttenuator = 0f;
	}

	void Start()
	{
		// The HUD is fetched first because the health, weapon and consumable calls that follow go
		// through myHUD.
		myHUD = HUD.Instance as ShootingHUD;
		pushFactor = GameDataManager.Instance.floatConstants["PLAYER_PUSH_POWER"];
		Config.ConfigureDravotix(DravotixManager.Instance.GetCurrentDravotixBuild());

		fixedOrientation = transform.rotation;
		techSpine = ComplexGuiUtilities.FindRecursively (transform, "technical_spine");

		// On a boat the rig is pulled back along local z by the district's combatZoomDistance. The
		// value is negated so the camera sits behind the rig.
		if(boatMotor != null)
		{
			Vector3 pos = cameraRig.localPosition;
			pos.z = -GameDataManager.Instance.districts[MapManager.Instance.name].combatZoomDistance;
			cameraRig.localPosition = pos;
		}

		// The camera pitch comes from the district entry keyed by the map manager's name, and
		// StartEscapeSequence applies the same value again.
		Vector3 angles = cameraRig.parent.localEulerAngles;
		angles.x = GameDataManager.Instance.districts[MapManager.Instance.name].combatCameraAngle;
		cameraRig.parent.localEulerAngles = angles;


		// characterCamera is assigned only here and in StartEscapeSequence, and camShake and the
		// shake step in Update read it.
		if(MapManager.Shooting)
		{
			characterCamera = MapManager.Instance.mainCamera;
			characterCamera.transform.parent = cameraRig;
		}

		// The star-power weapon stats are sent once. OnStatusEffectChange then only pulls or
		// releases this object's trigger.
		if(invincibilityKillamajig != null)
		{
			WeaponData starPowerData = GameDataManager.Instance.GetWeaponData("power_wpn_p_star_power");
			invincibilityKillamajig.SendMessage("Initialize", starPowerData.ToWeaponStats());
		}

		// Started by name so that StopCoroutine("AutoConsume") in the death and car methods can
		// stop it.
		StartCoroutine("AutoConsume");
		if(myHUD != null)
		{
			myHUD.OnHealthHeartsChange(healthHearts);
			myHUD.OnHealthChange(healthPoints/tenHealthSize);

			// The second weapon slot is shown only when a secondary exists and has a non-empty
			// name.
			if(secondaryWeapon == null || string.IsNullOrEmpty(secondaryWeapon.name))
			{
				myHUD.HideSecondWeapon();
			}
			else
			{
				myHUD.ShowSecondWeapon();
			}
		}

		InitializeMotor();

		// Every Joystick in the scene is checked. Because the loop keeps overwriting moveJoystick,
		// the last one whose name starts with "Move" is kept.
		foreach(var j in GameObject.FindObjectsOfType(typeof(Joystick)))
		{
			if(j.name.StartsWith("Move"))
			{
				moveJoystick = j as Joystick;
			}
			else if(j.name.StartsWith("Aim"))
			{
			}
		}

		consumableUsed = new List<bool>();
		consumablePrefabs = new List<GameObject>();

		equippedConsumables = new List<ConsumableData>();
		// Empty slot IDs are skipped. For example, slots ["", "item_x"] give a one-item
		// equippedConsumables list in which item_x sits at index 0 even though its slot is 1.
		for (int i=0; i<AccountManager.Instance.EquippedConsumables.Count; i++)
		{
			string consumableID = AccountManager.Instance.EquippedConsumables[i];
			if(!String.IsNullOrEmpty(consumableID))
			{
				equippedConsumables.Add(GameDataManager.Instance.items[consumableID]);
			}
		}
		for (int i=0; i<equippedConsumables.Count; i++)
		{
			consumableUsed.Add (false);
			// The usage prefab is loaded from the Prefabs/ConsumablesUsagePrefabs folder using the
			// item's useagePrefab name.
			consumablePrefabs.Add (ResourceManager.Instance.Load("Prefabs/ConsumablesUsagePrefabs/" + equippedConsumables[i].useagePrefab) as GameObject);
		}

		StartCoroutine("GrabPickups");
		StartCoroutine ("CarPickup");

		// The fader gets the larger of the controller's radius and height. Without a controller it
		// gets the sphere collider's radius, and with neither nothing is registered.
		if (CameraAutoFader.Instance != null)
		{
			CharacterController characterController = GetComponent<CharacterController>();
			if (characterController != null)
			{
				float a = characterController.radius;
				float b = characterController.height;
				CameraAutoFader.Instance.startFadingFor(transform, (a > b) ? a : b, 0.2f);
			}
			else //if not character controller, it should be a sphere collider.
			{
				SphereCollider sphere = collider as SphereCollider;
				if (sphere != null)
				{
					CameraAutoFader.Instance.startFadingFor(transform, sphere.radius, 0.2f);
				}
			}
		}
		// The float constants are parsed with the invariant culture, so a decimal point is read
		// the same way on any device locale. A missing key or malformed text throws here.
		coinsToSpawn = int.Parse(GameDataManager.Instance.stringConstants["COINS_TO_SPAWN"]);
		invincibilitySecs = float.Parse(GameDataManager.Instance.stringConstants["INVINCIBILITY_SECONDS"], System.Globalization.CultureInfo.InvariantCulture);
		minRadius = float.Parse(GameDataManager.Instance.stringConstants["COINS_MIN_RADIUS"], System.Globalization.CultureInfo.InvariantCulture);
		maxRadius = float.Parse(GameDataManager.Instance.stringConstants["COINS_MAX_RADIUS"], System.Globalization.CultureInfo.InvariantCulture);
	}


	/// <summary>
	/// Marks the player dead, which ends the GrabPickups and magnetizeCoins loops after their
	/// current wait and stops movement in Update. It also stops AutoConsume and holds the death
	/// clip on its last frame. A caller yielding on this coroutine waits for the clip length plus
	/// WAIT_AFTER_PLAYER_DEATH.
	/// </summary>
	public IEnumerator PlayerDeath()
	{
		isDead = true;
		StopCoroutine("AutoConsume");
		overridingAnimation.Stop();
		overridingAnimation["player_death"].wrapMode = WrapMode.ClampForever;
		OnAnimationOverride("player_death");
		yield return new WaitForSeconds(overridingAnimation["player_death"].length + GameDataManager.Instance.floatConstants["WAIT_AFTER_PLAYER_DEATH"]);
	}

	/// <summary>
	/// The parachute is spawned facing 180 degrees of yaw and destroyed when its parachute_drop
	/// clip ends.
	/// </summary>
	public void SpawnParachute()
	{
		GameObject parachute = Instantiate(parachutePrefab, transform.position, Quaternion.Euler(new Vector3(0, 180, 0))) as GameObject;
		Destroy (parachute, parachute.animation["parachute_drop"].length);
	}
	/// <summary>
	/// Has no effect on boats. Otherwise it resets the camera pitch, moves the main camera under
	/// the rig, then locks movement and shooting. It turns PlayerRotater to face backward and plays
	/// the escape clip together with the ladder's clip. After the ladder clip plus one second it
	/// destroys the ladder and puts the camera back under its previous parent.
	/// </summary>
	public IEnumerator StartEscapeSequence()
	{
		if(boatMotor != null)
		{
			yield break;
		}

		yield return new WaitForSeconds(0.5f);
		Vector3 angles = cameraRig.parent.localEulerAngles;
		angles.x = GameDataManager.Instance.districts[MapManager.Instance.name].combatCameraAngle;
		cameraRig.parent.localEulerAngles = angles;

		// The old parent is read before characterCamera is replaced, and the last step of the
		// method restores the camera to it.
		Transform oldParent = characterCamera.transform.parent;
		characterCamera = MapManager.Instance.mainCamera;
		characterCamera.transform.parent = cameraRig;

		yield return new WaitForSeconds(1.0f);

		// Movement and shooting are locked here and this method does not unlock them.
		playerCanMove = false;
		canShoot = false;
		currentGun.SendMessage("OnReleaseTrigger");
		transform.FindChild ("PlayerRotater").localEulerAngles = new Vector3(0, 180, 0);
		GameObject ladder = Instantiate(escapePrefab, transform.position, Quaternion.Euler(new Vector3(0, 0, 0))) as GameObject;

		overridingAnimation.Stop();
		overridingAnimation["player_escape"].wrapMode = WrapMode.ClampForever;
		OnAnimationOverride("player_escape");
		ladder.animation.Play("rope_ladder_escape");
		yield return new WaitForSeconds(ladder.animation["rope_ladder_escape"].length + 1.0f);
		Destroy(ladder);
		characterCamera.transform.parent = oldParent;
	}

	/// <summary>
	/// The heart count is the sum of the character, hat and suit health stats. For example, 3+1+1
	/// gives 5 hearts; with HEALTH_BLOCK_SIZE 100 that is a maximum of 500, a tenHealthSize of 1000
	/// and a full bar shown as 0.5.
	/// </summary>
	public void OnSetCharacter(string characterId)
	{
		DravotixData dravotix = GameDataManager.Instance.GetDravotixData(characterId);
		HatData hat = DravotixManager.Instance.GetCurrentHatData();
		SuitData suit = DravotixManager.Instance.GetCurrentSuitData();

		int characterWideHealth = dravotix.health + hat.getCurrentStatByString("health") + suit.getCurrentStatByString("health");
		maxHealthPoints = Mathf.RoundToInt(GameDataManager.Instance.integerConstants["HEALTH_BLOCK_SIZE"] * characterWideHealth);
		tenHealthSize = GameDataManager.Instance.integerConstants["HEALTH_BLOCK_SIZE"] * 10;
		healthPoints = maxHealthPoints;
		healthHearts = characterWideHealth;

		// A boat is given the water cannon as its secondary weapon at the weapon data's energy,
		// and the HUD's primary slot is hidden.
		if(boatMotor != null)
		{
			Debug.LogWarning("Overriding Secondary Weapon");
			float energy = GameDataManager.Instance.weapons[boatWeaponName].energy;
			SetSecondaryWeapon(boatWeaponName, energy);
			myHUD.HideFirstWeapon();
		}
	}

	/// <summary>
	/// Boats accept only the boat weapon. The same weapon ID adds energy, clamped to the range 0 to
	/// maxEnergy; for example 30 + 50 with a maximum of 60 gives 60. A different ID drops the
	/// current secondary as a pickup, loads the new weapon, refreshes the HUD and then tries to
	/// select it.
	/// </summary>
	public void SetSecondaryWeapon(string weaponId, float energyRemaining)
	{
		if(boatMotor != null && weaponId != boatWeaponName)
		{
			Debug.LogWarning("This is a boat, don't change secondary weapons");
			return;
		}

		if(secondaryWeapon != null && secondaryWeapon.id == weaponId)
		{
			secondaryWeapon.energy = Mathf.Clamp(secondaryWeapon.energy + energyRemaining, 0f, secondaryWeapon.maxEnergy);
		}
		else
		{
			if(secondaryWeapon != null && secondaryWeapon.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY)
			{
				float minWeaponSpawnDist = GameDataManager.Instance.floatConstants["MIN_INIT_SECONDARY_WEAPON_SPAWN_DISTANCE"];
				float maxWeaponSpawnDist = GameDataManager.Instance.floatConstants["MAX_INIT_SECONDARY_WEAPON_SPAWN_DISTANCE"];
				// Asks for one spawn point between the min and max distances. If none is returned,
				// the old weapon is replaced without leaving a drop.
				List<Vector3> RandomizedSpawnPoints = RegimentRunner.Instance.GetValidSpawnPoints(1, transform.position, minWeaponSpawnDist, maxWeaponSpawnDist, 0f);
				if(RandomizedSpawnPoints.Count > 0)
				{
					GameObject discardedSecondaryWeaponPickup = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/WeaponDrop"), transform.position, Quaternion.identity) as GameObject;
					RewardWeapon weapDrop = discardedSecondaryWeaponPickup.GetComponent<RewardWeapon>();
					weapDrop.weaponId = secondaryWeapon.id;
					weapDrop.energyRemaining = secondaryWeapon.energy;
					// Not pullable, so GrabPickups does not draw the dropped weapon straight back
					// to the player.
					weapDrop.canBePulled = false;
					weapDrop.isWeaponDropFromPlayer = true;

					MoveToPosition mover = discardedSecondaryWeaponPickup.AddComponent<MoveToPosition>();
					mover.destination = RandomizedSpawnPoints[0];
					mover.proximityLimit = 0.1f;
				}
			}
	
			SetSecondaryWeapon(weaponId);
			// The given energy replaces the new weapon's energy without clamping.
			secondaryWeapon.energy = energyRemaining;
		}

		if(HUD.Instance is ShootingHUD)
		{
			ShootingHUD hud = HUD.Instance as ShootingHUD;
			hud.SetSecondaryWeapon(weaponId);
			hud.OnEnergyChange(secondaryWeapon.energy / secondaryWeapon.maxEnergy);
		}
		else
		{
			Debug.LogError("ShootingHUD doesn't exist during SetSecondaryWeapon!");
		}

		// OnChangeWeapon returns early when the energy is 0 or less, so an empty weapon is stored
		// but not selected.
		OnChangeWeapon(WeaponStats.WEAPON_TYPE.SECONDARY);
	}

	/// <summary>
	/// The original values are stored before the cached status modifiers are applied. For example,
	/// a fireRate of 2 and a cooldown of 0.6 with an attack speed of 1.5 become 3 and 0.4. An empty
	/// ID gives non-boat characters a NONE-type placeholder and leaves a boat's weapon unchanged.
	/// </summary>
	public void SetSecondaryWeapon(string weaponId)
	{
		if(!String.IsNullOrEmpty(weaponId))
		{
			secondaryWeapon = GameDataManager.Instance.weapons[weaponId].ToWeaponStats();
			secondaryWeapon.ApplyBuffs();
			secondaryOriginalFireRate = secondaryWeapon.fireRate;
			secondaryOriginalCooldown = secondaryWeapon.cooldownPeriod;
			secondaryOriginalDamage = secondaryWeapon.damage;
			secondaryWeapon.fireRate *= cachedAttackSpeedMod;
			secondaryWeapon.cooldownPeriod /= cachedAttackSpeedMod;
			secondaryWeapon.damage *= cachedDamageMod;
		}
		else
		{
			if(boatMotor == null)
			{
				secondaryWeapon = new WeaponStats();
				secondaryWeapon.weaponType = WeaponStats.WEAPON_TYPE.NONE;
			}
		}
	}

	/// <summary>
	/// Ignored on boats. The original values are stored and the weapon is selected; status
	/// modifiers reach it at the next OnStatusEffectChange.
	/// </summary>
	public void SetPrimaryWeapon(string weaponId)
	{
		if(boatMotor != null)
		{
			return;
		}
		primaryWeapon = GameDataManager.Instance.weapons[weaponId].ToWeaponStats();
		primaryWeapon.ApplyBuffs();
		primaryOriginalFireRate = primaryWeapon.fireRate;
		primaryOriginalCooldown = primaryWeapon.cooldownPeriod;
		primaryOriginalDamage = primaryWeapon.damage;
		OnChangeWeapon(WeaponStats.WEAPON_TYPE.PRIMARY);
	}

	/// <summary>
	/// Called from Start and from OnStatusEffectChange. With no CharacterMotor but a BoatMotor, the
	/// character is marked as a boat mission and the boat receives its parameters by message
	/// instead of speeds.
	/// </summary>
	void InitializeMotor()
	{
		DravotixData dravotix = GameDataManager.Instance.GetDravotixData(DravotixManager.Instance.GetCurrentDravotixBuild().character_id);
		HatData hat = DravotixManager.Instance.GetCurrentHatData();
		SuitData suit = DravotixManager.Instance.GetCurrentSuitData();
		
		int speedBlock = dravotix.speed + hat.getCurrentStatByString("speed") + suit.getCurrentStatByString("speed");
		
		// Speed stat points from character, hat and suit are summed and mapped through the
		// DRAVOTIX_SPEED curve. The same speed is set for forward, sideways and backwards movement.
		float characterWideSpeed = GameDataManager.Instance.GetLinearInterpolationForConstant("DRAVOTIX_SPEED", speedBlock);
		if(motor != null)
		{
			motor.movement.maxForwardSpeed = characterWideSpeed;
			motor.movement.maxSidewaysSpeed = characterWideSpeed;
			motor.movement.maxBackwardsSpeed = characterWideSpeed;
		}
		else if(boatMotor != null)
		{
			isBoatMission = true;
			boatMotor.SendMessage("Initialize", dravotix.GetBoatMotorParameters());
		}
	}

	/// <summary>
	/// Restores the stored originals. Only the secondary is null-checked, so primaryWeapon must
	/// already be set.
	/// </summary>
	void ResetWeaponStats()
	{
		primaryWeapon.fireRate = primaryOriginalFireRate;
		primaryWeapon.cooldownPeriod = primaryOriginalCooldown;
		primaryWeapon.damage = primaryOriginalDamage;
		if(secondaryWeapon != null)
		{
			secondaryWeapon.fireRate = secondaryOriginalFireRate;
			secondaryWeapon.cooldownPeriod = secondaryOriginalCooldown;
			secondaryWeapon.damage = secondaryOriginalDamage;
		}
	}

	/// <summary>
	/// Every 0.1 s it finds colliders within PULL_MINIMUM_DISTANCE and sends each reward that is
	/// pullable and has no target yet toward the player. The loop ends once isDead is true.
	/// </summary>
	IEnumerator GrabPickups()
	{
		Transform myTransform = transform;
		var pullStartDistance = GameDataManager.Instance.floatConstants["PULL_MINIMUM_DISTANCE"];
		while(!isDead)
		{
			Collider[] rewardColliders = Physics.OverlapSphere(myTransform.position, pullStartDistance,~LayerMask.NameToLayer("Rewards"));
			if(rewardColliders.Length > 0)
			{
				foreach(Collider rewardCollider in rewardColliders)
				{
					RewardPickup reward = rewardCollider.GetComponent<RewardPickup>();
					if (reward != null && !reward.hasTarget && reward.canBePulled)
					{
						reward.MoveToTarget(transform);
					}
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
		
	}
	/// <summary>
	/// Unlike GrabPickups it does not check isDead. Every 0.1 s it calls ActivateCar on each
	/// CarManager in range, including cars it has already activated.
	/// </summary>
	IEnumerator CarPickup()
	{
		var pullStartDistance = GameDataManager.Instance.floatConstants["PULL_MINIMUM_DISTANCE"];
		while(true)
		{
			Collider[] carCollider = Physics.OverlapSphere(transform.position, pullStartDistance,~LayerMask.NameToLayer("Rewards"));
			if(carCollider.Length > 0)
			{
				foreach(Collider carColl in carCollider)
				{
					CarManager carMan = carColl.GetComponent<CarManager>();
					if (carMan != null)
					{
						carMan.ActivateCar();
					}
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	/// <summary>
	/// Makes the player invincible, locks input, releases the trigger and stops the three polling
	/// coroutines before playing the jump-in clip. The wait ends 0.2 s before the clip does, so the
	/// caller can continue early. Invincibility lasts until carOutTransition.
	/// </summary>
	public IEnumerator carInTransition()
	{
		invincible = true;
		playerCanMove = false;
		canShoot = false;
		currentGun.SendMessage("OnReleaseTrigger");
		StopCoroutine("AutoConsume");
		StopCoroutine("GrabPickups");
		StopCoroutine("CarPickup");
		overridingAnimation["dravotix_truck_jump_in"].wrapMode = WrapMode.ClampForever;
		OnAnimationOverride("dravotix_truck_jump_in");
		yield return new WaitForSeconds(overridingAnimation["dravotix_truck_jump_in"].length - .2f);
	}
	/// <summary>
	/// Waits for the full jump-out clip, then stops it, since OnAnimationOverride recorded it as
	/// the last override. It then re-enables the motion animator, re-initializes the gun and
	/// restarts the pollers. canShoot is set to false so Update sends a fresh pull once firing
	/// becomes valid.
	/// </summary>
	public IEnumerator carOutTransition()
	{
		currentGun.SendMessage("OnReleaseTrigger");
		overridingAnimation["dravotix_jump_out"].wrapMode = WrapMode.ClampForever;
		OnAnimationOverride("dravotix_jump_out");
		yield return new WaitForSeconds(overridingAnimation["dravotix_jump_out"].length);
		if(overridingAnimation[lastOverrideAnimation] != null)
			overridingAnimation.Stop(lastOverrideAnimation);
		playerCanMove = true;
		canShoot = false;
		myMoAnimator.enabled = true;
		myMoAnimator.OnReset();
		currentGun.SendMessage("Initialize", currentWeapon);
		StartCoroutine("AutoConsume");
		StartCoroutine("GrabPickups");
		StartCoroutine("CarPickup");
		invincible = false;
	}
	
	/// <summary>
	/// The order matters: the aiming state is set first, then the trigger, then movement, energy
	/// recharge and camera shake.
	/// </summary>
	void Update()
    {

		// Outside shooting mode, or while input is locked, both motor and rotater get zero input
		// and nothing else runs this frame.
		if(!MapManager.Shooting || !playerCanMove)
		{
			SetMotorDirection(new Vector3(0, 0, 0));
			myRotater.inputMoveDirection = new Vector3(0, 0, 0);
			return;
		}

		// Grab move direction from input axes. Defaults to keyboard controls.
		Vector3 moveDirection = new Vector3(Input.GetAxis("Horizontal"),0,Input.GetAxis("Vertical"));

		if(moveJoystick != null && moveJoystick.IsTouched) 
		{
			moveDirection = moveJoystick.currentDir;
		}

		// The previous frame's aiming state is kept so the trigger check can tell when aiming has
		// only just started.
		bool wasAiming = myRotater.isAiming;
		myRotater.isAiming = myHUD.IsFiring || usingConsumable1 || usingConsumable2;

		if(myHUD.IsFiring)
		{
			slowFactorForAttack = GameDataManager.Instance.floatConstants["SPEED_DROP_DURING_ATTACK"];
		}
		else
		{
			slowFactorForAttack = 1f;
		}

		myHUD.fireBtn.SendMessage("OnSetDisabled", !canShootFromStatus, SendMessageOptions.DontRequireReceiver);
		// On the first frame of pressing fire, wasAiming is false and isAiming is true, so no pull
		// is sent. On the next frame both are true, and the trigger is pulled if the rotater
		// reports isAimed.
		bool validCanShoot = (myHUD.IsFiring && myRotater.isAimed && (myRotater.isAiming == wasAiming) && canShootFromStatus);
		if(validCanShoot != canShoot && !isDead)
		{
			if(validCanShoot)
				currentGun.SendMessage("OnPullTrigger");
			else
				currentGun.SendMessage("OnReleaseTrigger");
			canShoot = validCanShoot;
		}
		if(!isDead && !isHopping)
		{
			SetMotorDirection(transform.rotation*moveDirection);
			myRotater.inputMoveDirection = transform.rotation*moveDirection;
		}
		else
		{
			SetMotorDirection(new Vector3(0,0,0));
			myRotater.inputMoveDirection = new Vector3(0,0,0);
		}

		if(myRotater.TargetStatusChanged)
		{
		}

		// Energy grows by deltaTime times rechargeRate and is clamped to the range 0 to maxEnergy.
		// For example, 10 per second over a 0.02 s frame adds 0.2.
		if(isCharging())
		{
			secondaryWeapon.energy += Time.deltaTime * secondaryWeapon.rechargeRate;
			if(secondaryWeapon.energy > secondaryWeapon.maxEnergy) secondaryWeapon.energy = secondaryWeapon.maxEnergy;
			if(secondaryWeapon.energy < 0) secondaryWeapon.energy = 0;
			(HUD.Instance as ShootingHUD).OnEnergyChange(secondaryWeapon.energy/secondaryWeapon.maxEnergy);
		}

		// Each frame the position jitters within a sphere of radius shake_intensity. With
		// camShake(0.1, 0.01) the shake lasts about ten frames.
		if (shake_intensity > 0)
		{	
			
			characterCamera.transform.position = originPosition + UnityEngine.Random.insideUnitSphere * shake_intensity;
			characterCamera.transform.rotation = new Quaternion(
				originRotation.x + UnityEngine.Random.Range(-shake_intensity,shake_intensity)*.2f,
				originRotation.y + UnityEngine.Random.Range(-shake_intensity,shake_intensity)*.2f,
				originRotation.z + UnityEngine.Random.Range(-shake_intensity,shake_intensity)*.2f,
				originRotation.w + UnityEngine.Random.Range(-shake_intensity,shake_intensity)*.2f);
			shake_intensity -= shake_decay;
		}
		
    }

	/// <summary>
	/// Only the CharacterMotor input is scaled by the attack slow factor. In both branches the
	/// joystick animation is on only when the x or z input is non-zero, so moveJoystick must be set
	/// whenever either motor exists.
	/// </summary>
	void SetMotorDirection(Vector3 inputDirection)
	{
		if (motor != null)
		{
			motor.inputMoveDirection = slowFactorForAttack * inputDirection;
			if(motor.inputMoveDirection.x != 0 || motor.inputMoveDirection.z != 0)
			{
				moveJoystick.playAnimation = true;
			}
			else
			{
				moveJoystick.playAnimation = false;
			}
		}
		else if(boatMotor != null)
		{
			boatMotor.inputMoveDirection = inputDirection;
			if(boatMotor.inputMoveDirection.x != 0 || boatMotor.inputMoveDirection.z != 0)
			{
				moveJoystick.playAnimation = true;
			}
			else
			{
				moveJoystick.playAnimation = false;
			}
		}
	}

	/// <summary>
	/// Radius used by countNearEnemies and drawn by OnDrawGizmos.
	/// </summary>
	public float slice_radius = 35;

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(transform.position, slice_radius);
	}

	/// <summary>
	/// Runs after Update. When not hopping, each frame the spine eases toward the twitch offset at
	/// 8·deltaTime and the offset itself decays toward zero at 2·deltaTime; at 0.02 s per frame
	/// that is 16% and 4% of the gap. The scale eases toward scaleDestination at 4·deltaTime.
	/// </summary>
	void LateUpdate()
	{
		transform.rotation = fixedOrientation;
		if(isHopping)
		{
			transform.position = hoppingWall.GetHoppingPosition(transform.position, Time.deltaTime);
			if(hoppingWall.IsHopComplete(transform.position))
			{
				isHopping = false;
			}
		}
		else if(techSpine != null)
		{
			Vector3 agressConstLEA = techSpine.localEulerAngles;
			agressConstLEA.x = Mathf.LerpAngle(agressConstLEA.x, technicalSpineOverrideLEA.x, 8 * Time.deltaTime);
			agressConstLEA.y = Mathf.LerpAngle(agressConstLEA.y, technicalSpineOverrideLEA.y, 8 * Time.deltaTime);
			agressConstLEA.z = Mathf.LerpAngle(agressConstLEA.z, technicalSpineOverrideLEA.z, 8 * Time.deltaTime);
			techSpine.localEulerAngles = agressConstLEA;

			technicalSpineOverrideLEA.x = Mathf.LerpAngle(technicalSpineOverrideLEA.x, 0f, 2 * Time.deltaTime);
			technicalSpineOverrideLEA.y = Mathf.LerpAngle(technicalSpineOverrideLEA.y, 0f, 2 * Time.deltaTime);
			technicalSpineOverrideLEA.z = Mathf.LerpAngle(technicalSpineOverrideLEA.z, 0f, 2 * Time.deltaTime);
		}

		overridingAnimation.transform.localScale = Vector3.Lerp(overridingAnimation.transform.localScale, scaleDestination * Vector3.one, 4f * Time.deltaTime);
	}
	
	/// <summary>
	/// Passes the received aim transform on to the rotater.
	/// </summary>
	void OnAimSet(Transform aim)
	{
		myRotater.aim = aim;
	}
	
	/// <summary>
	/// When the secondary runs dry, the character falls back to the primary weapon.
	/// </summary>
	void OnWeaponDrained()
	{
		OnChangeWeapon(WeaponStats.WEAPON_TYPE.PRIMARY);
	}
	
	/// <summary>
	/// Layer 3 plays above the lower animation layers, and resetting the time to 0 restarts a clip
	/// that is already playing.
	/// </summary>
	void OnAnimationOverride(string clipName)
	{
		overridingAnimation[clipName].layer = 3;
		overridingAnimation[clipName].time = 0f;
		overridingAnimation.Play( clipName );
		lastOverrideAnimation = clipName;
	}
	
	/// <summary>
	/// Polls every 0.1 s. If both requests are set, slot 0 wins, and clearing both flags at the end
	/// drops the slot-1 request. Throwables and captures wait until aimed, then spawn a projectile;
	/// other items apply their heal and show a one-second effect on the rotater.
	/// </summary>
	IEnumerator AutoConsume()
	{
		int consumableNumber = -1;
		while(true)
		{
			if(usingConsumable1)
			{
				consumableNumber = 0;
			}else if (usingConsumable2)
			{
				consumableNumber = 1;
			}
			if(consumableNumber != -1)
			{
				// The slot index maps straight into the account's equipped list. consumablePrefabs
				// was built only from non-empty IDs, so the prefab is found by the item's place in
				// equippedConsumables.
				string thisConsumableID = AccountManager.Instance.EquippedConsumables[consumableNumber];
				ConsumableData thisConsumableData = GameDataManager.Instance.items[thisConsumableID];
				// If the same item fills both slots, IndexOf returns the first match, which holds
				// the same prefab anyway.
				GameObject thisConsumablePrefab = consumablePrefabs[equippedConsumables.IndexOf(thisConsumableData)];
				Debug.Log ("Using consumable in slot: " + consumableNumber + " -> " + thisConsumableID);
			
				if((thisConsumableData.itemType == ConsumableType.PROJECTILE_THROWABLE) || (thisConsumableData.itemType == ConsumableType.CAPTURE))
				{
					// The request flags stay set during this wait, so Update keeps isAiming true
					// until the rotater reports isAimed.
					while(!myRotater.isAimed)
					{
						yield return new WaitForSeconds(0.1f);
					}

					AccountManager.Instance.RemoveConsumable(thisConsumableID, 1);

					// The projectile spawns at the rotater, raised by upDisplacement along its up
					// axis, and faces the same way as the rotater.
					GameObject newThrowableConsumableSpawn = Instantiate(thisConsumablePrefab, myRotater.transform.position+thisConsumableData.upDisplacement*myRotater.transform.up, myRotater.transform.rotation) as GameObject;
					newThrowableConsumableSpawn.SendMessage("Init", thisConsumableData.toProjectileData(), SendMessageOptions.DontRequireReceiver);
					myHUD.UpdateConsumableAmount(consumableNumber, AccountManager.Instance.ConsumablesState[thisConsumableID].count);
				}
				else
				{
					AccountManager.Instance.RemoveConsumable(thisConsumableID, 1);
					myHUD.UpdateConsumableAmount(consumableNumber, AccountManager.Instance.ConsumablesState[thisConsumableID].count);
					switch(thisConsumableData.itemType)
					{
					// HEAL_HEALTH adds amount as raw points, while HEAL_BOTH treats amount as a
					// fraction. For example, 0.25 of a 500 maximum adds 125 health and a quarter
					// of maxEnergy.
					case ConsumableType.HEAL_HEALTH:
						OnGiveHealth((thisConsumableData.amount));
						break;
					case ConsumableType.HEAL_ENERGY:
						OnGiveEnergyPercent(thisConsumableData.amount);
						break;
					case ConsumableType.HEAL_BOTH:
						OnGiveHealthPercent(thisConsumableData.amount);
						OnGiveEnergyPercent(thisConsumableData.amount);
						break;
					}
					GameObject newConsumableSpawn = Instantiate(thisConsumablePrefab) as GameObject;
					
					
					newConsumableSpawn.transform.parent = myRotater.transform;
					newConsumableSpawn.transform.localPosition = Vector3.zero;
					newConsumableSpawn.transform.localRotation = Quaternion.identity;
					Destroy(newConsumableSpawn, 1f);
				}
				
				if (!String.IsNullOrEmpty(thisConsumableData.soundOnConsume))
				{
					SoundManager.Instance.PlayClipAtPoint((ResourceManager.Instance.Load("audio/sfx/" + thisConsumableData.soundOnConsume) as AudioClip), Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
				}
				
			//Revert values to defaults for next consumable to use
				usingConsumable1 = false;
				usingConsumable2 = false;
				consumableNumber = -1;

			}

			yield return new WaitForSeconds(.1f);
		}
	}

	/// <summary>
	/// Pushes non-kinematic rigidbodies horizontally away at a speed of pushFactor. Hits where the
	/// character is moving steeply downward (y below -0.3), such as landing on a body, are ignored.
	/// </summary>
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		Rigidbody body = hit.collider.attachedRigidbody;
		
		if (body == null || body.isKinematic)
			return;
		
		if (hit.moveDirection.y < -0.3F)
			return;
		
		Vector3 pushDirection = (body.transform.position - transform.position) ;
		pushDirection.y = 0;
		pushDirection.Normalize();
		
		
		Debug.DrawLine(body.position, body.position+pushDirection*pushFactor, Color.green);
		body.velocity = pushDirection * pushFactor;
	}

	/// <summary>
	/// Refuses primary on a boat, and refuses secondary when its energy is 0 or less or it is
	/// missing or unnamed. When one of these refusals applies, the selection, gun and HUD are left
	/// unchanged.
	/// </summary>
	public void OnChangeWeapon(WeaponStats.WEAPON_TYPE newWeaponType)
	{
		if(boatMotor != null && newWeaponType == WeaponStats.WEAPON_TYPE.PRIMARY)
		{
			Debug.LogWarning("This is a boat, you don't have a primary weapon to change to");
			return;
		}

		if(newWeaponType == WeaponStats.WEAPON_TYPE.SECONDARY && secondaryWeapon != null && secondaryWeapon.energy <= 0)
		{
			Debug.LogWarning("Out of energy");
			return;
		}

		if(newWeaponType == WeaponStats.WEAPON_TYPE.SECONDARY)
		{
			if(secondaryWeapon == null || secondaryWeapon.name == string.Empty)
			{
				Debug.LogWarning("No secondary weapon reverting");
				return;
			}
		}

		//stop the last override animation
		if(overridingAnimation[lastOverrideAnimation] != null)
			overridingAnimation.Stop(lastOverrideAnimation);

		//set current weapon
		currentlySelectedWeapon = newWeaponType;

		//release trigger, will pull once its ready
		canShoot = false;
		
		//Instantiate new gun prefab
		currentGun = Config.SetWeapon(currentWeapon.name);
		// Initialize is sent only if the new gun is active in the hierarchy. InitializeWeapon and
		// carOutTransition send the same message.
		if(currentGun.activeInHierarchy)
		{
			currentGun.SendMessage("Initialize", currentWeapon);
		}

		//call hud to change ui
		if(myHUD != null)
		{
			// The second argument is true only when switching to the primary weapon.
			myHUD.goToWeapon(newWeaponType, (newWeaponType == WeaponStats.WEAPON_TYPE.PRIMARY));
		}
	}

	void InitializeWeapon()
	{
		currentGun.SendMessage("Initialize", currentWeapon);
	}

	/// <summary>
	/// Each secondary shot moves the start of the recharge cooldown later, so energy does not
	/// recharge during sustained fire.
	/// </summary>
	void SecondaryWeaponFired()
	{
		lastSecondaryWeaponFireTime = Time.time;
	}

	/// <summary>
	/// For example, a shot at t=10 with a rechargeCooldown of 2 starts charging at t=12.
	/// </summary>
	bool isCharging()
	{
		return lastSecondaryWeaponFireTime > 0 && Time.time >= lastSecondaryWeaponFireTime + secondaryWeapon.rechargeCooldown;
	}

	/// <summary>
	/// Health is capped at maxHealthPoints; negative amounts are not floored here.
	/// </summary>
	public void OnGiveHealth(float amount)
	{
		healthPoints += amount;
		healthPoints = healthPoints > (maxHealthPoints) ? (maxHealthPoints) : healthPoints;
		if (myHUD != null)
		{
			myHUD.OnHealthChange(healthPoints/tenHealthSize);
		}
	}

	/// <summary>
	/// amount is a fraction of maximum health; 0.5 of a 500 maximum adds 250.
	/// </summary>
	public void OnGiveHealthPercent(float amount)
	{
		OnGiveHealth((maxHealthPoints)*(amount));
	}

	/// <summary>
	/// amount is a fraction of maxEnergy, and the result is clamped to the range 0 to maxEnergy.
	/// Nothing happens without a secondary weapon.
	/// </summary>
	public void OnGiveEnergy(float amount)
	{
		if(secondaryWeapon == null)
		{
			return;
		}
		secondaryWeapon.energy = Mathf.Clamp(secondaryWeapon.energy + secondaryWeapon.maxEnergy*amount, 0f, secondaryWeapon.maxEnergy);
		if (myHUD != null)
		{
			myHUD.OnEnergyChange(secondaryWeapon.energy /  secondaryWeapon.maxEnergy);
		}
	}

	public void OnGiveEnergyPercent(float amount)
	{
		if(secondaryWeapon == null)
		{
			return;
		}
		// The bonus is passed as a fraction of maximum energy, and OnGiveEnergy multiplies it
		// by maxEnergy. With max 100 and amount 0.2, the gain is 20.
		OnGiveEnergy(amount);
	}

	/// <summary>
	/// Runs an action after a delay in seconds.
	/// </summary>
	private IEnumerator Delayed(float delay, System.Action act)
	{
		yield return new WaitForSeconds(delay); act();
	}
	/// <summary>
	/// Works like GrabPickups, but uses the POWERUP_COIN_MAGNET_RADIUS and pulls only rewards whose
	/// myName contains "CoinDrop". OnStatusEffectChange starts and stops it by name, and
	/// deathAndResurrection restarts it if the magnet is still active.
	/// </summary>
	private IEnumerator magnetizeCoins()
	{
		Transform myTransform = transform;
		coinMagnetDistance = GameDataManager.Instance.floatConstants["POWERUP_COIN_MAGNET_RADIUS"];
		while(!isDead)
		{
			Collider[] rewardColliders = Physics.OverlapSphere(myTransform.position, coinMagnetDistance,~LayerMask.NameToLayer("Rewards"));
			if(rewardColliders.Length > 0)
			{
				foreach(Collider rewardCollider in rewardColliders)
				{
					RewardPickup reward = rewardCollider.GetComponent<RewardPickup>();
					if (reward != null && !reward.hasTarget && reward.canBePulled && reward.myName.Contains("CoinDrop"))
					{
						reward.MoveToTarget(transform);
					}
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
		
	}

	/// <summary>
	/// Rebuilds everything that depends on status effects from the stacker's modified stats: effect
	/// flags and particles, attack ability, damage vulnerability, scale, weapon stats and motor
	/// speed.
	/// </summary>
	private void OnStatusEffectChange()
	{
		CharacterStats newStats = myStacker.GetModifiedStats(myBaseStats);

		bool wasStarPower = isStarPower;
		bool wasSpeedBoost = isSpeedBoost;
		bool wasStealth = isStealth;
		bool wasCoinMagnet = isCoinMagnet;
		bool wasDoubleDamage = isDoubleDamage;
		
		// All flags are cleared before the active list is read, so effects that have ended switch
		// off. Unrecognised effect names are ignored.
		isStarPower = isSpeedBoost = isStealth = isCoinMagnet = isDoubleDamage = false;
		
		foreach(string effect in myStacker.GetActiveStatusEffects())
		{
			switch(effect)
			{
				case "starPower":
					isStarPower = true;
					break;
				case "speedBoost":
					isSpeedBoost = true;
					break;
				case "stealth":
					isStealth = true;
					break;
				case "coinMagnet":
					isCoinMagnet = true;
					break;
				case "doubleDamage":
					isDoubleDamage = true;
					break;
			}
		}
		
		// Emission is changed only when a flag flips, so repeating a call with the same effects
		// leaves the particles untouched.
		if(!wasStarPower && isStarPower)
		{
			ParticleSystem[] systems = starPowerEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = true;
			}

			starPowerEffect.enableEmission = true;
		}else if(wasStarPower && !isStarPower)
		{
			ParticleSystem[] systems = starPowerEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = false;
			}

			starPowerEffect.enableEmission = false;
		}
		
		if(!wasSpeedBoost && isSpeedBoost)
		{
			ParticleSystem[] systems = speedBoostEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = true;
			}

			speedBoostEffect.enableEmission = true;
		}else if(wasSpeedBoost && !isSpeedBoost)
		{
			ParticleSystem[] systems = speedBoostEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = false;
			}

			speedBoostEffect.enableEmission = false;
		}

		if(!wasStealth && isStealth)
		{
			ParticleSystem[] systems = stealthEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = true;
			}

			stealthEffect.enableEmission = true;
		}else if(wasStealth && !isStealth)
		{
			ParticleSystem[] systems = stealthEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = false;
			}

			stealthEffect.enableEmission = false;
		}

		if(!wasCoinMagnet && isCoinMagnet)
		{
			ParticleSystem[] systems = magnetEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = true;
			}

			magnetEffect.enableEmission = true;
			// The magnet coroutine is started by name so the matching StopCoroutine below can end
			// it.
			StartCoroutine("magnetizeCoins");
		}else if(wasCoinMagnet && !isCoinMagnet)
		{
			ParticleSystem[] systems = magnetEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = false;
			}

			magnetEffect.enableEmission = false;
			StopCoroutine("magnetizeCoins");
		}

		if(!wasDoubleDamage && isDoubleDamage)
		{
			ParticleSystem[] systems = damageBoostEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = true;
			}

			damageBoostEffect.enableEmission = true;
		}else if(wasDoubleDamage && !isDoubleDamage)
		{
			ParticleSystem[] systems = damageBoostEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem system in systems)
			{
				system.enableEmission = false;
			}

			damageBoostEffect.enableEmission = false;
		}

		// This overwrites damageAttenuator, including a zero set by MakeInvincible.
		canShootFromStatus = newStats.AbilityToAttack;
		damageAttenuator = newStats.DamageVulnerability;

		// Sent on every status change, not only when a flag flips: the trigger is held while star
		// power is active.
		if(invincibilityKillamajig != null)
		{
			if(isStarPower)
			{
				invincibilityKillamajig.SendMessage("OnPullTrigger");
			}
			else
			{
				invincibilityKillamajig.SendMessage("OnReleaseTrigger");
			}
		}

		scaleDestination = newStats.Scale;
		if(myMoAnimator != null)
		{
			myMoAnimator.ScaleWalkRunCycles(newStats.Scale);
		}

		cachedAttackSpeedMod = newStats.attackSpeed;
		cachedDamageMod = newStats.attackPower;

		// The stats are reset before multiplying so modifiers do not stack. For example, a damage
		// of 10 with attackPower 2 gives 20, and a later change to attackPower 1 resets it to 10
		// and gives 10.
		ResetWeaponStats();

		primaryWeapon.fireRate *= cachedAttackSpeedMod;
		primaryWeapon.cooldownPeriod /= cachedAttackSpeedMod;
		primaryWeapon.damage *= cachedDamageMod;

		if(secondaryWeapon != null)
		{
			secondaryWeapon.fireRate *= cachedAttackSpeedMod;
			secondaryWeapon.cooldownPeriod /= cachedAttackSpeedMod;
			secondaryWeapon.damage *= cachedDamageMod;
		}

		if(motor != null)
		{
			// InitializeMotor resets the motor's top speeds to the character's base speed, so the
			// multiply below applies the status speed once. The two acceleration values are
			// rebuilt from the values saved at Awake.
			InitializeMotor();
			motor.movement.maxForwardSpeed *= newStats.speed;
			motor.movement.maxSidewaysSpeed *= newStats.speed;
			motor.movement.maxBackwardsSpeed *= newStats.speed;
			motor.movement.maxGroundAcceleration = baseGroundAcceleration * newStats.speed;
			motor.movement.maxAirAcceleration = baseAirAcceleration * newStats.speed;
		}
		else if(boatMotor != null)
		{
			// The boat receives the speed factor directly instead of rebuilt speeds.
			boatMotor.SetSpeedFactor(newStats.speed);
		}
	}

	/// <summary>
	/// Only records the effect in the stacker.
	/// </summary>
	private void OnStatusEffect(string effect)
	{
		myStacker.AddStatusEffect(effect);
	}

	/// <summary>
	/// Damage is the amount times the attenuator, and 0 or less returns before any effect.
	/// playerAlive is read before health is subtracted, so the death steps run only on the hit that
	/// crosses zero. The HUD is updated at the end, except for the FTUE early return.
	/// </summary>
	void OnTakeDamage(DamageEvent damageEvent)
	{
		var damage = damageEvent.damageAmount * damageAttenuator;
		if(damage<=0)
		{
			return;
		}

		// The player-damage tutorial is triggered once the account level reaches the first-aid
		// item's minimum level and the tutorial has not been seen.
		if(AccountManager.Instance.Level >= GameDataManager.Instance.items["item_firstAid"].minLevel &&
		  TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.PLAYER_DAMAGE_TUTORIAL))
		{
			Debug.LogWarning("Trying to start Player Damage tutorial");
			if(HUD.Instance != null)
			{
				HUD.Instance.SendMessage("OnTutorialTriggered", TutorialManager.TUTORIAL_STEPS.PLAYER_DAMAGE_TUTORIAL, SendMessageOptions.RequireReceiver);
			}
		}

		GameObject damageBurstEffect = Instantiate(ResourceManager.Instance.Load("Prefabs/Effects/FX_PLAYER_DAMAGE4"), transform.position + 30 * Vector3.up, transform.rotation) as GameObject;
		Destroy(damageBurstEffect, 3f);

		bool playerAlive = this.healthPoints > 0;


		if(!invincible)
		{
			healthPoints -= damage;
		}

		// The previous x and y offsets are flipped, then a random kick between half and all of
		// PLAYER_TWITCH_ON_DAMAGE is added, negative on x and positive on y. Each axis is clamped
		// to plus or minus that maximum, so repeated hits alternate direction.
		if(techSpine != null)
		{
			technicalSpineOverrideLEA.x = -technicalSpineOverrideLEA.x;
			technicalSpineOverrideLEA.y = -technicalSpineOverrideLEA.y;

			var maxTwitchAmount = GameDataManager.Instance.floatConstants["PLAYER_TWITCH_ON_DAMAGE"];
			var minTwitchAmount = maxTwitchAmount / 2.0f;

			technicalSpineOverrideLEA.x += -UnityEngine.Random.Range(minTwitchAmount, maxTwitchAmount);
			technicalSpineOverrideLEA.y += UnityEngine.Random.Range(minTwitchAmount, maxTwitchAmount);

			technicalSpineOverrideLEA.x = Mathf.Clamp(technicalSpineOverrideLEA.x, -maxTwitchAmount, maxTwitchAmount);
			technicalSpineOverrideLEA.y = Mathf.Clamp(technicalSpineOverrideLEA.y, -maxTwitchAmount, maxTwitchAmount);
			technicalSpineOverrideLEA.z = Mathf.Clamp(technicalSpineOverrideLEA.z, -maxTwitchAmount, maxTwitchAmount);
		}

		// Only negative health is handled here. For example, 20 health taking 20 damage leaves
		// exactly 0, which skips this block but still counts as death below.
		if(healthPoints < 0)
		{
			// NEVER DIE in FTUE
			if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
			{
				// Returning here also skips the HUD update for this hit.
				healthPoints = 1;
				return;
			}
			else
			{
				healthPoints = 0;
			}
		}

		// FTUE player Dead TUT
		if(playerAlive && healthPoints <= 0)
		{
			if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.PLAYER_DEATH_TUTORIAL))
			{
				Debug.LogWarning("Trying to start Player Death tutorial");
				if(HUD.Instance != null)
				{
					HUD.Instance.SendMessage("OnTutorialTriggered", TutorialManager.TUTORIAL_STEPS.PLAYER_DEATH_TUTORIAL, SendMessageOptions.RequireReceiver);
				}
			}

			if (currentGun != null)
			{
				currentGun.SendMessage("OnReleaseTrigger");
			}
			RegimentRunner.Instance.PlayerKilled();
						
			// Reports a dravotix_death gameplay event with the source's name, both positions and
			// the HUD timer text. This reads damageSourceGameObject, so the damage event must
			// carry a source.
			OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("dravotix_death", damageEvent.damageSourceGameObject.name, transform.position.ToString(), damageEvent.damageSourceGameObject.transform.position.ToString(), "during_battle", (HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);
		}

		if (myHUD != null)
		{
			myHUD.OnHealthChange(healthPoints/tenHealthSize);
			// The pulsed heart is the floor of hearts times the health fraction, clamped to the
			// range 0 to 19. For example, 5 hearts at 230/500 gives floor(2.3) = 2.
			myHUD.OnHealthHeartsPulse(Mathf.Clamp(Mathf.FloorToInt(healthHearts*(healthPoints/maxHealthPoints)),0,19));
		}
	}

	/// <summary>
	/// Rewards are spaced evenly around a circle, each at a random radius between the two bounds.
	/// For example, 4 coins sit at angles 0, π/2, π and 3π/2. x and z are truncated toward zero to
	/// whole units and y is the player's height. A count of 0 spawns nothing.
	/// </summary>
	void spawnCoinsAroundPlayer(int number, float minRadius, float maxRadius, Vector3 center)
	{
		float angleStep = 2*(float)Math.PI/number;
		for(int i=0; i<number; i++)
		{
			float theta = angleStep*i;
			float distribution = UnityEngine.Random.Range(minRadius, maxRadius);
			int x = (int)(center.x + distribution * Mathf.Cos(theta));
			int z = (int)(center.z + distribution * Mathf.Sin(theta));

			if(rewardPrefab)
			{
				GameObject spawnedReward = Instantiate(rewardPrefab, new Vector3(x, transform.position.y, z), transform.rotation) as GameObject;
				RewardPickup reward = spawnedReward.GetComponent<RewardPickup>();
				// Not pullable, so GrabPickups does not draw the coins straight back to the
				// player.
				reward.canBePulled = false;
			}
			else
			{
				Debug.LogError("no rewardPrefab set on playerCharacter: " + name);
			}
		}
	}

	/// <summary>
	/// Plays the death clip, invincible and marked dead, and scatters coins. After 2.5 s the clip
	/// plays backward at speed -1 and the player revives. Full health and a camera shake follow. A
	/// ping-pong blink on layer 4 lasts invincibilitySecs, after which the clip speed and damage
	/// return to normal.
	/// </summary>
	IEnumerator deathAndResurrection()
	{
		isDead = true;
		invincible = true;
		OnAnimationOverride("player_death");
		spawnCoinsAroundPlayer(coinsToSpawn, minRadius, maxRadius, transform.position);

		yield return new WaitForSeconds(2.5f);
		overridingAnimation["player_death"].speed = -1f;
		overridingAnimation.Play("player_death");
		isDead = false;
		// GrabPickups' loop ended while isDead was true, so it has to be started again.
		StartCoroutine("GrabPickups");
		if(isCoinMagnet) StartCoroutine("magnetizeCoins");
		handlePlayerRespawn();
		overridingAnimation["player_invincible"].layer = 4;
		overridingAnimation["player_invincible"].time = 0f;
		overridingAnimation["player_invincible"].wrapMode = WrapMode.PingPong;
		overridingAnimation.Play("player_invincible");
		yield return new WaitForSeconds(invincibilitySecs);
		overridingAnimation.Stop("player_invincible");
		overridingAnimation["player_death"].speed = 1f;
		invincible = false;
	}

	/// <summary>
	/// Heals to full (OnGiveHealth caps the amount), places the respawn explosion, unpauses the
	/// game and starts a shake of about ten frames.
	/// </summary>
	void handlePlayerRespawn()
	{
		OnGiveHealth(maxHealthPoints);
		GameObject flash = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Projectiles/RespawnExplosion");
		flash.transform.position = transform.position;
		PopupManager.Instance.unpauseGame();
		camShake(.1f,.01f);
	}
	/// <summary>
	/// Captures the current camera pose as the centre of the shake, so characterCamera must be set.
	/// </summary>
	public void camShake(float intensity, float decay)
	{
		originPosition = characterCamera.transform.position;
		originRotation = characterCamera.transform.rotation;
		shake_intensity = intensity;
		shake_decay = decay;
	}

	/// <summary>
	/// Toggles between the two weapons. If OnChangeWeapon refuses, the selection stays as it was.
	/// </summary>
	public void swapWeapon()
	{
		if(currentlySelectedWeapon == WeaponStats.WEAPON_TYPE.PRIMARY)
		{
			OnChangeWeapon(WeaponStats.WEAPON_TYPE.SECONDARY);
		}
		else
		{
			OnChangeWeapon(WeaponStats.WEAPON_TYPE.PRIMARY);
		}
	}
	
	/// <summary>
	/// The index selects an account slot and must be within EquippedConsumables. Only slots 0 and 1
	/// set a request flag that AutoConsume will act on; other indices are still recorded and
	/// reported. Nothing happens unless the account holds the item.
	/// </summary>
	public void useConsumable(int consumableNumber)
	{
		Debug.Log("Attempting to use consumable " + consumableNumber);
		string thisConsumableID = AccountManager.Instance.EquippedConsumables[consumableNumber];
		if(AccountManager.Instance.HasConsumable(thisConsumableID))
		{
			switch(consumableNumber)
			{
			case 0:
				usingConsumable1  = true;
				break;
			case 1:
				usingConsumable2 = true;
				break;
			}

			RegimentRunner.Instance.recordConsumable(thisConsumableID);

			OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("use_consumable", thisConsumableID, transform.position.ToString(), transform.forward.ToString(), "during_battle", (HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);
		}
	}

	/// <summary>
	/// Counts the Zombie components under the spawn root that lie within slice_radius. Squared
	/// distances avoid a square root; for example, a radius of 35 is compared against 1225.
	/// </summary>
	public int countNearEnemies()
	{
		int count = 0;
		Zombie[] zombs = RegimentRunner.Instance.spawnRoot.GetComponentsInChildren<Zombie>();
		foreach(Zombie zom in zombs)
		{
			Vector3 directionToFollower = zom.transform.position - transform.position;
			float distToPowerUp = directionToFollower.sqrMagnitude;
			if(distToPowerUp < slice_radius*slice_radius)
			{
				count++;
			}
		}
		return count;
	}

}
