using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using AGAP;

/*
 * 
 * Manages state for the players in progress missions, missions completed, and the current mission.
 * Relies on GameDataManager to get core info about missions.
 * 
 * */
public class MissionManager : MonoBehaviour
{
	[AGAPData ("story_mission", true, "*")]
	private string currentStoryMission;

	public string mostRecentUnlockedStoryMission = string.Empty;
	public bool MissionWasQuit { get; set; }
	
	private static int activeMissionCount = 3;
	private static string missionToCompleteBeforeGettingGeneralMissions = "story_01_c";
	
	/////////////////////
	// Singleton methods
	
	public static MissionManager Instance
	{
		get
		{
			return MissionManager._instance;
		}
	}
	private static MissionManager _instance = null;

	/// <summary>
	/// Mission lists live in the player state, so they persist through PlayerStateManager.Save.
	/// Reassigning them replaces the stored list.
	/// </summary>
	List<string> completedMissions
	{
		get { return PlayerStateManager.Instance.Data.completed_missions; }
		set { PlayerStateManager.Instance.Data.completed_missions = value; } 
	}
	
	Dictionary<string, MissionState> inProgressMissions
	{
		get { return PlayerStateManager.Instance.Data.in_progress_missions; }
		set { PlayerStateManager.Instance.Data.in_progress_missions = value; } 
	}

	public List<string> MissionsCompleted
	{
		get { return completedMissions; }
	}

	public Dictionary<string, MissionState> MissionsInProgress
	{
		get { return inProgressMissions; }
	}

	private string[] generics_active()
	{
		string[] activeMissions = new string[inProgressMissions.Keys.Count];
		inProgressMissions.Keys.CopyTo(activeMissions, 0);
		return activeMissions;
	}

	/// <summary>
	/// Values come out in dictionary enumeration order, which matches the key order from
	/// generics_active for the same unmodified dictionary.
	/// </summary>
	private double[] generics_timeremaining()
	{
		double[] timeRemaining = new double[inProgressMissions.Keys.Count];
		int i = 0;
		foreach (MissionState missionState in inProgressMissions.Values)
		{
			timeRemaining[i] = missionState.getTimeRemainingToCompleteMission();
			i++;
		}
		return timeRemaining;
	}

	/// <summary>
	/// Only the first instance registers itself as the singleton. Later instances stay alive but
	/// are never returned by Instance.
	/// </summary>
	void Awake()
	{
		// For singleton
		if (MissionManager._instance == null)
		{
			MissionManager._instance = this;
		}
	}

	public void Load()
	{
		deserializeMissionState();
	}

	private void deserializeMissionState()
	{
		// This method used to need to deserialize from custom files
		// this no longer needs to happen
	}

	private void serializeMissionState()
	{
		PlayerStateManager.Instance.Save();
	}


	////////////
	// Functional Methods

	/// <summary>
	/// Sets the initial mission, must be called after deserializeMissionState
	/// </summary>
	/// <param name="missionID">Mission I.</param>
	public void setInitialMission(string missionID)
	{	
		// If the initial mission was already started or completed, the story pointer is rebuilt
		// from the first story mission found in the saved in-progress missions.
		if (!hasCompletedMission(missionID) && !isMissionInProgress(missionID))
		{
			StartMission(missionID);
		}
		else
		{
			foreach (var missionState in inProgressMissions.Values)
			{
				if (missionState.getMissionData().missionType == MissionType.STORY)
				{
					currentStoryMission = missionState.name;
					break;
				}
			
			}
		}
		// The unlock marker starts at that story mission, as in Reset.
		mostRecentUnlockedStoryMission = currentStoryMission;

		// The constants are read before updateGeneralMissions, which uses them to gate and size
		// the general missions. Until this point, the static defaults apply.
		activeMissionCount = GameDataManager.Instance.integerConstants["ACTIVE_MISSIONS_COUNT"];
		missionToCompleteBeforeGettingGeneralMissions = GameDataManager.Instance.stringConstants["MISSION_TO_COMPLETE_BEFORE_GETTING_GENERAL_MISSIONS"];
		
		updateGeneralMissions();

		// The completion poller is only started from here, by name, so that calling this method
		// again (Reset, goToMission) replaces it instead of starting a second one.
		StopCoroutine("CheckForFinishedMissions");
		StartCoroutine("CheckForFinishedMissions");
	}


	/// <summary>
	/// Returns a boolean value whether ot not the user has compelted a mission.
	/// </summary>
	/// <returns><c>true</c>, if user completed a mission, <c>false</c> otherwise.</returns>
	/// <param name="missionID">Mission I.</param>
	public bool hasCompletedMission(string missionID)
	{
		return completedMissions.Contains(missionID);
	}


	/// <summary>
	/// Queries if the mission is in progress or not.
	/// </summary>
	/// <returns><c>true</c>, if mission in progress is, <c>false</c> otherwise.</returns>
	/// <param name="missionID">Mission I.</param>
	public bool isMissionInProgress(string missionID)
	{
		return inProgressMissions.Keys.Contains(missionID);
	}

	/// <summary>
	/// Returns the current story mission id or returns null if no story mission is available.
	/// </summary>
	/// <returns>The current story mission.</returns>
	public string getCurrentStoryMission()
	{
		return currentStoryMission;
	}

