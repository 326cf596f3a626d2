/// <summary>
/// Two substitution sources; UNITY is 0 and therefore the default value.
/// </summary>
public enum FontSubstitutionType {
	UNITY,
	SYSTEM,
}
