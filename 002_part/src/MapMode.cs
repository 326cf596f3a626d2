/// <summary>
/// Nine map modes; None sits third with value 2, so default(MapMode) is Building.
/// </summary>
public enum MapMode
{
	Building,
	Shooting,
	None,
	Overview,
	Sim,
	PAN,
	MM_TRAINING,
	Menu,
	BOSS_MAP
}
