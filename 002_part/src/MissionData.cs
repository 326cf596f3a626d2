using UnityEngine;
using System.Collections.Generic;
using LitJson;
using LumenWorks.Framework.IO.Csv;
using System.Linq;

public class MissionData : DefinitionBase {
  // Story missions - mission_number simply orders these, no game data on top of the basics below.
  public MissionType missionType;

  // story data
  public string nextMission; // Defines the next mission automatically pulled up when this mission finishes

  // common for all mission types
  public int minimumPlayerLevel;
  public int maximumPlayerLevel;
  // Timed missions
  public bool isTimedMissionStart;
  public float timeToComplete;
  public float weight;
  public string locationID;

  // Newspaper behavior
  public string description;
  public string descriptionOnComplete;
  public string descriptionOnFail;
  public string newspaperCharacter;
  public float newspaperCharacterScale;
  public string animationToPlayWhileInNewspaper;
  // Exp
  public static List<string> VALID_REWARD_TYPES = new List<string> { XP, COINS, BRICKS };
  public const string XP = "XP";
  public const string COINS = "COINS";
  public const string BRICKS = "BRICKS";
  public int timeLimitSeconds;

  // The objectives are to be set from GameDataManager later, since there can be multiple objectives all with the same ID.
  public string objective;

  public int starScore1;
  public int starScore2;
  public int starScore3;

  public string preMissionStory;
  public string postMissionStory;
  public bool displayComplete;

  public int storyMissionNumber;

  public override string ToString() {
    return "id = " + id +
        "\nmissionType = " + missionType +
        "\nminimumPlayerLevel = " + minimumPlayerLevel +
        "\nmaximumPlayerLevel = " + maximumPlayerLevel +
        "\nisTimedMissionStart = " + isTimedMissionStart +
        "\ntimeToComplete = " + timeToComplete +
        "\nweight = " + weight +
        "\nlocationID = " + locationID +
        "\ndescription = " + description +
        "\ntimeLimitSeconds = " + timeLimitSeconds +
        "\nobjective = " + objective;
  }

  /// <summary>
  /// Returns null when objective is unset or has no loaded data; callers below dereference the
  /// result without checking, so a mission with no objective throws there.
  /// </summary>
  public MissionObjective getObjective() {
    if (this.objective != null) {
      // Objectives are stored as lists because several can share one ID; only the first entry of
      // the list is returned here.
      if (GameDataManager.Instance.objectives.ContainsKey(this.objective)) {
        return GameDataManager.Instance.objectives[this.objective][0];
      } else {
        Debug.LogError(string.Format("no objective data for id: {0}", this.objective));
        return null;
      }
    } else {
      return null;
    }
  }

  public DistrictData getMissionDistrict() {
    // Throws KeyNotFoundException if locationID is not a loaded district, including when
    // locationID is null.
    return GameDataManager.Instance.districts[this.locationID];
  }

  /// <summary>
  /// Progress needed to finish the mission is the objective's minCount.
  /// </summary>
  public int getTotalProgressRequired() {
    MissionObjective objective = getObjective();
    return objective.minCount;
  }

  // For things like youth retention missions that require you to go save people from an invasion
  public bool doesObjectiveHaveAnAssociatedInvasion () {
    MissionObjective obj = getObjective();
    return !string.IsNullOrEmpty(obj.invasionId);
  }

  public string getObjectiveAssociatedInvasion() {
    MissionObjective obj = getObjective();
    return obj.invasionId;
  }

  public bool isHighEnoughLevelToUnlock() {
    return minimumPlayerLevel <= AccountManager.Instance.Level;
  }

  /// <summary>
  /// A wanted mission is a KILL objective whose specification is exactly one entry naming a known
  /// enemy ID.
  /// </summary>
  public bool isWantedMission() {
    MissionObjective objective = getObjective();
    return (objective.type == ObjectiveType.KILL && 
            objective.specificationEquation.Count == 1 && 
            GameDataManager.Instance.enemies.ContainsKey(objective.specificationEquation[0]));
  }

  // Late-init the wanted character. It should never be used for anything other than viewing, to avoid allocating a billion characters.
  public GameObject getWantedCharacter() {
    // Checked first so the specificationEquation[0] lookup below cannot index a missing or
    // non-enemy entry.
    if (!isWantedMission()) {
      Debug.LogError("Trying to request the wanted character for a non-wanted mission!");
      return null;
    }

    MissionObjective o = getObjective();
    string enemyID = o.specificationEquation[0];
    EnemyData ed = GameDataManager.Instance.enemies[enemyID];

    // Instantiates a new object on every call, so callers own and must destroy the result.
    return ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Characters/" + ed.prefabLocation);
  }

  public override Dictionary<string, string> getAllTranslationFields() {
    // Keys are prefixed with getLocationBase(); Dictionary.Add throws if a base class already
    // added the same key.
    Dictionary<string, string> list = base.getAllTranslationFields();
    list.Add(getLocationBase() + "description",                    description);
    list.Add(getLocationBase() + "descriptionOnComplete",          descriptionOnComplete);
    list.Add(getLocationBase() + "descriptionOnFail",              descriptionOnFail);
    return list;
  }
}
