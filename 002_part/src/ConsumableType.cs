using System;

/// <summary>
/// Implicit values run from WEAPON as 0 to PROJECTILE_THROWABLE as 5.
/// </summary>
[Serializable]
public enum ConsumableType {
	WEAPON, HEAL_ENERGY, HEAL_HEALTH, HEAL_BOTH, CAPTURE, PROJECTILE_THROWABLE
}
