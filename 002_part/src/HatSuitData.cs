/*
 * Holds the store logic shared by hats and suits: ownership by one dravotix and a timed upgrade
 * cycle over four stats. tryToRecoverUpgradeStats loads saved progress into upgradedStats, which
 * the upgrade queries read, so it must run first. UpgradeStat looks up the next cost row, records
 * start and end times in epoch seconds, charges coins or bricks and saves. OnUpgradeComplete
 * closes the cycle and saves again. Both steps save through GameStateManager under the item's name
 * and send an analytics event.
 */
using System;
using UnityEngine;
using AGAP;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Store entry for a hat or suit tied to one dravotix (ownedBy), with timed stat upgrades. The health,
/// speed, power and fireRate values are the maximum upgrade count for each stat.
/// </summary>
public class HatSuitData : DravotixStoreData
{
    /// <summary>
    /// Name of the dravotix this item belongs to; unlocking and use follow it.
    /// </summary>
    public string ownedBy;

    public HatSuitData() {}

    public HatSuitData(HatSuitData d) : base(d)
    {
        ownedBy = d.ownedBy;
    }

    /// <summary>
    /// Null until tryToRecoverUpgradeStats runs or the setter is used, and most methods below
    /// dereference it.
    /// </summary>
    public UpgradeStats upgradedStats { get; set; }
    public void tryToRecoverUpgradeStats()
    {
        // Saved progress is keyed by GetName(), the same key that saveHatSuitUpgradeStats writes
        // under.
        if (PlayerStateManager.Instance.Data.hat_suit_upgrades.ContainsKey(GetName()))
        {
            upgradedStats = PlayerStateManager.Instance.Data.hat_suit_upgrades[GetName()];
        }
        else
        {
            // With nothing saved, the item starts from fresh stats.
            upgradedStats = new UpgradeStats();
        }
    }

    public void CheckForUnclaimedFinishedUpgrade()
    {
        // Lets an upgrade whose timer finished without being claimed be closed out, with the same
        // analytics and save as a normal completion.
        if (upgradedStats.hasUnclaimedUpgrade())
        {
            OnUpgradeComplete();
        }
    }

    public bool IsUnlocked()
    {
        return DravotixManager.Instance.IsUnlocked(ownedBy);
    }
    
    /// <summary>
    /// Hats and suits are never offered for unlock from the store. Whether they are available
    /// follows the owning dravotix through IsUnlocked.
    /// </summary>
    public override bool ShowUnlock()
    {
        return false;
    }

    public override bool CanUnlock()
    {
        return false;
    }
    
    public override string Prefab
    {
        get { return "Prefabs/Menus/Store/store_item_hatSuit"; }
    }

    public override GameObject CreateItemCard(UnityEngine.Object resource)
    {
        GameObject obj = ComplexGuiUtilities.createGameObjectFromResources(resource);
        DravotixStoreHatSuit hatSuit = obj.GetComponent<DravotixStoreHatSuit>();
        hatSuit.Initialize(this);

        return obj;
    }
    
    /// <summary>
    /// The owning dravotix can always use the item, whatever the base rule says.
    /// </summary>
    public override bool CanUse(string activeDravotix)
    {
        return activeDravotix == ownedBy || base.CanUse(activeDravotix);
    }

    //general tracking of upgradable stats
    public int getCurrentStatByString(string stat)
    {
        // Current upgrade counts come from saved progress, while the maximums come from this
        // item's own definition fields.
        return upgradedStats.getCurrentStatByString(stat);
    }

    public int getMaximumStatByString(string stat)
    {
        // An unknown stat logs an error and gives 0, so canBeUpgraded reports false for it unless
        // its current count is negative.
        if (stat == HEALTH)
        {
            return health;
        }
        else if (stat == SPEED)
        {
            return speed;
        }
        else if (stat == POWER)
        {
            return power;
        }
        else if (stat == FIRE_RATE)
        {
            return fireRate;
        }
        else
        {
            Debug.LogError("requested to get stat: " + stat + " that isn't upgradable");
            return 0;
        }
    }

