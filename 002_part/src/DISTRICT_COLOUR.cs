/// <summary>
/// Six district colours in alphabetical order, valued 0 for BLUE to 5 for YELLOW.
/// </summary>
public enum DISTRICT_COLOUR
{
	BLUE,
	BROWN,
	GREEN,
	PURPLE,
	WHITE,
	YELLOW
}
