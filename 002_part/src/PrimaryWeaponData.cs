/*
 * A primary-slot weapon copied from a WeaponData with a 1000-coin unlock price, which the store
 * never lets the player unlock or use.
 */
using UnityEngine;

public class PrimaryWeaponData : WeaponData {

	public PrimaryWeaponData(WeaponData d) : base(d) {
		weaponType = WeaponStats.WEAPON_TYPE.PRIMARY;
		unlockCoins = 1000;
	}

	// dravotix
	public override string Prefab { get { return "Prefabs/Menus/Store/store_item_weapon"; } }

	public override bool CanUnlock() {
		return false;
	}

	public override bool CanUse(string activeDravotix) {
		return false;
	}
}