    /// <summary>
    /// Returns the first stat with a positive maximum in the order health, speed, power, fire rate,
    /// or null when none can be upgraded.
    /// </summary>
    public string getPrimaryUpgradableStat()
    {
        if (health > 0)
            return HEALTH;
        else if (speed > 0)
            return SPEED;
        else if (power > 0)
            return POWER;
        else if (fireRate > 0)
            return FIRE_RATE;
        else
            return null;
    }

    /// <summary>
    /// Maps a stat to its English label passed through the language lookup; an unknown stat gives
    /// an empty string.
    /// </summary>
    public string getUserReadableUpgradeStatName(string upgradeType)
    {
        switch (upgradeType)
        {
            case HEALTH: return LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("+DRAVOTIX Health");
            case SPEED: return LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("+DRAVOTIX Speed");
            case POWER: return LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("+Weapon Power");
            case FIRE_RATE: return LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("+Weapon Fire Rate");
            default: return String.Empty;
        }
    }

    /// <summary>
    /// Returns the second stat with a positive maximum, in the same order as
    /// getPrimaryUpgradableStat. With health 0, speed 2 and power 3, speed counts as the first find
    /// and power is returned. With fewer than two positive stats the result is null.
    /// </summary>
    public string getSecondaryUpgradeableStat()
    {
        bool foundPrimaryStat = false;
        if (health > 0)
            foundPrimaryStat = true;
        if (speed > 0)
        {
            if (foundPrimaryStat)
                return SPEED;
            else
                foundPrimaryStat = true;
        }
        if (power > 0)
        {
            if (foundPrimaryStat)
                return POWER;
            else
                foundPrimaryStat = true;
        }
        if (fireRate > 0 && foundPrimaryStat)
            return FIRE_RATE;

        return null;

    }

