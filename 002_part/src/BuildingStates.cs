/*
 * Runs the visual and audio transitions of a building plot between placeholder sites
 * (construction, repair, rubble) and the finished building. Each ShiftTo method switches a site on
 * and plays its "building_birth" clip. The matching ShiftFrom method plays "building_death" and
 * usually turns on the shared smokeEffect. It then starts a coroutine that turns the site off
 * after a delay. For construction and clearing, DelayedSetActive also reveals the building with
 * timing chosen by its type, and it switches the smoke off again.
 */
using UnityEngine;
using System.Collections;

public class BuildingStates : MonoBehaviour
{
	public GameObject Construction_Site;
	public GameObject Construction_Site_Anim_Container;
	public GameObject Repair_Site;
	public GameObject Repair_Site_Anim_Container;
	public GameObject Rubble_Site;
	public GameObject Rubble_Site_Anim_Container;
	public GameObject Construction_Site_Idle;
	public GameObject Worker_Idle;
	/// <summary>
	/// Shared by every ShiftFrom call and stopped by DelayedSetActive, so overlapping transitions
	/// act on the same system.
	/// </summary>
	public ParticleSystem smokeEffect;
	/// <summary>
	/// Used only for non-turret buildings, after they are revealed.
	/// </summary>
	public ParticleSystem stompFX;

		void Start () {
	
		}
	
		void Update () {
	
		}
	
	public void ShiftToRepair()
	{
		Repair_Site.SetActive(true);
		Repair_Site_Anim_Container.animation.Play("building_birth");
	}
	
	public void ShiftFromRepair()
	{
		if(smokeEffect != null)
		{
			smokeEffect.gameObject.SetActive(true);
			smokeEffect.Play();
		}
		Repair_Site_Anim_Container.animation.Play("building_death");
		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/building_done", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		StartCoroutine(DelayedSetInactive(Repair_Site));
	}
	
	/// <summary>
	/// For non-turrets this hides the whole building visually but keeps the object active, leaving
	/// the construction bar as the only visible part.
	/// </summary>
	public void ShiftToBuilding(GameObject building)
	{
		Construction_Site.SetActive(true);
		
		Construction_Site_Anim_Container.animation.Play("building_birth");
		
		// We want to do the construction anim, but if this is a turret we want it instant
		if(building.GetComponentInChildren<Building>().ourType != Building.BUILDING_TYPE.TURRET)
		{
			Renderer[] renderers = building.GetComponentsInChildren<Renderer>();
			foreach(Renderer rend in renderers)
			{
				rend.enabled = false;
			}
			
			// Runs after the blanket hide, so the bar's renderers end up enabled even if they were
			// among those just hidden.
			renderers = building.GetComponentInChildren<DamagableBuilding>().contructionBarInstance.GetComponentsInChildren<Renderer>();
			foreach(Renderer rend in renderers)
			{
				rend.enabled = true;
			}
		}
	}
	
	public void ShiftFromBuilding(GameObject building)
	{
		Debug.Log("THis still gets called");
		if(smokeEffect != null)
		{
			smokeEffect.gameObject.SetActive(true);
			smokeEffect.Play();
		}
		Construction_Site_Anim_Container.animation.Play("building_death");
		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/building_done", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);

		// The site is switched off and the building revealed by DelayedSetActive, not here.
		StartCoroutine(DelayedSetActive(Construction_Site, building));
	}
	
	public void ShiftToClearing()
	{
		Rubble_Site.SetActive(true);
		Rubble_Site_Anim_Container.animation.Play("building_birth");
	}
	
	/// <summary>
	/// Unlike the repair and construction exits, this plays no completion sound.
	/// </summary>
	public void ShiftFromClearing(GameObject building)
	{
		if(smokeEffect != null)
		{
			smokeEffect.gameObject.SetActive(true);
			smokeEffect.Play();
		}
	
		Rubble_Site_Anim_Container.animation.Play("building_death");
		StartCoroutine(DelayedSetActive(Rubble_Site, building));
	}

