/// <summary>
/// Six jumper phases in declared order, OnGround as 0 through JumpingDown as 5.
/// </summary>
public enum JumperState {
	OnGround,
	StartJumpUp,
	JumpingUp,
	OnAnchor,
	StartJumpDown,
	JumpingDown,
}
