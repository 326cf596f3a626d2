/// <summary>
/// Bit flags combined with OR; BADGE | ALERT gives 1 + 4 = 5, and NONE is 0.
/// </summary>
public enum NOTIFICATION_TYPE {
	NONE 	= 0,
	BADGE	= (1 << 0),
	SOUND	= (1 << 1),
	ALERT	= (1 << 2)
}
