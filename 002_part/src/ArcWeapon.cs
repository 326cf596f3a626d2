using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Chain-lightning gun driven by trigger messages; Initialize must run before AutoShoot, since the
/// shot loop reads the shared stats each cycle.
/// </summary>
public class ArcWeapon : MonoBehaviour {

	public AudioClip fireSound;
	public LayerMask enemyLayers;
	
	public Transform sight;						//where the arc is pointing
	
	
	public string animationOnFire;
	
	public LineRenderer beamRenderer;

	public float spraySpeed = 10f;
	
	private WeaponStats stats;
	private bool triggerPulled = false;
	
	public bool requireHitToDrain = true;
	private float weaponDrain = 10f;
	
	private float upAmount = 30f;
	
	void Initialize(WeaponStats sharedStats){
		
		weaponDrain = GameDataManager.Instance.floatConstants["BASE_ENERGY_PER_SHOT"];
		
		stats = sharedStats;
		
		//Send the BarrelHolder (Parent of this script) Up as a message so that the crosshair can follow it
		SendMessageUpwards("OnAimSet", sight, SendMessageOptions.DontRequireReceiver);
		
		//Start Shooting
		StartCoroutine("AutoShoot");

	}

	void SetupForBoxDisplay() {
		this.enabled = false;
	}
	
	void OnPullTrigger(){
		triggerPulled = true;
	}
	
	void OnReleaseTrigger(){
		triggerPulled = false;
	}
	
	//This script is being attached to the "barrel holder" game object. So the "model" is the thing being tracked
	void LateUpdate()
	{
		//We need the turret to ignore all the rotation of the barrel holder while still maintaining its lookat.
		Vector3 angles = transform.parent.eulerAngles;
		angles.x = 0;
		angles.z = 0;
		transform.parent.eulerAngles = angles;
	} 
	
	//Shoot automatically if the trigger is being pulled
	IEnumerator AutoShoot(){
		// Runs for the life of the component; firing waits 1/fireRate seconds (fireRate 2 gives
		// 0.5 s), idle polling a quarter of that. A fireRate of zero makes the wait infinite.
		for( ; ; ) {
			//Shoot if trigger is pulled and ROF timer is ready

			if (triggerPulled && (stats.energy >= weaponDrain || stats.weaponType == WeaponStats.WEAPON_TYPE.PRIMARY))
			{
				//shoot
				DoFire();
				yield return new WaitForSeconds(1 / stats.fireRate);
			}
			else {
				//wait a tiny bit
				yield return new WaitForSeconds(0.25f / stats.fireRate);
			}
		}
	}
	
	/// <summary>
	/// Chains up to three jumps after the first hit. Each jump starts from the previous target plus
	/// the original offset, so the beam origin keeps the same relative position as the first hit
	/// point.
	/// </summary>
	void DoArc(Collider fromInitial, Vector3 startPosition){
		
		//Vector between the two
		Vector3 delta = startPosition - fromInitial.transform.position;
		
		Vector3 currentPosition = startPosition;
		Collider cCurrent = null;
		// Caps the chain at three extra targets beyond the directly hit one.
		int iKeepRunning = 3; 
		//New list of exclusions starting with the first collider generating the arc
		List<Collider> exclusions = new List<Collider>() {fromInitial};
		
		// Ends early when no unexcluded enemy is within splashRadius, so a lone enemy gets only
		// the direct hit.
		while (iKeepRunning > 0){
			//Find closest target from this point, within radius and where not a member of exclusions
			cCurrent = FindTargetFromPoint(currentPosition, stats.splashRadius, exclusions);
			if (cCurrent == null){
				break;
			}
			
			//Hurt it
			DamageEvent evtDa = new DamageEvent(DamageEvent.DamageSourceType.PLAYER_WEAPON, stats.id, stats.damage, gameObject, transform.position);
			// Sent without DontRequireReceiver, so a collider with no OnTakeDamage handler logs an
			// error; FindTargetFromPoint only returns objects carrying Zombie or BossEnemy.
			cCurrent.gameObject.SendMessage("OnTakeDamage", evtDa);
			
			if (!string.IsNullOrEmpty(stats.statusEffect)) {
				cCurrent.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
			}

			//Instantiate beam renderer
			GameObject goNew = GameObject.Instantiate(beamRenderer.gameObject) as GameObject;
			LineRenderer lrNew = (goNew.GetComponent(typeof(LineRenderer)) as LineRenderer);
			lrNew.useWorldSpace = true;
			
			// Set the origin of the beam
			lrNew.SetPosition(0, currentPosition);
			
			// Set the end position (terminating the beam in the center of the target)
			lrNew.SetPosition(1, Vector3.Lerp(currentPosition, cCurrent.transform.position + (upAmount * Vector3.up), 0.5f) + (10 * Random.insideUnitSphere));
			// Position index 2 assumes the beam prefab's LineRenderer has at least three
			// positions.
			lrNew.SetPosition(2, cCurrent.transform.position + (upAmount * Vector3.up));
			
			GameObject.Destroy(goNew, 0.5f);
			
			//Add it to the exclusions
			exclusions.Add(cCurrent);
			currentPosition = cCurrent.transform.position + delta;
		 	iKeepRunning--;
		} //left the arc loop
	} //arc weapon
	
