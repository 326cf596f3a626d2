using UnityEngine;

/// <summary>
/// Mobilizer is the script that allows Animations and their Animation Events
/// to communicate directives to their parent scripts.
/// 
/// It does this through SendMessageUpwards.
/// </summary>
public class Mobilizer : MonoBehaviour
{
	
	/// <summary>
	/// Each method here is named to match an animation event. The message goes up the parent chain,
	/// and it is silent when nothing handles it.
	/// </summary>
	private void FreezeMovement()
	{
		// The handler names carry an "On" prefix so they cannot collide with these event method
		// names on the same object.
		SendMessageUpwards("OnFreezeMovement", SendMessageOptions.DontRequireReceiver);
	}
	private void ResumeMovement() 
	{
		SendMessageUpwards("OnResumeMovement", SendMessageOptions.DontRequireReceiver);
	}
	private void FreezeOrientation()
	{
		SendMessageUpwards("OnFreezeOrientation", SendMessageOptions.DontRequireReceiver);
	}
	private void ResumeOrientation()
	{
		SendMessageUpwards("OnResumeOrientation", SendMessageOptions.DontRequireReceiver);
	}
}
