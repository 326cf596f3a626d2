using UnityEngine;

/// <summary>
/// Play at random time event.
/// 
/// When triggered, it starts a given animation at 
/// a random time index;
/// </summary>
public class PlayAtRandomTimeEvent : MonoBehaviour
{
	/// <summary>
	/// Stops first so Play restarts from the chosen offset. It needs a default clip.
	/// </summary>
	private void PlayAtRandomTime()
	{
		animation.Stop ();
		// A random start between 0 and the clip length puts copies of the same object out of step.
		animation[animation.clip.name].time = Random.Range (0f, animation.clip.length);
		animation.Play();
	}
}
