using System;
using UnityEngine;

[Serializable]
public class DamagableParticle
{
    public BuildingState state;
    public GameObject particlePrefab;
    public Transform parent;
}

[Serializable]
public class DamagableBuildingData 
{
    /// <summary>
    /// Bonus health is added to both current and starting health in the adjusted values, but not in
    /// isDamaged or getNormalizedHealth.
    /// </summary>
    public float bonusHealth = 0;

	public BuildingState currentBuildingState;

	public float currentHealth = 1000;
	public float startingHealth = 1000;
	
	/// <summary>
	/// DateTime.MinValue means no repair has been scheduled, so the repair counts as done against
	/// any server time.
	/// </summary>
	public DateTime fullyRepairedAt = DateTime.MinValue;
	public DateTime startedRepairAt = DateTime.MinValue;

	public override string ToString()
	{
		return string.Format("health = {0}/{1}, state = {2}, startRepair = {3}, endRepair = {4}", currentHealth, startingHealth, currentBuildingState, startedRepairAt, fullyRepairedAt);
	}
		
	public bool isDamaged()
	{
		return currentHealth < startingHealth;
	}
	
	/// <summary>
	/// This is the remaining health fraction, clamped to 0..1;
	/// getNormalizedDamageTaken is its complement.
	/// </summary>
	public float getNormalizedHealth()
	{
		return Mathf.Clamp(currentHealth / startingHealth, 0, 1);
	}
	
	public bool isDoneWithCurentRepairJob()
	{
		return WebRequestManager.Instance.ServerTime > fullyRepairedAt;		
	}

	public float getNormalizedDamageTaken()
	{
		return 1.0f - getNormalizedHealth();
	}

	public float NormalizedHealth 
	{
		get
		{
			// Guards against a division by zero when there is no starting health.
			if (startingHealth <= 0)
			{
				return 0;
			}

			var normalizedHealth = (currentHealth + bonusHealth) / (startingHealth + bonusHealth);

			return normalizedHealth;
		}
	}

	public float CurrentAdjustedHealth
	{
		get { return currentHealth + bonusHealth; }
	}

	public float StartingAdjustedHealth
	{
		get { return startingHealth + bonusHealth; }
	}
}
