/*
 * Takes one player save and exposes it as named values: some are methods read live from the save
 * on each call, others are fields filled once when the object is built. The constructor picks the
 * active dravotix's build and base data, then sorts map storage entries into per-district building
 * and turret lists and copies each turret's level out of its upgrade stats. The stat methods add
 * hat and suit upgrades onto the base values. Later edits to the save reach the methods but not
 * the fields.
 */
using UnityEngine;
using System;
using AGAP;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Flattens one save into values for AGAP analytics. Only members marked [AGAPData] are exported,
/// so hats_unlocked and suits_unlocked are left out. The constructor needs an entry in dravotix_builds
/// for current_dravotix and throws without one.
/// </summary>
public class PersistantStateDataMapper
{
    //Core
    [AGAPData]
    public int level() { return data.config.level; }

    [AGAPData]
    public int xp() { return data.config.experience; }

    [AGAPData]
    public int coins() { return data.config.coins; }

    [AGAPData]
    public int bricks() { return data.config.bricks; }

    [AGAPData]
    public int tokens() { return data.config.tokens; }

    [AGAPData]
    public string active_dravotix()
    {
        return data.config.current_dravotix;
    }

    [AGAPData]
    public string active_hat()
    {
        // With no hat equipped, the value is derived from the dravotix id: "_hat" is appended and the
        // first 6 characters are dropped. An id shorter than 2 characters makes Substring throw.
        if (string.IsNullOrEmpty(starting_dravotix.hat_id))
            return (data.config.current_dravotix + "_hat").Substring(6);
        return starting_dravotix.hat_id;
    }

    [AGAPData]
    public string active_suit()
    {
        // Same fallback as the hat but with "_body"; here only an empty dravotix id is too short,
        // and a one-character id yields an empty string. For id abcdefg the result is g_body.
        if (string.IsNullOrEmpty(starting_dravotix.suit_id))
            return (data.config.current_dravotix + "_body").Substring(6);
        return starting_dravotix.suit_id;
    }
    
    [AGAPData]
    public int active_speed()
    {
        // Each active stat is the dravotix's base value plus the upgrade stats of the equipped suit
        // and hat. A piece with no upgrade entry adds nothing. For example, base 5 + suit 2 + hat
        // 1 gives 8.
        int speed = kdata.speed;

        // Both the non-empty check and ContainsKey are needed, because indexing the dictionary
        // with a missing key throws.
        if (!string.IsNullOrEmpty(starting_dravotix.suit_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.suit_id))
            speed += data.hat_suit_upgrades[starting_dravotix.suit_id].speed;

        if (!string.IsNullOrEmpty(starting_dravotix.hat_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.hat_id))
            speed += data.hat_suit_upgrades[starting_dravotix.hat_id].speed;

        return speed;
    }
    
    [AGAPData]
    public int active_health()
    {
        // Health, power and fire rate use the same base-plus-suit-plus-hat sum as speed, each
        // reading only its own field from the upgrade stats.
        int health = kdata.health;

        if (!string.IsNullOrEmpty(starting_dravotix.suit_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.suit_id))
            health += data.hat_suit_upgrades[starting_dravotix.suit_id].health;

        if (!string.IsNullOrEmpty(starting_dravotix.hat_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.hat_id))
            health += data.hat_suit_upgrades[starting_dravotix.hat_id].health;
        
        return health;
    }

    [AGAPData]
    public int active_power()
    {
        int power = kdata.power;

        if (!string.IsNullOrEmpty(starting_dravotix.suit_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.suit_id))
            power += data.hat_suit_upgrades[starting_dravotix.suit_id].power;

        if (!string.IsNullOrEmpty(starting_dravotix.hat_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.hat_id))
            power += data.hat_suit_upgrades[starting_dravotix.hat_id].power;

        return power;
    }

    [AGAPData]
    public int active_firerate()
    {
        int fireRate = kdata.fireRate;

        if (!string.IsNullOrEmpty(starting_dravotix.suit_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.suit_id))
            fireRate += data.hat_suit_upgrades[starting_dravotix.suit_id].fireRate;

        if (!string.IsNullOrEmpty(starting_dravotix.hat_id) && data.hat_suit_upgrades.ContainsKey(starting_dravotix.hat_id))
            fireRate += data.hat_suit_upgrades[starting_dravotix.hat_id].fireRate;

        return fireRate;
    }

    //Avatar Status
    [AGAPData]
    public List<string> kreons_unlocked()
    {
        // Returns the save's own list rather than a copy, so a caller that edits it edits the
        // save; the same holds for every unlocked list here.
        return data.unlocked_items.kreons;
    }

    //Equipment_Status
    [AGAPData]
    public List<string> weapons_unlocked()
    {
        return data.unlocked_items.weapons;
    }

    public List<string> hats_unlocked()
    {
        return data.unlocked_items.hats;
    }

    public List<string> suits_unlocked()
    {
        return data.unlocked_items.suits;
    }

    //Defense Status
    [AGAPData]
    public int defenceNumber()
    {
        return data.defenceNumber;
    }

    //Map_Status
    //Buildings
    [AGAPData]
    public int turret_single_level;
    [AGAPData]
    public int turret_double_level;
    [AGAPData]
    public int turret_grenade_level;
    [AGAPData]
    public int turret_cannon_level;
    [AGAPData]
    public int turret_goo_level;
    [AGAPData]
    public int turret_rapid_level;
    [AGAPData]
    public int turret_water_level;
    [AGAPData]
    public int turret_zapper_level;
    
