/*
 * Tracks one player's progress on a mission: the chosen objective count, its reward modifiers and
 * its timing in server seconds since the epoch. A new state picks an objective, at weighted random
 * when the mission's objective key lists several, and starts the clock at the current server time.
 * Timed missions can be chained through setPrevMissionTime, which delays this mission's start
 * until the previous one's limit runs out. The time, progress and reward queries read the mission
 * definition from GameDataManager by name.
 */
using System;
using System.Collections.Generic;
using AGAP;
using LitJson;
using UnityEngine;

public class ObjectiveProgress
{
    public int progress;
    public bool complete;
}

public class MissionState : JsonDictionary<MissionState>
{
    [AGAPDataAttribute]
    public string name;            //missionID
    public int objective_progress; //how many the player has done so far
    public int objective_required; //amount required to complete
    public float xpMod;
    public float coinMod;

    //new variables to track mission start time and possibly associated locked mission
    public double missionStartTime; //the real time the player started the mission
    
    /// <summary>
    /// Start of the previous timed mission in the chain; 0 means there is none, and the waiting
    /// checks rely on that.
    /// </summary>
    public double prevTimedMissionStartTime;

    /// <summary>
    /// Length in seconds of that previous mission's window, added to its start to find when this
    /// one may begin.
    /// </summary>
    public double prevTimedMissionTimeLimit;

    public MissionState() { }

    //for new mission states
    public MissionState(string newMissionID)
    {
        name = newMissionID;
        objective_progress = 0;
        // name must be set first, since the mission lookup reads it.
        MissionData startedMissionDef = getMissionData();
        MissionObjective randomlyChosenObjectiveDef = null;
        // With one objective listed, the mission's own objective is used directly and the level
        // filter is skipped.
        if (GameDataManager.Instance.objectives[startedMissionDef.objective].Count == 1)
        {
            randomlyChosenObjectiveDef = getMissionObjective();
        }
        else
        {
            List<MissionObjective> objectivesForMissionID = new List<MissionObjective>();
            List<float> weightForChoice = new List<float>();
            foreach (MissionObjective potentialObjectiveDef in GameDataManager.Instance.objectives[startedMissionDef.objective])
            {
                // Only objectives that match the player's level enter the draw, each weighted by
                // its weight.
                if (potentialObjectiveDef.isPossibleLevelMatch())
                {
                    objectivesForMissionID.Add(potentialObjectiveDef);
                    weightForChoice.Add(potentialObjectiveDef.weight);
                }

            }
            if (objectivesForMissionID.Count > 0)
            {
                randomlyChosenObjectiveDef = ComplexGuiUtilities.GetWeightedSelection(weightForChoice, objectivesForMissionID);
            }
            else
            {
                // If none match the level, this falls back to the mission's own objective so the
                // choice is never left null.
                randomlyChosenObjectiveDef = getMissionObjective();
            }
        }
        // The required count is rolled once here and kept for the life of this state.
        objective_required = randomlyChosenObjectiveDef.getNewRandomCount();
        this.xpMod = randomlyChosenObjectiveDef.xpMod;
        this.coinMod = randomlyChosenObjectiveDef.coinMod;

        missionStartTime = WebRequestManager.Instance.serverSecondsSinceEpoc;
    }

    public void setPrevMissionTime(double prevTimedMissionStartTime, double prevTimeMissionTimeLimit)
    {
        this.prevTimedMissionStartTime = prevTimedMissionStartTime;
        this.prevTimedMissionTimeLimit = prevTimeMissionTimeLimit;

        // The mission starts when the previous timed mission's limit ends, replacing the start set
        // by the constructor: start 1000 with limit 600 gives 1600.
        this.missionStartTime = this.prevTimedMissionStartTime + prevTimeMissionTimeLimit;
    }

    public float getProgressFrac()
    {
        // Required is floored at 1 to avoid dividing by zero, and progress is clamped into
        // 0..required. Required 5 with progress 7 gives 1.0; required 0 with progress 0 gives 0.
        float requiredForFrac = Mathf.Max((float)objective_required, 1f);
        float progress = Mathf.Clamp(objective_progress, 0, requiredForFrac);
        return progress / requiredForFrac;
    }

