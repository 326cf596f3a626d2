/*
 * On Start, jumps each auto-playing Animation here and in children to animationPrePlayTime seconds
 * into its default clip.
 */
using UnityEngine;

public class StartAnimationsPreWarmed : MonoBehaviour
{
	public float animationPrePlayTime = 0.0f;
	
	void Start()
	{
		Animation[] animCpts = GetComponentsInChildren<Animation>();
		
		foreach(Animation animCpt in animCpts)
		{
			if(animCpt.playAutomatically)
			{
				string s = animCpt.clip.name;
				
				animCpt[s].time = animationPrePlayTime;
			}
		}
	}
}