    public override void UpgradeStat(string stat)
    {
        // An upgrade starts only while the current count is below the maximum; otherwise nothing
        // is charged, saved or reported.
        int currentNumUpgradesOnStat = getCurrentStatByString(stat);
        int maximumNumUpgradesOnStat = getMaximumStatByString(stat);

        if (currentNumUpgradesOnStat < maximumNumUpgradesOnStat)
        {
            //then the stat is upgradable, push this upgrade
            
            UpgradeCostData currentDataOnNextUpgrade = getNextUpgradeCostData();

            // Times are stored as seconds since the Unix epoch in UTC; a row with time 3600 sets
            // the end one hour after the current server time.
            DateTime current = WebRequestManager.Instance.ServerTime;
            DateTime afterUpgrade = current.ToUniversalTime().AddSeconds(currentDataOnNextUpgrade.time);
            // Setting upgradingStat marks this stat as in progress; the upgrade count itself is
            // not raised here.
            upgradedStats.upgradingStat = stat;
            upgradedStats.upgradeEndTime = afterUpgrade.Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            upgradedStats.upgradeStartTime = WebRequestManager.Instance.ServerTime.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

            //spend the resources required on the   upgrade
            int coinFinalAmount = currentDataOnNextUpgrade.costCoins;
            int brickFinalAmount = currentDataOnNextUpgrade.costBricks;

            // Paid in the currency that getNextUpgradeCost shows: coins when the row has a coin
            // cost, bricks only when the coin cost is zero or less.
            if (coinFinalAmount<=0)
            {
                AccountManager.Instance.UpdateBricks(-System.Convert.ToInt32(brickFinalAmount),true);
            }
            else
            {
                AccountManager.Instance.UpdateCoins(-System.Convert.ToInt32(coinFinalAmount),true);
            }

            //save the upgrade
            GameStateManager.Instance.saveHatSuitUpgradeStats(GetName(), upgradedStats);

            //for analytics
            string inventoryItem = GetName();
            Dictionary<string, object> analyticProperties = new Dictionary<string, object>() {
                        {"inventory_item", inventoryItem },
                        {"inventory_type", Type},
                        {"stat_upgraded", stat},
                        {"coins", -coinFinalAmount},
                        {"bricks", -brickFinalAmount},
                    };
            // Holds one entry per defined hat or suit in the catalogue's enumeration order. A
            // locked item gets -1 and an unlocked one its current count. This item gets one more
            // than its count, because its upgrade has just started and is not yet counted.
            List<int> newUpgradeLevels = new List<int>();
            if (Type == StoreType.Hat)
            {
                List<string> unlockedIds = PlayerStateManager.Instance.GetDataMapper().hats_unlocked();
                foreach (HatData hatData in GameDataManager.Instance.hats.Values)
                {
                    if (unlockedIds.Contains(hatData.GetName()))
                    {
                        if (hatData.GetName() == inventoryItem)
                            newUpgradeLevels.Add(hatData.getCurrentStatByString(stat) + 1);
                        else
                            newUpgradeLevels.Add(hatData.getCurrentStatByString(stat));
                    }
                    else
                    {
                        newUpgradeLevels.Add(-1);
                    }

                }
            }
            else if (Type == StoreType.Suit)
            {
                List<string> unlockedIds = PlayerStateManager.Instance.GetDataMapper().suits_unlocked();
                foreach (SuitData suit in GameDataManager.Instance.suits.Values)
                {
                    if (unlockedIds.Contains(suit.GetName()))
                    {
                        if (suit.GetName() == inventoryItem)
                            newUpgradeLevels.Add(suit.getCurrentStatByString(stat) + 1);
                        else
                            newUpgradeLevels.Add(suit.getCurrentStatByString(stat));
                    }
                    else
                    {
                        newUpgradeLevels.Add(-1);
                    }
                }

            }
            // The list goes under a key naming both the item type and the stat, such as
            // hat_power_bonus; any other stat adds no list.
            if (stat == HEALTH)
            {
                if (Type == StoreType.Hat)
                {
                    analyticProperties.Add("hat_health_bonus", newUpgradeLevels);
                }
                else if (Type == StoreType.Suit)
                {
                    analyticProperties.Add("suit_health_bonus", newUpgradeLevels);
                }
            }
            else if (stat == SPEED)
            {
                if (Type == StoreType.Hat)
                {
                    analyticProperties.Add("hat_speed_bonus", newUpgradeLevels);
                }
                else if (Type == StoreType.Suit)
                {
                    analyticProperties.Add("suit_speed_bonus", newUpgradeLevels);
                }
            }
            else if (stat == POWER)
            {
                if (Type == StoreType.Hat)
                {
                    analyticProperties.Add("hat_power_bonus", newUpgradeLevels);
                }
                else if (Type == StoreType.Suit)
                {
                    analyticProperties.Add("suit_power_bonus", newUpgradeLevels);
                }
            }
            else if (stat == FIRE_RATE)
            {
                if (Type == StoreType.Hat)
                {
                    analyticProperties.Add("hat_firerate_bonus", newUpgradeLevels);
                }
                else if (Type == StoreType.Suit)
                {
                    analyticProperties.Add("suit_firerate_bonus", newUpgradeLevels);
                }
            }
            UnityAgapPlugin.Instance.SendGeneralEvent("inventory_upgraded", analyticProperties);
        }
    }

    public override void OnUpgradeComplete()
    {
        // A positive TimeLeft means the upgrade is ending before its timer ran out. In that case a
        // speed-up event is sent with the brick price for the remaining time.
        double timeLeftWhenStoppedUpgrade = upgradedStats.TimeLeft;

        //send out analytics
        if (timeLeftWhenStoppedUpgrade > 0)
        {
            int bricksRequiredToCompleteEarly = AccountManager.Instance.GetBrickPriceToSpeedUp(timeLeftWhenStoppedUpgrade);

            Dictionary<string, object> analyticProperties = new Dictionary<string, object>() {
                {"bricks", bricksRequiredToCompleteEarly},
                {"speedup_name", GetName()},
                {"speedup_time", timeLeftWhenStoppedUpgrade},
            };
            // Any type other than Hat is reported as a suit upgrade.
            if (this.Type == StoreType.Hat)
            {
                analyticProperties.Add("speedup_type", "hat_upgrade");
            }
            else
            {
                analyticProperties.Add("speedup_type", "suit_upgrade");
            }
            UnityAgapPlugin.Instance.SendGeneralEvent("upgrade_speedup", analyticProperties);

        } 
                
        // The stats object closes out the upgrade itself, and the result is saved under the same
        // key that UpgradeStat uses.
        upgradedStats.OnUpgradeComplete();
        GameStateManager.Instance.saveHatSuitUpgradeStats(GetName(), upgradedStats);
    }

