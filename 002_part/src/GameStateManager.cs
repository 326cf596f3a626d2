/*
 * Keeps per-map object state, found codes and upgrade stats inside the player data held by
 * PlayerStateManager, and applies scripted value changes to the account, missions, store unlocks
 * and gear. Map state lives in one string dictionary keyed as map:location:suffix, where the
 * suffix is either an object's own Key or the fixed word InstallableLocation, so the save, load,
 * lookup and remove methods all build keys the same way. The class holds no game data of its own:
 * its two private properties read and replace collections in PlayerStateManager.Instance.Data, so
 * every method assumes that manager and GameDataManager are ready. Some methods persist at once
 * through PlayerStateManager.Instance.Save, while others only change data in memory and rely on a
 * later save.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameStateManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it is null until this component has woken; if a second instance wakes, it
	/// replaces the first.
	/// </summary>
	private static GameStateManager instance;
	public static GameStateManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	#region instance mgt
	
	void Awake()
	{
		instance = this;
	}
	#endregion
	
	/// <summary>
	/// Reads and writes go straight to the player data; assigning a new dictionary here replaces
	/// the stored one, as Reset does.
	/// </summary>
	Dictionary<string,string> mapStateStorage
	{
		get
		{
			return PlayerStateManager.Instance.Data.map_state_storage;
		}
		set
		{
			PlayerStateManager.Instance.Data.map_state_storage = value;
		}
	}
	
	/// <summary>
	/// The same pass-through for the list of codes already found, which isCodeUnlocked and
	/// unlockCode work on.
	/// </summary>
	List<string> foundCodes
	{
		get
		{
			return PlayerStateManager.Instance.Data.found_codes;
		}
		set
		{
			PlayerStateManager.Instance.Data.found_codes = value;
		}
	}
	
	/// <summary>
	/// Recovers upgrade stats for every hat and suit before the unclaimed-upgrade check, so that
	/// check runs on the recovered stats.
	/// </summary>
	public void Load()
	{
		foreach(HatData hat in GameDataManager.Instance.hats.Values)
		{
			hat.tryToRecoverUpgradeStats();
		}
		foreach(SuitData suit in GameDataManager.Instance.suits.Values)
		{
			suit.tryToRecoverUpgradeStats();
		}
		CheckForFinishedUnclaimedUpgrades();
		
	}	
	
	public void CheckForFinishedUnclaimedUpgrades()
	{
		foreach(HatData hat in GameDataManager.Instance.hats.Values)
		{
			hat.CheckForUnclaimedFinishedUpgrade();
		}
		foreach(SuitData suit in GameDataManager.Instance.suits.Values)
		{
			suit.CheckForUnclaimedFinishedUpgrade();
		}
	}
	
	/// <summary>
	/// Finds which installable resource was stored for a location. For example, map city and
	/// location lot3 read key city:lot3:InstallableLocation; a missing key returns null without
	/// querying GameDataManager.
	/// </summary>
	public InstallableData getResourceFor(string mapName, string locationName)
	{
		string key = string.Join(":", new string[] {mapName, locationName, "InstallableLocation"});
		if (!mapStateStorage.ContainsKey(key))
		{
			return null;
		}
		return GameDataManager.Instance.GetInstallableData(mapStateStorage[key]);
	}
	
	/// <summary>
	/// Calls obj.Load only when a saved string exists, so an object that was never saved keeps its
	/// current state.
	/// </summary>
	public void loadObjectState(string mapName, string locationName, GameStateSerializable obj)
	{
		string key = string.Join(":", new string[] {mapName, locationName, obj.Key});
		if (mapStateStorage.ContainsKey(key))
		{
			obj.Load(mapStateStorage[key]);
		}
	}
	
	/// <summary>
	/// Stores the object's serialized string under map:location:obj.Key in memory only; this method
	/// does not call PlayerStateManager.Instance.Save.
	/// </summary>
	public void saveObjectState(string mapName, string locationName, GameStateSerializable obj, bool saveAfter = true)
	{
		string key = string.Join(":", new string[] {mapName, locationName, obj.Key});
		mapStateStorage[key] = obj.Save();
	}
	
	/// <summary>
	/// Uses the same InstallableLocation suffix that getResourceFor reads and, like
	/// saveObjectState, writes only to memory.
	/// </summary>
	public void saveInstallableLocationState(string mapName, string locationName, string buildingResource, bool saveAfter = true)
	{
		string key = string.Join(":", new string[] {mapName, locationName, "InstallableLocation"});
		mapStateStorage[key] = buildingResource;
	}
	
	/// <summary>
	/// Replaces any stored stats for the weapon and saves the player data right away; the turret
	/// and hat/suit methods below follow the same pattern with their own dictionaries.
	/// </summary>
	public void saveWeaponUpgradeStats(string weaponName, UpgradeStats upgradeStats)
	{
		PlayerStateManager.Instance.Data.weapon_upgrades[weaponName] = upgradeStats;
		PlayerStateManager.Instance.Save();
	}
	
	public void saveTurretUpgradeStats(string turretName, UpgradeStats upgradeStats)
	{
		PlayerStateManager.Instance.Data.turret_upgrades[turretName] = upgradeStats;
		PlayerStateManager.Instance.Save();
	}
	
	public void saveHatSuitUpgradeStats(string hatSuitName, UpgradeStats upgradeStats)
	{
		PlayerStateManager.Instance.Data.hat_suit_upgrades[hatSuitName] = upgradeStats;
		PlayerStateManager.Instance.Save();
	}
	
	/// <summary>
	/// Removes every entry for one location, both the installable entry and all object states. The
	/// trailing empty part makes the prefix end in a colon, so lot3 gives city:lot3: and does not
	/// match city:lot30:.
	/// </summary>
	public void removeInstallableLocationState(string mapName, string locationName)
	{
		string keyPrefix = string.Join(":", new string[] {mapName, locationName, ""});
		List<string> keysToRemove = new List<string>();
		// Keys are gathered first and removed in a second loop, because removing from a Dictionary
		// while enumerating its Keys throws.
		foreach (string key in mapStateStorage.Keys)
		{
			if (key.StartsWith(keyPrefix))
			{
				keysToRemove.Add(key);
			}
		}
		foreach (string key in keysToRemove)
		{
			mapStateStorage.Remove(key);
		}
	}
	
	public bool isCodeUnlocked(string testCode)
	{
		return foundCodes.Contains(testCode);
	}
	
	/// <summary>
	/// Returns true only when the code was newly added; a duplicate leaves the list unchanged and
	/// returns false. Nothing is saved here.
	/// </summary>
	public bool unlockCode(string newCode)
	{
		bool returnValue = false;
		if (!isCodeUnlocked(newCode))
		{
			foundCodes.Add(newCode);
			returnValue = true;
		}
		return returnValue;
	}
	
	/// <summary>
	/// Applies one change request according to its value kind and operation. Numeric kinds cast
	/// value to int and either add through the Update methods or overwrite through the Set methods;
	/// toggle kinds cast value to bool and buy or sell, or start or stop. A kind and type pair with
	/// no branch does nothing, but the final Save still runs.
	/// </summary>
	public void ProcessChange(ModifyRequest change) {
		Debug.Log("change is: "+change.valueType+" "+change.value+" "+change.type);
		switch (change.valueType){
			case MODIFY_VALUE_TYPE.LEVEL:
				if (change.type == MODIFY_TYPE.ADD)
				{
					AccountManager.Instance.UpdateLevel((int)change.value);
				}
				else if (change.type == MODIFY_TYPE.SET)
				{
					AccountManager.Instance.SetLevel((int)change.value);
				}
			break;
			case MODIFY_VALUE_TYPE.TICKETS:
				if (change.type == MODIFY_TYPE.ADD)
				{
					AccountManager.Instance.UpdateTickets((int)change.value);
				}
				else if (change.type == MODIFY_TYPE.SET)
				{
					AccountManager.Instance.SetTickets((int)change.value);
				}
			break;
			case MODIFY_VALUE_TYPE.XP:
				if (change.type == MODIFY_TYPE.ADD)
				{
					AccountManager.Instance.UpdateExperience((int)change.value);
				}
				else if (change.type == MODIFY_TYPE.SET)
				{
					AccountManager.Instance.SetExperience((int)change.value);
				}
			break;
			case MODIFY_VALUE_TYPE.COINS:
				if (change.type == MODIFY_TYPE.ADD)
				{
					AccountManager.Instance.UpdateCoins((int)change.value);
				}
				else if (change.type == MODIFY_TYPE.SET)
				{
					AccountManager.Instance.SetCoins((int)change.value);
				}
			break;
			case MODIFY_VALUE_TYPE.BRICKS:
				if (change.type == MODIFY_TYPE.ADD)
				{
					AccountManager.Instance.UpdateBricks((int)change.value);
				}
				else if (change.type == MODIFY_TYPE.SET)
				{
					AccountManager.Instance.SetBricks((int)change.value);
				}
			break;
			case MODIFY_VALUE_TYPE.HEALTH_PACK:
				if (change.type == MODIFY_TYPE.SET)
				{
					// Slot 0 of the equipped consumables is used as the health pack, and slot 1
					// below as the grenade; true buys one and false sells one.
					ConsumableData healthPack = GameDataManager.Instance.items[AccountManager.Instance.EquippedConsumables[0]];
					if ((bool) change.value) {
						healthPack.Buy();
					} else {
						healthPack.Sell();
					}			
				}
			break;
			case MODIFY_VALUE_TYPE.GRENADE:
				if (change.type == MODIFY_TYPE.SET)
				{
					ConsumableData grenade = GameDataManager.Instance.items[AccountManager.Instance.EquippedConsumables[1]];
					if ((bool) change.value) {
						grenade.Buy();
					} else {
						grenade.Sell();
					}			}
			break;
			case MODIFY_VALUE_TYPE.SUPER_ITEM_COINS:
				if (change.type == MODIFY_TYPE.SET)
				{
					if ((bool) change.value) {
						AccountManager.Instance.startSuperConsumable("kr_minionExtractor");
					} else {
						AccountManager.Instance.stopSuperConsumable("kr_minionExtractor");
					}			
				}
			break;
			case MODIFY_VALUE_TYPE.SUPER_ITEM_XP:
				if (change.type == MODIFY_TYPE.SET)
				{
					if ((bool) change.value) {
						AccountManager.Instance.startSuperConsumable("kr_experienceExtractor");
					} else {
						AccountManager.Instance.stopSuperConsumable("kr_experienceExtractor");
					}			
				}
			break;
			
			case MODIFY_VALUE_TYPE.MISSION:
				if (change.type == MODIFY_TYPE.ADD)
				{
					int currentMissionID = -1;
					// ADD moves relative to the current story mission, whose ID is a string:
					// current 12 with value 3 goes to mission 15. A non-numeric ID logs an error
					// and changes nothing.
					if (int.TryParse(MissionManager.Instance.getCurrentStoryMissionID(),out currentMissionID))
					{
						MissionManager.Instance.goToMission(currentMissionID + (int)change.value, false);
					}
					else
					{
						Debug.LogError("Could not parse mission for Add modify");
					}
				}
				else if (change.type == MODIFY_TYPE.SET)
				{
					MissionManager.Instance.goToMission((int)change.value, false);
				}
				break;
			case MODIFY_VALUE_TYPE.UNLOCK_DISTRICT:
				if (change.type == MODIFY_TYPE.UNLOCK)
				{
					// The district is looked up by the value's string form, and unlocking it means
					// going to that district's unlockMission.
					DistrictData district = GameDataManager.Instance.districts[change.value.ToString()];
					MissionManager.Instance.goToMission(district.unlockMission);
				}
				break;
			case MODIFY_VALUE_TYPE.DRAVOTIX:
				if (change.type == MODIFY_TYPE.UNLOCK)
				{
					DravotixManager.Instance.Unlock(StoreType.Dravotix, change.value.ToString());
				}
				break;
			case MODIFY_VALUE_TYPE.WEAPON:
				if (change.type == MODIFY_TYPE.UNLOCK)
				{
					DravotixManager.Instance.Unlock(StoreType.Weapon, change.value.ToString());
				}
				else if (change.type == MODIFY_TYPE.UPGRADE)
				{
					string weaponName = change.value.ToString();
					// Starts from the stored stats or from fresh ones, raises power by one (for
					// example, 2 becomes 3) and writes the result back through
					// saveWeaponUpgradeStats, which also saves.
					UpgradeStats upgrade;
					if (PlayerStateManager.Instance.Data.weapon_upgrades.ContainsKey(weaponName))
					{
						upgrade = PlayerStateManager.Instance.Data.weapon_upgrades[weaponName];
					}
					else
					{
						upgrade = new UpgradeStats();
					}
					upgrade.power++;
					saveWeaponUpgradeStats(weaponName, upgrade);
				}
				break;
			case MODIFY_VALUE_TYPE.INSTALLABLE:
				if (change.type == MODIFY_TYPE.UNLOCK)
				{
					DravotixManager.Instance.Unlock(StoreType.Installable, change.value.ToString());
				}
				else if (change.type == MODIFY_TYPE.UPGRADE)
				{
					string turretName = change.value.ToString();
					// The same one-step power raise as for weapons, stored in turret_upgrades.
					UpgradeStats upgrade;
					if (PlayerStateManager.Instance.Data.turret_upgrades.ContainsKey(turretName))
					{
						upgrade = PlayerStateManager.Instance.Data.turret_upgrades[turretName];
					}
					else
					{
						upgrade = new UpgradeStats();
					}
					upgrade.power++;
					saveTurretUpgradeStats(change.value.ToString(), upgrade);
				}
				break;
			case MODIFY_VALUE_TYPE.HAT:
			{
				HatData hat = GameDataManager.Instance.hats[change.value.ToString()];
                // Stats are recovered first, as in Load, before the chosen stat is applied. Hats
                // name the stat through upgradedStats.upgradingStat, while suits below call
                // UpgradeStat; both then call OnUpgradeComplete.
                hat.tryToRecoverUpgradeStats();

                if (change.type == MODIFY_TYPE.UPGRADE_HEALTH) {
                    hat.upgradedStats.upgradingStat = "health";
                    hat.OnUpgradeComplete();
                } else if (change.type == MODIFY_TYPE.UPGRADE_SPEED) {
                    hat.upgradedStats.upgradingStat = "speed";
                    hat.OnUpgradeComplete();
                } else if (change.type == MODIFY_TYPE.UPGRADE_POWER) {
                    hat.upgradedStats.upgradingStat = "power";
                    hat.OnUpgradeComplete();
                } else if (change.type == MODIFY_TYPE.UPGRADE_FIRERATE) {
                    hat.upgradedStats.upgradingStat = "fireRate";
                    hat.OnUpgradeComplete();
                }
				
				break;
			}
			case MODIFY_VALUE_TYPE.SUIT:
			{
				SuitData suit = GameDataManager.Instance.suits[change.value.ToString()];
                suit.tryToRecoverUpgradeStats();

                if (change.type == MODIFY_TYPE.UPGRADE_HEALTH) {
                    suit.UpgradeStat("health");
                    suit.OnUpgradeComplete();
                } else if (change.type == MODIFY_TYPE.UPGRADE_SPEED) {
                    suit.UpgradeStat("speed");
                    suit.OnUpgradeComplete();
                } else if (change.type == MODIFY_TYPE.UPGRADE_POWER) {
                    suit.UpgradeStat("power");
                    suit.OnUpgradeComplete();
                } else if (change.type == MODIFY_TYPE.UPGRADE_FIRERATE) {
                    suit.UpgradeStat("fireRate");
                    suit.OnUpgradeComplete();
                }
				break;
			}
		}
        
        // Saves after every request, including ones that matched no branch; weapon and turret
        // upgrades have already saved once inside their helpers.
        PlayerStateManager.Instance.Save();
	}
	
	/// <summary>
	/// Clears map state, found codes and several player-data collections, resets the other
	/// managers, saves, then loads the cityView scene. The save comes after all the resets, so the
	/// stored data is the fresh state.
	/// </summary>
	public void Reset()
	{
		Debug.Log("GameStateManager.Reset called");
		mapStateStorage = new Dictionary<string, string>();
		foundCodes = new List<string>();
		PlayerStateManager.Instance.Data.super_consumable_state.Clear();
		PlayerStateManager.Instance.Data.consumable_state.Clear();
		PlayerStateManager.Instance.Data.newLabelDisplayLocations.Clear();
		PlayerStateManager.Instance.Data.lastCollectionTime.Clear();
		PlayerStateManager.Instance.Data.freeMissionChance = true;
				
		MissionManager.Instance.Reset();
		TutorialManager.Instance.Reset();
		AccountManager.Instance.Reset();
		PlayerStateManager.Instance.Reset();
		DravotixManager.Instance.Reset(GameDataManager.Instance.stringConstants["INITIAL_DRAVOTIX"]);
		
		PlayerStateManager.Instance.Save();
		SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN);		
	}
	/// <summary>
	/// Coroutine form of Reset whose body runs only when iterated, for example through
	/// StartCoroutine. It repeats the reset steps without setting freeMissionChance, and waits
	/// three seconds before loading cityView, logging the tutorial-complete check before and after
	/// the wait.
	/// </summary>
	public IEnumerator handleReset()
	{
		Debug.Log("GameStateManager.Reset called");
		mapStateStorage = new Dictionary<string,string>();
		foundCodes = new List<string>();
		PlayerStateManager.Instance.Data.super_consumable_state.Clear();
		PlayerStateManager.Instance.Data.consumable_state.Clear();
		PlayerStateManager.Instance.Data.newLabelDisplayLocations.Clear();
		PlayerStateManager.Instance.Data.lastCollectionTime.Clear();
		
		MissionManager.Instance.Reset();
		TutorialManager.Instance.Reset();
		AccountManager.Instance.Reset();
		PlayerStateManager.Instance.Reset();
		DravotixManager.Instance.Reset(GameDataManager.Instance.stringConstants["INITIAL_DRAVOTIX"]);
		
		PlayerStateManager.Instance.Save();
		Debug.Log("TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE) = "+TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE));
		yield return new WaitForSeconds(3f);
		Debug.Log("TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE) = "+TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE));
		SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN);		
	}
}
