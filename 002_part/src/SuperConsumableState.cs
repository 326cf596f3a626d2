/*
 * Tracks a timed super item by id and start time in Unix seconds. Time left and fraction remaining
 * come from the item's configured duration compared against server time in UTC. Stop sets a
 * negative start, so the item reads as not running.
 */
using System;
using LitJson;
using UnityEngine;

public class SuperConsumableState: JsonDictionary<SuperConsumableState> 
{
	public string id;
	public double startTime;
	
	public double TimeLeft 
	{ 
		get 
		{ 
			SuperItem superItem = GameDataManager.Instance.superItems[id];
			return getTimeRemainingGivenDuration(superItem.duration);
		} 
	}
	
	private double getTimeRemainingGivenDuration(double duration)
	{
		if(startTime > 0)
		{
			DateTime unixStart = ComplexGuiUtilities.unixEpoc.AddSeconds(startTime + duration);
			DateTime now = WebRequestManager.Instance.ServerTime.ToUniversalTime();
			return (unixStart - now).TotalSeconds;
		}
		return 0.0;
	}
	
	public bool isRunning { get { return TimeLeft > 0.0; } }
	
	public float FracRemaining
	{
		get
		{
			SuperItem superItem = GameDataManager.Instance.superItems[id];	
			double remaining = getTimeRemainingGivenDuration(superItem.duration);
			
			// Example: a duration of 600 with 150 seconds left gives 0.25; an expired or stopped
			// item gives 0.
			return remaining <= 0 ? 0 : (float)(remaining / superItem.duration);
		}
	}

	public void Stop()
	{
		startTime = -1;
	}
}
