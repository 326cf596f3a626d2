using System;

/// <summary>
/// Implicit values run from WEAPON as 0 to CAPTURE as 4.
/// </summary>
[Serializable]
public enum ConsumableType {
	WEAPON, HEAL_ENERGY, HEAL_HEALTH, HEAL_BOTH, CAPTURE
}
