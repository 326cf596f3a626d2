using UnityEngine;
using System.Collections;

/// <summary>
/// Lobbed grenade: launched with forward and upward speed, harmless until armingDelay passes, then
/// it spawns its explosion on impact.
/// </summary>
public class ExplosiveProjectile : MonoBehaviour {
	public GameObject instantiateOnCollide;
	public Quaternion tumble = Quaternion.identity;
	public float armingDelay = 2.0f;
	public GameObject shadow;
	
	//Estimated (but easier to use as a physics feel than rigidbody)
	public float thrust = 0.0f;
	
	//We use spawning for trail type effects to avoid recursive gameObject approach
	public GameObject FXGroup;
	public GameObject GeoGroup;
	
	private bool armed = false;
	
	private Transform projectileTransform = null;
	private ProjectileData projectileData;
	private float shadowY;
	
	private void Awake(){
		projectileTransform = transform;
		
		//Need to figure out the ground height
		if(PlayerCharacter.Instance != null){
			// The player's height at spawn is taken as ground level for the shadow; without a
			// player the shadow sits at y = 0.
			shadowY = PlayerCharacter.Instance.transform.position.y;
		}
	}
	
	private void Init(ProjectileData data){
		thrust = data.speed;
		projectileData = data;
		
		// Added to the existing velocity, so any speed the prefab already had is kept.
		rigidbody.velocity += thrust * projectileTransform.forward + data.upSpeed * projectileTransform.up;	//Velocity stored as strength
		
		//Arming Delay
		StartCoroutine( Delayed( armingDelay , delegate(){ 
			armed = true;
		}));
	}
	
	private void Update(){
		//Spin
		projectileTransform.rotation *= Quaternion.Lerp(Quaternion.identity, tumble, 5.0f * Time.deltaTime);
		
		//Track Shadow
		if(shadow != null){
			Vector3 shadowPos = transform.position;
			shadowPos.y = shadowY;
			shadow.transform.position = shadowPos;
		}
	}
	
	private void OnTriggerEnter(Collider other){
		//Normal collisions
		Zombie otherZombie = other.GetComponent<Zombie>();
		if(other.gameObject.tag == "Impenetrable" || otherZombie != null){
			// An unarmed grenade still hits and is destroyed, but spawns no explosion.
			if(armed){
				GameObject clone = Instantiate(instantiateOnCollide, transform.position, Quaternion.identity) as GameObject;
				
				//These usually occur once and die, but so there is no confusion, override and make it AOE
				if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)){
					// Until the tutorial is complete the blast radius is widened to cover the
					// whole arena, so one grenade clears the wave.
					projectileData.splashRadius = 10000.0f;
				}
				
				clone.SendMessage("Init", projectileData, SendMessageOptions.DontRequireReceiver);
				armed = false;
			}
			
			//Either way stop FX spawn
			if(FXGroup != null){
				// Detaching lets the trail fade out on its own after the grenade is gone.
				FXGroup.transform.parent = null;
				Destroy(FXGroup, 3.0f);
			}
			
			Destroy(gameObject, 1.0f);		//Slight delay would be nice, so spawns don't interlace with deaths on close explosions
		}
	}
	
	private IEnumerator Delayed(float delay, System.Action action){
		yield return new WaitForSeconds(delay);
		action();
	}
}
