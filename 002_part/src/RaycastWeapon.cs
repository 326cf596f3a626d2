/*
 * Drives a continuous hitscan beam. AutoShoot raycasts at the fire rate, sends damage and status
 * messages to whatever it hits, and drains energy from secondary weapons. DoFire sets a target
 * beam length, and each frame Update smooths the shown length toward it and turns the beam
 * renderer and the impact and muzzle effects on or off. A looping audio source created in
 * Initialize is played and stopped by AutoShoot and stopped for good in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaycastWeapon : MonoBehaviour 
{
	public AudioClip firingLoop;
	private AudioSource managedSource;
	public LayerMask enemyLayers;
	public Transform sight;
	public string animationOnFire;
	public LineRenderer beamRenderer;
	public GameObject impactEffect;
	public GameObject muzzleEffect;
	public ParticleSystem impactSmoke;
	
	/// <summary>
	/// Shown beam length, which trails targetDist in Update. EngageBeam and EngageEffects use it.
	/// </summary>
	private float actDist;
	/// <summary>
	/// Length the beam grows toward. A fired shot sets it, and Update lets it shrink to zero once
	/// the trigger is released.
	/// </summary>
	private float targetDist;
		
	private float weaponDrain = 10;
	private WeaponStats stats;
	private bool triggerPulled = false;
	public float spraySpeed = 10;
	
	/// <summary>
	/// When true, a shot that misses costs no energy, leaves the beam length alone and plays no
	/// animation.
	/// </summary>
	public bool requireHitToDrain = true;
	
	void OnDestroy()
	{
		if (managedSource != null)
		SoundManager.Instance.stopClip(managedSource);
	}
	
	private void Initialize(WeaponStats sharedStats)
	{
		weaponDrain = GameDataManager.Instance.floatConstants["BASE_ENERGY_PER_SHOT"];
		stats = sharedStats;
		
		SendMessageUpwards("OnAimSet", sight, SendMessageOptions.DontRequireReceiver);
		
		// start the sound loop, managed by AutoShoot
		if (firingLoop != null)
		{
			managedSource = SoundManager.Instance.SetupLoopingClipAtPoint(firingLoop, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
		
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
		// 'friendly' to the character model's animation by keeping the Z and X axis euler angles 0
		Vector3 eulerKeeper = transform.parent.eulerAngles;
		eulerKeeper.x = 0;
		eulerKeeper.z = 0;
		// Keeps only the parent's yaw and zeroes its pitch and roll every frame after animation.
		transform.parent.eulerAngles = eulerKeeper;
	}
	
	private IEnumerator AutoShoot()
	{
		while(true)
		{
			if (triggerPulled && (stats.energy >= weaponDrain || stats.weaponType == WeaponStats.WEAPON_TYPE.PRIMARY))
			{
				if (managedSource != null && !managedSource.isPlaying)
				{
					managedSource.Play();
				}
				DoFire();
				yield return new WaitForSeconds(1 / stats.fireRate);
			}
			else
			{
				if (managedSource != null && managedSource.isPlaying)
				{
					managedSource.Stop();
				}
				// Idle polling runs at a quarter of the firing interval: at 4 shots per second the
				// weapon fires every 0.25 s and polls every 0.0625 s. A secondary weapon that runs
				// out of energy also ends up here, which stops the loop sound.
				yield return new WaitForSeconds(0.25f / stats.fireRate);
			}
		}
	}
	
	private void SetEffectsDistance(Vector3 targetPosition)
	{
		// Distance from the sight to the hit point, or to full range when nothing was hit.
		targetDist = (targetPosition - sight.position).magnitude;
	}
	
	private void EngageEffects()
	{
		if (impactEffect != null)
		{
			impactEffect.SetActive(true);
			// The impact sits at the smoothed beam tip rather than at the raw hit point, so it
			// slides along with the beam.
			impactEffect.transform.position = sight.position + actDist * sight.forward;
		}
		
		if (muzzleEffect != null)
		{
			muzzleEffect.SetActive(true);
		}
		
		if (impactSmoke != null)
		{
			impactSmoke.enableEmission = true;
			impactSmoke.transform.position = sight.position + actDist * sight.forward;
		}
	}
	
	private void DisengageEffects()
	{
		if (impactEffect != null)
		{
			impactEffect.SetActive(false);
		}
		if (muzzleEffect != null)
		{
			muzzleEffect.SetActive(false);
		}
		if (impactSmoke != null)
		{
			impactSmoke.enableEmission = false;
		}
	}
	
	private void EngageBeam()
	{
		if (beamRenderer != null)
		{
			beamRenderer.enabled = true;
			beamRenderer.SetPosition(0, Vector3.zero);
			beamRenderer.SetPosition(1, (actDist / 2.0f) * Vector3.forward);
			// Three points lie along +Z at 0, half and full length, so the renderer needs at least
			// three positions.
			beamRenderer.SetPosition(2, actDist * Vector3.forward);
		}
	}
	
	private void DisengageBeam()
	{
		if (beamRenderer != null)
		{
			beamRenderer.enabled = false;
		}
	}
	
	private void DoFire()
	{
		bool hit = false;
		
		// raycast
		Vector3 targetPosition = sight.position + sight.forward * stats.swingRadius;
		RaycastHit hitInfo;
		
		if (Physics.Raycast(sight.position, sight.forward, out hitInfo, stats.swingRadius, enemyLayers))
		{
			hit = true;

			if (stats.damage > 0)
			{
				// The damage event reports the player's position, not the hit point, as its
				// origin.
				DamageEvent damageEvent = new DamageEvent(DamageEvent.DamageSourceType.PLAYER_WEAPON, DravotixManager.Instance.GetCurrentDravotixData().id, stats.damage, PlayerCharacter.Instance.gameObject, PlayerCharacter.Instance.transform.position);
				hitInfo.collider.gameObject.SendMessage("OnTakeDamage", damageEvent, SendMessageOptions.DontRequireReceiver);
			}
			
			if (!string.IsNullOrEmpty(stats.statusEffect))
			{
				hitInfo.collider.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
			}
			
			targetPosition = hitInfo.point;
		}
		
		if (!requireHitToDrain || hit)
		{
			SetEffectsDistance(targetPosition);
			
			// drain energy
			if (stats.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY)
			{
				SendMessageUpwards("SecondaryWeaponFired");
				
				stats.energy -= weaponDrain;			
				(HUD.Instance as ShootingHUD).OnEnergyChange(stats.energy / stats.maxEnergy);
				
				if (stats.energy < weaponDrain)
				{
					SendMessageUpwards("OnWeaponDrained");
				}
			}
			
			if (!string.IsNullOrEmpty(animationOnFire))
			{
				animation[animationOnFire].layer = 2;
				animation[animationOnFire].speed = animation[animationOnFire].length * stats.fireRate;
				animation[animationOnFire].time = 0;
				animation.Play(animationOnFire);
			}
		}
	}
	
	void Update()
	{
		if (!triggerPulled)
		{
			// Each lerp closes a fraction spraySpeed*deltaTime of the gap, so at 10 and 0.02 s the
			// gap shrinks by 20% per frame.
			targetDist = Mathf.Lerp(targetDist, 0, spraySpeed * Time.deltaTime);
		}
		actDist = Mathf.Lerp(actDist, targetDist, spraySpeed * Time.deltaTime);
		
		if (actDist < 0.1f && targetDist < 0.1f)
		{
			DisengageBeam();
		}
		else
		{
			EngageBeam();
		}
		
		// Effects need enough energy for one shot, whatever the weapon type.
		if (triggerPulled && stats.energy >= weaponDrain)
		{
			EngageEffects();
		}
		else
		{
			DisengageEffects();
		}
	}
	
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = triggerPulled ? Color.green : Color.black;
		Gizmos.DrawSphere(transform.position, 20f);
		Gizmos.DrawSphere(transform.position + transform.forward * 20f, 20f);
		Gizmos.color = Color.white;
		// Rays are raised 100 units above the weapon. The white ray shows the target length and
		// the black ray the shown length.
		Gizmos.DrawRay(transform.position + Vector3.up * 100.0f, transform.forward * targetDist);
		Gizmos.color = Color.black;
		Gizmos.DrawRay(transform.position + Vector3.up * 100.0f, transform.forward * actDist);
	}
}
