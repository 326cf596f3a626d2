/*
 * Holds a character's equipped build as four id strings compared field by field, and the player's
 * unlocked ids grouped into six category lists.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System;

public class DravotixBuild : JsonDictionary<DravotixBuild> {
	
	public string character_id;
	public string weapon_id;
	public string hat_id;
	public string suit_id;
	
	/// <summary>
	/// All four ids start as empty strings, not null, so an unset slot matches another unset slot
	/// in Equals and never matches a filled one.
	/// </summary>
	public DravotixBuild() {
		this.character_id = string.Empty;
		this.weapon_id = string.Empty;
		this.hat_id = string.Empty;
		this.suit_id = string.Empty;
	}
	
	public DravotixBuild(string charId) {
		this.character_id = charId;
		this.weapon_id = string.Empty;
		this.hat_id = string.Empty;
		this.suit_id = string.Empty;
	}

	/// <summary>
	/// Compares by value with string ==, so two builds match only when the character, weapon, hat
	/// and suit ids are all equal.
	/// </summary>
	public bool Equals(DravotixBuild dravotix) {
		if (this.character_id == dravotix.character_id && this.weapon_id == dravotix.weapon_id
		    && this.hat_id == dravotix.hat_id && this.suit_id == dravotix.suit_id) {
			return true;
		}
		return false;
	}
}

public class Unlocks {
	public List<string> kreons = new List<string>();
	public List<string> weapons = new List<string>();
	public List<string> hats = new List<string>();
	public List<string> suits = new List<string>();
	public List<string> installables = new List<string>();
	public List<string> consumables = new List<string>();
	
	/// <summary>
	/// Checks the six lists in turn and stops at the first hit, so an id counts as unlocked if it
	/// appears in any category; each lookup is a linear scan.
	/// </summary>
	public bool IsUnlocked(string id) {
		return kreons.Contains(id) || weapons.Contains(id) || hats.Contains(id) 
			|| suits.Contains(id) || installables.Contains(id) || consumables.Contains(id);
	}
}
