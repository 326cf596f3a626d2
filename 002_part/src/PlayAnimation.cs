using UnityEngine;

/// <summary>
/// Allows for playing a specified animation from an animation
/// event trigger.
/// </summary>
public class PlayAnimation : MonoBehaviour
{
	private void Play(string animationName)
	{
		// The name must match a clip on this object's Animation component.
		animation.Play (animationName);
	}
}
