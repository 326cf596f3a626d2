/// <summary>
/// Two rotations; NORMAL is 0 and NINETY_DEGREES_OFF is 1, so the default is NORMAL.
/// </summary>
public enum IMAGE_ROTATION
{
	NORMAL,
	NINETY_DEGREES_OFF
}
