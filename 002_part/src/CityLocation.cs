using UnityEngine;

/// <summary>
/// A district in the city view, named after its district id. The invasion cloud hangs from
/// cloudMount.
/// </summary>
public class CityLocation : MonoBehaviour
{
	public Transform cloudMount;
	public GameObject lockedState;
	public GameObject unlockedState;
	public bool locked;

	public void Init(bool locked)
	{
		this.locked = locked;
		ComplexGuiUtilities.SetActiveIfNotNull(lockedState, locked);
		ComplexGuiUtilities.SetActiveIfNotNull(unlockedState, !locked);
	}
}
