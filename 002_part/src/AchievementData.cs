/*
 * Definition record with no fields beyond the inherited id.
 */
using UnityEngine;

public class AchievementData : DefinitionBase
{
    public AchievementData() { }
}