	/// <summary>
	/// Returns the current story mission data or returns null if no story mission is available.
	/// </summary>
	/// <returns>The current story mission data.</returns>
	public MissionData getCurrentStoryMissionData()
	{
		if (string.IsNullOrEmpty(currentStoryMission))
		{
			return null;
		}

		return GameDataManager.Instance.missions[currentStoryMission];
	}

	/// <summary>
	/// Returns the current story missions state.
	/// </summary>
	/// <returns>The current story mission state.</returns>
	public MissionState getCurrentStoryMissionState()
	{
		if (string.IsNullOrEmpty(currentStoryMission))
		{
			return null;
		}
		
		return inProgressMissions[currentStoryMission];
	}

	/// <summary>
	/// Returns the status of the current story mission.
	/// </summary>
	/// <returns>The current story mission status.</returns>
	public MissionStatus getCurrentStoryMissionStatus()
	{
		if (string.IsNullOrEmpty(currentStoryMission))
		{
			return MissionStatus.LOCKED;
		}
		
		return getMissionStatus(currentStoryMission);
	}

	public MissionState getMissionState(string missionID)
	{
		if (inProgressMissions.ContainsKey(missionID))
		{
			return inProgressMissions[missionID];
		}

		return null;
	}

	public List<MissionState> getCompleteMissions()
	{
		List<MissionState> completeMissions = new List<MissionState>();
		foreach (MissionState missionState in inProgressMissions.Values)
		{
			if (missionState.isComplete())
			{
				completeMissions.Add(missionState);
			}
		}
		return completeMissions;
	}

	/// <summary>
	/// Returns the status of the mission specified.
	/// </summary>
	/// <returns>The mission status.</returns>
	/// <param name="missionID">Mission I.</param>
	public MissionStatus getMissionStatus(string missionID)
	{
		if(completedMissions.Contains(missionID))
		{
			return MissionStatus.CLAIMED;
		}
		else if( !inProgressMissions.ContainsKey(missionID) )
		{
			return MissionStatus.LOCKED;
		}
		
		// COMPLETED means the objective is met but the mission has not yet been finalised by
		// CompleteMission. CLAIMED means it has been finalised.
		if(!hasCompleted(missionID))
		{
			return MissionStatus.IN_PROGRESS;
		}
		
		return MissionStatus.COMPLETED;
		
	}

	/// <summary>
	/// Checks to see if a mission is complete.
	/// </summary>
	/// <returns><c>true</c>, if completed was hased, <c>false</c> otherwise.</returns>
	/// <param name="missionID">Mission I.</param>
	public bool hasCompleted(string missionID)
	{
		// The completed list is only checked here. A finished general mission is removed and not
		// recorded, so afterwards it reports false.
		if(completedMissions.Contains(missionID))
		{
			return true;
		}
		if( !inProgressMissions.ContainsKey(missionID) )
		{
			return false;
		}
		return getMissionState(missionID).isComplete();
	}

	/// <summary>
	/// Determines whether this instance current story mission is complete.
	/// </summary>
	/// <returns><c>true</c> if this instance current story mission has completed; otherwise, <c>false</c>.</returns>
	public bool hasCompletedCurrentStoryMission()
	{
		if (currentStoryMission != null)
		{
			return hasCompletedMission(currentStoryMission);
		}

		return false;
	}

	public bool hasATimedMission()
	{
		foreach (MissionState mission in inProgressMissions.Values)
		{
			if (mission.getMissionData().missionType == MissionType.TIMED)
			{
				return true;
			}
		}

		return false;
	}

