/// <summary>
/// Holds speed tier definitions read from table data. TierData keeps player and enemy settings per
/// tier number and hands either set out as a TierSpec. TierDamageData gives, for the tier gap
/// between player and enemy, the damage each side takes and how their tiers change.
/// </summary>
public class TierSpec
{
    public float percentOfMaxSpeed;
    public float secondsRequiredToAdvance;
    public float massMultiplier;
    public float accelerationMultiplier;
}

public class TierData : ICSVReadable
{
    public int tierNumber;
    public float percentOfMaxSpeed;
    public float secondsRequiredToAdvance;
    public float enemyPercentOfMaxSpeed;
    public float enemySecondsRequiredToAdvance;
    public float massMultiplier;
    public float accelerationMultiplier;

    public TierData() {}

    public string GetId()
    {
        return tierNumber.ToString();
    }

    public string GetName()
    {
        return tierNumber.ToString();
    }

    /// <summary>
    /// Only speed and time to advance differ for enemies; the mass and acceleration multipliers are
    /// shared by both sides.
    /// </summary>
    public TierSpec GetTierSpec(bool forEnemy)
    {
        TierSpec tierSpec = new TierSpec();
        if (forEnemy)
        {
            tierSpec.percentOfMaxSpeed = enemyPercentOfMaxSpeed;
            tierSpec.secondsRequiredToAdvance = enemySecondsRequiredToAdvance;
            tierSpec.massMultiplier = massMultiplier;
            tierSpec.accelerationMultiplier = accelerationMultiplier;
        }
        else
        {
            tierSpec.percentOfMaxSpeed = percentOfMaxSpeed;
            tierSpec.secondsRequiredToAdvance = secondsRequiredToAdvance;
            tierSpec.massMultiplier = massMultiplier;
            tierSpec.accelerationMultiplier = accelerationMultiplier;
        }
        return tierSpec;
    }
}

public class TierDamageData : ICSVReadable
{
    /// <summary>
    /// Serves as the row key: player tier 3 against enemy tier 1 looks up row 2, and a player below
    /// the enemy gives a negative key.
    /// </summary>
    public int playerTierMinusEnemyTier;
    public float damageToPlayer;
    public float damageToEnemy;
    public int playerTierChange;
    public int enemyTierChange;

    public TierDamageData() {}

    public string GetId()
    {
        return playerTierMinusEnemyTier.ToString();
    }

    public string GetName()
    {
        return GetId();
    }
}
