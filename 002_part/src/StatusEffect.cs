/*
 * Bundles a key, seconds remaining, CharacterStats and a stacking flag into one struct copied by
 * value.
 */
using UnityEngine;

public struct StatusEffect
{
	public string key;
	public float secondsRemaining;
	public CharacterStats stats;
	public bool canStack;
}
