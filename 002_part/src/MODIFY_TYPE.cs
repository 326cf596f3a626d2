/// <summary>
/// Ten modification kinds; NONE is last at 9, so a default value is ADD, not NONE.
/// </summary>
public enum MODIFY_TYPE
{
	ADD,
	SET,
	UNLOCK,
	UPGRADE,
	UPGRADE_HEALTH,
	UPGRADE_SPEED,
	UPGRADE_POWER,
	UPGRADE_FIRERATE,
	RESET,
	NONE
}