    /// <summary>
    /// Filled only by the constructor. Each district has one list of building values and one of
    /// turret values, in sorted key order.
    /// </summary>
    [AGAPData]
    public List<string> district_buildings_bank = new List<string>();
    [AGAPData]
    public List<string> district_buildings_police = new List<string>();
    [AGAPData]
    public List<string> district_buildings_fire = new List<string>();
    [AGAPData]
    public List<string> district_buildings_dock = new List<string>();
    [AGAPData]
    public List<string> district_buildings_tower = new List<string>();
    [AGAPData]
    public List<string> district_buildings_mansion = new List<string>();

    [AGAPData]
    public List<string> district_turrets_bank = new List<string>();
    [AGAPData]
    public List<string> district_turrets_police = new List<string>();
    [AGAPData]
    public List<string> district_turrets_fire = new List<string>();
    [AGAPData]
    public List<string> district_turrets_dock = new List<string>();
    [AGAPData]
    public List<string> district_turrets_tower = new List<string>();
    [AGAPData]
    public List<string> district_turrets_mansion = new List<string>();

    /// <summary>
    /// Set once in the constructor and read by every live method; data is the very save object
    /// passed in.
    /// </summary>
    private PlayerStateManager.PersistantData data;
    private DravotixBuild starting_dravotix;
    private DravotixData kdata;

    public PersistantStateDataMapper(PlayerStateManager.PersistantData d)
    {
        data = d;
        // Both lookups use the same current_dravotix id. The parsers run after them and fill the
        // public fields, so the object is complete only once the constructor returns.
        starting_dravotix = data.dravotix_builds[data.config.current_dravotix];
        kdata = GameDataManager.Instance.GetDravotixData(data.config.current_dravotix);
        ParseStructures(d);
        ParseTurretUpgrades(d);
    }

    /// <summary>
    /// Reads the save live like the other methods and returns the save's own build object.
    /// </summary>
    public DravotixBuild lastDravotixBuild()
    {
        return data.lastDravotixBuild;
    }

    private List<string> GetBucket(string map, string loc)
    {
        // A location name containing "Turret" (case-sensitive) selects the turret list and any
        // other name the building list. Both lookups return null for a map name outside the six
        // districts.
        if (loc.Contains("Turret"))
            return GetTurretBucket(map);
        return GetBuildingBucket(map);
    }

    private List<string> GetTurretBucket(string map)
    {
        switch (map)
        {
            case "bankDistrict":
                return district_turrets_bank;
            case "policeDistrict":
                return district_turrets_police;
            case "fireDistrict":
                return district_turrets_fire;
            case "dockDistrict":
                return district_turrets_dock;
            case "mansionDistrict":
                return district_turrets_mansion;
            case "towerDistrict":
                return district_turrets_tower;
            default:
                return null;
        }
    }

    private List<string> GetBuildingBucket(string map)
    {
        switch (map)
        {
            case "bankDistrict":
                return district_buildings_bank;
            case "policeDistrict":
                return district_buildings_police;
            case "fireDistrict":
                return district_buildings_fire;
            case "dockDistrict":
                return district_buildings_dock;
            case "mansionDistrict":
                return district_buildings_mansion;
            case "towerDistrict":
                return district_buildings_tower;
            default:
                return null;
        }
    }

    private void ParseTurretUpgrades(PlayerStateManager.PersistantData d)
    {
        // A turret's level is taken from the power value of its upgrade stats. Keys outside the
        // eight known turret names are skipped, and a turret with no entry keeps level 0.
        foreach( KeyValuePair<string, UpgradeStats> kv in d.turret_upgrades )
        {
            UpgradeStats v = kv.Value;
            switch(kv.Key)
            {
                case "turret_single":
                    turret_single_level = v.power;
                    break;
                case "turret_double":
                    turret_double_level = v.power;
                    break;
                case "turret_grenade":
                    turret_grenade_level = v.power;
                    break;
                case "turret_cannon":
                    turret_cannon_level = v.power;
                    break;
                case "turret_goo":
                    turret_goo_level = v.power;
                    break;
                case "turret_rapid":
                    turret_rapid_level = v.power;
                    break;
                case "turret_water":
                    turret_water_level = v.power;
                    break;
                case "turret_zapper":
                    turret_zapper_level = v.power;
                    break;
            }
        }
    }

    //Reaches in and does a deep copy of the structure portion of the data
    private void ParseStructures(PlayerStateManager.PersistantData d)
    {
        //Sort the keys so that we don't have to do any searching
        List<string> keys = new List<string>();
        foreach(string k in d.map_state_storage.Keys)
        {
            keys.Add(k);
        }
        // Sorting makes each bucket's values appear in key order rather than in dictionary
        // enumeration order.
        keys.Sort();
        foreach(string key in keys)
        {
            // Keys are expected as map:location:kind, and only kind InstallableLocation is kept.
            // For example, bankDistrict:TurretA:InstallableLocation adds its stored value to
            // district_turrets_bank. A key with fewer than three parts, or a kept key whose map is
            // not one of the six districts, makes this throw.
            string[] tokens = key.Split(new char[]{':'});
            if (tokens[2] != "InstallableLocation")
                continue;
            GetBucket(tokens[0], tokens[1]).Add(d.map_state_storage[key]);
        }
    }
}
