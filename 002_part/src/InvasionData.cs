/*
 * Defines one invasion: its type, district, spawn cap, boss settings, swarm and regiment lists,
 * and newspaper texts. The two private FromString methods let CSVMapper fill the list fields from
 * comma-separated cells, which its plain field setter cannot do. clone copies the district, plots,
 * swarm, boss and bomb settings and both lists into a new instance. The three description texts
 * are added to the translation entries.
 */
using System.Collections.Generic;
public class InvasionData : DefinitionBase {

	public enum InvasionType {
		TARGETED,
		SURVIVAL,
		BOSS,
		STORY,
		RANDOM,
		RAID,
		TEMPLAR_FAIRE
	}

	public InvasionType invasionType;
	public string districtId;
	/// <summary>
	/// Starts at -1, and an empty CSV cell leaves it there because the mapper skips empty values.
	/// </summary>
	public int spawnCap = -1;
	public bool isUsedForRandomInvasions;
	public string targetPlots;
	public float duration;
	public bool useSwarms;
    public List<string> swarmIds;
	public List<string> initialRegiments;
    public string bossEnemy;
    public bool usesArbitrarySpawnPoint;
    public float bossTimer;
    public float bossNextTargetRadius;
    public string startDescription;
    public string finishDescription;
    public string failedDescription;
	public string newspaperCharacter;
	public float newspaperCharacterScale;
	public string animationToPlayWhileInNewspaper;
    public string bossEnemyStoryBits;
    public bool spawnBombs;

    /// <summary>
    /// CSVMapper finds this by reflection as a private instance method named after the column plus
    /// FromString; "a,b" gives two entries, and spaces are kept.
    /// </summary>
    private void initialRegimentsFromString(string toParse) {
        initialRegiments = new List<string>(toParse.Split(','));
    }

    private void swarmIdsFromString(string toParse) {
        swarmIds = new List<string>(toParse.Split(','));
    }

    public InvasionData clone() {

        InvasionData d = new InvasionData();
       
        d.districtId = districtId;
        d.isUsedForRandomInvasions = isUsedForRandomInvasions;
        d.targetPlots = targetPlots;
        // New lists are built so the clone and this object never share a list, and a null list
        // stays null.
        if(initialRegiments == null) {
            d.initialRegiments = null;
        } else {
            d.initialRegiments = new List<string>();
            foreach(string i in initialRegiments) {
                d.initialRegiments.Add(i);
            }
        }
        d.useSwarms = useSwarms;
        d.bossEnemy = bossEnemy;
        d.bossTimer = bossTimer;
        d.bossNextTargetRadius = bossNextTargetRadius;
        d.spawnBombs = spawnBombs;

        if(swarmIds == null) {
            d.swarmIds = null;
        } else {
            d.swarmIds = new List<string>();
            foreach(string s in swarmIds) {
                d.swarmIds.Add(s);
            }
        }

        return d;
    }

	public override string ToString() {
		return 
			"id = " + id + "\n" +
			"targetPlots = " + targetPlots + "\n" +
			"initialRegiments = " + initialRegiments;
	}

    public override Dictionary<string,string> getAllTranslationFields() {

        Dictionary<string,string> toReturn = base.getAllTranslationFields();

        toReturn.Add(getLocationBase() + "startDescription", startDescription);
        toReturn.Add(getLocationBase() + "finishDescription", finishDescription);
        toReturn.Add(getLocationBase() + "failedDescription", failedDescription);

        return toReturn;
    }
}