	void DoFire(){
		bool bHadHit = false;
		
		// Default beam end at full range; replaced by the hit point when something is struck.
		Vector3 posExtPoint = sight.position + (sight.forward * stats.swingRadius); //can be further than zero if hit something in the raydetector
		
		//Raydetector
		RaycastHit[] arrHits = Physics.RaycastAll(sight.position, sight.forward, stats.swingRadius, enemyLayers);
		RaycastHit rhSelected;
		
		int iFirstHit = -1;
		// RaycastAll results are not sorted by distance, so this takes the first non-player entry,
		// not necessarily the nearest.
		for (int intI = 0; intI < arrHits.Length; intI++){
			if (arrHits[intI].collider.gameObject != PlayerCharacter.Instance.gameObject){
				iFirstHit = intI;
				bHadHit = true;
				break;
			}
			else{
				Debug.LogWarning("arc weapon hit the player");
			}
		}
		
		if (bHadHit){
			rhSelected = arrHits[iFirstHit];
			
			//We can have a Nerf weapon! Its just bullets! With 0 damage, but with levels of freezing
			if (stats.damage > 0f){
				DamageEvent evtDa = new DamageEvent(DamageEvent.DamageSourceType.PLAYER_WEAPON, stats.id, stats.damage, gameObject, transform.position);
				rhSelected.collider.gameObject.SendMessage("OnTakeDamage", evtDa, SendMessageOptions.DontRequireReceiver);
			}
			
			//Apply status effects if need
			if (!string.IsNullOrEmpty(stats.statusEffect)) {
				rhSelected.collider.gameObject.SendMessage("OnStatusEffect", stats.statusEffect, SendMessageOptions.DontRequireReceiver);
			}

			posExtPoint = rhSelected.point; //update the point to the closest point
			
			//Instantiate beam renderer
			GameObject goNew = GameObject.Instantiate(beamRenderer.gameObject) as GameObject;
			LineRenderer lrNew = (goNew.GetComponent(typeof(LineRenderer)) as LineRenderer);
			lrNew.useWorldSpace = true;
			
			// Set the origin of the beam
			lrNew.SetPosition(0, beamRenderer.transform.position);
			
			// Set the end position (terminating the beam in the center of the target)
			lrNew.SetPosition(1, Vector3.Lerp(beamRenderer.transform.position, rhSelected.collider.transform.position + (upAmount * Vector3.up), 0.5f) + (10 * Random.insideUnitSphere));
			lrNew.SetPosition(2, rhSelected.collider.transform.position + (upAmount * Vector3.up));
			
			GameObject.Destroy(goNew, 0.5f);
		
			//Do the arc!
			DoArc(rhSelected.collider, posExtPoint);
			
		}//Completedhit check

		// With requireHitToDrain on, misses cost no energy and play no sound or animation.
		if (!requireHitToDrain || bHadHit)
		{
			// Only secondary weapons spend energy; primary ones fire without limit, matching the
			// AutoShoot condition.
			if (stats.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY)
			{
				SendMessageUpwards("SecondaryWeaponFired");
				stats.energy -= weaponDrain;
				(HUD.Instance as ShootingHUD).OnEnergyChange(stats.energy / stats.maxEnergy);

				// Warns once energy can no longer pay for another shot, e.g. 15 left with a drain
				// of 10 leaves 5.
				if (stats.energy < weaponDrain)
				{
					SendMessageUpwards("OnWeaponDrained");
				}
			}
			//Play an animation if you got it (it should loop)
			if (!string.IsNullOrEmpty(animationOnFire)){
				animation[animationOnFire].layer = 2;	
				// Scales playback so one loop of the clip lasts one shot interval: length 2 s at
				// fireRate 0.5 gives speed 1.
				animation[animationOnFire].speed = animation[animationOnFire].length * stats.fireRate;
				animation[animationOnFire].time = 0f;
				animation.Play(animationOnFire);
			}
			
			if (fireSound != null){
				SoundManager.Instance.PlayClipAtPoint(fireSound, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			}
		}//Completedhit check
	}//do fire
	
	Collider FindTargetFromPoint(Vector3 position, float radius, List<Collider> exclusions){
		//Find all colliders in radius
		Collider[] cColliders = Physics.OverlapSphere(position, radius, enemyLayers);
		
		Collider cCurrent = null;
		float fDistance = 0f;
		
		//Loop through all colliders... looking for something that is near the original location
		foreach (Collider c in cColliders){
			//Skip if its in the exclusion
			if (exclusions.Contains(c)) { continue; }
			
			//Skip if its not an enemy
			if (c.GetComponent<Zombie>() == null && c.GetComponent<BossEnemy>() == null) { continue; }
			
			// Distance is measured from the gun, not from the search point, so each jump picks the
			// candidate closest to the shooter.
			float fd = Vector3.SqrMagnitude(c.transform.position - transform.position);
			if (fd < fDistance || cCurrent == null) {
				cCurrent = c;
				fDistance = fd;
			}
		}
		
		//Return the closest to the original owner of the damage
		return cCurrent;
	}
	
} //class
