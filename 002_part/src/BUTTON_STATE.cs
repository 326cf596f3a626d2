/// <summary>
/// Six button states with implicit values 0 to 5; default(BUTTON_STATE) is UP.
/// </summary>
public enum BUTTON_STATE {
	UP,
	PRESSED,
	CLICKED,
	HELD,
	ON,
	OFF
}