    public override string ToString()
    {
        return "missionID = " + name + ", objective = " + objective_progress;
    }

    public MissionData getMissionData(){
        return GameDataManager.Instance.missions[name];
    }

    public MissionObjective getMissionObjective()
    {
        return getMissionData().getObjective();
    }

    public DistrictData getMissionDistrict()
    {
        return getMissionData().getMissionDistrict();
    }

    public bool isComplete()
    {
        // A required count of 0 or less counts as complete at once.
        return objective_progress >= objective_required;
    }

    public string getBoundedProgress()
    {
        // Caps the displayed number at the required count, so 7 of 5 shows as 5; progress below
        // zero is shown as it is.
        if (this.objective_progress > this.objective_required)
        {
            return "" + this.objective_required;
        }
        return "" + this.objective_progress;
    }

    public bool hasMissionExpired()
    {
        // The mission expires once its start plus its timeToComplete lies in the past: a start of
        // 1600 with 3600 seconds expires after 5200.
        return (missionStartTime + getMissionData().timeToComplete < WebRequestManager.Instance.serverSecondsSinceEpoc);
    }

    [AGAPData]
    public double getTimeRemainingToCompleteMission()
    {
        // Goes negative after expiry. It can also exceed timeToComplete while the start lies in
        // the future after setPrevMissionTime.
        return (missionStartTime + getMissionData().timeToComplete) - WebRequestManager.Instance.serverSecondsSinceEpoc;
    }

    public float timeRemainingToCompleteMissionFrac()
    {
        // Fraction of the window left: 900 of 3600 seconds gives 0.25. It follows the value above,
        // so it can drop below 0 or rise above 1.
        return (float)(getTimeRemainingToCompleteMission() / getMissionData().timeToComplete);
    }

    public bool isWaitingToBeAbleToBeStart()
    {
        // A start time of 0 or less means there is no earlier timed mission, so there is nothing
        // to wait for.
        if (prevTimedMissionStartTime > 0)
        {
            //check to see if this missions has a prior incomplete mission to wait for
            if (WebRequestManager.Instance.serverSecondsSinceEpoc < (prevTimedMissionStartTime + prevTimedMissionTimeLimit))
                return true;

        }
        return false;
    }
    public double getTimeRemainingBeforeMissionCanBeStarted()
    {
        // The result is positive while waiting and negative once the earlier window has passed.
        if (prevTimedMissionStartTime > 0)
        {
            //check to see if this missions has a prior incomplete mission to wait for
            return (prevTimedMissionStartTime + prevTimedMissionTimeLimit) - WebRequestManager.Instance.serverSecondsSinceEpoc;
        }
        return 0;
    }

    public float timeRemainingFracBeforeMissionCanBeStarted()
    {
        // Without a previous mission this reports 0 instead of dividing by the time limit.
        if (prevTimedMissionStartTime <= 0)
            return 0;
        return  (float)(getTimeRemainingBeforeMissionCanBeStarted() /  prevTimedMissionTimeLimit);
    }

    public bool isInProgress()
    {
        // Counts as in progress once the player meets the level and no earlier timed mission is
        // still running; expiry and completion are not checked.
        if (getMissionData().minimumPlayerLevel <= AccountManager.Instance.Level && !isWaitingToBeAbleToBeStart())
            return true;
        return false;
    }

    public int getRewardAmount(string rewardType)
    {
        if (rewardType == "XP")
        {
            // The reward grows with player level and is rounded up: xpMod 1.25 at level 3 with 10
            // per level gives 37.5, which becomes 38.
            return (int)Mathf.Ceil(xpMod * AccountManager.Instance.Level * GameDataManager.Instance.integerConstants["CHALLENGE_XP_PER_LEVEL"]);
        }
        else if (rewardType == "COINS")
        {
            return (int)Mathf.Ceil(coinMod * AccountManager.Instance.Level * GameDataManager.Instance.integerConstants["CHALLENGE_COINS_PER_LEVEL"]);
        }
        // Reward types other than exactly "XP" or "COINS" give 0.
        return 0;
    }
}

public class MissionRequirementData
{
    public int neededToComplete;
    public string description;
    public string type;
}
