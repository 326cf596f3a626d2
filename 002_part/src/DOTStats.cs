/// <summary>
/// Groups a trigger count, a rate and a damage value; as a struct, assignment copies all three.
/// </summary>
public struct DOTStats {
	public int dotTriggerCount;
	public float dotRate;
	public float dotDamage;
}
