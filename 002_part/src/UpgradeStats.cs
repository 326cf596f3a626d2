/*
 * Holds the upgrade levels of the four stats plus one pending timed upgrade, whose start and end
 * are Unix seconds compared against UTC server time. upgradingStat names the pending stat. Once
 * the end time passes the upgrade counts as unclaimed, and OnUpgradeComplete raises that stat by
 * one and clears the timer fields.
 */
using System;
using LitJson;
using UnityEngine;

public class UpgradeStats : JsonDictionary<UpgradeStats>
{
	public int health;
	public int speed;
	public int power;
	public string upgradingStat = string.Empty;
	public int fireRate;
	public double upgradeStartTime;
	public double upgradeEndTime;
	
	public UpgradeStats() {}
	
	public double TimeLeft 
	{ 
		get 
		{ 
			// An end time of zero or less means no upgrade is timed, so all three time properties
			// report 0.
			if(upgradeEndTime > 0)
			{
				DateTime unixStart = ComplexGuiUtilities.unixEpoc.AddSeconds(upgradeEndTime);
				DateTime now = WebRequestManager.Instance.ServerTime.ToUniversalTime();
				return (unixStart - now).TotalSeconds;
			}
			return 0.0;
		} 
	}
	public double TotalTime 
	{
		get
		{
			if(upgradeEndTime > 0)
			{
				// Example: a start of 1000 and an end of 1600 gives 600 seconds.
				return upgradeEndTime - upgradeStartTime;
			}
			return 0.0;
		}
	}
	public double TimeProgressed 
	{ 
		get 
		{ 
			if(upgradeEndTime > 0)
			{
				DateTime unixStart = ComplexGuiUtilities.unixEpoc.AddSeconds(upgradeStartTime);
				DateTime now = WebRequestManager.Instance.ServerTime.ToUniversalTime();
				return (now - unixStart).TotalSeconds;
			}
			return 0.0;
		} 
	}

	public int getCurrentStatByString(string stat)
	{
		switch(stat)
		{
		case DravotixStoreData.HEALTH:
			return health;
		case DravotixStoreData.SPEED:
			return speed;
		case DravotixStoreData.POWER:
			return power;
		case DravotixStoreData.FIRE_RATE:
			return fireRate;
		default:
			// Unknown stat names are logged and read as level 0.
			Debug.LogError("getCurrentStatByString given a bad stat: " + stat);
			return 0;
		}
	
	}

	public int getTotalAmountUpgraded()
	{
		return health + speed + power + fireRate;
	}

	public bool hasUnclaimedUpgrade()
	{
		// TimeLeft is also 0 when no end time is set, so a named stat with cleared times counts as
		// claimable.
		return !string.IsNullOrEmpty(upgradingStat) && this.TimeLeft <= 0;
	}

	public void OnUpgradeComplete ()
	{
		switch(upgradingStat)
		{
			case DravotixStoreData.HEALTH:
				health++;
				break;
			case DravotixStoreData.SPEED:
				speed++;
				break;
			case DravotixStoreData.POWER:
				power++;
				break;
			case DravotixStoreData.FIRE_RATE:
				fireRate++;
				break;
			default:
				Debug.LogError("OnUpgradeComplete didn't have a valid uptradingStat: " + upgradingStat);
				break;
		}
		// Clearing all three fields makes hasUnclaimedUpgrade false again, even after an unknown
		// stat name.
		upgradeStartTime = 0;
		upgradeEndTime = 0;
		upgradingStat = string.Empty;
	}
}
