/*
 * A coin-style pickup whose lifetime and radius come from game constants. When collected it counts
 * one token for the current invasion and flags the collections tokens label.
 */
using UnityEngine;

public class RewardToken : RewardPickup
{
	protected override void Start()
	{
		//add to the life given.
		timeToLive = GameDataManager.Instance.floatConstants["COIN_DROP_LIFETIME"];
		// Both values are set before base.Start runs.
		setPickupRadius(GameDataManager.Instance.floatConstants["COIN_PICKUP_RADIUS"]);

		base.Start();
	}

	protected override void OnPickup()
	{
		base.OnPickup();

		RegimentRunner.Instance.updateTokensGainedDuringInvasion(1);
        
        NewLabelDisplayManager.Instance.setDisplayOfNewLabelForUI( NewLocationUILabels.COLLECTIONS_TOKENS , true );
	}
}
