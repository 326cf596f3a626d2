/*
 * Describes a regiment or swarm spawn: how many enemies appear, how long until the next one, and
 * where relative to the player. GetACount and GetATimePeriod each pick a level-driven point
 * between the min and max, add normally distributed noise scaled by a constant, and clamp back
 * into that range.
 */
using UnityEngine;

public class RegSwarmData : DefinitionBase {

	private static int fakeId =0;
	public bool isRegiment;
	public string nextRegimentId;
	public string encounterId;

	//The probability of selecting it if it comes up.
	public float weight;

	public int minTimeAfter;
	public int maxTimeAfter;

	public int minCount;
	public int maxCount;

	public int maxEnemyIDs;

	public int centerArea;
	public float minDistance;
	public float maxDistance;

	public bool surroundsPlayer;

	public override string GetId ()
	{
		// Each call takes the next value of a shared static counter, so the same instance gets a
		// different id every time it is asked.
		int fakeId = RegSwarmData.fakeId++;
		return "" + fakeId;
	}

	public int GetACount(){
		float interp = GameDataManager.Instance.GetLinearInterpolationForConstant("ENCOUNTER_SIZE_WEIGHT_FROM_PLAYER_LEVEL",AccountManager.Instance.Level);
		float mean = Mathf.Lerp(minCount,maxCount,interp);
		float std = GameDataManager.Instance.GetLinearInterpolationForConstant("ENCOUNTER_SIZE_STD_DEVIATION_AT_PLAYER_LEVEL", AccountManager.Instance.Level);
		float rand =ComplexGuiUtilities.GetRandomNormal()*std;
		// E.g. min 2, max 10 and interp 0.5 give mean 6; noise of -5 gives 1, clamped to 2; the
		// count is rounded after clamping.
		int ret = Mathf.RoundToInt(Mathf.Clamp(mean+rand,minCount,maxCount));
		return ret;
	}

	public float GetATimePeriod() {
		float interp = GameDataManager.Instance.GetLinearInterpolationForConstant("ENCOUNTER_PERIOD_WEIGHT_FROM_PLAYER_LEVEL", AccountManager.Instance.Level);
		float mean = Mathf.Lerp(minTimeAfter, maxTimeAfter, interp);
		float std = GameDataManager.Instance.floatConstants["STD_DEV_ENCOUNTER_PERIOD_WEIGHT_FROM_PLAYER_LEVEL"];
		float rand = ComplexGuiUtilities.GetRandomNormal() * std;
		float ret = Mathf.Clamp(mean + rand, minTimeAfter, maxTimeAfter);
		return ret;
	}

}
