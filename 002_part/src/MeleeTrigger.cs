using UnityEngine;

/// <summary>
/// Allows a melee animation trigger to trigger a 
/// melee attack on the mount Gameobject's script.
/// </summary>
public class MeleeTrigger : MonoBehaviour
{
	
	public GameObject mount;
	
	/// <summary>
	/// Called by name from an animation event, so renaming it breaks the event binding.
	/// </summary>
	void DoDamage()
	{
		// BroadcastMessage reaches the mount and all its children, and DontRequireReceiver keeps
		// it silent when none of them has OnSwing.
		mount.BroadcastMessage ("OnSwing", SendMessageOptions.DontRequireReceiver);
	}
}
