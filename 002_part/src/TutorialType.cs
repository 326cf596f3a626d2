/// <summary>
/// Two tutorial kinds; SOS_TEAM is 0 and ENEMY is 1.
/// </summary>
public enum TutorialType
{
	SOS_TEAM,
	ENEMY
}
