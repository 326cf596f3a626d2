/*
 * After animationStartDelay seconds, restarts from time zero each auto-playing Animation on this
 * object or its children.
 */
using UnityEngine;
using System.Collections;

public class StartAnimationsOnAwakeAfterTime : MonoBehaviour
{	
	public float animationStartDelay = 0.0f;
	
	Animation[] animationComponentsInChildren = null;
	
	void Start()
	{
		animationComponentsInChildren = GetComponentsInChildren<Animation>();
		
		StartCoroutine(delayThenStartAnimations());
	}
	
	IEnumerator delayThenStartAnimations()
	{
		yield return new WaitForSeconds(animationStartDelay);
		
		foreach (Animation curAnimation in animationComponentsInChildren)
		{
			if (curAnimation.playAutomatically)
			{
                // Rewinds the default clip's state so it plays from its start.
                curAnimation[curAnimation.clip.name].time = 0f;
                curAnimation.Play();
			}
		}
	}
}
