/*
 * Starts each listed Animation in turn after an optional first delay, waiting
 * delayBetweenAnimations between starts rather than for clips to finish.
 */
using UnityEngine;
using System.Collections;

public class PlayAnimationsSequentially : MonoBehaviour {
	public Animation[] listOfAnimationsToPlay;
	public float delayBeforeFirstAnimationStarts;
	public float delayBetweenAnimations=.1f;
	public string animationNameOverride = string.Empty;

	// Use this for initialization
	void Start () {
		StartCoroutine("playAnimations");
	}
	
	IEnumerator playAnimations()
	{
		if (delayBeforeFirstAnimationStarts > 0.0f)
		{
			yield return new WaitForSeconds(delayBeforeFirstAnimationStarts);
		}
		for(int i = 0; i < listOfAnimationsToPlay.Length; ++i)
		{
			if(listOfAnimationsToPlay[i] != null)
			{
				// The override clip is played only on animations that have a clip by that name;
				// the others play their default clip.
				if(string.IsNullOrEmpty(animationNameOverride) == false && listOfAnimationsToPlay[i].GetClip(animationNameOverride) != null)
				{
					listOfAnimationsToPlay[i].Play(animationNameOverride);					
				}
				else
				{
					listOfAnimationsToPlay[i].Play();
				}
			}
		
			// Null slots still cost the full delay, so spacing between the remaining animations
			// stays on the same schedule.
			if(delayBetweenAnimations > 0.0f)
			{	
				yield return new WaitForSeconds(delayBetweenAnimations);
			}
		}
	}
}
