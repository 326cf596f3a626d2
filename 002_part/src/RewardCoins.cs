/*
 * A coin pickup. Its base value passes through the account's pickup coin bonus, and that adjusted
 * amount is credited to the account and to the invasion tally. SetCoinType chooses the value and
 * the visible coin model.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardCoins : RewardPickup
{
	public int myValue;

	public List<GameObject> coinTypes = new List<GameObject>();
	
	protected override void Start()
	{
		timeToLive = GameDataManager.Instance.floatConstants["COIN_DROP_LIFETIME"];
		setPickupRadius(GameDataManager.Instance.floatConstants["COIN_PICKUP_RADIUS"]);
		base.Start();
	}
	
	protected override void OnPickup()
	{
		base.OnPickup();
		// The bonus-adjusted amount, not myValue, is what both the account and the invasion record
		// receive, so the two always agree.
		int gainedCoins = AccountManager.Instance.applyPickupCoinBonus( myValue );
		AccountManager.Instance.UpdateCoins(gainedCoins,false);
		RegimentRunner.Instance.udpateCoinsGainedDuringInvasion( gainedCoins, false );
	}
	
	public void SetCoinType(string type)
	{	
		myValue = GameDataManager.Instance.integerConstants[type];
		
		// For example, "COIN_VALUE_3" gives index 2, so only the third coin model stays active.
		int typeIndex = int.Parse( type.Replace("COIN_VALUE_", string.Empty ) ) - 1;	
		for(int i = 0; i < coinTypes.Count; i++)
		{
			coinTypes[i].SetActive(i == typeIndex);
		}			
	}
}
