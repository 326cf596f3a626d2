/*
 * Holds one weapon's tuning values, scales them by the current character build, and copies them
 * into ProjectileData for each shot. ApplyBuffs multiplies fields in place, so calling it twice on
 * one instance compounds the scaling; it reads the current build, hat and suit from
 * DravotixManager. GetProjectileData copies the resulting combat values together with the firing
 * source into a new object, so later stat changes do not alter projectile data already built.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponStats
{
	public enum WEAPON_TYPE{
		PRIMARY,
		SECONDARY,
		NONE,
		MELEE
	}

	public WEAPON_TYPE weaponType = WEAPON_TYPE.NONE;
	
	public string name;
	
	public string id;

	public bool isMelee;

	public bool isFriendly = true;
	
	public float fireRate;		//shots per second
	public float damage;
	public int weaponLevel;

	//Energy/recharge (only on secondary weapons)
	public float energy;		//energy per shot
	public float maxEnergy;
	public float rechargeCooldown;
	public float rechargeRate;
	
	//melee
	public float swingRadius; //degrees
	

	
	//projectile
	public float spreadAngle;	//degrees
	public float noiseAngle;	//degrees
	public float recoilAngle;	//degrees
	public float recoilRecoverySpeed;		//degrees per second
	public float splashRadius;	//world Units
	
	public float sustainedFirePeriod;		//seconds
	public float cooldownPeriod; 			//seconds
	public int shotsPerClip;
	
	public float knockBack;
	
	public string statusEffect;
	
	public int dotTriggerCount;
	public float dotRate;
	public float dotDamage;
	
	public bool hitOnlyOne;
	
	public float projectileSpeed;
	public float upSpeed;
	public int projectiles;		//multishot
	public string projectileType;

	public void ApplyBuffs(){

		// Character base stats come from its data and the hat and suit add their current levels;
		// weaponLevel adds to the power and fire-rate levels but not to health.
		DravotixData dravotixData = GameDataManager.Instance.GetDravotixData(DravotixManager.Instance.GetCurrentDravotixBuild().character_id);
		
		HatData hd = DravotixManager.Instance.GetCurrentHatData();
		SuitData sd = DravotixManager.Instance.GetCurrentSuitData();

		//the power, just for this weapon
		int power = dravotixData.power + hd.getCurrentStatByString("power") +
			sd.getCurrentStatByString("power") + weaponLevel;

		int fireRateLevel = hd.getCurrentStatByString("fireRate") +
			sd.getCurrentStatByString("fireRate") + weaponLevel;
		// fireRate and cooldown use one coefficient inversely: a coeff of 1.2 turns 5 shots per
		// second into 6 and a 0.6 s cooldown into 0.5 s.
		float coeff = GameDataManager.Instance.GetLinearInterpolationForConstant("DRAVOTIX_FIRE_RATE_MOD",fireRateLevel);

		fireRate *= coeff;
		cooldownPeriod /= coeff;
		
		//power checkpoints
		damage *= GameDataManager.Instance.GetLinearInterpolationForConstant("DRAVOTIX_POWER_MOD",power);
		dotDamage *= GameDataManager.Instance.GetLinearInterpolationForConstant("DRAVOTIX_POWER_MOD", power);
		
		//player health
		int currentHealth = dravotixData.health + hd.getCurrentStatByString("health") +
			sd.getCurrentStatByString("health");
		// Damage and DoT damage are scaled first by power, then by total health, so the two
		// factors multiply.
		damage *= GameDataManager.Instance.GetLinearInterpolationForConstant("BASE_HEALTH_DAMAGE_SCALING",currentHealth);
		dotDamage *= GameDataManager.Instance.GetLinearInterpolationForConstant("BASE_HEALTH_DAMAGE_SCALING", currentHealth);
	}
	
	/// <summary>
	/// The damage values copied here include the buffs only if ApplyBuffs ran on this instance
	/// beforehand.
	/// </summary>
	public ProjectileData GetProjectileData(DamageEvent.DamageSourceType sourceToSend, GameObject objectToSend, string idOfSender, string idOfWeapon){
		ProjectileData ret = new ProjectileData();
		ret.isFriendly = isFriendly;
		ret.damage = damage;
		ret.speed = projectileSpeed;
		ret.upSpeed = upSpeed;
		ret.splashRadius = splashRadius;
		ret.hitOnlyOne = hitOnlyOne;
		ret.knockBack = knockBack;
		ret.statusEffect = statusEffect;
		ret.dotTriggerCount = dotTriggerCount;
		ret.dotRate = dotRate;
		ret.dotDamage = dotDamage;
		ret.sourceToSend = sourceToSend;
		ret.objectToSend = objectToSend;
		ret.idOfSender = idOfSender;
		ret.idOfWeapon = idOfWeapon;		
		return ret;
	}
	
	public override string ToString ()
	{
		return string.Format ("[WeaponStats: Name={0} type={1} projectileType={2}]", name, weaponType, projectileType);
	}
}
