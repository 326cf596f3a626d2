/*
 * Destroys toClean, or this GameObject when toClean is unset, in the first LateUpdate after the
 * ParticleSystem on this object is no longer alive.
 */
using UnityEngine;

public class CleanupAfterParticles : MonoBehaviour 
{
	public GameObject toClean;
	private ParticleSystem myPS;
	
	void Start()
	{
		myPS = GetComponent<ParticleSystem>();
		
		if(toClean == null)
		{
			toClean = gameObject;
		}
	}
	
	void LateUpdate()
	{
		if(!myPS.IsAlive())
		{
			Destroy(toClean);	
		}
	}
}
