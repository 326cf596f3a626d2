using UnityEngine;
using System.Collections;

/// <summary>
/// Animation on touch script.  
/// when the button it is attached to is pressed, it 
/// plays first animation clip, waits the time to play that animation is over,
/// and then plays the second animation if one is set.
/// </summary>
public class AnimationOnTouch : MonoBehaviour {
	
	/// <summary>
	/// The animation to play
	/// </summary>
	public Animation animationToPlay;
	/// <summary>
	/// The animation name. if null or empty, it just does legacy behavior
	/// </summary>
	public string animationName;
	/// <summary>
	/// The come back animation to play
	/// </summary>
	public Animation comeBackAnimation;
	/// <summary>
	/// The name of the animation to play
	/// </summary>
	public string comeBackAnimationName;
	/// <summary>
	/// Clicks from any other button are ignored.
	/// </summary>
	public GUIButton button;
	
	void OnGUIButtonClicked(GUIButton b)
	{
		if (b == button)
		{
			// Stopping first means a repeated tap restarts the sequence instead of running two
			// overlapping ones.
			StopAllCoroutines();
			StartCoroutine(OnTouch());
		}
	}
	
	/// <summary>
	/// This function basically plays one animation a waits for it to finish.
	/// </summary>
	private IEnumerator OnTouch()
	{
		if (string.IsNullOrEmpty(animationName))
		{
			// fall back to legacy behavior
			animationToPlay.Play();
			// The come-back animation waits for the clip length plus one extra second, for example
			// 1.5 s for a 0.5 s clip.
			yield return new WaitForSeconds(animationToPlay.clip.length + 1f);
		}
		else
		{
			// play new shit
			animationToPlay.Play(animationName);
			yield return new WaitForSeconds(animationToPlay[animationName].length + 1f);
		}		
		// The come-back animation is optional. When it is set but has no name, its default clip
		// plays.
		if (comeBackAnimation != null)
		{
			if (string.IsNullOrEmpty(comeBackAnimationName))
			{
				// fall back to legacy behavior
				comeBackAnimation.Play();
			}
			else
			{
				comeBackAnimation.Play(comeBackAnimationName);
			}
		}
	}
}
