/*
 * Tutorial step definition. Private FromString methods parse comma-separated text into the vector
 * fields using invariant culture: the spotlight position takes three numbers and the arrow
 * position two. The arrow direction is first looked up by name in
 * GameDataManager.Instance.stringConstants, and the looked-up value is then parsed as three
 * numbers. dravotixName and text are added for translation.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialData : DefinitionBase
{
    public int sequenceNumber;
    public TutorialType tutorialType;
    public string dravotixName;
    public string text;
    public string bubbleFace;
    public string bubblePosition;
    public Vector2 arrowPosition;
    public Vector3 spotlightPosition;
    public Vector3 arrowDirection;
    public float spotlightScale;

    public TutorialData() { }

    void spotlightPositionFromString(string toParse)
    {
        // Example: "1.5,2,0" gives (1.5, 2, 0). Extra parts are ignored, and fewer than three
        // parts throw when indexing positions.
        string[] positions = toParse.Split(',');
        spotlightPosition.x = float.Parse(positions[0], System.Globalization.CultureInfo.InvariantCulture);
        spotlightPosition.y = float.Parse(positions[1], System.Globalization.CultureInfo.InvariantCulture);
        spotlightPosition.z = float.Parse(positions[2], System.Globalization.CultureInfo.InvariantCulture);
    }

    void arrowPositionFromString(string toParse)
    {
        string[] positions = toParse.Split(',');
        arrowPosition.x = float.Parse(positions[0], System.Globalization.CultureInfo.InvariantCulture);
        arrowPosition.y = float.Parse(positions[1], System.Globalization.CultureInfo.InvariantCulture);
    }

    void arrowDirectionFromString(string toParse)
    {
        Debug.Log("toParse = " + toParse);

        // The input is a constant name, not coordinates: a name mapped to "0,1,0" gives a
        // direction of (0, 1, 0). A name missing from stringConstants throws from the dictionary
        // indexer.
        string parsed = GameDataManager.Instance.stringConstants[toParse];
        string[] directions = parsed.Split(',');
        arrowDirection.x = float.Parse(directions[0], System.Globalization.CultureInfo.InvariantCulture);
        arrowDirection.y = float.Parse(directions[1], System.Globalization.CultureInfo.InvariantCulture);
        arrowDirection.z = float.Parse(directions[2], System.Globalization.CultureInfo.InvariantCulture);
    }

    #region Translation

    public override Dictionary<string, string> getAllTranslationFields()
    {
        Dictionary<string, string> toReturn = base.getAllTranslationFields();
        toReturn.Add(getLocationBase() + "dravotixName", dravotixName);
        toReturn.Add(getLocationBase() + "text", text);
        return toReturn;
    }

    #endregion
}
