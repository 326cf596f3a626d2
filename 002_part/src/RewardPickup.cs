/*
 * The shared lifecycle for dropped rewards. Start reads the birth, death and pickup clip lengths,
 * then runs a coroutine chain: birth, living, then death and destroy. A player trigger cuts this
 * short with the pickup animation and then calls the subclass's OnPickup. Subclasses set
 * timeToLive and the collider radius before calling base.Start. The alreadyPickedUp and
 * alreadyDying flags keep the pickup and cleanup paths from running twice.
 */
using UnityEngine;
using System.Collections;

public class RewardPickup : MonoBehaviour 
{
	public DroppableData data;
	public float timeToLive = 10.0f;
	public float timeBeforeBecomesActive = 0;
	
	
	public Animation ourAnimation;
	public string birthAnimation = "birthAnimation";
	public string livingAnimation = "livingAnimation";
	public string deathAnimation = "deathAnimation";
	public string pickUpAnimation = "pickUpAnimation";
	
	public  bool hasTarget;

	public bool canBePulled = true;
	
	public AudioClip soundOnCollect;
	
	public bool alreadyPickedUp;
	public bool alreadyDying;
	
	public string myName;
	public SupplyBuilding sBuilding;
	
	private float startupLength;
	private float shutdownLength;
	private float pickUpLength;
	
	private Transform rotateTransform;
	
	private float spawnTime;
	
	virtual protected void Start()
	{
		if(ourAnimation == null)
		{
			ourAnimation = animation;
		}
		
		spawnTime = Time.time;
		
		if(ourAnimation != null)
		{
			rotateTransform = ourAnimation.transform;
		
			StartCoroutine(Rotate());
		}
		
		myName = gameObject.name;
		// Every clip named by these fields must exist on the Animation, because their lengths set
		// the lifecycle timing.
		startupLength = ourAnimation.GetClip(birthAnimation).length;
		
		shutdownLength = ourAnimation.GetClip(deathAnimation).length;
		pickUpLength = ourAnimation.GetClip(pickUpAnimation).length;
		
		StartCoroutine("BasicLifecycle");
	}
	
	protected void setPickupRadius(float newRadius)
	{
		Collider ourCollider = collider;
		if(ourCollider != null && ourCollider is SphereCollider)
		{
			(ourCollider as SphereCollider).radius = newRadius;	
		}
	}
	
	private void Initialize(DroppableData dd)
	{
		data = dd;
	}
	
	private IEnumerator BasicLifecycle()
	{

		ourAnimation.Play(birthAnimation);
		yield return new WaitForSeconds(startupLength);
		
		ourAnimation.Play(livingAnimation);
		// The living phase fills what remains of timeToLive. For example, with a life of 10, a
		// birth of 1 and a death of 0.5, the living clip plays for 8.5 seconds.
		yield return new WaitForSeconds(timeToLive - startupLength - shutdownLength);
		
		StartCoroutine("DeathSequence");
	}
	
	private IEnumerator DeathSequence()
	{
		if(sBuilding != null)
		{
			sBuilding.SendMessage("ItemPickedUp");
		}
		
		alreadyDying = true;
	
		ourAnimation.Play(deathAnimation);
		yield return new WaitForSeconds(shutdownLength);
		
		Destroy(gameObject);
	}
	
	private IEnumerator PickUpSequence()
	{
		if(sBuilding != null)
		{
			sBuilding.SendMessage("ItemPickedUp");
		}
		
		// StartCoroutine runs this body right away up to its first yield. Callers therefore set
		// alreadyPickedUp only after starting it, or this branch would be skipped.
		if(!alreadyPickedUp)
		{
			ourAnimation.Stop();
			StopCoroutine("DeathSequence");
			alreadyDying = true;
			
		
			ourAnimation.Play(pickUpAnimation);
			yield return new WaitForSeconds(pickUpLength);
			
			Destroy(gameObject);
		}
	}
	
	private IEnumerator Rotate()
	{
		// The per-frame step is computed once from the frame time at start and then added on every
		// frame.
		Vector3 rotation = new Vector3( 0, 50.0f*Time.deltaTime, 0);
		while(true)
		{
			rotateTransform.localEulerAngles += rotation;
			yield return null;
		}
	}
	
	private void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Player" && !alreadyPickedUp && canBePickedUp() 
			&& !alreadyPickedUp)
		{
			// This also stops Rotate and the lifecycle coroutines, so the death sequence can no
			// longer destroy the object mid-pickup.
			StopAllCoroutines();
			
			// Parenting to the player keeps the pickup animation on the player while it plays.
			transform.parent = other.transform;
			transform.localPosition = Vector3.zero;
			
			StartCoroutine( "PickUpSequence");
			
			alreadyPickedUp = true;
			OnPickup();
			
		}
	}

	public void CleanUp()
	{
		if(!alreadyDying)
		{
			StopAllCoroutines();
			
			StartCoroutine("PickUpSequence");
			
			alreadyPickedUp = true;
		}
	}
	
	public void MoveToTarget(Transform target)
	{
		if(!hasTarget)
		{
			hasTarget = true;
			StartCoroutine(_MoveToTarget(target));
		}
	}
	
	private IEnumerator _MoveToTarget(Transform target)
	{
		Transform pickUpTransform = transform;
		
		float minSpeed = 1.0f;
		float maxSpeed = 250.0f;
		float speed = minSpeed;
		
		while(target != null && canBePickedUp())
		{			
			Vector3 direction = (target.position - pickUpTransform.position).normalized;
			Vector3 movement = direction*speed*Time.deltaTime;
			pickUpTransform.position += new Vector3(movement.x, 0, movement.z);
			// Mathf.Lerp clamps its factor, so once Time.time reaches 2 seconds the speed stays at
			// 250.
			speed = Mathf.Lerp(minSpeed, maxSpeed, Time.time*0.5f);
			yield return null;
			
		}
	}
	
	virtual protected void OnPickup()
	{			
		if(soundOnCollect != null)
		{
			SoundManager.Instance.PlayClipAtPoint(soundOnCollect, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}

	virtual protected bool canBePickedUp()
	{
		// For example, a value of 0 makes the pickup collectable from the first frame after it
		// spawns.
		return (Time.time > spawnTime + timeBeforeBecomesActive);
	}
}
