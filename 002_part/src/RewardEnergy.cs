/*
 * An energy pickup. It gives the player a percentage of energy, counts as a power-up for the run,
 * and moves the player off a melee weapon.
 */
using UnityEngine;

public class RewardEnergy : RewardPickup
{
	public float energyPercentToGive;
	
	protected override void Start()
	{
		timeToLive = GameDataManager.Instance.floatConstants["ENERGY_DROP_LIFETIME"];
		setPickupRadius(GameDataManager.Instance.floatConstants["HEALTH_ENERGY_PICKUP_RADIUS"]);
		base.Start();
	}
	
	protected override void OnPickup()
	{
		base.OnPickup();
		PlayerCharacter.Instance.OnGiveEnergy(energyPercentToGive);
		RegimentRunner.Instance.powerUpPickedUp();
		// Once energy has been given, a player holding a melee weapon is switched with swapWeapon.
		if(PlayerCharacter.Instance.currentWeapon.weaponType == WeaponStats.WEAPON_TYPE.MELEE)
		{
			PlayerCharacter.Instance.swapWeapon();
		}
		RegimentRunner.Instance.recordPowerUp("energy");
	}
}
