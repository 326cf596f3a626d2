/*
 * A weapon crate. It shows a model of weaponId at the mount point and hands that weapon, with its
 * stored energy, to the player as a secondary weapon. Weapons dropped by the player wait a setup
 * delay before they can be collected. Spawn and pickup events go to analytics.
 */
using UnityEngine;

public class RewardWeapon : RewardPickup
{
	public string weaponId;
	
	public bool isWeaponDropFromPlayer;
	
	public Transform weaponMountPoint;
	
	public float energyRemaining;
	
	protected override void Start()
	{
		// weaponId must be a key in the weapons table, or this lookup throws before anything else
		// is set up.
		WeaponData newWeaponData = GameDataManager.Instance.weapons[weaponId];
		
		GameObject newWeaponObject = ComplexGuiUtilities.createGameObjectFromResources( "Prefabs/Weapons/" + newWeaponData.prefab);
		
		// SetupForBoxDisplay is sent with a required receiver, so every weapon prefab must handle
		// it.
		newWeaponObject.SendMessage("SetupForBoxDisplay");
		
		Transform newWeaponTransform = newWeaponObject.transform;
		newWeaponTransform.parent = weaponMountPoint;
		newWeaponTransform.localPosition = Vector3.zero;
		newWeaponTransform.localEulerAngles = Vector3.zero;
		
		
		timeToLive = GameDataManager.Instance.floatConstants["WEAPON_DROP_LIFETIME"];
		if(isWeaponDropFromPlayer)
		{
			// Only player-dropped weapons get this delay, which stops them being picked straight
			// back up. Other drops keep the inherited value.
			timeBeforeBecomesActive = GameDataManager.Instance.floatConstants["PLAYER_WEAPON_DROP_SETUP_TIME"];
		}
		
		setPickupRadius(GameDataManager.Instance.floatConstants["WEAPON_PICKUP_RADIUS"]);
		// The lifetime, delay and radius are all set before base.Start, which begins the lifecycle
		// and records the spawn time.
		base.Start();

		
		
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("spawn_supplies", weaponId, string.Empty, transform.position.ToString(), "during_battle", (HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);
	}
	
	protected override void OnPickup()
	{
		base.OnPickup();
		// energyRemaining carries the dropped weapon's leftover energy over to the new owner.
		PlayerCharacter.Instance.SetSecondaryWeapon(weaponId, energyRemaining);
		RegimentRunner.Instance.recordPowerUp(weaponId);
		
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("pickup_supplies", weaponId, string.Empty, transform.position.ToString(), "during_battle", (HUD.Instance as ShootingHUD).timerTextTextProcessor.Text);
	}
}
