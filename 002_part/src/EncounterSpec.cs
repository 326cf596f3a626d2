/*
 * Encounter definition whose key joins its id, district and enemy group id with commas.
 */
using UnityEngine;

public class EncounterSpec : DefinitionBase
{
	public string district;
	public string enemyGroupId;

	public float weight;
	public int minCount;
	public int maxCount;

	public override string GetId ()
	{
		return string.Join(",",new string[]{id,district,enemyGroupId});
	}
}
