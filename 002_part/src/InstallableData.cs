/*
 * Store definition for buildable items such as turrets, holding stats, prices, bonuses and turret
 * upgrade state in upgradedStats. The copy constructor clones the stats and then restores saved
 * power and speed levels from PlayerStateManager, keyed by GetName. Upgrade ids come from the
 * number of upgrades already done. UpgradeStat looks up the cost and duration for the next id,
 * records start and end times, charges the player, saves and sends an analytics event.
 * OnUpgradeComplete later applies the increment and clears the timing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class InstallableData : StoreData
{
    /// <summary>
    /// NONE is -1, so the members after it are numbered from 0 upward, starting with
    /// BONUS_BUILDING_HEALTH.
    /// </summary>
    public enum InstallableBonusTypes
    {
        NONE = -1,
        BONUS_BUILDING_HEALTH,
        BONUS_XP,
        REDUCE_REPAIR_TIME,
        REDUCE_REPAIR_COST,
        FASTER_SUPPLY_DROP,
        BONUS_COINS,
        BONUS_TURRET_HEALTH,
        BONUS_TURRET_DAMAGE,
        BONUS_TURRET_FIRERATE,
        MORE_INVINCIBILITY,
        MORE_SPEED,
        MORE_BRICKS,
        EXTRA_WEAPON_DROP,
        EXTRA_HEALTH_DROP,
        EXTRA_ENERGY_DROP,
        MORE_HEALTH
    }

    public string displayName;
    public string description;
    public string localizationKey;
    public string onMapResource;
    public string onMenuResource;
    public int unlockCoins;
    public int unlockBricks;
    public int coinsPrice;
    public int bricksPrice;
    public float health;
    public float damage;
    public float damageMod;
    public float bonusDamage;
    public float fireRate;
    public float bonusFireRate;
    public float fireRateMod;
    public float targetRadius;
    public float splashRadius;
    public string statusEffect;
    public float targetMinRadius;
    public float projectileSpeed;
    public float sustainedFirePeriod;
    public float cooldownPeriod;
    public InstallableBonusTypes effectType;
    public float effectValue;
    public Building.BUILDING_TYPE buildingType;
    public int bonusHealth;
    [AGAP.AGAPData]
    public int xp;
    public int xpDuplicate;
    public int fullRepairCost;
    public int fullRepairTime;
    public int speed;
    public int power;
    public int maxUpgrades;
    public UpgradeStats upgradedStats;

    [AGAP.AGAPData]
    public float constructionTime;
    public string dropResource;

    /// <summary>
    /// A default-constructed item starts with no upgrades; only the copy constructor reads saved
    /// upgrade state.
    /// </summary>
    public InstallableData() : base() { upgradedStats = new UpgradeStats(); }

    public InstallableData(InstallableData copy)
        : base(copy)
    {
        displayName = copy.displayName;
        description = copy.description;
        localizationKey = copy.localizationKey;
        onMapResource = copy.onMapResource;
        // iconIdentifier is copied here because the StoreData copy constructor does not copy it;
        // power, speed and upgradedStats are set from saved state below.
        iconIdentifier = copy.iconIdentifier;
        onMenuResource = copy.onMenuResource;
        coinsPrice = copy.coinsPrice;
        bricksPrice = copy.bricksPrice;
        health = copy.health;
        unlockCoins = copy.unlockCoins;
        unlockBricks = copy.unlockBricks;
        damage = copy.damage;
        damageMod = copy.damageMod;
        fireRate = copy.fireRate;
        fireRateMod = copy.fireRateMod;
        targetRadius = copy.targetRadius;
        splashRadius = copy.splashRadius;
        targetMinRadius = copy.targetMinRadius;
        projectileSpeed = copy.projectileSpeed;
        sustainedFirePeriod = copy.sustainedFirePeriod;
        cooldownPeriod = copy.cooldownPeriod;
        bonusDamage = copy.bonusDamage;
        bonusFireRate = copy.bonusFireRate;
        statusEffect = copy.statusEffect;
        effectType = copy.effectType;
        effectValue = copy.effectValue;
        buildingType = copy.buildingType;
        bonusHealth = copy.bonusHealth;
        xp = copy.xp;
        xpDuplicate = copy.xpDuplicate;
        fullRepairCost = copy.fullRepairCost;
        fullRepairTime = copy.fullRepairTime;
        constructionTime = copy.constructionTime;
        maxUpgrades = copy.maxUpgrades;
        if (copy.dropResource != null)
        {
            dropResource = copy.dropResource;
        }
				// Saved upgrade levels replace the defaults for power and speed; an item with no
				// saved entry starts with a fresh UpgradeStats.
				if (PlayerStateManager.Instance.Data.turret_upgrades.ContainsKey (this.GetName ())) {
						upgradedStats = PlayerStateManager.Instance.Data.turret_upgrades [this.GetName ()];
						this.power = upgradedStats.power;
						this.speed = upgradedStats.speed;
				} else {
						upgradedStats = new UpgradeStats ();
				}
    }

    public UpgradeCostData NextUpgradePrice {
        get {
            // The next upgrade number is power + speed + 1, padded to two digits: power 2 and
            // speed 3 give "06", so the id is weapon_turret_06, while totals of 10 or more are
            // used as they are.
            string restOfNextUpgrade = upgradedStats.power + upgradedStats.speed + 1 <= 9 ? "0" + (upgradedStats.power + upgradedStats.speed + 1).ToString() : (upgradedStats.power + upgradedStats.speed + 1).ToString();
            string nextUpgradeId = "weapon_turret_" + restOfNextUpgrade;

            UpgradeCostData cost = null;
            // Yields null when upgradeCosts has no entry for the computed id.
            if (GameDataManager.Instance.upgradeCosts.ContainsKey(nextUpgradeId))
            {
                cost = GameDataManager.Instance.upgradeCosts[nextUpgradeId];
            }

            return cost;
        }
    }

    public override StoreType Type
    {
        get { return StoreType.Installable; }
    }

    public override string ToString()
    {
        // The "speed" label shows fireRate, not the speed field.
        return "id: " + id + "\ndisplayName: " + displayName + "\nlocalizationKey: " + localizationKey + "\nonMapResource: " + onMapResource +  "\nonMenuResource: " + onMenuResource +
            "\ncoinsPrice: " + coinsPrice + "\nbricksPrice: " + bricksPrice + "\nhealth: " + health + "\ndamage: " + damage + "\nspeed: " + fireRate + "\nprojectileSpeed: " + projectileSpeed +
            "\nxp: " + xp + "\nxpDuplicate: " + xpDuplicate + "\nbuildingType: " + buildingType + "\ntargetRadius: " + targetRadius +
            "";
    }

    public override GameObject CreateItemCard(UnityEngine.Object resource)
    {
        InstallableOptionDisplayScript newOption = ComplexGuiUtilities.
            createGameObjectFromResources(resource).GetComponent<InstallableOptionDisplayScript>();
        // This override always passes false for the store flag; the overload below lets the caller
        // choose it.
        newOption.Initialize(this, false);
        return newOption.gameObject;
    }

    public GameObject CreateItemCard(UnityEngine.Object resource, bool inDravotixStore) {
        InstallableOptionDisplayScript newOption = ComplexGuiUtilities.
            createGameObjectFromResources(resource).GetComponent<InstallableOptionDisplayScript>();
        newOption.Initialize(this, inDravotixStore);
        return newOption.gameObject;
    }

    public override string Prefab
    {
        get { 
			// Turrets get their own store card prefab; every other building type shares the
			// standard one.
			if (buildingType == Building.BUILDING_TYPE.TURRET)
			{
				return "Prefabs/Menus/Store/building_store_item_turret";
			}
            return "Prefabs/Menus/Store/building_store_item_standard"; }
    }

    public override string GetUpgradeId() {
        // Same id rule as NextUpgradePrice: with no upgrades yet the result is weapon_turret_01.
        string restOfNextUpgrade = upgradedStats.power + upgradedStats.speed + 1 <= 9 ? "0" + (upgradedStats.power + upgradedStats.speed + 1).ToString() : (upgradedStats.power + upgradedStats.speed + 1).ToString();
        return "weapon_turret_" + restOfNextUpgrade;
    }

    public override void UpgradeStat(string stat) {
        // Any stat other than "power" is checked against speed. Each stat is capped separately at
        // maxUpgrades, so with power 3 and maxUpgrades 3 a power upgrade does nothing.
        int upgradedStat = stat == "power" ? upgradedStats.power : upgradedStats.speed;
        if (upgradedStat < maxUpgrades) {
            // Calculate the ID of the next upgrade
            string restOfNextUpgrade = upgradedStats.power + upgradedStats.speed + 1 <= 9 ? "0" + (upgradedStats.power + upgradedStats.speed + 1).ToString() : (upgradedStats.power + upgradedStats.speed + 1).ToString();
            string nextUpgradeId = "weapon_turret_" + restOfNextUpgrade;

            // Calculate the upgrade start and end times
            DateTime offsetTime = WebRequestManager.Instance.ServerTime.ToUniversalTime().AddSeconds(GameDataManager.Instance.upgradeCosts[nextUpgradeId].time);

            upgradedStats.upgradingStat = stat;
            // Both times are stored as seconds since the Unix epoch in UTC, so a cost time of 60
            // makes the end time 60 greater than the start.
            upgradedStats.upgradeEndTime = offsetTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            upgradedStats.upgradeStartTime = WebRequestManager.Instance.ServerTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

            // Deduct the cost of upgrading
            int coins = GameDataManager.Instance.upgradeCosts[nextUpgradeId].costCoins;
            int bricks = GameDataManager.Instance.upgradeCosts[nextUpgradeId].costBricks;
            // Only one currency is charged: when the brick cost is positive the coin cost is not
            // deducted.
            if (bricks > 0)
            {
                AccountManager.Instance.UpdateBricks(-bricks, true);
            }
            else
            {
                AccountManager.Instance.UpdateCoins(-coins, true);
            }

            // Only the pending upgrade is saved here; power and speed do not change until
            // OnUpgradeComplete.
            GameStateManager.Instance.saveTurretUpgradeStats(this.GetName(), upgradedStats);

            // Track the Event
            Dictionary<string, System.Object> statsEvent = new Dictionary<string, object>()
                                {
                                    { "turret_type", Type },
                                    { "coins", -coins },
                                    { "bricks", -bricks}
                                };
            // The event lists both negated costs even though only one was charged. The turret kind
            // is matched by substring on GetName in this order, and the first match wins. Each
            // branch records the mapper's level and turret_level as that level plus one.
            PersistantStateDataMapper dataMapper = PlayerStateManager.Instance.GetDataMapper();
            if (this.GetName().Contains("single")) {
                statsEvent.Add("turret_single_level", dataMapper.turret_single_level);
                statsEvent.Add("turret_level", dataMapper.turret_single_level + 1);
            }
            else if (this.GetName().Contains("double")) {
                statsEvent.Add("turret_double_level", dataMapper.turret_double_level);
                statsEvent.Add("turret_level", dataMapper.turret_double_level + 1);
            }
            else if (this.GetName().Contains("grenade")) {
                statsEvent.Add("turret_grenade_level", dataMapper.turret_grenade_level);
                statsEvent.Add("turret_level", dataMapper.turret_grenade_level + 1);
            }
            else if (this.GetName().Contains("cannon")) {
                statsEvent.Add("turret_cannon_level", dataMapper.turret_cannon_level);
                statsEvent.Add("turret_level", dataMapper.turret_cannon_level + 1);
            }
            else if (this.GetName().Contains("goo")) {
                statsEvent.Add("turret_goo_level", dataMapper.turret_goo_level);
                statsEvent.Add("turret_level", dataMapper.turret_goo_level + 1);
            }
            else if (this.GetName().Contains("rapid")) {
                statsEvent.Add("turret_rapid_level", dataMapper.turret_rapid_level);
                statsEvent.Add("turret_level", dataMapper.turret_rapid_level + 1);
            }
            else if (this.GetName().Contains("water")) {
                statsEvent.Add("turret_water_level", dataMapper.turret_water_level);
                statsEvent.Add("turret_level", dataMapper.turret_water_level + 1);
            }
            else if (this.GetName().Contains("zapper")) {
                statsEvent.Add("turret_zapper_level", dataMapper.turret_zapper_level);
                statsEvent.Add("turret_level", dataMapper.turret_zapper_level + 1);
            }
            // Sent even when no turret kind matched, in which case it carries no level fields.
            UnityAgapPlugin.Instance.SendGeneralEvent("turret_upgraded", statsEvent);
        }
    }

    /// <summary>
    /// Clearing upgradingStat after the increment means a repeated call does not raise the stat
    /// again. An unrecognized upgradingStat only clears the timing before saving.
    /// </summary>
    public override void OnUpgradeComplete() {
        if (upgradedStats.upgradingStat == "speed") {
            upgradedStats.speed++;
            this.speed = upgradedStats.speed;
        }
        else if (upgradedStats.upgradingStat == "power") {
            upgradedStats.power++;
            this.power = upgradedStats.power;
        }
        upgradedStats.upgradeEndTime = 0.0;
        upgradedStats.upgradeStartTime = 0.0;
        upgradedStats.upgradingStat = string.Empty;

        GameStateManager.Instance.saveTurretUpgradeStats(this.GetName(), upgradedStats);
    }

    public DamagableBuildingData ToDamagableBuildingData()
    {
        // The building starts at full health, with both current and starting health set to this
        // definition's health.
        return new DamagableBuildingData()
        {
            currentHealth = this.health,
            startingHealth = this.health
        };
    }

    #region Translation

    /// <summary>
    /// Adds displayName and description under this item's location prefix.
    /// </summary>
    public override Dictionary<string, string> getAllTranslationFields()
    {
        Dictionary<string, string> toReturn = base.getAllTranslationFields();
        toReturn.Add(getLocationBase() + "displayName", displayName);
        toReturn.Add(getLocationBase() + "description", description);
        return toReturn;
    }

    #endregion

}
