/// <summary>
/// Carries every definition set as one raw string field, from achievements through QR code data.
/// Nothing here parses or checks them, and a field that is never assigned stays null, so a reader
/// must allow for a missing section.
/// </summary>
public class DefinitionResponse
{
    public string Achievements;
    public string Installables;
    public string Droppables;
    public string Kreons;
    public string Missions;
    public string Items;
    public string Constants;
    public string InterpolationConstants;
    public string StatusEffects;
    public string Enemies;
    public string EnemyGroups;
    public string EnemyQuips;
    public string Encounters;
    public string RegSwarms;
    public string Invasions;
    public string LootGroups;
    public string Objectives;
    public string LevelExperience;
    public string TutorialData;
    public string Hats;
    public string Weapons;
    public string upgradeCosts;
    public string SuperItems;
    public string Suits;
    public string Treasury;
    public string Collections;
    public string Districts;
    public string AvatarIcons;
    public string DailyBonusRewards;
    public string NotificationData;
    public string InitialRubble;
    public string BoatSpeedTiers;
    public string BoatSpeedTierDamage;
    public string Localization;
    public string QRCodeData;

    public DefinitionResponse() { }
}
