/*
 * Plays each listed clip on this object's Animation in order, waiting each clip's length before
 * starting the next.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class PlayQueuedAnimationClips : MonoBehaviour 
{
	private Animation myAnimation = null;

	public List<AnimationClip> animationsToPlay;

	void Start ()
	{
		// Without an Animation, only a warning is logged and nothing plays.
		myAnimation = GetComponent<Animation>();

		if(myAnimation != null)
		{
			StartCoroutine(PlayAnimations());
		}
		else
		{
			Debug.LogWarning("You have attached this script to an object without an animation!"); return;
		}
	}

	IEnumerator PlayAnimations()
	{
		foreach(AnimationClip anim in animationsToPlay)
		{
			// Each clip must already be added to the Animation under its name.
			myAnimation.Play(anim.name);

			yield return new WaitForSeconds(myAnimation[anim.name].length);
		}
	}
}
