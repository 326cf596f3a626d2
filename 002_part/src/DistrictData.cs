/*
 * Describes one district: its scene, colour, unlock mission, citizen range, camera distances and
 * main building. Its display name and main building name are added to the inherited translation
 * entries.
 */
using System.Collections.Generic;

public class DistrictData : DefinitionBase {

    public string displayName;
    public string localizationKey;
    public string sceneName;
    public DISTRICT_COLOUR displayColour;
    public string unlockMission;
    public string mainBuildingIcon;
    /// <summary>
    /// When read through CSVMapper, an empty cell leaves these defaults of 5 and 10, since the
    /// mapper skips empty values.
    /// </summary>
    public int citizensMin = 5;
    public int citizensMax = 10;
    public int spawnLimit;
    public float buildZoomDistanceMin;
    public float buildZoomDistanceMax;
    public float combatCameraAngle;
    public float combatZoomDistance;
    public float districtMainBuildingHealth;
    public string mainBuildingName;

	public override string ToString() {
		return "DistrictData: id = " + id + ",\ndisplayName = " + displayName + ",\ndisplayColour = " + displayColour + ",\nunlockMission = " + unlockMission;
	}
    
    public override Dictionary<string, string> getAllTranslationFields() {

        Dictionary<string, string> toReturn = base.getAllTranslationFields();

        // Keys are getLocationBase() plus the field name, and Dictionary.Add throws if the base
        // already added that key.
        toReturn.Add(getLocationBase() + "displayName", displayName);
        toReturn.Add(getLocationBase() + "mainBuildingName", mainBuildingName);
	
        return toReturn;
    }
}
