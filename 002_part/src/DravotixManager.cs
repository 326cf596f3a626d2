/*
 * Keeps the player's unlocked store items, the equipment build for each kreon and the selected
 * kreon, reading and writing all of it through PlayerStateManager.Instance.Data on every access
 * rather than holding copies. Unlock and ChangeCurrentDravotix change that shared data and call
 * Save unless told not to. SetupInitialDravotix and Reset build a starting state from game data
 * constants. GetDravotix creates builds lazily, so a lookup of the current selection always yields
 * a build object, and the weapon pickers draw a weighted random id from the unlocked weapons.
 */
using UnityEngine;
using System.Collections.Generic;

public class DravotixManager : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so it is null until this component has woken, and a later Awake on
	/// another instance replaces it.
	/// </summary>
	public static DravotixManager Instance { get; private set; }

	void Awake() {
		Instance = this;
	}

	public int UnlockedKreons => unlocks.kreons.Count;

	/// <summary>
	/// These properties hold no state of their own; each access goes through
	/// PlayerStateManager.Instance.Data, so that manager must exist first and a replaced Data
	/// object is seen at once.
	/// </summary>
	Unlocks unlocks {
		get => PlayerStateManager.Instance.Data.unlocked_items;
		set => PlayerStateManager.Instance.Data.unlocked_items = value;
	}
	
	Dictionary<string, DravotixBuild> builds {
		get => PlayerStateManager.Instance.Data.dravotix_builds;
		set => PlayerStateManager.Instance.Data.dravotix_builds = value;
	}

	string currentDravotix {
		get => PlayerStateManager.Instance.Data.config.current_dravotix;
		set => PlayerStateManager.Instance.Data.config.current_dravotix = value;
	}

	public void Load() {
	}

	public void SetupInitialDravotix(string dravotixID) {
		// The initial dravotix is unlocked and selected only on first setup, so a player who already
		// owns it keeps their current selection.
		if (!unlocks.kreons.Contains(dravotixID)) {
			Unlock(StoreType.Dravotix, dravotixID, false);
			ChangeCurrentDravotix(dravotixID, true);
		}

		// The constant is split on commas with no trimming, so "a, b" yields " b", which must
		// match a weapons key exactly, space included. Ids already unlocked or absent from the
		// weapons table are left out, and nothing here calls Save.
		string weapons = GameDataManager.Instance.stringConstants["INITIAL_SECONDARY_WEAPONS"];
		if (!string.IsNullOrEmpty(weapons)) {
			string[] ids = weapons.Split(',');
			foreach (var id in ids) {
				if (!unlocks.weapons.Contains(id) && GameDataManager.Instance.weapons.ContainsKey(id)) {
					unlocks.weapons.Add(id);
				}
			}
		}
	}

	public void Save() {
		PlayerStateManager.Instance.Save();
	}

	public void Reset(string initialDravotixID) {
		// Replaces the persisted unlocks and builds outright. SetupInitialDravotix then sees an empty
		// dravotix list and always unlocks and selects the initial dravotix. Nothing is saved here.
		unlocks = new Unlocks();
		builds = new Dictionary<string, DravotixBuild>();
		SetupInitialDravotix(initialDravotixID);
	}

	public void Unlock(StoreData item, bool save = true) {
		Unlock(item.Type, item.id, save);
	}
	
	public void Unlock(StoreType item, string id, bool save = true) {
		// Each case checks Contains first, so unlocking the same id twice leaves one entry; a
		// store type outside these six adds nothing, yet Save still runs when save is true.
		switch (item) {
			case StoreType.Dravotix:
				if (!unlocks.kreons.Contains(id)) {
					unlocks.kreons.Add(id);
				}
				break;
			case StoreType.Weapon:
				if (!unlocks.weapons.Contains(id)) {
					unlocks.weapons.Add(id);
				}
				break;
			case StoreType.Hat:
				if (!unlocks.hats.Contains(id)) {
					unlocks.hats.Add(id);
				}
				break;
			case StoreType.Suit:
				if (!unlocks.suits.Contains(id)) {
					unlocks.suits.Add(id);
				}
				break;
			case StoreType.Installable:
				if (!unlocks.installables.Contains(id)) {
					unlocks.installables.Add(id);
				}
				break;
			case StoreType.Item:
				if (!unlocks.consumables.Contains(id)) {
					unlocks.consumables.Add(id);
				}
				break;
		}
		if (save) {
			Save();
		}
	}

	public bool IsUnlocked(string id) {
		return unlocks.IsUnlocked(id);
	}

	public DravotixBuild GetCurrentDravotixBuild() {
		return GetDravotix(currentDravotix);
	}

	public DravotixData GetCurrentDravotixData() {
		DravotixBuild current_build = GetCurrentDravotixBuild();
		
		return GameDataManager.Instance.kreons[current_build.character_id];
	}
	
	public HatData GetCurrentHatData() {
		DravotixBuild current_build = GetCurrentDravotixBuild();
		
		// An explicit hat id on the build wins; a null or empty one falls back to the default hat
		// listed for the build's character. Suits below follow the same rule.
		if (!string.IsNullOrEmpty(current_build.hat_id)) {
			return GameDataManager.Instance.hats[current_build.hat_id];
		}

		return GameDataManager.Instance.hatsByOwner[current_build.character_id];
	}

	public SuitData GetCurrentSuitData() {
		DravotixBuild current_build = GetCurrentDravotixBuild();
		
		if (!string.IsNullOrEmpty(current_build.suit_id)) {
			return GameDataManager.Instance.suits[current_build.suit_id];
		}

		return GameDataManager.Instance.suitsByOwner[current_build.character_id];
	}

	public DravotixBuild GetNextDravotix() {
		// Steps forward through unlocked kreons in unlock order and wraps from the last to the
		// first. If currentDravotix is not in the list, FindIndex gives -1, so this lands on index 0.
		// An empty list divides by zero.
		int next = (unlocks.kreons.FindIndex(s => s == currentDravotix) + 1) % unlocks.kreons.Count;
		// ChangeCurrentDravotix calls Save by default, so each step through the list is written to
		// storage.
		ChangeCurrentDravotix(unlocks.kreons[next]);
		return GetDravotix(currentDravotix);
	}

	public DravotixBuild GetPrevDravotix() {
		// Adding Count before the modulo keeps the index non-negative: with three kreons and the
		// current one at index 0, (0 + 3 - 1) % 3 gives 2, the last one; a current id missing from
		// the list gives (-1 + 3 - 1) % 3 = 1.
		int prev = (unlocks.kreons.FindIndex(s => s == currentDravotix) + unlocks.kreons.Count - 1) % unlocks.kreons.Count;
		ChangeCurrentDravotix(unlocks.kreons[prev]);
		return GetDravotix(currentDravotix);
	}

	public DravotixBuild UpdateBuild(DravotixStoreData d, bool save = true) {
		Debug.Log("UpdateBuild called");
		var build = GetCurrentDravotixBuild();
		// The build returned by GetCurrentDravotixBuild is the instance held in the builds
		// dictionary, so Apply edits the stored build in place and a later Save writes it.
		d.Apply(build);

		if (save) {
			Save();
		}

		return build;
	}

	public DravotixBuild ChangeCurrentDravotix(string id, bool save = true) {
		// An id that is not unlocked is ignored, and the build of the existing current dravotix is
		// returned.
		if (unlocks.kreons.Contains(id)) {
			currentDravotix = id;
			if (save) {
				Save();
			}
		}
		
		return GetDravotix(currentDravotix);
	}

	public DravotixBuild GetDravotix(string id) {
		if (!builds.ContainsKey(id)) {
			// A missing build is created and stored on first lookup for any id, unlocked or not,
			// and reaches storage only with the next Save.
			builds.Add(id, new DravotixBuild(id));
		}			
		return builds[id];
	}
	
	public bool hasLockedKreons() {
		foreach (DravotixData character in GameDataManager.Instance.kreons.Values) {
			if (!IsUnlocked(character.id)) {
				return true;
			}
		}
		
		return false;
	}

	public string GetRandomUnlockedWeapon () {
		List<float> weightList = new List<float>();
		List<string> weaponIDList = new List<string>();
		foreach (string weaponID in unlocks.weapons) {
			WeaponData weapon = GameDataManager.Instance.weapons[weaponID];
			// Each unlocked weapon id must be a key in the weapons table. Its weight is the base
			// drop weight times the constant's interpolated value at the weapon's level, for
			// example 10 × 1.5 = 15.
			weightList.Add(weapon.randomDropWeight * GameDataManager.Instance.GetLinearInterpolationForConstant("WEAPON_DROP_WEIGHT_MOD_BY_UPGRADE", weapon.ToWeaponStats().weaponLevel));
			weaponIDList.Add(weapon.id);
		}
		
		if(weaponIDList.Count <= 0) {
			return null;
		}
		
		return ComplexGuiUtilities.GetWeightedSelection<string> (weightList, weaponIDList);
	}

	public string GetRandomUnlockedWeaponOfType (bool isMelee) {
		List<float> weightList = new List<float>();
		List<string> weaponIDList = new List<string>();
		foreach (string weaponID in unlocks.weapons) {
			WeaponData weapon = GameDataManager.Instance.weapons[weaponID];
			// Only weapons whose melee flag matches the argument enter the draw, so with none of
			// that kind the method returns null.
			if (weapon.isMelee == isMelee) {
				weightList.Add(weapon.randomDropWeight * GameDataManager.Instance.GetLinearInterpolationForConstant("WEAPON_DROP_WEIGHT_MOD_BY_UPGRADE", weapon.ToWeaponStats().weaponLevel));
				weaponIDList.Add(weapon.id);
			}
		}

		if (weaponIDList.Count <= 0) {
			return null;
		}
		
		return ComplexGuiUtilities.GetWeightedSelection<string> (weightList, weaponIDList);
	}

}
