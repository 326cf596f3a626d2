/// <summary>
/// NOTHING has value 4, not the default 0.
/// </summary>
public enum SUPPLY_TYPE
{
	WEAPONS,
	ITEM,
	FIRST_AID,
	ENERGY,
	NOTHING,
	BASIC
}
