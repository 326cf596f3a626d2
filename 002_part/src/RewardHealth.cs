/*
 * A first-aid pickup. It heals the player and records a power-up. A map's extra health bonus is
 * added when a MapManager exists.
 */
using UnityEngine;

public class RewardHealth : RewardPickup
{
	public int healthToGive;
	
	protected override void Start()
	{
		timeToLive = GameDataManager.Instance.floatConstants["HEALTH_DROP_LIFETIME"];
		setPickupRadius(GameDataManager.Instance.floatConstants["HEALTH_ENERGY_PICKUP_RADIUS"]);
		base.Start();
	}
	
	protected override void OnPickup()
	{
		base.OnPickup();
		// Without a MapManager the base healthToGive is used on its own.
		if (MapManager.Instance != null)
		{
			PlayerCharacter.Instance.OnGiveHealth(healthToGive + MapManager.Instance.extraHealth);
		}
		else
		{
			PlayerCharacter.Instance.OnGiveHealth(healthToGive);
		}
 		
		RegimentRunner.Instance.powerUpPickedUp();
		RegimentRunner.Instance.recordPowerUp("firstAid");
	}
}
