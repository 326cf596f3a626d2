/*
 * Three super item effects with implicit values 0 for COIN_BONUS to 2.
 */
using UnityEngine;

public enum SuperItemEffectTypes
{
	COIN_BONUS,
	XP_BONUS,
	BUILDINGS_NO_DESTRUCTION
}