    //countdown methods
    private string getNextUpgradeCostId()
    {
        // The cost row is picked by total upgrades so far plus one, padded to two digits. 0
        // upgrades gives "hat_suit_01" and 9 gives "hat_suit_10"; from 99 on, the number has three
        // digits and gets no padding.
        string amountString = (upgradedStats.getTotalAmountUpgraded() + 1).ToString();
        if (amountString.Length < 2)
            amountString = "0" + amountString;
        return "hat_suit_" + amountString;

    }
    private UpgradeCostData getNextUpgradeCostData()
    {
        string upgradeThisCostId = getNextUpgradeCostId();

        // The row for the next upgrade number must exist in upgradeCosts; every cost, type and
        // time query below goes through here.
        return GameDataManager.Instance.upgradeCosts[upgradeThisCostId];

    }

    public int getNextUpgradeCost()
    {
        UpgradeCostData currentDataOnNextUpgrade = getNextUpgradeCostData();

        int coinFinalAmount = currentDataOnNextUpgrade.costCoins;
        int brickFinalAmount = currentDataOnNextUpgrade.costBricks;
        // Coins win whenever the row has a positive coin cost, and bricks are shown only when
        // coins are zero or less. UpgradeStat charges by the same rule.
        if (coinFinalAmount > 0)
            return coinFinalAmount;
        else
            return brickFinalAmount;
    }

    public string getNextUpgradeCostType()
    {
        UpgradeCostData currentDataOnNextUpgrade = getNextUpgradeCostData();

        int coinFinalAmount = currentDataOnNextUpgrade.costCoins;
        // Must agree with getNextUpgradeCost: a row with costCoins 50 and costBricks 5 reports 50
        // coins.
        if (coinFinalAmount > 0)
            return "coins";
        else
            return "bricks";
    }

    public int getNextUpgradeTime()
    {
        UpgradeCostData currentDataOnNextUpgrade = getNextUpgradeCostData();
        // Duration in seconds, the same value UpgradeStat adds to server time.
        int timeNeeded = currentDataOnNextUpgrade.time;

        return timeNeeded;
    }

    public double getEndTime()
    {
        return upgradedStats.upgradeEndTime;
    }

    public bool canBeUpgraded(string stat)
    {
        // For example, 2 of 3 upgrades done gives true and 3 of 3 gives false.
        return getCurrentStatByString(stat) < getMaximumStatByString(stat);
    }

    public bool canBeUpgraded()
    {
        // True if any of the four stats still has room.
        return canBeUpgraded(HEALTH) || canBeUpgraded(SPEED) || canBeUpgraded(POWER) || canBeUpgraded(FIRE_RATE);
    }

    public bool isCurrentlyUpgrading(string stat)
    {
        // Only one stat can be in progress at a time, since upgradedStats holds a single
        // upgradingStat.
        return upgradedStats.upgradingStat == stat;
    }

    public bool isCurrentlyUpgrading()
    {
        return !string.IsNullOrEmpty(upgradedStats.upgradingStat);
    }

    public bool isWaitingForUpgradeToFinish()
    {
        // A TimeLeft of exactly 0 counts as neither waiting nor finished, since both checks use
        // strict comparisons.
        return upgradedStats.TimeLeft > 0;
    }

    public bool upgradeHasFinished()
    {
        return upgradedStats.TimeLeft < 0;
    }

    public double getTimeLeft()
    {
        return upgradedStats.TimeLeft;
    }

    public float getTimeRemainingFrac()
    {
        // Gives the share of the upgrade time already passed: 900 of 3600 seconds gives 0.25.
        return (float)(upgradedStats.TimeProgressed / upgradedStats.TotalTime);
    }

    /// <summary>
    /// Base items are never equipped; HatData and SuitData override this with their own check.
    /// </summary>
    public virtual bool isEquipped()
    {
        return false;
    }
}
