/*
 * Runs one enemy from spawn to death. Awake and the Initialize overloads set stats scaled by
 * player level, the target (player, installable or waypoint path), indicators and an optional boat
 * mode, and Start finishes setup and starts accepting damage. Update checks range to melee, shoot
 * or chase, toggles physics and decays the flee quota; OnTakeDamage applies hits, severs arms,
 * drives the mini-boss flee cycle and, on death, hands out XP, loot and a corpse. Status effects
 * go into a StatusStacker and come back through OnStatusEffectChange, which rescales speed, attack
 * and vulnerability. enemyData must be assigned before Start, which reads it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Zombie : MonoBehaviour
{
	/// <summary>
	/// Placeholder until Initialize replaces both healthPoints and maxHealthPoints with data scaled
	/// by player level.
	/// </summary>
	private const float DEFAULT_HEALTH = 50.0f;
	
	private float healthPoints = DEFAULT_HEALTH;
	/// <summary>
	/// Also the denominator for the boat health bar and for the arm-severing thresholds in
	/// OnTakeDamage.
	/// </summary>
	private float maxHealthPoints = DEFAULT_HEALTH; //used for the boss bar
    private float attackPower = 10.0f;
    /// <summary>
    /// Replaced by enemyData.attackRefreshPeriod in Initialize; read by both the player attack and
    /// the installable attack loop.
    /// </summary>
    private float attackRechargeTime = 0.8f;
    /// <summary>
    /// Squared once in Awake, so changing it later only affects the gizmo, not the range checks.
    /// </summary>
    public float  attackRadius = 2.0f;
    public string attackAnimationName = "ZombieAttack";
	
    /// <summary>
    /// Cached square so range checks compare against SqrMagnitude without a square root.
    /// </summary>
    private float attackRadiusSqr;
	
	public bool isBoat;
	/// <summary>
	/// Set by the private Initialize overload; turns on the flee quota, boss meter, quip mount and
	/// rage tint.
	/// </summary>
	public bool isSpecial; //aka isMiniBoss
	
	private bool isAttackReady = true;
    /// <summary>
    /// Starts true so OnTakeDamage ignores hits until Start clears it; set true again on death so a
    /// corpse cannot die twice.
    /// </summary>
    private bool isDead = true;
    private Animation attackAnim;

	private Transform quipMount;
	
    public GameObject hat;
	private GameObject deathPrefab;
    private GameObject severedRight;
    private GameObject severedLeft;
    public GameObject coinRewardPrefab;
	public GameObject brickRewardPrefab;
    private Transform leftShoulder;
    private Transform rightShoulder;
    private Transform techSpine;
	
    private bool isLeftSevered = false;
    private bool isRightSevered = false;

    /// <summary>
    /// Euler-angle offset written onto the spine bone each LateUpdate and damped back toward zero.
    /// </summary>
    private Vector3 technicalSpineOverrideLEA = Vector3.zero;
	
    // for knockback mechanic
    private GameObject nonPlayerTarget;
    /// <summary>
    /// Destroyed in boat mode, and disabled when a waypoint path drives the enemy instead.
    /// </summary>
    private SeekDynamic mySeeker;
	
    /// <summary>
    /// Squared distance inside which knockbackable enemies switch their rigidbody to non-kinematic.
    /// </summary>
    private float kinematicTriggerDistanceSqr;

    private int xpToGive;
	
	public EnemyData enemyData;
	
	private GUIStatusBar myHealthbar;
	
	private bool isSwarmer = false;
	
	/// <summary>
	/// Chance of targeting the installable instead of the player; a zero in the data falls back to
	/// a global constant.
	/// </summary>
	private float plotTargetProbability;
	
	private BoatMotor boatMotor;
	
	private string boatIdleName = "boat_idle";
	
	private Transform scalableMount;
	
	private StatusStacker myStacker;
	/// <summary>
	/// Identity stats handed to the stacker, which returns them with all active effects applied.
	/// </summary>
	private CharacterStats myBaseStats = CharacterStats.MultiplicativeIdentity;
	/// <summary>
	/// Multiplier on attackPower from status effects; both attack paths use it.
	/// </summary>
	private float attackStatusMod = 1.0f;
	/// <summary>
	/// Player damage taken since the last flee, decaying over time; exceeding fleeDmgLimit makes a
	/// special enemy flee.
	/// </summary>
	private float fleeDmg = 0.0f;
	private float fleeDmgDecay;
	private float fleeDmgLimit = 0.0f;
	private bool isFleeing = false;
	private bool isRaging = false;
	
	private List<ParticleSystem> specialParticles = new List<ParticleSystem>();
	private Color originalSpecialParticleColor;
	
	/// <summary>
	/// Multiplier on every incoming hit, refreshed from status effects.
	/// </summary>
	private float dmgVuln = 1.0f;
	/// <summary>
	/// Temporary object the seeker chases while fleeing; replaced on each new pick and removed in
	/// OnDestroy.
	/// </summary>
	private GameObject fleePoint;
	
	/// <summary>
	/// Pooled reward coin made by staggeredCoinandDeathSpawn; shown if loot rolls a coin, otherwise
	/// destroyed on death.
	/// </summary>
	private RewardCoins coin;
	
	/// <summary>
	/// Record which ranged mode ran last; stopAndShoot and stopShootingStartChasing flip them.
	/// </summary>
	private bool isShooting = false;
	private bool isChasing = false;
	public Animation overridingAnimation;
	private string lastOverrideAnimation = "";
	private GameObject currentGun;
	/// <summary>
	/// Runs before Start and before Initialize, so the stacker and seeker exist by the time data
	/// and effects arrive.
	/// </summary>
	private void Awake()
	{
		this.attackRadiusSqr = this.attackRadius*this.attackRadius;
		
		technicalSpineOverrideLEA = Vector3.zero;
		
		this.mySeeker = GetComponent<SeekDynamic>();		
		// Added here rather than in Start so status effects sent right after spawning have
		// somewhere to go.
		myStacker = gameObject.AddComponent<StatusStacker>();
		// Rate per second for the exponential decay of fleeDmg in Update.
		fleeDmgDecay = GameDataManager.Instance.floatConstants["SPECIAL_ENEMY_HEALTH_LOSS_DECAY"];
	}
	
	// Use this for initialization
	void Start ()
	{
		// Disabling the component skips Update and LateUpdate, and returning here leaves isDead
		// true, so OnTakeDamage ignores every hit.
		if(MapManager.Instance == null || MapManager.Instance.CurrentMapMode == MapMode.None) //Zombies shouldn't do much in the outpost
		{
			this.enabled = false;
			return;
		}
		
		// Counts this enemy on the shooting HUD; the death path sends the matching -1.
		if(HUD.Instance != null && HUD.Instance is ShootingHUD)
		{
			(HUD.Instance as ShootingHUD).OnTargetChange(1);
		}
		
		// Layer 2 lets the attack blend over locomotion, and WrapMode.Once makes each CrossFade
		// play it a single time.
		attackAnim = GetComponentInChildren<Animation>();
        if (attackAnim != null)
        {
            attackAnim[attackAnimationName].layer = 2;
            attackAnim[attackAnimationName].wrapMode = WrapMode.Once;
			// boatIdleName is chosen in enableBoatMode, so the boss boat idle plays only if
			// Initialize ran before Start.
			if(isBoat)
			{
				attackAnim.Play(boatIdleName);
			}
        }
		
		// Bones are found by name and may be missing; every later use checks for null.
		this.techSpine = ComplexGuiUtilities.FindRecursively(this.transform, "technical_spine");
		
		this.leftShoulder = ComplexGuiUtilities.FindRecursively(this.transform, "l_shoulder");
        this.rightShoulder = ComplexGuiUtilities.FindRecursively(this.transform, "r_shoulder");

        // Ranged enemies get their gun here, which stopAndShoot and stopShootingStartChasing need.
        if (this.enemyData.isRanged)
        {
            SetWeapon();
        }
		
		// Squared once so Update can compare it against squared distances.
		float dist = GameDataManager.Instance.floatConstants["RIGIDBODY_KINEMATIC_DISTANCE"];
		this.kinematicTriggerDistanceSqr = dist*dist;

		// From this point OnTakeDamage accepts hits.
		isDead = false;
		
		// Paired with OnSpawnDestroyed in OnDestroy so parents can count live spawns.
		this.SendMessageUpwards("OnSpawnCreated", SendMessageOptions.DontRequireReceiver);
		
		//NOTE: only want to track in shooting HUD, which is "during battle"
		if (HUD.Instance is ShootingHUD)
		{
			OmnitureUtilities.Instance.OmnitureGameplayBattleEvent
				("spawn_enemy",
				enemyData.displayName,
				this.healthPoints.ToString(), 
				this.transform.position.ToString(), 
				"during_battle",
				(HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);
		}
	}
	
	/// <summary>
	/// Scales only the first child, the same transform Initialize uses as scalableMount.
	/// </summary>
	public void setScaleFromTheSheets(EnemyData data){
		this.transform.GetChild(0).localScale = data.scale * Vector3.one;		
	}
	
	/// <summary>
	/// Mini-boss setup: marks the enemy special, mounts the highlight effect, and keeps its first
	/// particle colour so the rage tint can be undone. It then runs the normal setup as a
	/// non-swarmer, with boat mode taken from the map.
	/// </summary>
	void Initialize(EnemyData data)
	{
		this.isSpecial = true;
		
		this.scalableMount =  this.transform.GetChild(0);
		
		this.scalableMount.localScale = Vector3.one;
		
		GameObject mount_pathIndicator = ComplexGuiUtilities.createMountedGameObjectFromResources("Effects/FX_HIGHLIGHT_MOUNTED", this.scalableMount);
		
		this.specialParticles = new List<ParticleSystem>( mount_pathIndicator.GetComponentsInChildren<ParticleSystem>() );
		// The blue fallback is never shown, since the tint loop has no particles to recolour.
		this.originalSpecialParticleColor = this.specialParticles.Count>0 ? this.specialParticles[0].startColor : Color.blue;
		
		Initialize(data, false, MapManager.Instance.useBoats);
	}
	
	/// <summary>
	/// Order matters: base health and attack come from data, then boat mode may replace health,
	/// then a waypoint path may replace health and attack again.
	/// </summary>
	public void Initialize(EnemyData data, bool swarm, bool isBoat)
	{
		this.isBoat = isBoat;
		this.isSwarmer = swarm;
		this.enemyData = data;
		
		// Ranged enemies loop a running torso clip on the override layer and are forced to show
		// the rare indicator; this writes to the passed EnemyData object itself.
		if(data.isRanged)
		{
			overridingAnimation["player_run_forward_torso"].wrapMode = WrapMode.Loop;
			OnAnimationOverride("player_run_forward_torso");
			data.usesRareIndicator = true;
		}
		
       if (hat != null)
       {
            if (this.enemyData.wearsHat)
            {
                hat.SetActive(true);
            }
            else
            {
                hat.SetActive(false);
            }
        }

		// Corpse and coin are built a little later, off this frame; see
		// staggeredCoinandDeathSpawn.
		StartCoroutine("staggeredCoinandDeathSpawn", data);

        // A limb prefab is loaded only if the manifest lists it; without it that arm is never
        // severed.
        string pathForRightArm = String.Format("Prefabs/Characters/{0}_severed_right_arm", data.prefabLocation);
        string pathForLeftArm = String.Format("Prefabs/Characters/{0}_severed_left_arm", data.prefabLocation);

        if (ResourcesManifest.Instance.FileExists(pathForRightArm))
        {
            this.severedRight = ResourceManager.Instance.Load(pathForRightArm, true) as GameObject;
        }
        if (ResourcesManifest.Instance.FileExists(pathForLeftArm))
        {
            this.severedLeft = ResourceManager.Instance.Load(pathForLeftArm, true) as GameObject;
        }
		
		// The mini-boss overload has already set scalableMount; plain enemies pick it up here.
		if(this.scalableMount == null)
		{
			this.scalableMount = this.transform.GetChild(0);
		}
		this.scalableMount.localScale = Vector3.one;
		
		// Specials already carry the highlight. Others get the rare effect, or, if they are not
		// swarmers, the path effect, but only after the tutorial, in shooting mode and on story
		// invasions.
		if(isSpecial == false)
		{
			if(data.usesRareIndicator){
				ComplexGuiUtilities.createMountedGameObjectFromResources("Effects/FX_HIGHLIGHT_RARE_MOUNTED", scalableMount);
			}
			else if(isSwarmer == false)
			{
				if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)){
					if(MapManager.Instance != null && MapManager.Instance.CurrentMapMode == MapMode.Shooting){
						if(RegimentRunner.Instance.currentInvasion.invasionType == InvasionData.InvasionType.STORY){
							ComplexGuiUtilities.createMountedGameObjectFromResources("Effects/FX_PATH_MOUNTED", scalableMount);	
						}						
					}
				}//don't want to show the Path icon until after the tutorial
			}
		}
		
        this.scalableMount.localScale = data.scale * Vector3.one;
		// Data health times a level curve: health 100 with factor 1.5 gives 150, and a quota of
		// 0.2 gives a flee limit of 30.
		this.maxHealthPoints = enemyData.health * GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_HEALTH_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
		this.healthPoints = this.maxHealthPoints;
		this.fleeDmgLimit = this.maxHealthPoints*GameDataManager.Instance.floatConstants["SPECIAL_ENEMY_HEALTH_LOSS_QUOTA"];
		
		if(isSpecial)
		{
			// The quip anchor sits 37 local units above the mount; the mount is already scaled, so
			// in world space that is 37 times data.scale.
			GameObject quipMountTemp = new GameObject("quipMount");
			this.quipMount = quipMountTemp.transform;
			this.quipMount.parent = this.scalableMount;
			this.quipMount.localPosition = Vector3.up*37f;
			
			// Health is full here, so the boss meter starts at 1.
			HUD.Instance.SendMessage("OnBossHealthMeterChange", this.healthPoints/this.maxHealthPoints, SendMessageOptions.DontRequireReceiver);	
		}
		
		this.attackPower = enemyData.attackDamage * GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_DMG_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
		this.attackRechargeTime = enemyData.attackRefreshPeriod;
		
		// Runs before enableBoatMode, which destroys the seeker.
		this.mySeeker.Initialize(enemyData);
		
		// Walking enemies give normal XP and raise the sphere collider to body height; boats set
		// their own XP and collider.
		if(!isBoat)
		{
			this.xpToGive = enemyData.xp;
			SphereCollider collider = this.collider as SphereCollider;
			collider.center = Vector3.up*27f;
		}
		else
		{
			enableBoatMode(data);
		}

        // Outpost-style maps stop here, with no target and no tutorial coroutine.
        if (MapManager.Instance.CurrentMapMode == MapMode.None)
        {
            return;
        }

		this.plotTargetProbability = data.plotTargetProbability;
		if(this.plotTargetProbability == 0.0f)
		{
			this.plotTargetProbability = GameDataManager.Instance.floatConstants["CHANCE_TO_TARGET_PLOT"];
		}

		// Boats and swarmers always chase the player. Otherwise a roll above the probability picks
		// the player: with 0.3, a roll of 0.5 goes for the player and 0.2 goes for the
		// installable.
		if (this.isBoat || isSwarmer || (UnityEngine.Random.Range(0f, 1f) > this.plotTargetProbability))
        {
            setTargetToPlayer();			
        }	
		else 
		{
			nonPlayerTarget = RegimentRunner.Instance.getCurrentTargetedInstallable();
			setTargetToMainTarget();
		}		
		
		// A waypoint path overrides the roll: the enemy aims at the installable, follows the path
		// with SeekWaypoints instead of the seeker, and takes targeted-invasion health and attack,
		// replacing the values set above, boat health included.
		if(!isSwarmer && MapManager.Instance != null)
		{	
			var pathBase = MapManager.Instance.currentInvasion.GetWaypointPath();
			if(pathBase != null){
				nonPlayerTarget = RegimentRunner.Instance.getCurrentTargetedInstallable();
				setTargetToMainTarget();
				SeekWaypoints seekWaypoints_PathBase = this.gameObject.AddComponent<SeekWaypoints>();
				seekWaypoints_PathBase.Initialize(pathBase, enemyData);
				mySeeker.enabled = false;

				this.maxHealthPoints = enemyData.targetedInvasionHealth* GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_HEALTH_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
				this.healthPoints = this.maxHealthPoints;
				this.attackPower = enemyData.targetInvasionAttackDamage * GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_DMG_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
			}
		}

		// Checked 0.1 s later; see tutorialTargetPlayer.
		StartCoroutine("tutorialTargetPlayer");
	}
	
	/// <summary>
	/// Prebuilds the corpse after 0.1 s and the coin after another 0.5 s, both inactive and added
	/// to the pool. If death comes first, OnTakeDamage makes the corpse itself and no coin exists.
	/// </summary>
	IEnumerator staggeredCoinandDeathSpawn(EnemyData data){
		yield return new WaitForSeconds(0.1f);
        deathPrefab = Instantiate(ResourceManager.Instance.Load(String.Format("Prefabs/Characters/{0}_dead", data.prefabLocation), true)) as GameObject;
        deathPrefab.SetActive(false);
        ObjectPool.Instance.addToGenericPool(this.deathPrefab);
		yield return new WaitForSeconds(0.5f);			
		
		// Made at the spawn position; on a coin drop it is moved to the corpse.
		GameObject cr = (GameObject) Instantiate(coinRewardPrefab, this.transform.position, this.transform.rotation);
		
		coin = cr.GetComponent<RewardCoins>();
		cr.SetActive(false);
		
		ObjectPool.Instance.addToGenericPool(cr);
	}
	
	/// <summary>
	/// Turns the enemy into a physics boat: removes navigation, disables the child MotionAnimator,
	/// uses boat health and XP, and hands movement to BoatMotor.
	/// </summary>
	void enableBoatMode(EnemyData data)
	{
		SphereCollider collider = this.collider as SphereCollider;
		
		this.xpToGive = enemyData.boatXP;
		
		Destroy(this.mySeeker);
		Destroy(this.GetComponent<NavMeshAgent>());
		this.GetComponentInChildren<MotionAnimator>().enabled = false;
		
	    this.healthPoints = enemyData.boatHealth;
		this.maxHealthPoints = enemyData.boatHealth;
	
		if (PlayerCharacter.Instance != null)
		{
        	// Uses the player's physic material so collisions between boats behave alike.
        	this.collider.material = PlayerCharacter.Instance.collider.material;
		}
		
        this.rigidbody.isKinematic = false;
        this.rigidbody.mass = GameDataManager.Instance.floatConstants["ENEMY_BOAT_MASS"];
        this.rigidbody.drag = 0.0f;
        this.rigidbody.angularDrag = 0.05f;
		// Height and all rotation are frozen, so physics can only push the boat across the water
		// plane.
		this.rigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;

		GameObject boatModel;
		Vector3 boatHealthBarOffset = Vector3.up*80.0f;
		// Miniboss groups get the larger boat: collider radius 70 instead of 50, and the bar at
		// 120 instead of 80.
		if(enemyData.enemyGroups.Contains("MINIBOSS") || enemyData.enemyGroups.Contains("MINIBOSS_STORY"))
		{
			boatModel = ComplexGuiUtilities.createMountedGameObjectFromResources("Prefabs/Vehicles/Miniboss_Boat",this.transform);
			collider.radius = 70.0f;
			collider.center = Vector3.up*70.0f;
			this.boatIdleName = "boss_boat_idle";	
			boatHealthBarOffset = Vector3.up*120.0f;
		}	
		else
		{
			boatModel = ComplexGuiUtilities.createMountedGameObjectFromResources("Prefabs/Vehicles/Enemy_Boat",this.transform);
			collider.radius = 50.0f;
			collider.center = Vector3.up*50.0f;
			this.boatIdleName = "boat_idle";			
		}		
		
		// Every child except the new boat is moved under the boat's mount_player anchor, keeping
		// its local pose.
		Transform mountPlayerAnchor = ComplexGuiUtilities.FindRecursively(boatModel.transform, "mount_player");
		foreach(Transform t in this.transform )
		{
			if(t != boatModel.transform)
			{
				Vector3 localPos = t.localPosition;
				Quaternion localRot = t.localRotation;
				t.parent = mountPlayerAnchor;
				t.localPosition = localPos;
				t.localRotation = localRot;
			}			
		}
		
		boatMotor = this.gameObject.AddComponent<BoatMotor>();
		boatMotor.Initialize(data.GetBoatMotorParameters());
		
		if(PlayerCharacter.Instance != null)
		{
			// Added only when a player exists; it gets the collider radius chosen above.
			EnemyBoat temp = this.gameObject.AddComponent<EnemyBoat>();
			temp.boatRadius = collider.radius;
		}
		
		// Only boats get this floating health bar; it faces the map camera and starts full, and
		// OnTakeDamage updates it.
		CameraFacingBillboard billboard = ComplexGuiUtilities.createGameObjectAndGetComponent<CameraFacingBillboard>("Prefabs/LifebarBillboard");
		ComplexGuiUtilities.SetLayerRecursively(billboard.gameObject, 1, true);
		billboard.transform.parent = this.transform;
		billboard.transform.localPosition = boatHealthBarOffset;
		billboard.cameraTransform = MapManager.Instance.mainCamera.transform;
		billboard.gameObject.AddComponent<SetRenderQueue>();
		
		this.myHealthbar = billboard.GetComponentInChildren<GUIStatusBar>();
		this.myHealthbar.updateCompletionStatus(1.0f);	
	}
	
	
	/// <summary>
	/// Runs for any destruction, not just death. Without options SendMessageUpwards requires a
	/// receiver, so OnBossDestroyed logs an error if no parent handles it.
	/// </summary>
	void OnDestroy()
	{
		if(fleePoint != null){
			Destroy(fleePoint);
		}
		
		if(isSpecial)
		{
			this.SendMessageUpwards("OnBossDestroyed");
		}
		
		if(!isSwarmer){
			this.SendMessageUpwards("OnRegMemberDestroyed", SendMessageOptions.DontRequireReceiver);
		}
		
		this.SendMessageUpwards("OnSpawnDestroyed", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Clearing nonPlayerTarget stops the destroyed-target check and trigger exit from pulling the
	/// enemy back to the installable.
	/// </summary>
	private void setTargetToPlayer()
	{
		if (PlayerCharacter.Instance != null){
        	mySeeker.target = PlayerCharacter.Instance.transform;
            nonPlayerTarget = null;
		}
	}
	
	/// <summary>
	/// Falls back to the player when there is no installable.
	/// </summary>
	private void setTargetToMainTarget()
	{
		if(nonPlayerTarget == null)
		{
			setTargetToPlayer();
		}
		else
		{			
			mySeeker.target = nonPlayerTarget.transform;
		}
	}
	
	/// <summary>
	/// Melee on the player. The cooldown starts when the swing starts, and damage lands at half the
	/// clip only if the player is still in range. For a 1.0 s clip and 0.8 s recharge, the hit
	/// lands at 0.5 s and the next swing can start at 0.8 s.
	/// </summary>
	private void OnTryAttack(GameObject target)
    {        
		if (isAttackReady) 
		{
        	isAttackReady = false;		
			StartCoroutine(Delayed(attackRechargeTime, () => {
				isAttackReady = true;	
            }));
			
			attackAnim.CrossFade(attackAnimationName);

			StartCoroutine(Delayed(attackAnim.GetClip(attackAnimationName).length/2, () => {
				if (PlayerCharacter.Instance != null && Vector3.SqrMagnitude(PlayerCharacter.Instance.transform.position - transform.position) < attackRadiusSqr){
	                DamageEvent toSend = new DamageEvent(DamageEvent.DamageSourceType.ENEMY_NORMAL, enemyData.id, attackPower * attackStatusMod, this.gameObject, this.transform.position);
	                target.SendMessage("OnTakeDamage", toSend, SendMessageOptions.DontRequireReceiver);
				}
            }));
		}
    }
	
	/// <summary>
	/// The flee quip shows only on the shooting HUD, anchored to the quip mount. Started by name so
	/// stopFleeing can stop it by name.
	/// </summary>
	private void startFleeing(){
		Debug.LogWarning("Starting Fleeing");
		
		if(HUD.Instance is ShootingHUD)
		{
			QuipData miniBossFlee = new QuipData();
			miniBossFlee.quipId = "mini_boss_flee";
			miniBossFlee.senderData = this.enemyData;
			miniBossFlee.trackableSource = this.quipMount;
			HUD.Instance.SendMessage("OnPlayEnemyQuip", miniBossFlee, SendMessageOptions.DontRequireReceiver);
		}	
		fleeDmg = 0.0f;
		StartCoroutine("KeepFleeing");
	}
	
	/// <summary>
	/// miniBossReturn is the effect OnStatusEffectChange reads as rage.
	/// </summary>
	private void stopFleeing(){
		Debug.LogWarning("Stopping Fleeing");
		
		StopCoroutine("KeepFleeing");
		setTargetToPlayer();
		OnStatusEffect("miniBossReturn");		
	}
	
	/// <summary>
	/// Every 0.2 s it picks a new flee point if there is none, the seeker is chasing something
	/// else, or the player is within the minimum flee distance minus 10. With a minimum of 300 that
	/// is 290, squared 84100.
	/// </summary>
	private IEnumerator KeepFleeing(){
		while(true){
			isFleeing = true;
			float minDist = GameDataManager.Instance.floatConstants["SPECIAL_ENEMY_FLEE_DISTANCE_MIN"]-10.0f;
			
			if(fleePoint == null || mySeeker.target != fleePoint.transform ||
				Vector3.SqrMagnitude(fleePoint.transform.position - PlayerCharacter.Instance.transform.position) < minDist*minDist)
			{
				pickNewFleeTarget();
			}
			
			yield return new WaitForSeconds(0.2f);	
		}
	}
	
	/// <summary>
	/// Asks for 3 spawn points between the minimum and maximum distance from the player and picks
	/// one at random. If none come back, the current flee point and target stay.
	/// </summary>
	private void pickNewFleeTarget(){
		List<Vector3> points = RegimentRunner.Instance.GetValidSpawnPoints(3, PlayerCharacter.Instance.transform.position, 
				GameDataManager.Instance.floatConstants["SPECIAL_ENEMY_FLEE_DISTANCE_MIN"],
				GameDataManager.Instance.floatConstants["SPECIAL_ENEMY_FLEE_DISTANCE_MAX"],
				0f
				);
		if(points.Count > 0){
			Vector3 spawnPoint = ComplexGuiUtilities.getRandomElement(points);
			
			if(fleePoint != null){
				Destroy(fleePoint);
			}
			
			fleePoint = new GameObject("fleeTarget");
			fleePoint.transform.parent = RegimentRunner.Instance.spawnPointRoot;
			fleePoint.transform.position = spawnPoint;
			
			mySeeker.target = fleePoint.transform;
		}
	}
	
	/// <summary>
	/// Rebuilds vulnerability, attack and speed from the stacker. Speed goes to whichever mover is
	/// active: the seeker, scaled by level (walk 10, level factor 1.2, status 0.5 gives 6), or
	/// BoatMotor, or SeekWaypoints.
	/// </summary>
	void OnStatusEffectChange(){
		
		CharacterStats modifiedStats = myStacker.GetModifiedStats( this.myBaseStats );
		dmgVuln = modifiedStats.DamageVulnerability;
		attackStatusMod = modifiedStats.AttackPower;
		
		if(mySeeker != null && mySeeker.enabled == true){
			float levelSpeedModifier = GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_SPEED_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
			mySeeker.Initialize(enemyData);
			mySeeker.SetSpeeds(enemyData.walkSpeed*levelSpeedModifier*modifiedStats.Speed, enemyData.rushSpeed*levelSpeedModifier*modifiedStats.Speed);
		}
		else if(this.boatMotor != null)
		{
			this.boatMotor.SetSpeedFactor(modifiedStats.Speed);
		}	
		else
		{
			SeekWaypoints waypointsSeeker = GetComponent<SeekWaypoints>();
			if(waypointsSeeker != null)
			{
				waypointsSeeker.SetSpeed(true, modifiedStats.Speed);
			}
		}
		
		// For mini-bosses, old and new flags are compared so flee start, flee end and rage start
		// each run once per change.
		if(isSpecial){
			bool oldFlee = isFleeing;
			bool oldRage = isRaging;
			
			this.isFleeing = myStacker.GetActiveStatusEffects().Contains("miniBossFlee");
			this.isRaging = myStacker.GetActiveStatusEffects().Contains("miniBossReturn");
			
			if(!oldFlee && isFleeing){
				startFleeing();
			}
			else if(oldFlee && !isFleeing){
				stopFleeing();
			}
			
			if(!oldRage && isRaging){
				setTargetToPlayer();
			}
			
			if(this.specialParticles.Count > 0)
			{
				foreach(ParticleSystem system in specialParticles)
				{
					// Red while raging, otherwise the colour saved at setup.
					system.startColor = isRaging == true ? Color.red : originalSpecialParticleColor;
				}
			}
			
		}//is Mini boss
	}
	
	/// <summary>
	/// Effects go only into the stacker; state changes are handled in OnStatusEffectChange.
	/// </summary>
	private void OnStatusEffect(string effect){
		myStacker.AddStatusEffect(effect);
	}
	
	private void OnStartDOT(DOTStats stats)
	{
		StartCoroutine(TakeDOTDamage(stats));
	}
	
	/// <summary>
	/// One event is built up front and sent dotTriggerCount times, 1/dotRate seconds apart: rate 2
	/// and count 4 give four hits 0.5 s apart. It ends early if the object is destroyed.
	/// </summary>
	IEnumerator TakeDOTDamage(DOTStats stats)
	{
		int runningCount = stats.dotTriggerCount; 
		DamageEvent toSend = new DamageEvent(DamageEvent.DamageSourceType.PLAYER_DOT_EVENT, this.name, stats.dotDamage, 
			this.gameObject, this.transform.position);
		while (runningCount > 0) {
           	yield return new WaitForSeconds(1.0f / stats.dotRate);
			OnTakeDamage(toSend);
			runningCount--;
		}
	}

    private void OnTakeDamage(DamageEvent damageEvent)
    {
        // What if an enemy gets shot after it "dies", but before die is called... if we do not make sure the enemy is alive then we end up
        // with double specials that go out
        if (isDead) {return;}
		
        // Until the tutorial is complete, any hit turns the enemy onto the player.
        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
        {
            setTargetToPlayer();
        }
        // In survival invasions, player damage pulls an enemy off its installable.
        if (damageEvent.isFromPlayerDamage() && RegimentRunner.Instance.currentInvasion.invasionType == InvasionData.InvasionType.SURVIVAL && nonPlayerTarget != null)
        {
            setTargetToPlayer();
        }
		
		float damageDealt = damageEvent.damageAmount*dmgVuln;
		
		// A short stall on each hit, skipped while fleeing so a fleeing mini-boss keeps running.
		if(!isFleeing)
		{
			mySeeker.Stall(0.1f);
		}

        // Story mini-bosses take turret damage times a constant; everything else loses the full
        // damageDealt.
        if (damageEvent.damageSourceType == DamageEvent.DamageSourceType.PLAYER_TURRET && enemyData.enemyType == "MINIBOSS_STORY")
        {
            this.healthPoints -= damageDealt * GameDataManager.Instance.floatConstants["BOSS_TURRET_DAMAGE_MULTIPLIER"];
        }
        else
        {
            this.healthPoints -= damageDealt;
        }
		
		// Only player damage taken while not fleeing counts. With limit 30 and a decayed total of
		// 25, a 10-point hit makes 35 and adds miniBossFlee.
		if(this.isSpecial && damageEvent.isFromPlayerDamage() && !isFleeing){
			fleeDmg += damageDealt;
			
			if(fleeDmg > fleeDmgLimit){
				OnStatusEffect("miniBossFlee"); //HACK-HACK! just setting this flag to true, but not damaging myself...
			}
		}
		
        // The ratio is sent unclamped and can drop below zero on the killing blow.
        if (isSpecial && damageEvent.isFromPlayerControlledSide())
        {
            HUD.Instance.SendMessage("OnBossHealthMeterChange", this.healthPoints / this.maxHealthPoints, SendMessageOptions.DontRequireReceiver);
        }
		
        // spawn blood particles
        GameObject gibs;
        // Pooled hit effect returned after 1 s; skipped if the pool has none free.
        gibs = ObjectPool.Instance.getObjectfromPool("FX_PLAYER_DAMAGE3(Clone)");
        if (gibs) {
            gibs.transform.position = this.transform.position + Vector3.up * 30f;
            gibs.transform.rotation = this.transform.rotation;
            ObjectPool.Instance.StartCoroutine(ObjectPool.Instance.returnToPool(gibs, 1.0f));
        }
        
		// The spine flips its current offset and adds a fresh kick, so repeated hits swing it back
		// and forth: (-10, 12) flips to (10, -12), and a kick of (-9, +11) gives (1, -1).
		if (this.techSpine != null)
        {
            // LEA swings
            technicalSpineOverrideLEA.x = -technicalSpineOverrideLEA.x;
            technicalSpineOverrideLEA.y = -technicalSpineOverrideLEA.y;

            // get technical spine reacting to deduction of health
            technicalSpineOverrideLEA.x += -UnityEngine.Random.Range(8.0f, 15.0f);
            technicalSpineOverrideLEA.y += UnityEngine.Random.Range(8.0f, 15.0f);
        }

		// The left arm goes below two thirds of max health, the right below one third, each once.
		// With max 150 these are 100 and 50, and one big hit can sever both.
		if (this.leftShoulder != null && this.severedLeft != null && !this.isLeftSevered && this.healthPoints < this.maxHealthPoints*2.0/3.0)
        {
            foreach (Renderer currentRenderer in leftShoulder.GetComponentsInChildren<Renderer>())
            {
                currentRenderer.enabled = false;
            }

            GameObject limb = Instantiate(this.severedLeft, leftShoulder.position, leftShoulder.rotation) as GameObject;
            limb.transform.localScale = this.enemyData.scale * Vector3.one;
            Destroy(limb, 10f);
            this.isLeftSevered = true;
        }
        if (this.rightShoulder != null && this.severedRight != null && !this.isRightSevered && this.healthPoints < this.maxHealthPoints/3.0f)
        {
            foreach (Renderer currentRenderer in rightShoulder.GetComponentsInChildren<Renderer>())
            {
                currentRenderer.enabled = false;
            }

            GameObject limb = Instantiate(this.severedRight, rightShoulder.position, rightShoulder.rotation) as GameObject;
            limb.transform.localScale = this.enemyData.scale * Vector3.one;
            Destroy(limb, 10f);
            this.isRightSevered = true;
        }

        // Death!
        if (this.healthPoints <= 0f && this.isDead == false)
        {		
            ScoreManager.Instance.addEnemiesScore();

			// spawn blood splat
            gibs = ObjectPool.Instance.getObjectfromPool("FX_PLAYER_DAMAGE(Clone)");
            if (gibs) {
                gibs.transform.position = this.transform.position + Vector3.up * 30f;
                gibs.transform.rotation = this.transform.rotation;
                ObjectPool.Instance.StartCoroutine(ObjectPool.Instance.returnToPool(gibs, 1.0f));
            }
			
			if(HUD.Instance != null){
				(HUD.Instance as ShootingHUD).OnTargetChange(-1);
			}
			
            // The bonus-adjusted XP is reported, and the kill is recorded under the enemy's groups
            // plus its id.
            int xpMinusBonus = AccountManager.Instance.applyMonsterKillXPBonus(this.xpToGive);
            RegimentRunner.Instance.updateXPGainedDuringInvasion(xpMinusBonus);
            RegimentRunner.Instance.updateEnemiesKilledDuringInvasion(Tokenizer.immutableAdd(enemyData.enemyGroups, enemyData.id));
			if(enemyData.isRanged)
			{
				RegimentRunner.Instance.updateRangedEnemies(-1);
			}
            // The corpse made earlier is reused. If the death happens before the staged spawn,
            // it is created here instead.
            if (this.deathPrefab == null)
            {
                this.deathPrefab = Instantiate(ResourceManager.Instance.Load(String.Format("Prefabs/Characters/{0}_dead", enemyData.prefabLocation), true)) as GameObject;
            }
            // The corpse takes the mount's pose and scale so it matches the living model.
            GameObject body = this.deathPrefab;
            body.transform.position = this.scalableMount.position;
            body.transform.rotation = this.scalableMount.rotation;
			body.transform.localScale = this.scalableMount.localScale;
            body.SetActive(true);
            // Mini-boss corpses use their alternate look, gain MatrixEffect, lose DelayedSinking
            // and play a slow fall sound.
            if (isSpecial)
            {
                body.BroadcastMessage("OnUseAlternate", true, SendMessageOptions.DontRequireReceiver);

                body.AddComponent<MatrixEffect>();
                DelayedSinking sink = body.GetComponent<DelayedSinking>();
                if (sink != null)
                {
                    Destroy(sink);
                }
				
                Animation anim = body.animation != null ? body.animation : body.GetComponentInChildren<Animation>();
                if (anim != null)
                {
                    PlaySound sound = anim.gameObject.AddComponent<PlaySound>();
                    sound.sounds.Add("minibossfallslow");
                }
            }
            Destroy(body, 10f);
            
            // Destroy is deferred to the end of the frame, so the loot and tracking code below
            // still runs.
            Destroy(this.gameObject);
		
            isDead = true;
            HUD.Instance.SendMessage("OnEnemyKilled", enemyData.id.ToUpper().Contains("MINIBOSS"), SendMessageOptions.DontRequireReceiver);

			// Boats use boatLootGroupID when it is set, otherwise lootGroupID; an empty id drops
			// nothing.
			if(!string.IsNullOrEmpty(isBoat && !string.IsNullOrEmpty(enemyData.boatLootGroupID) ? enemyData.boatLootGroupID : enemyData.lootGroupID))
			{
				string boatLootGroupId = isBoat && !string.IsNullOrEmpty(enemyData.boatLootGroupID) ? enemyData.boatLootGroupID : enemyData.lootGroupID;				
				LootGroup lootGroup = GameDataManager.Instance.lootGroups[boatLootGroupId];
				if(lootGroup != null)
				{
					string droppedItem = lootGroup.GetWeightedGroupItem();
					
					// Items containing COIN reuse the pooled coin, TOKEN spawns a token drop, and
					// anything else becomes a brick of that type.
					if(droppedItem != "NOTHING")
					{
						if(droppedItem.Contains("COIN"))
						{
							if(coin)
							{
								coin.transform.position = body.transform.position;
								coin.transform.rotation = body.transform.rotation;
								coin.SetCoinType(droppedItem);
								coin.gameObject.SetActive(true);
							}
						}
						else if(droppedItem.Contains("TOKEN"))
						{
							GameObject rewardTokenPrefab = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/TokenDrop", true), body.transform.position, transform.rotation) as GameObject;
						}
						else
						{
							GameObject cr = (GameObject) Instantiate(brickRewardPrefab, body.transform.position, transform.rotation);
							RewardBrick gc = cr.GetComponent<RewardBrick>();
							gc.SetBrickType(droppedItem);
						}
					}
				}
			}
			
			//Last thing to check
			if(coin != null && !coin.gameObject.activeSelf)
			{
				Destroy(coin.gameObject);
			}
			
			MissionManager.Instance.enemyKilled(enemyData.id, true);
			
			// Analytics for kills by normal player fire or turrets, with the shooter's position;
			// other kills are not reported here.
			if(damageEvent.damageSourceType == DamageEvent.DamageSourceType.PLAYER_NORMAL)
			{
				OmnitureUtilities.Instance.OmnitureGameplayBattleEvent
					("dravotix_kill",
					enemyData.displayName, 
					damageEvent.damageSourceGameObject.transform.position.ToString(), 
					this.transform.position.ToString(), 
					"during_battle", 
					(HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);
			}
			else if (damageEvent.damageSourceType == DamageEvent.DamageSourceType.PLAYER_TURRET)
			{
				OmnitureUtilities.Instance.OmnitureGameplayBattleEvent
					("turret_kill",
					enemyData.displayName, 
					damageEvent.damageSourceGameObject.transform.position.ToString(), 
					this.transform.position.ToString(), 
					"during_battle", 
					(HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);
			}
        }
		
		// Only boats have this bar; the ratio is clamped to 0..1.
		if(this.myHealthbar != null)
	    {
			this.myHealthbar.updateCompletionStatus(Mathf.Clamp(this.healthPoints/this.maxHealthPoints, 0f, 1f));
		}
    }
	
	void Update()
	{
		if(isSpecial)
		{
			// Exponential decay: with a rate of 0.5, one second multiplies fleeDmg by about 0.61,
			// so 30 falls to about 18.
			this.fleeDmg *= Mathf.Exp(-fleeDmgDecay*Time.deltaTime);
		}
		
		// lets see if our target has been destroyed
		if (!isFleeing)
        {
            checkForOurNonPlayerTargetHavingBeenDestroyed();
        }
		
        if (PlayerCharacter.Instance != null && !isFleeing)
        {
            float distSqr = Vector3.SqrMagnitude(PlayerCharacter.Instance.transform.position - this.transform.position);
			// The constants are compared with squared distance. Between the shoot and chase
			// thresholds neither call runs, so the current mode holds.
			if(this.enemyData.isRanged)
			{
				if(distSqr < GameDataManager.Instance.floatConstants["RANGED_ENEMY_SHOOT_DISTANCE"])
				{
					stopAndShoot();
				}
				if(distSqr >= GameDataManager.Instance.floatConstants["RANGED_ENEMY_CHASE_DISTANCE"])
				{
					stopShootingStartChasing();
				}
			}
			else if (distSqr < attackRadiusSqr)
            {
                this.OnTryAttack(PlayerCharacter.Instance.gameObject);
            }
			
            // Boats always, and knockbackable enemies near the player, use physics so pushes can
            // move them; everything else stays kinematic.
            if (isBoat || (this.enemyData.knockbackable && distSqr < kinematicTriggerDistanceSqr))
            {
                this.rigidbody.isKinematic = false;
            }
            else
            {
                this.rigidbody.isKinematic = true;
            }
        }
		else if (isFleeing)
		{
			rigidbody.isKinematic = true;
		}
    }
	
	/// <summary>
	/// Holds the trigger and freezes the seeker until the player leaves chase range; currentGun
	/// comes from SetWeapon in Start.
	/// </summary>
	private void stopAndShoot()
	{
		isChasing = false;
		isShooting = true;
		currentGun.SendMessage("OnPullTrigger");
		mySeeker.SendMessage("OnFreezeMovement");
		Debug.LogError("WE ARE SHOOTING");
	}
	
	private void stopShootingStartChasing()
	{
		isShooting = false;
		isChasing = true;
		currentGun.SendMessage("OnReleaseTrigger");
		mySeeker.SendMessage("OnResumeMovement");
		
	}
	
	/// <summary>
	/// Layer 3 puts the override above the attack layer, and the clip restarts from time 0.
	/// </summary>
	private void OnAnimationOverride(string clipName)
	{
		this.overridingAnimation[clipName].layer = 3;
		this.overridingAnimation[clipName].time = 0;
		this.overridingAnimation.Play( clipName );
		lastOverrideAnimation = clipName;
	}
	
	/// <summary>
	/// Mounts a handgun on the mount_gun bone and sends it the enemy pistol's stats, marked not
	/// friendly.
	/// </summary>
	private void SetWeapon()
	{
	    currentGun = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Weapons/handgun");
	 	Transform handMount = ComplexGuiUtilities.FindRecursively(this.transform, "mount_gun");
	    currentGun.transform.parent = handMount;
	    currentGun.transform.localPosition = Vector3.zero;
	    currentGun.transform.localRotation = Quaternion.identity;

	    var weaponStat = GameDataManager.Instance.weapons["wpn_p_pistol_enemy"].ToWeaponStats();
	    weaponStat.isFriendly = false;
		currentGun.SendMessage("Initialize", weaponStat, SendMessageOptions.DontRequireReceiver);
	
	}
	/// <summary>
	/// During the tutorial, once 10 or fewer regiment spawns remain, new enemies go straight for
	/// the player.
	/// </summary>
	IEnumerator tutorialTargetPlayer()
	{
        yield return new WaitForSeconds(0.1f);
        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
            if (RegimentRunner.Instance.remainingRegSpawns <= 10)
            {
                setTargetToPlayer();
            }
        }
		
	}
    /// <summary>
    /// Only a DamagableBuilding that has stopped working releases the target; installables without
    /// one are kept.
    /// </summary>
    private void checkForOurNonPlayerTargetHavingBeenDestroyed()
    {
        if (nonPlayerTarget == null) { return; }
        if (nonPlayerTarget != null)
        {
            var dmgB = nonPlayerTarget.GetComponent<DamagableBuilding>();
            if (dmgB != null && dmgB.IsWorking == false)
            {
                setTargetToPlayer();
            }
        }
        else
        {
            setTargetToPlayer();
        }
    }

    /// <summary>
    /// Boats and fleeing enemies ignore triggers. A non-swarmer that touches an EnemyTarget with no
    /// building, or with a working one, restarts the attack loop on it.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
		if(isBoat || isFleeing)
		{
			return;
		}
        var enemyTarget = other.GetComponent<EnemyTarget>();
        if (enemyTarget != null && !isSwarmer)
        {
            var dmgB = enemyTarget.GetComponent<DamagableBuilding>();
            if (dmgB == null || dmgB.IsWorking == true)
            {
                this.StopCoroutine("AttackNonPlayer");
                nonPlayerTarget = enemyTarget.gameObject;
                this.StartCoroutine("AttackNonPlayer");
            }
        }
    }
    void OnTriggerExit(Collider other)
    {
		if(isBoat)
		{
			return;
		}
        // nonPlayerTarget still holds the object that left, so setTargetToMainTarget sends the
        // seeker back after it.
        if (other.gameObject == nonPlayerTarget)
        {
            // stop fighting the thing that left the triggerarea

            this.StopCoroutine("AttackNonPlayer");
			if(!isSwarmer)
			{
	            setTargetToMainTarget();
			}
        }
    }
	
    /// <summary>
    /// Attack cycle: clear the seeker target, wind up half the clip, deal damage, then wait out the
    /// rest of the recharge. With a 1.0 s clip and 0.8 s recharge this is 0.5 s then 0.3 s; with a
    /// 2.0 s clip the second wait clamps to 0.
    /// </summary>
    IEnumerator AttackNonPlayer()
    {
        float attackPausePeriod = attackAnim.GetClip(attackAnimationName).length/2;
		
		mySeeker.target = null;
		
        while (nonPlayerTarget != null && nonPlayerTarget.GetComponent<EnemyTarget>() != null)
        {
            DamagableBuilding db = nonPlayerTarget.GetComponent<DamagableBuilding>();
            // Auto-retarget if the target is no longer valid. By using w/e is down our Component chain...
            if (db != null && db.IsWorking == false)
            {
                break;
            }
			
			mySeeker.target = null;

            attackAnim.CrossFade(attackAnimationName);
			
			// just delay and since this enemy is no longer being blocked, a surge in force applied to nonPlayerTarget will make things move again
            yield return new WaitForSeconds(attackPausePeriod);
            
			if(nonPlayerTarget != null){
            	DamageEvent toSend = new DamageEvent(DamageEvent.DamageSourceType.ENEMY_NORMAL, enemyData.id, attackPower*attackStatusMod, this.gameObject, this.transform.position);
           	 	nonPlayerTarget.SendMessage("OnTakeDamage", toSend, SendMessageOptions.DontRequireReceiver);
			}
			
            yield return new WaitForSeconds(Mathf.Clamp(attackRechargeTime - attackPausePeriod, 0f, attackRechargeTime));
        }
		
        nonPlayerTarget = null;
    }

    /// <summary>
    /// Runs after animation each frame so the spine offset overrides the animated pose. A lerp
    /// factor of 2·deltaTime removes about 3% of the offset per frame at 60 fps.
    /// </summary>
    void LateUpdate()
    {
        // these need to be damped out, until they are LEA = 0
        if (this.techSpine != null)
        {
            techSpine.localEulerAngles = technicalSpineOverrideLEA;
            technicalSpineOverrideLEA = Vector3.Lerp(technicalSpineOverrideLEA, Vector3.zero, 2.0f * Time.deltaTime);
        }
    }
	
	/// <summary>
	/// Runs action once after delay seconds; it is dropped if the object is destroyed first.
	/// </summary>
	IEnumerator Delayed(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
	
	void OnRetreat()
	{
		StartCoroutine("Retreat");
	}
	
	/// <summary>
	/// Stops seeking, waits the end of the frame plus up to 0.5 s so retreats spread out, then puts
	/// the enemy under a beam-up spawner that is given this object to destroy.
	/// </summary>
	IEnumerator Retreat()
	{
		mySeeker.target = null;
		yield return new WaitForEndOfFrame();
		
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 0.5f));
		
		EnemySpawner es = ComplexGuiUtilities.createGameObjectAndGetComponent<EnemySpawner>("Prefabs/beamUp");
        es.transform.position = this.transform.position;
		es.transform.parent = this.transform.parent;
		es.transform.localScale = enemyData.scale * Vector3.one;
		es.thingToDestroy = this.gameObject;
		this.transform.parent = es.transform;
	}
	
    void OnDrawGizmosSelected()
    {
        ComplexGuiUtilities.DrawGizmoCylinder(this.transform.position, attackRadius, 40.0f, 2, Color.white);
		
		// Brightens from black to yellow as fleeDmg nears fleeDmgLimit, and turns white while
		// fleeing.
		if(isSpecial && fleeDmgLimit > 0.0f){
			Gizmos.color = Color.Lerp(Color.black, Color.yellow, fleeDmg/fleeDmgLimit);
			Gizmos.color = isFleeing ? Color.white : Gizmos.color;
			Gizmos.DrawSphere(this.transform.position + this.transform.up*50f, 30.0f);
		}
    }
	
}
