using UnityEngine;

/// <summary>
/// State advancer.
/// 
/// This script is used to advance the state to the
/// next of a multi-part animation.
/// 
/// It does this via SendMessageUpwards().
/// </summary>
public class StateAdvancer : MonoBehaviour
{
	private void AdvanceState()
	{
		// Silent when no parent handles OnAdvanceState.
		SendMessageUpwards ("OnAdvanceState", SendMessageOptions.DontRequireReceiver);
	}
}
