/*
 * Holds plain definition records filled from table data: typed constants, interpolation points,
 * initial rubble placement and enemies, each keyed by GetId. Records with composite keys join
 * their key columns with a comma. EnemyData builds its group list and boat motor from its own
 * fields plus constants held by GameDataManager.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class DefConstant : DefinitionBase
{
    /// <summary>
    /// Holds one constant in three typed slots; which slot carries the value depends on how the
    /// constant is read.
    /// </summary>
    public int    integerValue;
    public float  floatValue;
    public string stringValue;

    public DefConstant() {}
}

public class InterpolationConstant : DefinitionBase
{
    public float atDisplayValue;
    public float resultValue;

    public InterpolationConstant() {}

    /// <summary>
    /// Keys the row by id and display value together, so several rows can share one id; id "X" with
    /// atDisplayValue 2.5 gives "X,2.5".
    /// </summary>
    public override string GetId()
    {
        return string.Join(",", new string[] {this.id, this.atDisplayValue.ToString()});
    }
}

public class InitialRubbleData : ICSVReadable
{
    public string district;
    public string installableLocation;
    public string rubbleInstalled;
    public InitialRubbleData() {}

    /// <summary>
    /// A district and a location together form the key, so one district can list many locations,
    /// each with its own rubble entry.
    /// </summary>
    public string GetId()
    {
        return string.Join(",", new string[] {district, installableLocation});
    }

    public string GetName()
    {
        return GetId();
    }
}
public class EnemyData : DefinitionBase
{
    public string displayName;
    public string prefabLocation;
    public string preferredDistrict;
    public int minLevel;
    public string unlockMission;
    public float scale;
    public int health;
    public float targetedInvasionHealth;
    public int xp;
    public bool wearsHat;
    public float rewardProbability;
    public float attackDamage;
    public float attackRefreshPeriod;
    public float targetInvasionAttackDamage;
    public float boatHealth;
    public int boatSpeed; //to be used as index in constant fields for a set of MotorParameters
    public int boatXP;
    public float walkSpeed;
    public float targetInvasionWalkSpeed;
    public float rushSpeed;
    public float rushRadius;
    public bool knockbackable;
    public float senseRadius;
    public float special1Radius;
    public float special2Radius;
    public float plotTargetProbability;
    public bool requiresLineOfSight;
    public float aggroMemory;
    public string enemyType;
    public bool usesRareIndicator;
    public string lootGroupID;
    public string boatLootGroupID;

    //calculated parameters
    public List<string> enemyGroups;
    public bool isRanged;

    public EnemyData() {}

    /// <summary>
    /// Labels enemyType as enemyGroup in the output and leaves out many fields, such as the boat
    /// and invasion values.
    /// </summary>
    public override string ToString()
    {
        return "name: " + displayName + 
               "\nprefabLocation: " + prefabLocation +
               "\nhealth: " + health +
               "\nxp: " + xp +
               "\nrewardProbability: " + rewardProbability +
               "\nattackDamage: " + attackDamage +
               "\nattackRefreshPeriod: " + attackRefreshPeriod +
               "\nwalkSpeed: " + walkSpeed +
               "\nrushSpeed: " + rushSpeed +
               "\nrushRadius: " + rushRadius +
               "\nsenseRadius: " + senseRadius +
               "\nrequiresLineOfSight: " + requiresLineOfSight +
               "\naggroMemory: " + aggroMemory + 
               "\nenemyGroup: " + enemyType +
               "\nlootGroupID: " + lootGroupID;
    }

    /// <summary>
    /// Fills enemyGroups, which stays null until this runs. It splits enemyType on commas with no
    /// trimming: "a,b" yields two groups, "a, b" keeps the leading space in " b", and null or empty
    /// yields an empty list rather than null.
    /// </summary>
    public void parseEnemyGroups()
    {
        this.enemyGroups = new List<string>();
        if (!string.IsNullOrEmpty(enemyType))
        {
            string[] groups = enemyType.Split(',');
            foreach (string group in groups)
            {
                this.enemyGroups.Add(group);
            }
        }
    }

    public MotorParameters GetBoatMotorParameters()
    {
        // Mass and drag come straight from the float constants; only the speed varies per enemy,
        // interpolated from ENEMY_BOAT_SPEED at boatSpeed.
        return new MotorParameters(GameDataManager.Instance.floatConstants["ENEMY_BOAT_MASS"], 
                                   GameDataManager.Instance.GetLinearInterpolationForConstant("ENEMY_BOAT_SPEED", boatSpeed), 
                                   GameDataManager.Instance.floatConstants["ENEMY_BOAT_DRAG"], 
                                   true);
    }

    public override Dictionary<string, string> getAllTranslationFields()
    {
        Dictionary<string, string> fields = base.getAllTranslationFields();
        // The base set must not already hold this key, because Dictionary.Add throws on a
        // duplicate.
        fields.Add(getLocationBase() + "displayName", displayName);
        return fields;
    }
}
