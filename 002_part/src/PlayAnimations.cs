/*
 * Plays Animation components chosen by list index, either one at a time or from a comma-separated
 * string of indices.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attach this to a Game Object to play
/// animations from an animation in Unity3d
/// </summary>
public class PlayAnimations : MonoBehaviour
{
	public List<Animation> animations = new List<Animation>();
	public List<AnimationClip> animationClips = new List<AnimationClip>();
	
	public void playAnimation(int animationNumber)
	{
		if(animationNumber < animations.Count && animations[animationNumber] != null)
		{
			// A clip at the same index is played by its name; otherwise the component's default
			// clip plays.
			if(animationNumber < animationClips.Count && animationClips[animationNumber] != null)
			{
				animations[animationNumber].Play(animationClips[animationNumber].name);
				return;
			}
			else
			{
				animations[animationNumber].Play();
				return;
			}
		}
		else
		{
			Debug.LogError("Animation: " + animationNumber + " isn't in the list or is null.");
		}
	}
	
	public void playMultipleAnimations(string animationsToPlay)
	{
		foreach(var animationStr in animationsToPlay.Split(','))
		{
			// Each entry must parse as an integer, so "0, 2" plays entries 0 and 2, while a
			// non-numeric entry throws.
			playAnimation(int.Parse(animationStr.Trim()));
		}
	}
}
