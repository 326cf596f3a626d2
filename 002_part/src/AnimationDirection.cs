/// <summary>
/// Five playback modes valued 0 to 4; STOPPED is 0, so a default value is stopped.
/// </summary>
public enum AnimationDirection {
    STOPPED,
    FORWARD,
    BACKWARDS,
    FIRST_FRAME_HOLD,
    LAST_FRAME_HOLD
}
