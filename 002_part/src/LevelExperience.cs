/// <summary>
/// Definition record holding an integer experience value under its inherited id.
/// </summary>
public class LevelExperience : DefinitionBase
{
    public int experience;
}
