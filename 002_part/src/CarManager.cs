using UnityEngine;

/// <summary>
/// A car in the district that the player sets off by coming near it; it starts once.
/// </summary>
public class CarManager : MonoBehaviour
{
	public bool activated;

	public void ActivateCar()
	{
		if (activated)
		{
			return;
		}
		activated = true;
		foreach (Animation carAnimation in GetComponentsInChildren<Animation>())
		{
			carAnimation.Play();
		}
	}
}
