/*
 * A status-effect pickup. On collection it sends effectName to the player as a status effect,
 * records the power-up, and logs spawn and pickup analytics events. It uses the health drop
 * lifetime and the power-up pickup radius.
 */
using UnityEngine;

public class RewardStatusEffect : RewardPickup {
	public string effectName;
	
	protected override void Start()
	{
		timeToLive = GameDataManager.Instance.floatConstants["HEALTH_DROP_LIFETIME"];
		setPickupRadius(GameDataManager.Instance.floatConstants["POWER_UP_PICKUP_RADIUS"]);
		base.Start();

		// The analytics call reads the battle timer text, so the HUD in use must be a ShootingHUD.
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("spawn_supplies", effectName, string.Empty, transform.position.ToString(), "during_battle", (HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);

	}
	
	protected override void OnPickup()
	{
		base.OnPickup();
		// SendMessage without DontRequireReceiver requires a receiver named OnStatusEffect on the
		// player's object.
		PlayerCharacter.Instance.SendMessage("OnStatusEffect", effectName);
 		
		RegimentRunner.Instance.powerUpPickedUp();
		RegimentRunner.Instance.recordPowerUp( effectName );
		
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("pickup_supplies", effectName, string.Empty, transform.position.ToString(), "during_battle", (HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);

	}
}
