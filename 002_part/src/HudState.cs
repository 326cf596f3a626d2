/// <summary>
/// Two HUD positions; OUT is 0, so an unset HudState reads as OUT.
/// </summary>
public enum HudState {
	OUT,
	IN,
}