	/// <summary>
	/// Plays the birth clip and schedules the placement sound 0.25 s before the clip ends; a 1.0 s
	/// clip gives the sound at 0.75 s.
	/// </summary>
	private IEnumerator PlayBuildingBirth(GameObject animationContainer)
	{
		animationContainer.animation.Play("building_birth");
	   	yield return new WaitForSeconds(animationContainer.animation["building_birth"].length - .25f);
	
	  	SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/ui_place_building", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
	}
	
	/// <summary>
	/// Uses a fixed 3 s delay regardless of the death clip's length.
	/// </summary>
	IEnumerator DelayedSetInactive(GameObject plotState)
	{
		yield return new WaitForSeconds(3);
		plotState.SetActive(false);
	}

	/// <summary>
	/// Delays before the reveal differ by type: orbital cannon object off for 1 s, other
	/// non-turrets hidden by renderers for 1.5 s, turrets 0.1 s.
	/// </summary>
	IEnumerator DelayedSetActive(GameObject plotState, GameObject buildingObject)
	{
		Building building = buildingObject.GetComponentInChildren<Building>();
		// Start off by hiding the building if we have one
		if(building.ourType == Building.BUILDING_TYPE.ORBITAL_CANNON)
		{
			Debug.Log("Disabled Building");
			buildingObject.SetActive(false);
			yield return new WaitForSeconds(1);
		}
		// If is a turret skip this whole process, just show the turret asap
		else if(building.ourType != Building.BUILDING_TYPE.TURRET)
		{
			Renderer[] renderers = buildingObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer rend in renderers)
			{
				rend.enabled = false;
			}

			yield return new WaitForSeconds(1.5f);
			
			// Now show it
			renderers = buildingObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer rend in renderers)
			{
				rend.enabled = true;
			}
		}
		else
		{
			yield return new WaitForSeconds(.1f);
		}
	
		
		if(smokeEffect != null)
		{
			smokeEffect.Stop();
			smokeEffect.gameObject.SetActive(false);
		}
		
		// The placeholder site is removed only after the delay, so it and the hidden building
		// overlap until then.
		plotState.SetActive(false);
	
		// If we have a building already, we want it
		if(buildingObject != null)
		{
			buildingObject.SetActive(true);
		}
		
		// The orbital cannon also reaches this branch, because only turrets are excluded.
		if(buildingObject != null && buildingObject.GetComponentInChildren<Building>().ourType != Building.BUILDING_TYPE.TURRET)
		{
			// Needs a child named "building_animation_container" under the building.
			StartCoroutine(PlayBuildingBirth(buildingObject.transform.Find("building_animation_container").gameObject));
		}
		
		// If is a building of any kind do the little dip then change show it
		if(building.ourType != Building.BUILDING_TYPE.TURRET && stompFX != null)
		{
			// Stomp particles start 0.9 s after activation and are switched off 2.5 s later.
			stompFX.gameObject.SetActive(true);
			yield return new WaitForSeconds(.9f);
			stompFX.Play();
			yield return new WaitForSeconds(2.5f);
			stompFX.gameObject.SetActive(false);
		}
		// Just show it right away, this is a turret
		else if(building.ourType == Building.BUILDING_TYPE.TURRET)
		{
			// Turrets get a freshly loaded stomp smoke prefab, parented to this plot at local
			// origin and unit scale.
			ParticleSystem smoke = ((GameObject)Instantiate(ResourceManager.Instance.Load("Effects/FX_STOMP_SMOKE", true) as GameObject)).particleSystem;
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/ui_place_building", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			
			smoke.gameObject.SetActive(true);
			smoke.transform.parent = transform;
			smoke.transform.localPosition = Vector3.zero;
			smoke.transform.localScale = Vector3.one;
			
			smoke.Play();
			
			// Waits frame by frame until the system has no live particles.
			while(smoke.IsAlive())
				yield return null;
			
			Destroy(smoke);
		}
		
	
		if(buildingObject != null && buildingObject != null)
		{
			// Lastly show it
			Renderer[] renderers = buildingObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer rend in renderers)
			{
				rend.enabled = true;
			}
		}
	}
}
