/*
 * A brick pickup. When collected it adds its value to the account's bricks and to the current
 * invasion's brick tally. SetBrickType picks the value and the visible model from one constants
 * key.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardBrick : RewardPickup
{
	public int myValue;

	public List<GameObject> brickTypes = new List<GameObject>();
	
	protected override void Start()
	{
		timeToLive = GameDataManager.Instance.floatConstants["BRICK_DROP_LIFETIME"];
		setPickupRadius(GameDataManager.Instance.floatConstants["COIN_PICKUP_RADIUS"]);
		base.Start();
	}
	
	protected override void OnPickup()
	{
		base.OnPickup();
		AccountManager.Instance.UpdateBricks(myValue,true);
		RegimentRunner.Instance.updateBricksGainedDuringInvasion( myValue );
	}

	public void SetBrickType(string type)
	{	
		myValue = GameDataManager.Instance.integerConstants[type];
		
		// The key's numeric suffix picks the model. For example, "BRICK_VALUE_2" becomes index 1,
		// so only the second entry in brickTypes is shown and all others are hidden.
		int typeIndex = int.Parse( type.Replace("BRICK_VALUE_", string.Empty ) ) - 1;	
		for(int i = 0; i < brickTypes.Count; i++)
		{
			brickTypes[i].SetActive(i == typeIndex);
		}			
	}
}
