/*
 * Marks an object as an enemy objective and, once the HUD becomes a ShootingHUD, registers a radar
 * icon for it. It also sets or clears the targeted flag on a DamagableBuilding on the same object.
 */
using System.Collections;
using UnityEngine;

public class EnemyTarget : MonoBehaviour
{
	public bool isDoomed;
	public bool hasStoppedParticleEffect;
	public bool isACurrentTarget = true;

	public EnemyTarget()
	{
	}

	public void Start()
	{
		StartCoroutine("waitForThereToBeAShootingHUDThenDisplayIndicator");
	}

	private IEnumerator waitForThereToBeAShootingHUDThenDisplayIndicator()
	{
		// The HUD is polled every 0.3 seconds, because it may not yet be the shooting HUD when
		// Start runs.
		while (!(HUD.Instance is ShootingHUD))
		{
			yield return new WaitForSeconds(0.3f);
		}
		(HUD.Instance as ShootingHUD).makeNewRadarIconForEnemyTarget(this);
	}

	public void becomeNotACurrentTarget()
	{
		isACurrentTarget = false;
		DamagableBuilding building = GetComponent<DamagableBuilding>();
		// Clears the targeted flag on any DamagableBuilding on the same object.
		if (building != null)
		{
			building.isTargeted = false;
		}
	}

	/// <summary>
	/// Calling this also flags the building as targeted. Objects with no building, and special
	/// buildings, count as targets; otherwise the answer depends on whether the nearest
	/// InstallableLocation on the object or an ancestor accepts supply buildings.
	/// </summary>
	public bool isBuildingTarget()
	{
		DamagableBuilding building = GetComponent<DamagableBuilding>();
		if (building != null)
		{
			building.isTargeted = true;
		}
		if (building == null || building is DamagableBuilding_Special)
		{
			return true;
		}
		InstallableLocation location = ComplexGuiUtilities.GetComponentOnMeOrInAncestors<InstallableLocation>(this);
		return location.acceptableBuildingType == Building.BUILDING_TYPE.SUPPLY_BUILDING;
	}
}
