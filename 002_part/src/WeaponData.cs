/*
 * A store weapon definition whose upgrade levels are kept in a saved UpgradeStats keyed by the
 * weapon's name. UpgradeStat charges the cost for upgrade number power+speed+1, starts a
 * server-timed upgrade, saves it and sends an analytics event. OnUpgradeComplete later raises the
 * chosen level, mirrors it onto the base stat field, clears the timer and saves again.
 * ToWeaponStats flattens the definition into the runtime WeaponStats, taking the weapon level from
 * saved player state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeaponData : DravotixStoreData
{
	public bool isMelee;
	public int strikesPerTrigger;
	public string prefab;

	public string projectilePrefab;
	public WeaponStats.WEAPON_TYPE weaponType;
	public float damage;
	public float fireRate;
	public int shotsPerClip;
	public float targetingRadius;
	public float swingRadius;
	public float spreadAngle;
	public float spreadNoise;
	public float recoilAngle;
	public float recoilRecoverySpeed;
	public float splashRadius;
	public float knockbackEffect;
	public string statusEffect;
	public int dotTriggerCount;
	public float dotRate;
	public float dotDamage;
	public bool hasPiercingProjectile;
	public float projectileSpeed;
	public float upSpeed;
	public float animationLength;
	public float rechargeCooldown;
	public float rechargeRate;
	public float sustainedFirePeriod;
	public float cooldownPeriod;
	public UpgradeStats upgradedStats;
	
	public float randomDropWeight;
	public int maxUpgrades;

	public WeaponData() 
	{
		// Fresh instances get empty upgrade stats, so the upgrade code can read upgradedStats
		// without a null check.
		upgradedStats = new UpgradeStats();
	}
	
	public WeaponData(WeaponData d) : base(d)
	{
		isMelee = d.isMelee;
		spreadAngle = d.spreadAngle;
		strikesPerTrigger = d.strikesPerTrigger;
		projectilePrefab = d.projectilePrefab;
		weaponType = d.weaponType;
		prefab = d.prefab;
		// Of the weapon-specific fields only these seven are copied; the rest, such as damage and
		// the float fireRate, keep their default values in the copy.
		maxUpgrades = d.maxUpgrades;
		// The saved entry keyed by GetName is shared by reference, and its power and speed
		// overwrite the levels copied from the source.
		if(PlayerStateManager.Instance.Data.weapon_upgrades.ContainsKey(this.GetName()))
		{
			upgradedStats = PlayerStateManager.Instance.Data.weapon_upgrades[this.GetName()];
			power = upgradedStats.power;
			speed = upgradedStats.speed;
		}
		else
		{
			upgradedStats = new UpgradeStats();
		}
	}
	
	// dravotix
	public override StoreType Type { get { return StoreType.Weapon; } }
	// dravotix
	public override string Prefab { get { return "Prefabs/Menus/Store/store_item_weapon"; } }

	public UpgradeCostData NextUpgradePrice {
		get {
			UpgradeCostData cost = null;
			// The upgrade number is power+speed+1, zero-padded below 10. Example: power 2 and
			// speed 3 give "weapon_turret_06"; a total of 10 stays "10". The result is null when
			// no cost entry exists.
			string upgradeInt = ((upgradedStats.power + upgradedStats.speed + 1) <= 9 ? "0" + (upgradedStats.power + upgradedStats.speed + 1).ToString() : (upgradedStats.power + upgradedStats.speed + 1).ToString());
			string upgradeID = "weapon_turret_" + upgradeInt;
			
			if(GameDataManager.Instance.upgradeCosts.ContainsKey(upgradeID)) {
				cost = GameDataManager.Instance.upgradeCosts[upgradeID];
			}
			
			return cost;
		}
	}

	// dravotix
	public override void Preview(PlayerConfig p) 
	{ 
		p.SetWeapon(prefab);
	}

	// dravotix
	public WeaponStats ToWeaponStats() {
		WeaponStats weapon = new WeaponStats();
		weapon.id = id;
		weapon.name = prefab;
		weapon.isMelee = isMelee;
		weapon.fireRate = fireRate;
		if(PlayerStateManager.Instance.Data.weapon_upgrades.ContainsKey(this.GetName()))
		{
			UpgradeStats stats = PlayerStateManager.Instance.Data.weapon_upgrades[this.GetName()];
			// The weapon level is the saved power level alone and ignores speed; it is 0 when
			// nothing is saved.
			weapon.weaponLevel = stats.power;
		}
		else
		{
			weapon.weaponLevel = 0;
		}
		// Max and current energy start equal, so a new runtime weapon begins full.
		weapon.maxEnergy = energy;
		weapon.energy = energy;
		weapon.rechargeCooldown = rechargeCooldown;
		weapon.rechargeRate = rechargeRate;
		weapon.damage = damage;
		weapon.projectiles = strikesPerTrigger;
		weapon.swingRadius = swingRadius;
		weapon.spreadAngle = spreadAngle;
		weapon.noiseAngle = spreadNoise;
		weapon.recoilAngle = recoilAngle;
		weapon.recoilRecoverySpeed = recoilRecoverySpeed;
		weapon.projectileSpeed = projectileSpeed;
		weapon.upSpeed = upSpeed;
		weapon.projectileType = projectilePrefab;
		weapon.sustainedFirePeriod = sustainedFirePeriod;
		weapon.shotsPerClip = shotsPerClip;
		weapon.cooldownPeriod = cooldownPeriod;
		weapon.weaponType = weaponType;
		weapon.splashRadius = splashRadius;
		weapon.knockBack = knockbackEffect;
		weapon.statusEffect = statusEffect;
		weapon.dotTriggerCount = dotTriggerCount;
		weapon.dotRate = dotRate;
		weapon.dotDamage = dotDamage;
		// A projectile without piercing stops at its first hit.
		weapon.hitOnlyOne = !hasPiercingProjectile;
		return weapon;
	}

	// dravotix
	public override void Apply(DravotixBuild b) 
	{
		// Applying the equipped weapon again acts as a toggle and clears the build's weapon slot.
		if (b.weapon_id != this.id) {
			Debug.Log ("Setting weaponId to " + this.id);
			b.weapon_id = this.id;
		} else {
			Debug.Log ("Clearing weaponId");
			b.weapon_id = string.Empty;
		}
	}

	// dravotix
	public override string GetUpgradeId()
	{
		string upgradeInt = ((upgradedStats.power + upgradedStats.speed + 1) <= 9 ? "0" + (upgradedStats.power + upgradedStats.speed + 1).ToString() : (upgradedStats.power + upgradedStats.speed + 1).ToString());
		return "weapon_turret_" + upgradeInt;
	}

	// dravotix
	public override void UpgradeStat(string stat)
	{
		// Any stat other than POWER is checked against the speed level. At or above maxUpgrades
		// the call does nothing and charges nothing.
		int currentUpgradeLevel = stat == POWER ? upgradedStats.power : upgradedStats.speed;
		if(currentUpgradeLevel < maxUpgrades)
		{
			string upgradeInt = ((upgradedStats.power + upgradedStats.speed + 1) <= 9 ? "0" + (upgradedStats.power + upgradedStats.speed + 1).ToString() : (upgradedStats.power + upgradedStats.speed + 1).ToString());
			string upgradeID = "weapon_turret_" + upgradeInt;
			DateTime now = WebRequestManager.Instance.ServerTime;
			DateTime utcNow = now.ToUniversalTime();
			// The upgradeCosts indexer throws for an unknown ID before any state or currency
			// changes.
			DateTime end = utcNow.AddSeconds(GameDataManager.Instance.upgradeCosts[upgradeID].time);
			upgradedStats.upgradingStat = stat;
			// Start and end are stored as Unix seconds in UTC to match the UpgradeStats time
			// properties; the start reads ServerTime a second time.
			upgradedStats.upgradeEndTime = end.Subtract (new DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
			upgradedStats.upgradeStartTime = WebRequestManager.Instance.ServerTime.ToUniversalTime().Subtract (new DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
			int coins = GameDataManager.Instance.upgradeCosts[upgradeID].costCoins;
			int bricks = GameDataManager.Instance.upgradeCosts[upgradeID].costBricks;
			// A positive brick cost replaces the coin cost. Example: 50 bricks and 1000 coins
			// charges only 50 bricks, yet the event below still reports both amounts.
			if (bricks > 0) {
				AccountManager.Instance.UpdateBricks(-bricks, true);
			} else {
				AccountManager.Instance.UpdateCoins(-coins, true);
			}
			// The pending upgrade is saved before the analytics event is built, so a failure in
			// the event leaves the charge and timer stored.
			GameStateManager.Instance.saveWeaponUpgradeStats(this.GetName(), upgradedStats);

			string itemName = this.GetName();
			Dictionary<string, object> extraData = new Dictionary<string, object>{
				{ "inventory_item", itemName },
				{ "inventory_type", this.Type },
				{ "stat_upgraded", stat },
				{ "coins", -coins },
				{ "bricks", -bricks }
			};
			
			// The list has one entry per secondary weapon in dictionary order: -1 if locked, else
			// its power level, plus one for the weapon being upgraded.
			List<int> weaponLevels = new List<int>();
			foreach (WeaponData data in GameDataManager.Instance.weapons.Values) {
				if (data.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY) {
					if (PlayerStateManager.Instance.Data.unlocked_items.weapons.Contains(data.id)) {
						if (data.GetName() == itemName) {
							weaponLevels.Add(data.ToWeaponStats().weaponLevel + 1);
						} else {
							weaponLevels.Add(data.ToWeaponStats().weaponLevel);
						}
					} else {
						weaponLevels.Add(-1);
					}
				}
			}
			extraData.Add("weapon_levels", weaponLevels);

			UnityAgapPlugin.Instance.SendGeneralEvent ("inventory_upgraded", extraData);
		}
	}

	// dravotix
	public override void OnUpgradeComplete()
	{
	    // Only SPEED and POWER raise a level; any other name just clears the timer below. Each new
	    // level is mirrored onto the base field.
	    if(upgradedStats.upgradingStat == SPEED)
		{
			++upgradedStats.speed;
			speed = upgradedStats.speed;
		}
		else if(upgradedStats.upgradingStat == POWER)
		{
			++upgradedStats.power;
			power = upgradedStats.power;
		}

		// If seconds still remain at completion, an upgrade_speedup event records the brick price
		// for that remaining time.
		double timeLeft = upgradedStats.TimeLeft;
		if ( timeLeft > 0) {
			int priceToSpeedUp = AccountManager.Instance.GetBrickPriceToSpeedUp(timeLeft);
				Dictionary<string, object> extraDataDict = new Dictionary<string, object> { {"bricks", priceToSpeedUp}, 
				{"speedup_name", GetName()},
				{"speedup_time", timeLeft}};
			extraDataDict.Add("speedup_type", "weapon_upgrade");
			UnityAgapPlugin.Instance.SendGeneralEvent("upgrade_speedup", extraDataDict);
		}

		// Clearing and saving the timer makes the stored stats report no pending or unclaimed
		// upgrade.
		upgradedStats.upgradeEndTime = 0.0;
		upgradedStats.upgradeStartTime = 0.0;
		upgradedStats.upgradingStat = string.Empty;
		GameStateManager.Instance.saveWeaponUpgradeStats(this.GetName(), upgradedStats);
	}
}
