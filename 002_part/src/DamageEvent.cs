using UnityEngine;

/// <summary>
/// One hit, sent to the receiver's OnTakeDamage: who dealt it (side and kind), how much, and from
/// where. The PLAYER_* sources are the player's side; the ENEMY_* sources are the invaders'.
/// </summary>
public class DamageEvent
{
	public enum DamageSourceType
	{
		PLAYER_NORMAL,
		PLAYER_WEAPON,
		PLAYER_ITEM,
		PLAYER_BOAT,
		PLAYER_TURRET,
		PLAYER_DOT_EVENT,
		ENEMY_NORMAL,
		ENEMY_WEAPON,
		ENEMY_TURRET,
		ENEMY_NORMAL_BOAT,
		ENEMY_BOSS_NORMAL_ATTACK,
		ENEMY_BOSS_BOAT,
	}

	public DamageSourceType damageSourceType;
	public string damageSourceId;
	public string damageWeaponId;
	public float damageAmount;
	public GameObject damageSourceGameObject;
	public Vector3 damagePosition;

	/// <summary>
	/// An empty hit: no damage and no source.
	/// </summary>
	public DamageEvent()
	{
	}

	public DamageEvent(DamageSourceType damageSourceType, string damageSourceId, float damageAmount, GameObject damageSourceGameObject, Vector3 damagePosition)
	{
		this.damageSourceType = damageSourceType;
		this.damageSourceId = damageSourceId;
		this.damageAmount = damageAmount;
		this.damageSourceGameObject = damageSourceGameObject;
		this.damagePosition = damagePosition;
	}

	public DamageEvent(DamageSourceType damageSourceType, string damageSourceId, string damageWeaponId, float damageAmount, GameObject damageSourceGameObject, Vector3 damagePosition)
		: this(damageSourceType, damageSourceId, damageAmount, damageSourceGameObject, damagePosition)
	{
		this.damageWeaponId = damageWeaponId;
	}

	/// <summary>
	/// True for every PLAYER_* source: the player, the player's turrets and items, and damage over
	/// time from the player's status effects.
	/// </summary>
	public bool isFromPlayerControlledSide()
	{
		return isFromPlayerDamage() || damageSourceType == DamageSourceType.PLAYER_TURRET || damageSourceType == DamageSourceType.PLAYER_DOT_EVENT;
	}

	/// <summary>
	/// True only for hits the player character deals itself (attacks, weapons, items, ramming
	/// boat); turrets and damage over time do not count.
	/// </summary>
	public bool isFromPlayerDamage()
	{
		switch (damageSourceType)
		{
		case DamageSourceType.PLAYER_NORMAL:
		case DamageSourceType.PLAYER_WEAPON:
		case DamageSourceType.PLAYER_ITEM:
		case DamageSourceType.PLAYER_BOAT:
			return true;
		}
		return false;
	}
}
