/// <summary>
/// Seventeen modify targets valued 0 to 16; LEVEL is 0 and SKIP_FTUE is 16.
/// </summary>
public enum MODIFY_VALUE_TYPE
{
	LEVEL,
	TICKETS,
	XP,
	COINS,
	BRICKS,
	HEALTH_PACK,
	GRENADE,
	HAT,
	SUIT,
	WEAPON,
	DRAVOTIX,
	INSTALLABLE,
	SUPER_ITEM_COINS,
	SUPER_ITEM_XP,
	MISSION,
	UNLOCK_DISTRICT,
	SKIP_FTUE,
}
