/*
 * Picks an enemy from a named group by weighted random choice. GetModifiedWeights copies the base
 * weights and, when a district is given, zeroes enemies above the account level or locked behind
 * an uncompleted mission, and scales preferred-district or wanted enemies by constants.
 * GetWeightedGroupMember passes those weights and the ids to a weighted selection, so weights[i]
 * must belong to enemyIds[i]. EnemyGroupSpec is one group-member row keyed by group id and enemy
 * id.
 */
using System;
using UnityEngine;

public class EnemyGroup{
	public string id;
	public System.Collections.Generic.List<string> enemyIds;
	public System.Collections.Generic.List<float> weights;

	public EnemyGroup(string name){
		this.id = name;
		enemyIds = new System.Collections.Generic.List<string>();
		weights = new System.Collections.Generic.List<float>();
	}

	public float[] GetModifiedWeights(string district=""){
		var ret = weights.ToArray();
		for(int i = 0;i<ret.Length;i++){
			if(!String.IsNullOrEmpty(district)){
				EnemyData d = GameDataManager.Instance.enemies[enemyIds[i]];

				// Only the first matching branch applies, so a preferred-district enemy that is
				// also wanted gets only the preferred multiplier.
				if(d.minLevel > AccountManager.Instance.Level){
					ret[i]*=0;
				}
				else if(!String.IsNullOrEmpty(d.unlockMission) &&
				        !MissionManager.Instance.hasCompletedMission(d.unlockMission)){
					ret[i]*=0;
				}
				else if(d.preferredDistrict == district){
					ret[i]*= GameDataManager.Instance.floatConstants["PREFERRED_DISTRICT_ENEMY_PROBABILITY_MULTIPLIER"];
				}
				else if (MissionManager.Instance.isTargetOfWantedMission(enemyIds[i],district)){
					ret[i]*= GameDataManager.Instance.floatConstants["WANTED_ENEMY_PROBABILITY_MULTIPLIER"];
				}
			}
		}
		return ret;
	}

	public string GetWeightedGroupMember(string district=""){
		var newWeights = GetModifiedWeights(district);
		var elementArray = enemyIds.ToArray();
		string ret = ComplexGuiUtilities.GetWeightedSelection<string>(newWeights,elementArray);
		return ret;
	}
}

public class EnemyGroupSpec : DefinitionBase {
	public string enemyId;
	public float weight;
	
	public override string GetId ()
	{
		return string.Join(",",new string[]{id,enemyId});
	}
}