	private bool doesMissionHaveIncompleteObjectiveWithAnInvasion(string missionId)
	{
		MissionData goal = GameDataManager.Instance.missions[missionId];

		if (!hasCompleted(missionId) && goal.doesObjectiveHaveAnAssociatedInvasion())
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the id of the invasion required by the current story mission or returns null. 
	/// </summary>
	/// <returns>The id of the current story mission's invasion.</returns>
	public string getInvasionForCurrentStoryMission()
	{
		if (string.IsNullOrEmpty(currentStoryMission))
		{
			return null;
		}

		return getInvasionForMission(currentStoryMission);
	}

	public string getInvasionForMission(string missionId)
	{
		MissionData goal = GameDataManager.Instance.missions[missionId];

		if (!doesMissionHaveIncompleteObjectiveWithAnInvasion(missionId))
		{
			return null;
		}

		return goal.getObjective().invasionId;
	}

	/// <summary>
	/// Returns a boolean value if the districtId is setup for the current story mission.
	/// If there is no current story mission then it returns false. 
	/// </summary>
	/// <returns><c>true</c>, if for zone is currenttt mission, <c>false</c> otherwise.</returns>
	/// <param name="districtId">If set to <c>true</c> district identifier.</param>
	public bool currentStoryMissionIsForZone(string districtId)
	{
		if (string.IsNullOrEmpty(currentStoryMission))
		{
			return false;
		}
		
		MissionData goal = GameDataManager.Instance.missions[currentStoryMission];
		
		return goal.locationID == districtId;
	}

	/// <summary>
	/// Determines whether this instance is current story mission for district the specified districtId.
	/// </summary>
	/// <returns><c>true</c> if this instance is current story mission for district the specified districtId; otherwise, <c>false</c>.</returns>
	/// <param name="districtId">District identifier.</param>
	public bool isCurrentStoryMissionForDistrict(string districtId)
	{
		if (string.IsNullOrEmpty(currentStoryMission) || hasCompletedCurrentStoryMission())
		{
			return false;
		}

		return getCurrentStoryMissionData().locationID == districtId;
	}

	public string invasionCompleted(string invasionId, bool save = true) {
		string completedQuestID = null;
		foreach (MissionState missionState in inProgressMissions.Values)
		{
			MissionData mission = GameDataManager.Instance.missions[missionState.name];
			// Missions are only advanced while the current map is their location. Without a
			// MapManager, nothing progresses.
			if(MapManager.Instance == null || mission.locationID != MapManager.Instance.name) 
			{continue;}
			MissionObjective objective = mission.getObjective();
			if (
				(objective != null) &&
				(objective.type == ObjectiveType.INVASION) &&
				(missionState.isInProgress())
				)
			{
				// check if the invasion id matches
				if (objective.invasionId == invasionId || objective.invasionId == "ANY")
				{
					if(mission.getMissionDistrict().id == MapManager.Instance.name)
					{
						// Sampling completion before the increment means the id is only returned
						// when this call is what completed the mission.
						bool wasAlreadyFinished = hasCompleted(missionState.name);
					
						missionState.objective_progress++;
	
						// A story mission's invasion state is reset on every counted invasion, not
						// only when the mission completes.
						if (mission.missionType == MissionType.STORY)
						{
							InvasionManager.Instance.resetStoryMissionInvasionState();
						}

						if( !wasAlreadyFinished && hasCompleted(missionState.name) ) {
							completedQuestID = missionState.name;
						}
					}
				}
			}
		}

		if (save)
		{
			serializeMissionState();
		}

		return completedQuestID;
	}

	/// <summary>
	/// Adds newDelta to every in-progress mission in the current map's district whose objective
	/// type matches and whose category matches any of the given categories or specificID. Returns
	/// the id of the last mission that went from incomplete to complete in this call, or null if
	/// none did.
	/// </summary>
	private string missionObjectiveUpdateCumlative(ObjectiveType relevantObjectiveType, List<string> targetCategoryType, string specificID, int newDelta, bool save = true)
	{
		//assemble categories into one list:
		List<string> categoryToCheckFor = targetCategoryType.immutableAdd(specificID);
		bool affectsHud = false;
		string completeMissionID = null;
		foreach (MissionState missionState in inProgressMissions.Values)
		{
			MissionData mission = GameDataManager.Instance.missions[missionState.name];
			if(MapManager.Instance == null || mission.locationID != MapManager.Instance.name) 
			{continue;}
			MissionObjective objective = mission.getObjective();
			if(
				objective != null &&
				missionState.isInProgress() &&
				objective.type == relevantObjectiveType &&
			   	objective.matchesCategory(categoryToCheckFor) &&
				mission.getMissionDistrict().id == MapManager.Instance.name
			)
			{
					bool wasAlreadyFinished = hasCompleted(missionState.name);
					missionState.objective_progress+= newDelta;
					
					affectsHud = true;
					
					if (wasAlreadyFinished == false && hasCompleted(missionState.name))
					{
						completeMissionID = missionState.name;
					}
			}
		}
		if (save)
		{
			serializeMissionState();
		}
		
		if(affectsHud){
			HUD.Instance.tryRefreshMissionQue();
		}
		return completeMissionID;
	}

	/// <summary>
	/// Per-invasion objectives take a running total rather than a delta. Progress keeps the highest
	/// total seen, so a smaller total from a later invasion never lowers it.
	/// </summary>
	private string missionObjectiveUpdateSingleInvasionType(ObjectiveType relevantObjectiveType, List<string> targetCategoryType, string specificID, int newCount, bool save = true)
	{
		//assemble categories into one list:
		List<string> categoryToCheckFor = targetCategoryType.immutableAdd(specificID);
		bool affectsHud = false;
		string completeMissionID = null;
		foreach (MissionState missionState in inProgressMissions.Values)
		{
			MissionData mission = GameDataManager.Instance.missions[missionState.name];
			if(MapManager.Instance == null || mission.locationID != MapManager.Instance.name) 
			{continue;}
			MissionObjective objective = mission.getObjective();
			if(
				objective != null &&
				missionState.isInProgress() &&
				objective.type == relevantObjectiveType &&
				objective.matchesCategory(categoryToCheckFor) &&
				mission.getMissionDistrict().id == MapManager.Instance.name
				)
			{
				bool wasAlreadyFinished = hasCompleted(missionState.name);
				//damage is random (consider it an epislon)
				//continue to take the max update between what was there orginally and the total amount of damage done.					
				if(newCount > missionState.objective_progress){
					missionState.objective_progress = newCount;
				}

				affectsHud = true;

				if (wasAlreadyFinished == false && hasCompleted(missionState.name))
				{
					completeMissionID = missionState.name;
				}
			}
		}
		if (save)
		{
			serializeMissionState();
		}

		if(affectsHud){
			HUD.Instance.tryRefreshMissionQue();
		}
		return completeMissionID;
	}

	public string buildingBuilt(string buildingID,bool save = true)
	{
		//grab building type of buildingID
		InstallableData buildingData = GameDataManager.Instance.installables[buildingID];
		
		return missionObjectiveUpdateCumlative(ObjectiveType.BUILD,(new List<string>(){ buildingData.buildingType.ToString()}),buildingData.GetId(),1,save);
	}


	public string buildingUpgraded(string buildingID,bool save = true)
	{
		//grab building type of buildingID
		InstallableData buildingData = GameDataManager.Instance.installables[buildingID];
		
		return missionObjectiveUpdateCumlative(ObjectiveType.UPGRADE,(new List<string>(){ buildingData.buildingType.ToString()}),buildingData.GetId(),1,save);
	}


	public string buildingRepaired(string buildingID,bool save = true)
	{
		//grab building type of buildingID
		InstallableData buildingData = GameDataManager.Instance.installables[buildingID];
		
		return missionObjectiveUpdateCumlative(ObjectiveType.REPAIR,(new List<string>(){ buildingData.buildingType.ToString()}),buildingData.GetId(),1,save);
	}

	public string enemyKilled (string enemyID, bool save = true) {
		EnemyData enemyData = GameDataManager.Instance.enemies[enemyID];
		
		string completedQuestID = missionObjectiveUpdateCumlative(ObjectiveType.KILL,enemyData.enemyGroups,enemyData.id,1,save);

		return completedQuestID;
	}

	public string enemiesKilledDuringInvasionUpdatedForType (string enemyType, int totalKilledThisInvasion, bool save = true)
	{
		// Enemy types that are not in the enemy table still count, but they can only match
		// objectives whose category is that raw type name.
		if(GameDataManager.Instance.enemies.ContainsKey(enemyType)) {
			EnemyData enemyData = GameDataManager.Instance.enemies[enemyType];
			return missionObjectiveUpdateSingleInvasionType(ObjectiveType.KILL_DURING_SINGLE_INVASION, enemyData.enemyGroups, enemyData.id, totalKilledThisInvasion, save);
		} else {
			return missionObjectiveUpdateSingleInvasionType(ObjectiveType.KILL_DURING_SINGLE_INVASION, new List<string>(), enemyType, totalKilledThisInvasion, save);
		}
	}

	/// <summary>
	/// Determines if the player has killed an enemy while Super Sized.
	/// </summary>
	/// <returns>The complete quest ID or NULL if no quest with this objective exists.</returns>
	/// <param name="save">Determines if the data should be saved.</param>
	public string playerKilledEnemyWhileSuperSized(bool save = true) {
		// The string "killedWhileInvulnerable" is the category key that super-sized kill
		// objectives are matched against.
		return missionObjectiveUpdateCumlative(ObjectiveType.KILL_ENEMIES_WHILE_SUPER_SIZED, new List<string>(), "killedWhileInvulnerable", 1, save);
	}




	public string coinsGained(int delta, bool save = true)
	{
		return missionObjectiveUpdateCumlative(ObjectiveType.COLLECT_COINS,new List<string>(),"coins",delta,save);
	}


	/// <summary>
	/// Called to update the total of coins collected during a single invasion.
	/// </summary>
	public string totalCoinsDuringInvasion(int newTotal, bool save = true)
	{
		return missionObjectiveUpdateSingleInvasionType(ObjectiveType.COLLECT_COINS_IN_ONE_INVASION,new List<string>(),"coins",newTotal,save);
	}

	public string powerUpPickedUp(bool save = true) {
		return missionObjectiveUpdateCumlative(ObjectiveType.COLLECT_POWERUPS,new List<string>(),"powerUp",1,save);
	}
	
	public string powerUpInvasionTotalUpdate(int newTotal, bool save = true) {
		return missionObjectiveUpdateSingleInvasionType(ObjectiveType.COLLECT_POWERUPS_IN_ONE_INVASION,new List<string>(),"powerUp",newTotal,save);
	}


	/// <summary>
	/// Starts the mission specified.
	/// </summary>
	/// <returns>The mission.</returns>
	/// <param name="missionID">Mission I.</param>
	public MissionState StartMission(string missionID, bool save = true)
	{
		// A state object is returned even when the mission is already in progress, but that new
		// object is not the stored one, and the existing progress is kept.
		MissionState newMissionState = new MissionState(missionID);

		if (!inProgressMissions.ContainsKey(missionID))
		{
			inProgressMissions.Add(missionID, newMissionState);
		}

		MissionData questData = GameDataManager.Instance.missions[missionID];
		if(questData.missionType == MissionType.STORY)
		{
			currentStoryMission = missionID;

			// Reset an invasion which was continually attempted.
			InvasionManager.Instance.resetStoryMissionInvasionState();
			UnityAgapPlugin.Instance.SendGeneralEvent("next_story_mission", new Dictionary<string, object>{{"story_mission", currentStoryMission}});
		}
		else
		{
			// The "generic_started" event carries a snapshot of every in-progress mission state,
			// including the one just added.
			object[] data = new object[MissionsInProgress.Count];
			Dictionary<string, object> keyValuePair = new Dictionary<string, object>();
			keyValuePair.Add("generic_name", missionID);
			int i = 0;
			foreach (MissionState item in MissionsInProgress.Values)
			{
				data[i] = item;
				i++;
			}
			UnityAgapPlugin.Instance.SendGeneralEvent("generic_started", data, keyValuePair);
		}

		if (save)
		{
			serializeMissionState();
		}

		return newMissionState;
	}

	public string getRandomAvaliableGeneralMission()
	{
		bool hasTimedMission = hasATimedMission();
		List<string> options = new List<string>();
		List<float> weights = new List<float>();
		foreach (MissionData mission in GameDataManager.Instance.missions.Values)
		{
			// A mission is eligible only if its zone is unlocked and the player's level lies
			// within the inclusive range from minimumPlayerLevel to maximumPlayerLevel.
			if (!(!isZoneUnlocked(mission.locationID) || AccountManager.Instance.Level < mission.minimumPlayerLevel || AccountManager.Instance.Level > mission.maximumPlayerLevel))
			{
				// If this is a wanted mission, we need to check the player level based on the
				// targeted enemy instead of the default conditions included in the mission data
				if (mission.isWantedMission() && mission.getObjective().specification != "ANY")
				{
					string specification = mission.getObjective().specification;
					EnemyData enemyData = GameDataManager.Instance.enemies[specification];
					if (enemyData.minLevel > AccountManager.Instance.Level)
					{
						continue;
					}
					else if (!string.IsNullOrEmpty(enemyData.unlockMission) && !hasCompletedMission(GameDataManager.Instance.enemies[specification].unlockMission))
					{
						continue;
					}
				}

				if (mission.missionType == MissionType.GENERIC && !inProgressMissions.ContainsKey(mission.id))
				{
					options.Add(mission.id);
					weights.Add(mission.weight);
				}

				// At most one timed mission is offered at a time, and only missions flagged as a
				// timed chain start are eligible.
				if (!hasTimedMission && mission.missionType == MissionType.TIMED
					&& mission.isTimedMissionStart && !inProgressMissions.ContainsKey(mission.id))
				{
					options.Add(mission.id);
					weights.Add(mission.weight);
				}
			}
		}

		string selection = ComplexGuiUtilities.GetWeightedSelection(weights, options);

		return selection;
	}

	/// <summary>
	/// Updates the general missions. Adds general missions to the missions in progress until the number of missions in progress
	/// matches the requried amount.
	/// </summary>
	/// <param name="save">Determines if the info should be saved.</param>
	public void updateGeneralMissions(bool save = true)
	{
		// No general missions are handed out until the configured gate mission is in the completed
		// list.
		if (!completedMissions.Contains(missionToCompleteBeforeGettingGeneralMissions))
		{
			return ;
		}
		
		// Before the FTUE tutorial has been seen, only the configured first general mission is
		// given, and the slot count is not filled.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
		{
			if(!isMissionInProgress(GameDataManager.Instance.stringConstants["FIRST_GENERAL_MISSION_TO_GET"]))
				StartMission(GameDataManager.Instance.stringConstants["FIRST_GENERAL_MISSION_TO_GET"]);
		}
		else
		{
			// The target count is activeMissionCount general missions, plus one extra slot while a
			// story mission is active. For example, with ACTIVE_MISSIONS_COUNT = 3 and a story
			// mission running, missions are added until 4 are in progress.
			int missionsInProgress = activeMissionCount;
			if (!string.IsNullOrEmpty(currentStoryMission))
			{
				missionsInProgress++;
			}
			// Each pass relies on getRandomAvaliableGeneralMission returning an id that is not yet
			// in progress. If it returns one that is already in progress, StartMission adds
			// nothing and the count never rises.
			while (MissionsInProgress.Count < missionsInProgress)
			{
				// Each start is made without saving; the save happens once after the loop.
				StartMission(getRandomAvaliableGeneralMission(), false);
			}
		}
		
		if (save)
		{
			serializeMissionState();
		}
	}

	/// <summary>
	/// Completes the mission. Will start the next mission that should be given.
	/// </summary>
	/// <param name="missionID">Mission I.</param>
	public void CompleteMission(string missionID, bool save = true, bool isCheating = false)
	{
		// Completing a mission that is not in progress does nothing. This also stops a repeated
		// completion from granting its rewards twice.
		if (!inProgressMissions.ContainsKey(missionID))
		{
			return;
		}

		MissionData missionData = GameDataManager.Instance.missions[missionID];
		MissionState prevMissionState = null;

		// Clearing currentStoryMission before the next mission starts lets StartMission set it
		// again if the next mission is also a story mission.
		if (missionData.missionType == MissionType.STORY)
		{
			currentStoryMission = null;
		}
		else
		{
			MissionState endedMissionState = getMissionState(missionID);
			UnityAgapPlugin.Instance.SendGeneralEvent("generic_ended", new object[1] { endedMissionState });
		}

		// In cheating mode, coins are summed into cheatingTotalCoins rather than granted one at a
		// time. goToMission then pays the total in a single UpdateCoins call.
		if (!isCheating) 
		{
			// add rewards... for right now that is all coins
			AccountManager.Instance.UpdateCoins(inProgressMissions[missionID].getRewardAmount("COINS"));
		}
		else 
		{
			cheatingTotalCoins += inProgressMissions[missionID].getRewardAmount("COINS");
		}

		AccountManager.Instance.AddExperience(inProgressMissions[missionID].getRewardAmount("XP"));
		if(MapManager.Instance != null && MapManager.Instance.CurrentMapMode != MapMode.Shooting)
			AccountManager.Instance.UpdateExperience(false); // Don't save yet

		// Unlock events are keyed as "mission:" plus the mission id. A dravotix that is already
		// unlocked is skipped, so it is neither queued again nor reported a second time.
		List<string> kreonsUnlockedByEvent = GameDataManager.Instance.GetKreonsUnlockedByEvent("mission:" + missionID);

		if( kreonsUnlockedByEvent != null ) {

			bool unlockedAny = false;

			foreach (string dravotixType in kreonsUnlockedByEvent) 
			{
				if(!DravotixManager.Instance.IsUnlocked(dravotixType)) 
				{
					AccountManager.Instance.enqueuedDravotixUnlocks.Add(dravotixType);
					DravotixManager.Instance.Unlock(StoreType.Dravotix, dravotixType, false);
					unlockedAny = true;
					List<string> list = PlayerStateManager.Instance.GetDataMapper().kreons_unlocked();
					UnityAgapPlugin.Instance.SendGeneralEvent("dravotix_unlocked", new Dictionary<string, object> {
						{ "unlock_method", "mission:" + missionID },
						{ "coins", 0 },
						{ "kreons_unlocked", list },
						{ "dravotix_name", dravotixType },
					});
				}
			}
			// The dravotix save happens once after the loop, and only if at least one dravotix was
			// unlocked.
			if(unlockedAny) 
			{
				DravotixManager.Instance.Save();
			}
		}

		// Unlock districts
		if( GameDataManager.Instance.districtUnlockEvents.ContainsKey(missionID) ) {
			foreach (string districtId in GameDataManager.Instance.districtUnlockEvents[missionID]) {
				AccountManager.Instance.enqueuedDistrictUnlocks.Add(districtId);
			}
		}

		if (inProgressMissions.ContainsKey(missionID))
		{
			prevMissionState = inProgressMissions[missionID];
			inProgressMissions.Remove(missionID);
		}
		
		// Only story missions are recorded as completed. General and timed missions can therefore
		// be picked again later by getRandomAvaliableGeneralMission.
		if (completedMissions.Contains(missionID) == false)
		{
			if(missionData.missionType == MissionType.STORY)
				completedMissions.Add(missionID);
		}
		
		// Start the next mission.
		if ((missionData != null) && (!string.IsNullOrEmpty(missionData.nextMission)))
		{
			MissionState missionState;
			Debug.Log(missionData.id +  " : " + mostRecentUnlockedStoryMission);
			// The next story mission always comes from mostRecentUnlockedStoryMission, not from
			// this mission's own nextMission. The marker only advances when the mission being
			// completed is the marker itself, or when the marker is empty. Otherwise, after
			// jumpToStoryMission, completing the jumped-to mission restarts the saved mission.
			if (missionData.missionType != MissionType.STORY)
			{
				missionState = StartMission(missionData.nextMission, false);
			}
			else if (missionData.id == mostRecentUnlockedStoryMission || string.IsNullOrEmpty((mostRecentUnlockedStoryMission)))
			{
				mostRecentUnlockedStoryMission = missionData.nextMission;
				missionState = StartMission(mostRecentUnlockedStoryMission, false);
			}
			else
			{
				missionState = StartMission(mostRecentUnlockedStoryMission, false);
			}

			// For a timed chain, the new mission's clock is continued from when the previous
			// mission started. That previous start time is captured before the mission is removed
			// further up.
			if (missionData.missionType == MissionType.TIMED && prevMissionState != null)
			{
				missionState.setPrevMissionTime(prevMissionState.missionStartTime, missionData.timeToComplete);
			}
		}

		if (save)
		{
			serializeMissionState();
		}

	}

	public void resetCurrentStoryMission()
	{
		foreach (var missionState in inProgressMissions.Values)
		{
			if (missionState.getMissionData().missionType == MissionType.STORY)
			{
				currentStoryMission = missionState.name;
			}
			
		}
	}

	public void reupdateCurrentStoryMission()
	{
		Debug.Log("REupDATE: " + mostRecentUnlockedStoryMission);
		currentStoryMission = mostRecentUnlockedStoryMission;
	}

	/// <summary>
	/// Fails the specifed mission by simply removing it from the in progress mission and of course saving.
	/// </summary>
	/// <param name="missionId">The id of the mission to remove.</param>
	/// <param name="save">Determines if the changes should be persisted.</param>
	public void failMission(string missionId, bool save = true)
	{
		if (inProgressMissions.ContainsKey(missionId))
		{
			inProgressMissions.Remove(missionId);
			updateGeneralMissions(false);

			if (save)
			{
				serializeMissionState();
			}
		}
	}

	public void Reset()
	{
		currentStoryMission = null;
		completedMissions = new List<string>();
		inProgressMissions = new Dictionary<string, MissionState>();
		
		Instance.setInitialMission(GameDataManager.Instance.stringConstants["INITIAL_MISSION"]);
		// This must run after setInitialMission so the unlock marker starts at the initial story
		// mission.
		mostRecentUnlockedStoryMission = currentStoryMission;
		
		serializeMissionState();
		
		if(HUD.Instance != null){
			HUD.Instance.tryRefreshMissionQue();
		}
	}

	public string getCurrentStoryMissionID()
	{
		foreach (MissionState missionState in inProgressMissions.Values)
		{
			if (GameDataManager.Instance.missions[missionState.name].missionType == MissionType.STORY)
			{
				return missionState.name;
			}
		}
		return null;
	}

	public int getCurrentStoryMissionIndex()
	{
		string currentStoryMissionID = getCurrentStoryMissionID();
		
		// Indexes are 1-based from INITIAL_MISSION. The result is -1 if the current story mission
		// is not on the chain, or if there is none.
		int current = 1;
		MissionData nextMission = GameDataManager.Instance.missions[GameDataManager.Instance.stringConstants["INITIAL_MISSION"]];
		while(nextMission.id != currentStoryMissionID && !string.IsNullOrEmpty(nextMission.nextMission))
		{
			current++;
			nextMission = GameDataManager.Instance.missions[nextMission.nextMission];
		}
		
		//if the next mission is not what we expected, set the mission id to negative 1
		if(nextMission.id != currentStoryMissionID){
			return -1;
		}
		
		return current;
	}

	public int getTotalStoryMissionIndex()
	{
		int total = 1;
		MissionData nextMission = GameDataManager.Instance.missions[GameDataManager.Instance.stringConstants["INITIAL_MISSION"]];
		while(!string.IsNullOrEmpty(nextMission.nextMission))
	    {
			total++;
			nextMission = GameDataManager.Instance.missions[nextMission.nextMission];
		}
		
		return total;
	}

	public string getMissionIDByIndex(int missionIndex)
	{
		MissionData nextMission = GameDataManager.Instance.missions[GameDataManager.Instance.stringConstants["INITIAL_MISSION"]];
		// Index 1 and below return INITIAL_MISSION. Indexes past the end of the chain clamp to its
		// last mission.
		for(int i=0; i < (missionIndex - 1) && !string.IsNullOrEmpty(nextMission.nextMission); i++)
		{
			nextMission = GameDataManager.Instance.missions[nextMission.nextMission];
		}
		
		return nextMission.id;
	}

	public void jumpToStoryMission(string missionId)
	{
		Debug.Log("SAVING MISSION : " + currentStoryMission);
		// Saves the current story mission as the unlock marker before switching. CompleteMission
		// then returns to this saved mission rather than following the chain of the mission jumped
		// to.
		mostRecentUnlockedStoryMission = currentStoryMission;
		StartMission(missionId, false);
	}

	private int cheatingTotalCoins;
	/// <summary>
	/// Resets the missions and completes the story missions in order until the mission at the given index is reached.
	/// </summary>
	/// <param name="missionIndex">Mission index.</param>
	public void goToMission(int missionIndex, bool cheating = false)
	{
		Reset();

		if (cheating) 
			cheatingTotalCoins = 0;

		MissionData nextMission = GameDataManager.Instance.missions[GameDataManager.Instance.stringConstants["INITIAL_MISSION"]];
		//start at 1 bc default INITIAL_MISSION is mission 0.
		for(int i=0; i < (missionIndex - 1) && !string.IsNullOrEmpty(nextMission.nextMission); i++)
		{
			CompleteMission(nextMission.id, false, cheating);
			nextMission = GameDataManager.Instance.missions[nextMission.nextMission];
		}

		if (cheating)
		{
			AccountManager.Instance.UpdateCoins(cheatingTotalCoins);
			cheatingTotalCoins = 0;
		}
		
		//Last mission doesn't get completed but started.
		serializeMissionState();

		if(HUD.Instance != null){
			HUD.Instance.tryRefreshMissionQue();
		}
	}

	/// <summary>
	/// Completes the story missions in order up to and including the specified mission.
	/// </summary>
	/// <param name="missionId">Mission ID</param>
	public void goToMission(string missionId)
	{
		MissionData nextMission = GameDataManager.Instance.missions[GameDataManager.Instance.stringConstants["INITIAL_MISSION"]];
		
		// This walk assumes missionId is reachable from INITIAL_MISSION. If it is not, the lookup
		// fails once nextMission runs out.
		while(nextMission.id != missionId)
		{
			CompleteMission(nextMission.id, false);
			nextMission = GameDataManager.Instance.missions[nextMission.nextMission];
		}

		CompleteMission(missionId, false);

		serializeMissionState();
		
		if(HUD.Instance != null)
		{
			HUD.Instance.tryRefreshMissionQue();
		}
	}

	/// <summary>
	/// Determines whether a zone is unlocked.
	/// </summary>
	/// <returns><c>true</c> if the zone is unlocked; otherwise, <c>false</c>.</returns>
	/// <param name="districtID">District I.</param>
	public bool isZoneUnlocked(string districtID)
	{
		// In any non-production configuration, the unlockAllDistricts flag bypasses district
		// unlock missions.
		if (ConfigurationManager.Instance.unlockAllDistricts && ConfigurationManager.Instance.activeConfiguration != Configurations.PRODUCTION)
		{
			return true;
		}

		DistrictData district = GameDataManager.Instance.districts[districtID];
		return string.IsNullOrEmpty(district.unlockMission) || Instance.hasCompletedMission(district.unlockMission);
	}


	private static List<ObjectiveType> WANTED_MISSION_TYPES = new List<ObjectiveType>() { ObjectiveType.KILL, ObjectiveType.KILL_DURING_SINGLE_INVASION, };

	/// <summary>
	/// Determines whether or not the specified enemy is a target in a wanted mission that isn't completed.
	/// </summary>
	/// <returns><c>true</c> if the specified enemy is target of a wanted mission else, <c>false</c>.</returns>
	/// <param name="enemyID">The enemy's id.</param>
	/// <param name="district">The district the enemy resides in.</param>
	public bool isTargetOfWantedMission(string enemyId, string district)
	{
		EnemyData enemyData = GameDataManager.Instance.enemies[enemyId];
		List<string> categoriesToSearch = enemyData.enemyGroups.immutableAdd(enemyId);
		
		foreach (MissionState missionState in MissionsInProgress.Values)
		{
			MissionData mission = missionState.getMissionData();
			// Only missions in the given district whose location is also the current map are
			// considered. Of these, only kill-type objectives that are still incomplete can mark
			// an enemy as wanted.
			if (mission.locationID != district) {continue;}
			MissionObjective objective = mission.getObjective();
			if (missionState.isComplete()
				|| mission.locationID != MapManager.Instance.name
				|| !WANTED_MISSION_TYPES.Contains(objective.type)){continue;}
			
			if (objective.matchesCategory(categoriesToSearch))
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Determines whether this instance is a current mission that requires super sized kills.
	/// </summary>
	/// <returns><c>true</c> if this instance is super sized kill mission in progress; otherwise, <c>false</c>.</returns>
	public bool isSuperSizedKillMissionInProgress()
	{
		foreach (MissionState mission in inProgressMissions.Values)
		{
			if (mission.getMissionObjective().type == ObjectiveType.KILL_ENEMIES_WHILE_SUPER_SIZED && !mission.isComplete() && mission.getMissionData().locationID == MapManager.Instance.name )
			{
				return true;
			}
			
		}

		return false;
	}

	/// <summary>
	/// Polls every 0.5 s for as long as this component lives. Completed missions are only finalised
	/// here, and only while no popup is open, so progress alone never grants rewards or starts the
	/// next mission.
	/// </summary>
	IEnumerator CheckForFinishedMissions()
	{
		while (true)
		{
			if (PopupManager.Instance.ActivePopup == null)
			{
				// This is a snapshot list, so CompleteMission can remove entries from
				// inProgressMissions during the loop without breaking the iteration.
				List<MissionState> completeMissions = Instance.getCompleteMissions();
				
				if (completeMissions.Count >= 1 && HUD.Instance != null) {

					for(int j=0; j<completeMissions.Count; j++)
					{
						if(completeMissions[j].getMissionData().displayComplete && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
						{
							MissionCompleteDisplay mcd = ComplexGuiUtilities.createGameObjectAndGetComponent<MissionCompleteDisplay>("Prefabs/Popups/popup_missionComplete");
							PlayMissionCompleteSound();
							mcd.displayMission(completeMissions[j].name);
							// Waits in 0.3 s steps until the popup object has been destroyed.
							// Unity's overloaded null check makes a destroyed component compare
							// equal to null, so this loop ends once the popup closes.
							while(mcd != null)
							{
								yield return new WaitForSeconds(0.3f);
							}
							
							if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE))
							{
								TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE, true);
								HUD.Instance.SendMessage("OnTutorialTriggered", TutorialManager.TUTORIAL_STEPS.AFTER_FTUE);
							}
						}
						
						// Every complete mission is finalised, whether or not a popup was shown
						// for it. Missions without displayComplete, and all missions before the
						// FTUE tutorial has been seen, complete silently.
						Instance.CompleteMission(completeMissions[j].name, true);				
					}
					if(HUD.Instance != null){
						HUD.Instance.tryRefreshMissionQue();
					}
				}
			}
			
			yield return new WaitForSeconds(0.5f);
		}
	}

	public void PlayMissionCompleteSound()
	{
		StartCoroutine(_PlayMissionCompleteSound());
	}

	IEnumerator _PlayMissionCompleteSound()
	{
		AudioClip missionCompleteSound = ResourceManager.Instance.Load("audio/sfx/sfx_objective_update_complete") as AudioClip;
		float musicVolume = SoundManager.Instance.getMusicVolume();
		SoundManager.Instance.setMusicVolume(0.1f, false);
		SoundManager.Instance.PlayClipAtPoint(missionCompleteSound, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		yield return new WaitForSeconds(missionCompleteSound.length);
		// The previous music volume is only restored when it was not already 0.1. If clips
		// overlap, a second call would read the lowered 0.1 and leave the volume lowered.
		if (musicVolume != 0.1f)
		{
			SoundManager.Instance.setMusicVolume(musicVolume, false);
		}
	}
}
