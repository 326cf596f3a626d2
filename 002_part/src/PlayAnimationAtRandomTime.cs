using UnityEngine;
using System.Collections;

public class PlayAnimationAtRandomTime : MonoBehaviour 
{
	// so the actor actually gets instantiated into our new scene, or the animation doesn't play...
	IEnumerator Start()
	{		
		yield return new WaitForSeconds(1.0f);
		
		// Starting the default clip at a random offset keeps copies out of step.
		animation[animation.clip.name].time = Random.Range(0.0f, animation.clip.length);
		
		animation.Play();
	}
}
