/// <summary>
/// Nine building states valued 0 to 8; a default value is HEALTHY, as it is 0.
/// </summary>
public enum BuildingState {
	HEALTHY,
	DAMAGE_1,
	DAMAGE_2,
	DESTROYED,
	REPAIRING,
	CLEARING_RUBBLE,
	CONSTRUCTING,
	FINISHED_CONSTRUCTING,
	FINISHED_CLEARING,
}
