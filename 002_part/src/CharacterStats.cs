/// <summary>
/// Bundles seven float stat modifiers into a value type that combines field by field. Add sums each
/// pair of matching fields and Multiply multiplies them, while the two identity properties give the
/// starting value for each kind of fold. The read-only properties expose the fields, and
/// AbilityToAttack turns its float into a bool with a 0.5 threshold.
/// </summary>
public struct CharacterStats {
    /// <summary>
    /// All zeros, so Add(AdditiveIdentity, x) returns x unchanged; the explicit assignments give
    /// the same values a new struct already has.
    /// </summary>
    public static CharacterStats AdditiveIdentity {
        get {
            CharacterStats c = new CharacterStats();
            c.damageVulnerability = 0f;
            c.energyCostPercent = 0f;
            c.scale = 0f;
            c.speed = 0f;
            c.attackSpeed = 0f;
            c.attackPower = 0f;
            c.abilityToAttack = 0f;
            return c;
        }
    }

    /// <summary>
    /// All ones, so Multiply(MultiplicativeIdentity, x) returns x; abilityToAttack 1 reads as true
    /// through AbilityToAttack.
    /// </summary>
    public static CharacterStats MultiplicativeIdentity {
        get {
            CharacterStats c = new CharacterStats();
            c.damageVulnerability = 1f; //do nothing, multiply damage by 100%
            c.energyCostPercent = 1f; //do nothing, multiply energy cost by 100%
            c.scale = 1f; //do nothing, multiply scale by 100%
            c.speed = 1f; //do nothing, multiply speed by 100%
            c.attackSpeed = 1f; //do nothing, multiply attack speed by 100%
            c.attackPower = 1f; //do nothing, multiply attack damage by 100%
            c.abilityToAttack = 1f; //do nothing, 100% can attack
            return c;
        }
    }

    /// <summary>
    /// Sums each field on its own, e.g. speed 2 plus speed 0.5 gives 2.5; both inputs arrive as
    /// struct copies and are left unchanged.
    /// </summary>
    public static CharacterStats Add(CharacterStats a, CharacterStats b) {
        CharacterStats c = new CharacterStats();
        c.damageVulnerability = a.damageVulnerability + b.damageVulnerability;
        c.energyCostPercent = a.energyCostPercent + b.energyCostPercent;
        c.scale = a.scale + b.scale;
        c.speed = a.speed + b.speed;
        c.attackSpeed = a.attackSpeed + b.attackSpeed;
        c.attackPower = a.attackPower + b.attackPower;
        c.abilityToAttack = a.abilityToAttack + b.abilityToAttack;
        return c;
    }

    /// <summary>
    /// Multiplies each field on its own, so a 0 in either input zeroes that stat, e.g.
    /// abilityToAttack 1 times 0 gives 0.
    /// </summary>
    public static CharacterStats Multiply(CharacterStats a, CharacterStats b) {
        CharacterStats c = new CharacterStats();
        c.damageVulnerability = a.damageVulnerability * b.damageVulnerability;
        c.energyCostPercent = a.energyCostPercent * b.energyCostPercent;
        c.scale = a.scale * b.scale;
        c.speed = a.speed * b.speed;
        c.attackSpeed = a.attackSpeed * b.attackSpeed;
        c.attackPower = a.attackPower * b.attackPower;
        c.abilityToAttack = a.abilityToAttack * b.abilityToAttack;
        return c;
    }

    /// <summary>
    /// 1 = full damage, 0 = no damage
    /// </summary>
    /// <value>The damage vulnerability.</value>
    public float DamageVulnerability {
        get {
            return this.damageVulnerability;
        }
    }

    /// <summary>
    /// 1 = hundred percent energy cost, 0 = no energy cost
    /// </summary>
    /// <value>The energy cost percent.</value>
    public float EnergyCostPercent {
        get {
            return this.energyCostPercent;
        }
    }

    public float Scale {
        get {
            return this.scale;
        }
    }

    public float Speed {
        get {
            return this.speed;
        }
    }

    public float AttackSpeed {
        get {
            return this.attackSpeed;
        }
    }

    public float AttackPower {
        get {
            return this.attackPower;
        }
    }

    /// <summary>
    /// Kept as a float so it combines like the other stats; only values above 0.5 mean true, e.g. 1
    /// gives true, while 0 or 0.5 give false.
    /// </summary>
    public bool AbilityToAttack {
        get {
            return this.abilityToAttack > 0.5f;
        }
    }

    public override string ToString() {
        return string.Format("[CharacterStats: DamageVulnerability={0}, EnergyCostPercent={1}, Scale={2}, Speed={3}, AttackSpeed={4}, AttackPower={5}, AbilityToAttack={6}]", DamageVulnerability, EnergyCostPercent, Scale, Speed, AttackSpeed, AttackPower, AbilityToAttack);
    }

    /// <summary>
    /// These public fields can be set directly, while the properties above only read them.
    /// </summary>
    public float damageVulnerability;
    public float energyCostPercent;
    public float scale;
    public float speed;
    public float attackSpeed;
    public float attackPower;
    public float abilityToAttack;
}
