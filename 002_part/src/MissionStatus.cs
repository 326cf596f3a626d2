/// <summary>
/// Four mission states valued 0 to 3; a default value is LOCKED.
/// </summary>
public enum MissionStatus {
	LOCKED,
	IN_PROGRESS,
	COMPLETED,
	CLAIMED
}
