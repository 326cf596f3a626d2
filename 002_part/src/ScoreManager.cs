/*
 * Tracks a per-mission score. Gameplay resets the counters, adds elapsed seconds and defeated
 * enemies, and then calculateTotalScore turns them into a score and saves it. Star thresholds come
 * from mission data by ID. The best scores persist in the player's stageScores, keyed by the
 * missionName that setStarScores sets.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour 
{
	public static ScoreManager Instance
	{
		get; 
		private set;
	}
	
    // variables used for calculations
	public float totalSeconds;
    public int totalEnemies;
    public float totalScore;
    
    private int starScore1;
    private int starScore2;
    private int starScore3;
    private string missionName;

	void Awake ()
	{
		Instance = this;
	}

	void Start () 
	{
	
	}
	
	public void setStarScores(string missionID)
	{
        missionName = missionID;
        Debug.LogError("MISSION: "+missionName);
        // An empty ID still overwrites missionName but keeps the previous thresholds.
        if(!string.IsNullOrEmpty(missionID))
        {
            starScore1 = GameDataManager.Instance.missions[missionID].starScore1;
            starScore2 = GameDataManager.Instance.missions[missionID].starScore2;
            starScore3 = GameDataManager.Instance.missions[missionID].starScore3;
        }
	}
	
	// All functions used for score calculations
    
    // reset our score
	public void resetScores()
	{
		totalSeconds = 0;
        totalEnemies = 0;
		totalScore = 0;
	}

    // add every second has_passed
	public void addSecondsScore(float deltaTime)
	{
		totalSeconds += deltaTime;
	}

    // increase out enemycount
	public void addEnemiesScore()
	{
		totalEnemies ++;
	}

    // calculate our final score
	public void calculateTotalScore()
	{
		// Fewer seconds give more points. For example, 50 seconds and 12 enemies add 100000/50 =
		// 2000 plus 120, giving 2120. This adds to totalScore, so resetScores must run first.
		totalScore += (1.0f/totalSeconds) * 100000;
		totalScore += (totalEnemies * 10);

		Debug.Log("TOTAL SECOnDS SCORE: " + ((1.0f/totalSeconds) * 100000));
		Debug.Log("TOTAL ENEMieS SCORE: " + (totalEnemies * 10));
		Debug.Log("TOTAL SCORE: " + totalScore);

		saveTotalScore();
	}
    
    // get number of stars based on score
	public float getStars(float myScore)
	{
		// Any score below starScore2 still earns one star. Zero comes only from loadTotalScore,
		// for a mission with no saved score.
		if(myScore >= starScore3)
			return 3f;
		else if(myScore >= starScore2)
			return 2f;
		else
			return 1f;
	}

    // load the score for this particular mission 
	public float loadTotalScore(string missionID)
	{
        if(string.IsNullOrEmpty(missionID))
            missionID =  missionName;
        // This also overwrites missionName, so a later saveTotalScore stores under this mission.
        setStarScores(missionID);
		if(PlayerStateManager.Instance.Data.stageScores.ContainsKey(missionID))
			return getStars(PlayerStateManager.Instance.Data.stageScores[missionID]);
		else
			return 0f;
	}

    // save the score, keeping the highest one for the mission
	public void saveTotalScore()
	{
		if(PlayerStateManager.Instance.Data.stageScores.ContainsKey(missionName))
		{
            // Keeps the highest score; an equal or lower score is discarded.
            if(totalScore > PlayerStateManager.Instance.Data.stageScores[missionName])
            {
                PlayerStateManager.Instance.Data.stageScores[missionName] = totalScore;
            }
		}
		else
		{
			PlayerStateManager.Instance.Data.stageScores.Add(missionName, totalScore);
		}
        PlayerStateManager.Instance.Save();
	}
}
