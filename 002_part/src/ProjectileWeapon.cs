/*
 * Fires a spread of physical projectiles from a set of spawn-point tips while the trigger is held.
 * Initialize fans the tips out, loads the projectile prefab and starts the AutoShoot coroutine.
 * AutoShoot paces fire rate, clip bursts and cooldowns, and calls fireRound for each shot.
 * fireRound spawns the projectiles, sets the recoil value that LateUpdate decays, and drains
 * energy for secondary weapons. The trigger messages only flip a flag that AutoShoot polls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProjectileWeapon : MonoBehaviour 
{
	public AudioClip fireClip;
	public Transform sight;
	public string animationOnFire;
	
	public List<Transform> projectileSpawnpoints = new List<Transform>();
			
	/// <summary>
	/// Energy cost of one shot; Initialize overwrites it from the game constants.
	/// </summary>
	private float weaponDrain = 10;
	private WeaponStats stats;
	private GameObject projectilePrefab;
	
	/// <summary>
	/// Degrees of kick, set by each shot and decayed each frame in LateUpdate.
	/// </summary>
	private float recoil = 0;
	
	private bool triggerPulled = false;
	/// <summary>
	/// Counts shots since the last cooldown; only clipped weapons use it.
	/// </summary>
	private int shotsFiredInCurrentBurst = 0;
	
	private void Initialize(WeaponStats sharedStats)
	{
		weaponDrain = GameDataManager.Instance.floatConstants["BASE_ENERGY_PER_SHOT"];
		stats = sharedStats;
		projectilePrefab = ResourceManager.Instance.Load("Prefabs/Projectiles/" + stats.projectileType, true) as GameObject;

		if (projectileSpawnpoints.Count > 1)
		{
			// The tips split the spread evenly, so 30 degrees over 3 tips gives 15 degrees between
			// tips, placing them at -15, 0 and +15 degrees around the sight's up axis.
			float angleBetweenTips = stats.spreadAngle / (projectileSpawnpoints.Count - 1);
			
			Quaternion angleToRotate = Quaternion.AngleAxis(-stats.spreadAngle/2, sight.up) * sight.localRotation;
			Quaternion tipRotation = Quaternion.AngleAxis(angleBetweenTips, sight.up);
			// Rotate sight to face first tip.
			foreach (Transform spawnpoint in projectileSpawnpoints)
			{
				spawnpoint.localRotation = angleToRotate;
				angleToRotate = tipRotation * angleToRotate;
			}
		}
		
		SendMessageUpwards("OnAimSet", sight, SendMessageOptions.DontRequireReceiver);
		
		StartCoroutine("AutoShoot");
	}
	
	void SetupForBoxDisplay()
	{
		enabled = false;
	}
	
	void OnPullTrigger()
	{
		triggerPulled = true;
	}
	
	void OnReleaseTrigger()
	{
		triggerPulled = false;
	}
	
	void LateUpdate()
	{	
		// Stays idle until Initialize has supplied stats.
		if (stats == null) { return; }
		// Rotate parent container (which is shared by the AttachmentPoint control thingy,
		// and return to normal.
		
		transform.parent.parent.rotation = Quaternion.AngleAxis(-recoil, transform.right) * transform.parent.parent.rotation;
		// Each frame the recoil closes a fraction speed*deltaTime of its gap to zero, so 10
		// degrees at speed 5 and 0.02 s becomes 9.
		recoil = Mathf.Lerp(recoil, 0, stats.recoilRecoverySpeed * Time.deltaTime);
	}
	
	private IEnumerator AutoShoot()
	{
		while(true)
		{
			// A drained secondary weapon polls every 0.1 s until its energy covers one shot; a
			// primary weapon skips this wait.
			while(stats.energy < weaponDrain && stats.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY)
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			while(stats.energy >= weaponDrain || stats.weaponType == WeaponStats.WEAPON_TYPE.PRIMARY)
			{
				if (triggerPulled)
				{
					fireRound();
					
					if (!isClippedWeapon())
					{
						yield return new WaitForSeconds(1.0f / stats.fireRate);
					}
					else if (shotsFiredInCurrentBurst < stats.shotsPerClip)
					{
						yield return new WaitForSeconds(1.0f / stats.fireRate);
					}
					else // clip is depleted
					{
						shotsFiredInCurrentBurst = 0;
						yield return new WaitForSeconds(stats.cooldownPeriod);
					}
				}
				else
				{
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
	}
	
	private bool isClippedWeapon()
	{
		// Zero or fewer shots per clip means continuous fire with no cooldown.
		return (stats.shotsPerClip >= 1);
	}
	
	private void fireRound()
	{
		// This picks the middle tip, or the left of the two middle tips: 5 tips give index 2 and 4
		// tips give index 1.
		int middleTip = (projectileSpawnpoints.Count + 1) / 2 - 1;
		int direction = middleTip;
		int tipOffset = 1;
		
		for (int i = 0; i < stats.projectiles; ++i)
		{
			float yawOffset = Random.Range(-stats.noiseAngle / 2, stats.noiseAngle / 2);
			Quaternion noisyRotation = Quaternion.AngleAxis(yawOffset, projectileSpawnpoints[direction].up);
			Vector3 forward = projectileSpawnpoints[direction].forward;
			// Dropping the vertical part keeps projectiles level even while recoil tilts the tips.
			forward.y = 0;
			Quaternion horizontalRotation = Quaternion.LookRotation(forward, Vector3.up);
			GameObject spawnedProjectile = Instantiate(projectilePrefab, projectileSpawnpoints[direction].position, noisyRotation * horizontalRotation) as GameObject;
			
			spawnedProjectile.SendMessage("Init", stats.GetProjectileData(DamageEvent.DamageSourceType.PLAYER_WEAPON, PlayerCharacter.Instance.gameObject, DravotixManager.Instance.GetCurrentDravotixData().id, stats.id), SendMessageOptions.DontRequireReceiver);
			
			direction += tipOffset;
			
			// bounce between tips.
			if (direction >= 0 && direction < projectileSpawnpoints.Count)
			{
				tipOffset = -tipOffset;
				// The offset flips sign and grows by one, so with 5 tips the shots go 2, 3, 1, 4,
				// 0 and then wrap back to 2.
				tipOffset += tipOffset / Mathf.Abs(tipOffset);
			}
			else // reset
			{
				direction = middleTip;
				tipOffset = 1;
			}
		}
		
		recoil = stats.recoilAngle;
		
		if (!string.IsNullOrEmpty(animationOnFire))
		{
			animation[animationOnFire].layer = 2;
			// Scales the clip so it lasts exactly one shot interval: a 0.5 s clip at 4 shots per
			// second plays at speed 2.
			animation[animationOnFire].speed = animation[animationOnFire].length * stats.fireRate;
			animation[animationOnFire].time = 0;
			animation.Play(animationOnFire);
		}
		
		// sound
		if (fireClip != null)
		{
			SoundManager.Instance.PlayClipAtPoint(fireClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}

		if (isClippedWeapon())
		{
			++shotsFiredInCurrentBurst;
		}
		
		// drain energy
		if (stats.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY)
		{
			SendMessageUpwards("SecondaryWeaponFired");
			
			stats.energy -= weaponDrain;
			(HUD.Instance as ShootingHUD).OnEnergyChange(stats.energy / stats.maxEnergy);
			
			// This matches the energy test in AutoShoot, so the message comes on the shot that
			// leaves too little energy for the next one.
			if (stats.energy < weaponDrain)
			{
				SendMessageUpwards("OnWeaponDrained");
			}
		}
	}
}
