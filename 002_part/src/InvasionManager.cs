/*
 * Chooses and keeps the invasion each district, and the current story mission, will face. Both are
 * stored in PlayerStateManager data through the two properties, so saving goes through
 * PlayerStateManager.Save. A district's invasion is picked once, stored, and returned on later
 * calls until it is reset. The random pick weighs defend against survival candidates by the number
 * of targetable plots, and tutorial steps force the first of each kind.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class InvasionManager : MonoBehaviour {
	/// <summary>
	/// Stored as the selected plot when an invasion targets the player rather than a building plot.
	/// </summary>
	public const string PLAYER = "PLAYER";

	static private InvasionManager instance;
    public static InvasionManager Instance { get { return instance; } }

	/// <summary>
	/// Reads and writes player data directly with no local copy, so changes go into the saved
	/// state.
	/// </summary>
	private Dictionary<string, InvasionState> invasionsByDistrict {
		get { return PlayerStateManager.Instance.Data.current_invasions;}
		set { PlayerStateManager.Instance.Data.current_invasions = value; }
	}
	
	private InvasionState currentStoryMissionInvasionState {
		get { return PlayerStateManager.Instance.Data.current_story_mission_invasion;}
		set { PlayerStateManager.Instance.Data.current_story_mission_invasion = value; }
	}

	void Awake() {
		instance = this;
	}

    public void Load() {
	}

	public void Save() {
		PlayerStateManager.Instance.Save();
	}
	
	/// <summary>
	/// Removing the entry makes the next getCurrentInvasionForDistrict roll a new invasion; pass
	/// save false to batch several resets into one save.
	/// </summary>
	public void resetGeneralInvasionForDistrict(string districtId, bool save = true) {
		if (this.invasionsByDistrict.ContainsKey (districtId)) {
			this.invasionsByDistrict.Remove (districtId);
			if (save) {
				this.Save ();
			}
		}
	}

	/// <summary>
	/// Returns the stored invasion for the district or rolls one, stores it and saves right away,
	/// so repeat calls give the same invasion until it is reset.
	/// </summary>
	public InvasionState getCurrentInvasionForDistrict (string districtId) {
        if (this.invasionsByDistrict.ContainsKey (districtId)) {
			return this.invasionsByDistrict[districtId];
		}
		
		int plotCount = MapManager.Instance.GetPotentialTargedPlots ().Count;
		
		InvasionState newInvasionState = new InvasionState (this.getRandomInvasionForDistrict (districtId, plotCount));
		this.invasionsByDistrict[districtId] = newInvasionState;
		this.Save();
		return newInvasionState;
	}
	
	/// <summary>
	/// Collects the flagged invasions for the district, putting SURVIVAL ones into the survive list
	/// and every other type into the defend list. Defend weight is the base plus plots times the
	/// per-building weight, and only when plots exist; survive weight is a constant. For example,
	/// base 1, 0.5 per building and 4 plots give a defend weight of 3; with a survive weight of 2,
	/// a roll in [0, 5] of 3 or more picks survive and anything below picks defend.
	/// </summary>
	private string getRandomInvasionForDistrict(string districtId, int plotCount) {
		List<string> defendInvasions = new List<string>();
		List<string> surviveInvasions = new List<string> ();
		foreach (InvasionData data in GameDataManager.Instance.invasions.Values) {
			if(data.isUsedForRandomInvasions && data.districtId == districtId) {
				if (data.invasionType == InvasionData.InvasionType.SURVIVAL) {
					surviveInvasions.Add (data.id);
				} else {
					defendInvasions.Add (data.id);
				}
			}
		}
		
		
		if (defendInvasions.Count <= 0 && surviveInvasions.Count <= 0) {
			Debug.LogError("There are no random invasions for the district: " + districtId);
			return null;
		}
		
		float defendWeight = 0.0f;
		float surviveWeight = 0.0f;
		
		string defendChoice = string.Empty;
		string surviveChoice = string.Empty;
		
		
		if (defendInvasions.Count > 0) {
			defendChoice = ComplexGuiUtilities.getRandomElement<string>(defendInvasions);
			if (plotCount > 0) {
				defendWeight += GameDataManager.Instance.floatConstants["INVASION_DEFEND_BASE_WEIGHT"] ;
				defendWeight += plotCount * GameDataManager.Instance.floatConstants["INVASION_DEFEND_ADD_WEIGHT_PER_BUILDING"];
			}
		}
		
		
		if (surviveInvasions.Count > 0) {
			surviveChoice =  ComplexGuiUtilities.getRandomElement<string>(surviveInvasions);
			surviveWeight = GameDataManager.Instance.floatConstants["INVASION_SURVIVE_WEIGHT"];
		}
		
		float weightedChoice = Random.Range(0, defendWeight + surviveWeight);
		
		Debug.Log ("MissionManager.Instance.hasCompletedMission(GameDataManager.Instance.stringConstants[\"MISSION_TO_COMPLETE_BEFORE_GETTING_GENERAL_MISSIONS\"] = " + MissionManager.Instance.hasCompletedMission(GameDataManager.Instance.stringConstants["MISSION_TO_COMPLETE_BEFORE_GETTING_GENERAL_MISSIONS"]));
		Debug.Log ("TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_SURVIVE_INVASION) = " + TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_SURVIVE_INVASION));
		Debug.Log ("TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_TARGETED_INVASION) = " + TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_TARGETED_INVASION));
		Debug.Log ("plotCount = " + plotCount);

		// Once the gating mission is done, the first survival invasion is forced by pushing the
		// roll past the total. Otherwise, when plots exist, the first targeted invasion is forced
		// by a roll of 0, which falls below any positive defend weight. Each tutorial step is
		// marked seen at the moment it is chosen.
		if (MissionManager.Instance.hasCompletedMission(GameDataManager.Instance.stringConstants["MISSION_TO_COMPLETE_BEFORE_GETTING_GENERAL_MISSIONS"])) {
			//Check and see if have seen first survive invasion tutorial
			if (surviveInvasions.Count > 0 && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_SURVIVE_INVASION)) {
				Debug.Log ("Forcing Survive Invasion");
				weightedChoice = defendWeight + surviveWeight + 10f;
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_SURVIVE_INVASION, true);

			} else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_TARGETED_INVASION) && plotCount > 0) {
				Debug.Log ("Forcing Targeted Invasion");
				weightedChoice = 0;
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_TARGETED_INVASION, true);
			}
		}
		Debug.Log ("weightedChoice = " + weightedChoice);
		
		if (weightedChoice >= defendWeight) {
			Debug.Log ("Choosing survive invasion");
			return surviveChoice;
		} else {
			Debug.Log ("Choosing defend invasion");
			return defendChoice;
		}
	}


	public void resetStoryMissionInvasionState() {
		this.currentStoryMissionInvasionState = null;
		this.Save ();
	}
	
	/// <summary>
	/// Returns the cached story invasion, or builds and saves one from the current story mission's
	/// objective; it returns null when there is no story mission or the objective has no invasion
	/// id.
	/// </summary>
	public InvasionState getInvasionStateForCurrentStoryMission() {
		if (this.currentStoryMissionInvasionState != null) {
			return this.currentStoryMissionInvasionState;
		}
		
		if (string.IsNullOrEmpty(MissionManager.Instance.getCurrentStoryMission())) {
			return null;
		}
		MissionData missionData = MissionManager.Instance.getCurrentStoryMissionData ();
		
		if (string.IsNullOrEmpty (missionData.getObjective ().invasionId)) {
			return null;
		}
		Debug.Log ("Creating current story mission invasion state");
		
		this.currentStoryMissionInvasionState = new InvasionState (missionData.getObjective ().invasionId);
		this.Save ();
		return this.currentStoryMissionInvasionState;
	}
}
