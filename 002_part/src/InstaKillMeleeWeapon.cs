/*
 * Handles a melee weapon that kills ordinary, non-special Zombies in front of the aim in one
 * swing. Swings happen on a coroutine started by OnPullTrigger and repeat at fireRate while the
 * trigger is held. Secondary weapons spend energy on every swing, and OnWeaponDrained is sent
 * upward when energy falls below one swing's cost. Initialize must run before the trigger is
 * pulled, because the swing reads stats and aim.
 */
using UnityEngine;
using System.Collections;

using KillType = DamageEvent.DamageSourceType;

public class InstaKillMeleeWeapon : MonoBehaviour
{
	public AudioClip soundOnImpact;
	public Transform impactPoint;
	public GameObject spawnOnImpact;
	public string animationOnHit;
	public string meleeAnimation = string.Empty;
	
	/// <summary>
	/// Replaced in Start by the BASE_ENERGY_PER_SHOT constant.
	/// </summary>
	private float weaponDrain = 10.0f;
	
	// Caches for effeciency
	private WeaponStats stats;
	private bool triggerPulled = false;
	private bool autoShootRunning = false;
	private Transform aim;
	
	void Awake()
	{
		if( impactPoint == null )
		{
			impactPoint = transform;
		}
	}
	
	void Start()
	{
		weaponDrain = GameDataManager.Instance.floatConstants[ "BASE_ENERGY_PER_SHOT" ];
	}

	private void Initialize(WeaponStats newStats)
	{
		stats = newStats;
		if( stats.isFriendly )
		{
			// Friendly weapons sweep along the player's PlayerRotater facing; others use this
			// weapon's own transform.
			aim = PlayerCharacter.Instance.transform.Find("PlayerRotater");
		}
		else
		{
			aim = transform;
		}
	}
	
	private void SetupForBoxDisplay(){
		enabled = false;
	}
	
	private void OnPullTrigger()
	{
		triggerPulled = true;
		// The flag keeps a second pull during a running loop from starting a duplicate coroutine.
		if( !autoShootRunning )
		{
			StartCoroutine("AutoShoot");
			autoShootRunning = true;
		}
	}
	
	private void OnReleaseTrigger()
	{
		triggerPulled = false;
	}
	
	private IEnumerator AutoShoot()
	{
		float resetCounter = 0.0f;
		// Primary weapons loop regardless of energy. Only secondaries can end here and send
		// OnWeaponDrained.
		while( stats.energy >= weaponDrain || stats.weaponType == WeaponStats.WEAPON_TYPE.PRIMARY  )
		{
			if( triggerPulled )
			{
				CommitSwing();
				yield return new WaitForSeconds(1.0f / stats.fireRate);
				// After a swing the counter equals one fire interval, so if the trigger is
				// released the next check ends the loop at once. The 0.25 s idle steps only run
				// while the counter is below one interval.
				resetCounter = (1.0f / stats.fireRate);
			}
			else
			{
				if( resetCounter >= (1.0f/stats.fireRate) )
				{
					autoShootRunning = false;
					yield break;
				}
				
				yield return new WaitForSeconds(0.25f);
				resetCounter +=  0.25f;
			}
		}
		
		SendMessageUpwards("OnWeaponDrained");
		autoShootRunning = false;
	}
	
	private void CommitSwing()
	{
		if( string.IsNullOrEmpty( meleeAnimation ) )
		{
			OnSwing();
		}
		else
		{
			// With an override animation, OnSwing is not called here, and the ancestor handling
			// OnAnimationOverride takes over the swing.
			SendMessageUpwards( "OnAnimationOverride", meleeAnimation, SendMessageOptions.DontRequireReceiver );
		}
	}
	
	private void OnSwing()
	{
		Vector3 forward = aim.forward;
		forward.y = 0.0f;
		
		//FOV check semi circle?
		ComplexGuiUtilities.DrawDebugArc(	transform.position,
											forward,
											stats.swingRadius,
											stats.spreadAngle,
											6,
											Color.cyan,
											5.0f);

		bool hitSomeone = false;
		Collider[] colliders = Physics.OverlapSphere( transform.position, stats.swingRadius,  1 << LayerMask.NameToLayer( "Default" ));
		foreach(Collider other in colliders){
			
			Zombie zomb = other.GetComponent<Zombie>();
			// Non-zombies and special zombies in range are skipped entirely, so they get neither
			// damage nor a projectile.
			if( zomb == null || zomb.isSpecial )
			{
				continue;
			}
			
			Vector3 dir = other.transform.position - transform.position;
			dir.y = 0.0f;
			dir.Normalize();
			
			// The arc is centred on the aim, so a spreadAngle of 90 accepts targets up to 45
			// degrees either side.
			if( Vector3.Angle(dir, forward) < stats.spreadAngle / 2.0f )
			{
				hitSomeone = true;
				//hit something in my arc!
				UnityEngine.Debug.DrawLine(transform.position, other.transform.position, Color.red, 1.0f );
				// Damage is twice the zombie's configured health, so a single hit kills it.
				DamageEvent e = new DamageEvent( KillType.PLAYER_WEAPON , DravotixManager.Instance.GetCurrentDravotixData().id,  stats.id, zomb.enemyData.health * 2.0f, PlayerCharacter.Instance.gameObject, PlayerCharacter.Instance.transform.position);
				other.gameObject.SendMessage("OnTakeDamage", e, SendMessageOptions.DontRequireReceiver);
		
				if( !string.IsNullOrEmpty( stats.projectileType ) )
				{
					GameObject projectilePrefab = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Projectiles/" + stats.projectileType );
					projectilePrefab.SendMessage( "Init", stats.GetProjectileData(KillType.PLAYER_WEAPON , PlayerCharacter.Instance.gameObject, DravotixManager.Instance.GetCurrentDravotixData().id, stats.id ) );
					projectilePrefab.transform.position = other.transform.position;
				}
			}
		}
		
		// Energy is spent on every secondary swing, hit or miss.
		if(stats.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY){
			SendMessageUpwards("SecondaryWeaponFired");
			stats.energy -= weaponDrain;
			(HUD.Instance as ShootingHUD).OnEnergyChange(stats.energy/stats.maxEnergy);
		}
		
		if( hitSomeone && !string.IsNullOrEmpty( animationOnHit ) )
		{
			animation[ animationOnHit ].layer = 2;
			animation.Play( animationOnHit );
		}
		
		if( hitSomeone && spawnOnImpact != null ){
			//Spawn in effects and stuff
			GameObject clone = Instantiate(spawnOnImpact, impactPoint.position, impactPoint.rotation) as GameObject;
			Destroy(clone, 5.0f);
		}
		
		if( hitSomeone && soundOnImpact != null ){
			SoundManager.Instance.PlayClipAtPoint( soundOnImpact, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}
}
