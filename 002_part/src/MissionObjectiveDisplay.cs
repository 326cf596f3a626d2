/*
 * Runs a reusable objective toaster that sits far off-screen at y -10000 until displayMission
 * fills it with a mission's details and starts handleDisplay, which moves it to originalPosition,
 * plays missionQueue_ani forwards, waits MISSION_OBJECTIVE_DISPLAY_TIME seconds, plays the clip
 * backwards and parks it again. Coroutines are started and stopped by name, so a repeated call
 * restarts the timer and spinner instead of running copies side by side. For timed missions
 * updateTimedMissionDisplay refreshes the countdown every 0.1 seconds and hides the toaster when
 * time runs out; for wanted missions SpinCharacterSlowly turns the character mount. Each display
 * also sends an Omniture UI view event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionObjectiveDisplay : MonoBehaviour
{
    public const float MISSION_OBJECTIVE_DISPLAY_TIME = 5f;

    public TextProcessor displayTitle;
    public TextProcessor displayText;
    public TextProcessor progressDisplay;
    public GUIStatusBar statusBar;
    public Transform wantedCharacterMount;
    public TextProcessor timeTextField;
    public Animation ourAnimation;

    public Vector3 originalPosition;

    /// <summary>
    /// Objective types whose progress is a best result within one invasion; their progress line
    /// gets the localized "Best:" form.
    /// </summary>
    private List<ObjectiveType> IN_ONE_INVASION_TYPES = new List<ObjectiveType>(new []
    {
        ObjectiveType.KILL_DURING_SINGLE_INVASION,
        ObjectiveType.COLLECT_POWERUPS_IN_ONE_INVASION,
        ObjectiveType.COLLECT_COINS_IN_ONE_INVASION,
        ObjectiveType.COLLECT_BRICKS_IN_ONE_INVASION
    });

    private MissionState missionState;
    private MissionData missionData;
    private DistrictData missionDistrict;

    public void Start()
    {
        // Assigned here, so any value set in the inspector is replaced by (0, 85, 0) at start.
        originalPosition = new Vector3(0, 85, 0);
        transform.position = new Vector3(0, -10000, 0);
    }

    public void displayMission(string missionId)
    {
        if ((!enabled) || (!gameObject.activeInHierarchy))
            return;

        missionState = MissionManager.Instance.getMissionState(missionId);
        missionData = missionState.getMissionData();
        missionDistrict = missionState.getMissionDistrict();

        Colourer colourer = this.GetComponent<Colourer>();
        if (colourer != null)
        {
            colourer.Colourize(missionDistrict.displayColour);
        }

        // set up visuals for timer
        if (missionData.missionType != MissionType.TIMED)
        {
            timeTextField.gameObject.SetActive(false);
            // The string forms of StartCoroutine and StopCoroutine are paired, since stopping by
            // name only reaches coroutines started by name.
            StopCoroutine("updateTimedMissionDisplay");
        }
        else
        {
            timeTextField.gameObject.SetActive(true);
            StartCoroutine("updateTimedMissionDisplay");
        }

        displayTitle.OnSetText(missionData.description);
        displayText.OnSetTextWithSingleReplace(missionData.getObjective().description, missionState.objective_required.ToString());
        MissionObjective objective = missionData.getObjective();

        if (IN_ONE_INVASION_TYPES.Contains(objective.type))
        {
            // The English template is localized before the placeholders are replaced; for 7 of 10
            // in English this gives "Best: 7 / 10".
            string progressString = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Best: XXX / YYY");
            progressString = progressString.Replace("XXX", missionState.getBoundedProgress());
            progressString = progressString.Replace("YYY", missionState.objective_required.ToString());
            progressDisplay.OnSetTextNoLocalizing(progressString);
        }
        else
        {
            progressDisplay.OnSetTextNoLocalizing(missionState.getBoundedProgress() + " / " + missionState.objective_required);
        }
        
        statusBar.updateCompletionStatus(missionState.getProgressFrac());
        ComplexGuiUtilities.destoryAllChildren(wantedCharacterMount);
        if (missionData.isWantedMission())
        {
            GameObject wantedChar = missionData.getWantedCharacter();
            ComplexGuiUtilities.SetLayerRecursively(wantedChar, LayerMask.NameToLayer("HUD"), true);
            wantedChar.transform.parent = wantedCharacterMount;
            wantedChar.transform.localPosition = Vector3.zero;
            wantedChar.transform.localEulerAngles = Vector3.zero;
            wantedChar.transform.localScale = new Vector3(3, 3, 3);
            // Stopping before starting keeps a single spinner running however many times a wanted
            // mission is displayed.
            StopCoroutine("SpinCharacterSlowly");
            StartCoroutine("SpinCharacterSlowly");
        }
        else
        {
            StopCoroutine("SpinCharacterSlowly");
        }

        // Restarting resets the slide-in and the five-second hold from the beginning for the new
        // mission.
        StopCoroutine("handleDisplay");
        StartCoroutine("handleDisplay");

        // The district's number, derived from its name, is sent with the analytics event.
        string neighborhoodNumber = OmnitureUtilities.Instance.districtNumberFromName(missionData.getMissionDistrict().GetName());

        // Story missions report as story_toaster; any other mission reports as challenge_toaster,
        // from city_view when a HUD instance exists and from district_view otherwise.
        if(missionData.missionType == MissionType.STORY)
            OmnitureUtilities.Instance.OmnitureUIEvent("story_toaster", neighborhoodNumber, missionData.GetId(), "view", "from: city_view");
        else if(HUD.Instance)
            OmnitureUtilities.Instance.OmnitureUIEvent("challenge_toaster", neighborhoodNumber, missionData.GetId(), "view", "from: city_view");
        else
            OmnitureUtilities.Instance.OmnitureUIEvent("challenge_toaster", neighborhoodNumber, missionData.GetId(), "view", "from: district_view");
    }

    /// <summary>
    /// Uses localPosition to show and world position to park, so originalPosition is relative to
    /// the parent.
    /// </summary>
    public IEnumerator handleDisplay()
    {
        transform.localPosition = originalPosition;

        ourAnimation["missionQueue_ani"].speed = 1;
        ourAnimation["missionQueue_ani"].time = 0;
        ourAnimation.Play();

        yield return new WaitForSeconds(MISSION_OBJECTIVE_DISPLAY_TIME);

        // A speed of -1 starting at the clip's end plays the same clip backwards, so the hide
        // takes exactly one clip length.
        ourAnimation["missionQueue_ani"].speed = -1;
        ourAnimation["missionQueue_ani"].time = animation["missionQueue_ani"].length;
        ourAnimation.Play();

        yield return new WaitForSeconds(animation["missionQueue_ani"].length);

        transform.position = new Vector3(0, -10000, 0);
    }

    public void Hide()
    {
        // Stops the hold timer and the countdown and parks the toaster at once, skipping the
        // reverse animation.
        StopCoroutine("handleDisplay");
        StopCoroutine("updateTimedMissionDisplay");
        transform.position = new Vector3(0, -10000, 0);
    }

    public void OnDisable()
    {
        // Parking on disable keeps the toaster off-screen when the object is enabled again.
        transform.position = new Vector3(0, -10000, 0);
    }

    private IEnumerator updateTimedMissionDisplay()
    {
        while (true)
        {
            // Once remaining time reaches zero the toaster is hidden and the loop ends; a zero
            // check before each refresh means the countdown never shows a negative time.
            if (missionState.getTimeRemainingToCompleteMission() <= 0)
            {
                Hide();
                yield break;
            }

            // Refreshed ten times a second, with 2 and 4 as the format arguments where the
            // complete popup uses 3 and 4.
            timeTextField.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(missionState.getTimeRemainingToCompleteMission(), 2, 4));

            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator SpinCharacterSlowly()
    {
        float spinSpeed = GameDataManager.Instance.floatConstants["WANTED_MISSION_CHARACTER_DISPLAY_SPIN_SPEED"];
        
        while (true)
        {
            // Rotation is spinSpeed times frame time, so spinSpeed is degrees per second; a value
            // of 30 turns the mount, and the character on it, once every 12 seconds.
            wantedCharacterMount.localEulerAngles += new Vector3(0, spinSpeed * Time.deltaTime, 0);

            yield return null;
        }
    }
}
