/// <summary>
/// Three mission kinds; GENERIC is 0 and so the default value.
/// </summary>
public enum MissionType {
	GENERIC,
	TIMED,
	STORY
}
