/*
 * Drives a companion character that a SeekDynamic steers toward the player. It fires currentWeapon
 * automatically whenever its child rotater reports a held aim, and reports health to the
 * ShootingHUD. Start sets up the rotater, gun and appearance before the AutoShoot coroutine
 * begins. Instance refers to the most recently awakened follower.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FollowerCharacter : MonoBehaviour
{
	public List<Renderer> bodyRenderers;
	public List<Renderer> headRenderers;
	
	public Transform hatMountPoint;
	
	public WeaponStats currentWeapon;
	
	// Private, cached references
	private RotateToTargetOrMovement myRotater;
	private SeekDynamic mySeeker;
	
	private Transform weaponMount;
	private GameObject currentGun;
	private Transform projectileSpawnpoint;
	private GameObject projectilePrefab;
	private Animation firingAnimation;
	
	public float healthPoints = 100.0f;
	public float maxHealthPoints = 200.0f;
	/// <summary>
	/// HUD health fraction is healthPoints divided by this, ten health blocks in size.
	/// </summary>
	public float tenHealthSize = 1000.0f;
	private bool isDead = false;
	/// <summary>
	/// Number of health blocks, passed to the HUD as hearts.
	/// </summary>
	private int healthHearts = 0;
	
	//Track moving or not
	private Vector3 lastPos;
	
	//Track hopping
	private bool isHopping = false;
	private Wall hoppingWall;
	
	private ShootingHUD myHUD;
	
	public static FollowerCharacter Instance{ get; private set; }
	void Awake()
	{
		Instance = this;
	}
	
	void Start()
	{
		myRotater = GetComponentInChildren< RotateToTargetOrMovement >();
		// Must run after the child rotater exists; Start relies on PlayerCharacter, HUD,
		// DravotixManager and GameDataManager being ready.
		myRotater.isAiming = true;
		
		mySeeker = GetComponent< SeekDynamic >();
		mySeeker.target = PlayerCharacter.Instance.transform;
		
		weaponMount = ComplexGuiUtilities.FindRecursively(transform, "mount_gun");
		
		OnChangeWeapon(WeaponStats.WEAPON_TYPE.PRIMARY);
		
		lastPos = transform.position;
		
		myHUD = HUD.Instance as ShootingHUD;
		// ConfigureDravotix resets health, so the HUD updates after it show the configured values.
		ConfigureDravotix( DravotixManager.Instance.GetCurrentDravotixBuild() );
		myHUD.OnFriendHealthHeartsChange(healthHearts);
		myHUD.OnFriendHealthChange(healthPoints/tenHealthSize);
		StartCoroutine("AutoShoot");
	}
	
	/// <summary>
	/// SetCharacter applies the character's default suit, head and hat. The build's suit then
	/// replaces the suit unless empty, and its hat replaces the hat only if non-empty, so the
	/// default hat stays otherwise.
	/// </summary>
	public void ConfigureDravotix( DravotixBuild b )
	{
		SetCharacter( b.character_id );
		SetSuit( b.suit_id );
		if( b.hat_id != null && b.hat_id != string.Empty )
		{
			SetHat( b.hat_id );
		}
	}
	
	public void SetSuit( string suitId )
	{
		// An empty id keeps the current texture.
		if( suitId == string.Empty ) return;
		
		Texture2D t = ResourceManager.Instance.Load("Textures/Dravotix_Body/" + suitId, true) as Texture2D;
		
		foreach( Renderer r in bodyRenderers )
		{
			r.material.mainTexture = t;
		}
	}
	
	public void SetHat( string hatId )
	{
		// Existing hats are cleared first, so an empty id leaves the mount bare.
		foreach( Transform t in hatMountPoint )
		{
			Destroy( t.gameObject );
		}
		
		if( hatId == null || hatId == string.Empty ) return;
		
		ComplexGuiUtilities.createMountedGameObjectFromResources("Prefabs/Dravotix_Hat/" + hatId, hatMountPoint);
		
	}
	
	public void SetHead( string headId )
	{
		Texture2D t = ResourceManager.Instance.Load("Textures/Dravotix_Head/" + headId, true) as Texture2D;
		
		foreach( Renderer r in headRenderers )
		{
			r.material.mainTexture = t;
		}
	}
	
	public void SetCharacter( string characterId )
	{
		DravotixData data = GameDataManager.Instance.GetDravotixData( characterId );
		
		// Set colors as needed
		Debug.Log( "Setting character " + characterId + " suit " + data.bodyTexture + ", head " + data.headTexture + ", hat " + data.hatPrefab );
		SetSuit( data.bodyTexture );
		SetHead( data.headTexture );
		SetHat( data.hatPrefab );
		
		// Example: a block size of 100 and data.health of 3 give 300 max points and a
		// tenHealthSize of 1000. The bar then starts at 300/1000 = 0.3.
		maxHealthPoints = Mathf.RoundToInt( GameDataManager.Instance.integerConstants[ "HEALTH_BLOCK_SIZE" ] * data.health );
		tenHealthSize = GameDataManager.Instance.integerConstants[ "HEALTH_BLOCK_SIZE" ] * 10;
		healthPoints = maxHealthPoints;
		healthHearts = data.health;
	}
	
	/// <summary>
	/// The gun is always built from currentWeapon's name and projectileType, whichever type is
	/// passed. The previous gun is destroyed first. myRotater must already exist, because its aim
	/// is set to the new spawn point.
	/// </summary>
	public void OnChangeWeapon(WeaponStats.WEAPON_TYPE newWeaponType)
	{
		if( currentGun != null )
		{
			Destroy( currentGun );
		}
		
		currentGun = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Weapons/" + currentWeapon.name);
		
		currentGun.transform.parent = weaponMount;
		currentGun.transform.localPosition = Vector3.zero;
		currentGun.transform.localRotation = Quaternion.identity;
		
		firingAnimation = currentGun.GetComponentInChildren< Animation >();
		
		projectileSpawnpoint = ComplexGuiUtilities.FindRecursively( currentGun.transform, "spawn_bullet");
		
		myRotater.aim = projectileSpawnpoint;
		
		projectilePrefab = ResourceManager.Instance.Load("Prefabs/Projectiles/" + currentWeapon.projectileType, true) as GameObject;
		
		
	}
	
	private IEnumerator AutoShoot()
	{
		// Each volley spawns currentWeapon.projectiles bullets and then waits 1/fireRate seconds;
		// a fireRate of 4 gives 0.25 s. Without an aimed, live target, the firing animation is
		// frozen at its start and the aim is polled every 0.1 s.
		while (!isDead)
		{
			if( myRotater.isAimed && !myRotater.IsTargetLost )
			{
				int _bullets = 0;
				while( _bullets < currentWeapon.projectiles  )
				{
					// Each bullet gets its own random yaw within plus or minus spreadAngle around
					// the spawn point's up axis. This is applied on top of the spawn point's
					// heading, with pitch and roll removed.
					Quaternion spreadAngle = Quaternion.AngleAxis( Random.Range( -currentWeapon.spreadAngle, currentWeapon.spreadAngle), projectileSpawnpoint.up);

					Vector3 dirAngles = projectileSpawnpoint.eulerAngles;
					Quaternion justAngle = Quaternion.Euler(0.0f, dirAngles.y, 0.0f);
					
					//Instantiate the projectile
					GameObject bullet = Instantiate(projectilePrefab, projectileSpawnpoint.position, spreadAngle * justAngle) as GameObject;

					bullet.SendMessage("Init", currentWeapon.GetProjectileData(
								DamageEvent.DamageSourceType.PLAYER_WEAPON,
								this.gameObject,
								"PlayerFollower",
								currentWeapon.id
							),
						SendMessageOptions.DontRequireReceiver);
					
					_bullets++;
				}
				
				if( firingAnimation != null )
				{
					foreach (AnimationState state in firingAnimation)
					{
						state.time = 0.0f;
						state.speed = 1.0f;
	 				}
					firingAnimation.Play();
				}
				
				yield return new WaitForSeconds(1.0f / currentWeapon.fireRate);
			}
			else
			{
				if( firingAnimation != null )
				{
					foreach (AnimationState state in firingAnimation)
					{
						state.time = 0.0f;
						state.speed = 0.0f;
	 				}
				}
				
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	private void Update()
	{
		//Set the direction for animating the move forward animation properly
		Vector3 inputDirection = transform.position - lastPos;
		
		// A squared threshold of 0.001 ignores moves under about 0.03 units per frame, so the
		// rotater keeps the last real direction when standing still.
		if(inputDirection.sqrMagnitude > 0.001f){
			myRotater.inputMoveDirection = inputDirection.normalized;
		}
		lastPos = transform.position;
	}
	
	private void LateUpdate(){
		if(isHopping){
			// Runs in LateUpdate so the wall's hop position overrides movement applied earlier in
			// the frame.
			transform.position = hoppingWall.GetHoppingPosition(transform.position, Time.deltaTime);
			if(hoppingWall.IsHopComplete(transform.position)){
				isHopping = false;
			}
		}
	}
	
	#region Damage Interface
	/// <summary>
	/// Raises the take damage event.
	/// </summary>
	/// <param name='damageEvent'>
	/// Damage event.
	/// </param>
	private void OnTakeDamage(DamageEvent damageEvent)
	{
		healthPoints -= damageEvent.damageAmount;
		if(healthPoints <= 0.0f) {
			
			// Destroy takes effect at the end of the frame, so the health fraction below is still
			// sent, with a value of zero or less.
			myHUD.OnFriendHealthHeartsChange(0);
			Destroy(gameObject);
		}
		
		//Only need this extra update if he doesn't die
		if(!isDead && myHUD != null)
		{
			myHUD.OnFriendHealthChange(healthPoints/tenHealthSize);
		}
	}
	#endregion
	
	#region Wall Hopping
	/// <summary>
	/// Requests made while a hop is in progress are ignored until the wall reports the hop
	/// complete.
	/// </summary>
	public void HopOverWall(Wall toHop){
		if(!isHopping){
			isHopping = true;
			hoppingWall = toHop;
		}
	}
	#endregion
}
