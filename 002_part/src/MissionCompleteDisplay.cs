/*
 * Fills a one-shot mission-complete popup with a single mission's title, objective text, progress,
 * coin and XP rewards, optional countdown and optional wanted character, then plays a timed
 * animation sequence and destroys its own GameObject. displayMission looks the mission up in
 * MissionManager, keeps its state, data and district in three fields, writes every display field,
 * and starts playStampProcess as its last step. The coroutine plays the field animations, waits
 * out the expand animation plus a configured extra time, shows and plays the stamp, reverses the
 * expand animation and then destroys the window, so every display needs a fresh instance.
 */
using UnityEngine;
using System.Collections;

public class MissionCompleteDisplay : MonoBehaviour
{
    public const float MISSION_OBJECTIVE_DISPLAY_TIME = 5f;

    public TextProcessor displayTitle;
	public TextProcessor displayText;
	public TextProcessor progressDisplay;
	public GUIStatusBar statusBar;
	public Transform wantedCharacterMount;
	public TextProcessor coinField;
	public TextProcessor xpField;
	public GameObject displayTitleAnimation;
	public GameObject displayTextAnimation;
	public GameObject progressDisplayAnimation;
	public GameObject coinFieldAnimation;
	public GameObject xpFieldAnimation;
	public TextProcessor timeTextField;
	
	public Animation expandBounceAnimation;
	public Animation stampAnimation;
    
    private MissionState missionState;
    private MissionData missionData;
    private DistrictData missionDistrict;
    
    public void displayMission(string missionId)
    {
        // Returns before anything is read or written when the component is disabled or its object
        // is inactive, so no field changes and no coroutine is started.
        if ((!enabled)||(!gameObject.activeInHierarchy))
            return;

        // The data and district are taken from the looked-up state, so the three fields always
        // describe the same mission.
        missionState = MissionManager.Instance.getMissionState(missionId);
        missionData = missionState.getMissionData();
        missionDistrict = missionState.getMissionDistrict();

        // The tint is optional; without a Colourer on this object the district colour is simply
        // not applied.
        Colourer colourer = this.GetComponent<Colourer>();
        if (colourer != null)
        {
            colourer.Colourize(missionDistrict.displayColour);
        }

        // set up visuals for timer
        if (missionData.missionType != MissionType.TIMED)
        {
            timeTextField.gameObject.SetActive(false);
        }
        else
        {
            timeTextField.gameObject.SetActive(true);
            timeTextField.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(missionState.getTimeRemainingToCompleteMission(), 3, 4));
        }

        displayTitle.OnSetText(missionData.description);
        // An empty objective description blanks the text field; otherwise the required count is
        // substituted into the description.
        if (!string.IsNullOrEmpty(missionData.getObjective().description))
        {
            displayText.OnSetTextWithSingleReplace(missionData.getObjective().description, missionState.objective_required.ToString());
        }
        else
        {
            displayText.OnSetTextNoLocalizing(string.Empty);
        }
        

        // Shows bounded progress over the required count, for example "3 / 5" when three of five
        // are done.
        progressDisplay.OnSetTextNoLocalizing(missionState.getBoundedProgress() + " / " + missionState.objective_required);
        statusBar.updateCompletionStatus(missionState.getProgressFrac());

        coinField.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(missionState.getRewardAmount("COINS")));
        xpField.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(missionState.getRewardAmount("XP")));

        // The mount is cleared first so that a repeated display does not leave an earlier wanted
        // character under it.
        ComplexGuiUtilities.destoryAllChildren(wantedCharacterMount);
        if (missionData.isWantedMission())
        {
            GameObject wantedChar = missionData.getWantedCharacter();
            // Moves the character and all of its children onto the HUD layer before attaching it
            // to the mount.
            ComplexGuiUtilities.SetLayerRecursively(wantedChar,LayerMask.NameToLayer("HUD"), true);
            wantedChar.transform.parent = wantedCharacterMount;
            wantedChar.transform.localPosition = Vector3.zero;
            wantedChar.transform.localEulerAngles = Vector3.zero;
            // The character sits at the mount's origin with no local rotation, scaled up three
            // times.
            wantedChar.transform.localScale = new Vector3(3,3,3);
        }
        // Started only after every field is written, so the animations reveal finished text.
        StartCoroutine(playStampProcess());
    }

    
    private IEnumerator playStampProcess()
    {
        //Turn the stamp off initially to apply any pre-created setup logic
        stampAnimation.gameObject.SetActive(false);

        //Setup the animations
        ComplexGuiUtilities.PlayAnimationForwards(displayTitleAnimation.GetComponent<Animation>());
        ComplexGuiUtilities.PlayAnimationForwards(displayTextAnimation.GetComponent<Animation>());
        ComplexGuiUtilities.PlayAnimationForwards(progressDisplayAnimation.GetComponent<Animation>());
        ComplexGuiUtilities.PlayAnimationForwards(coinFieldAnimation.GetComponent<Animation>());
        ComplexGuiUtilities.PlayAnimationForwards(xpFieldAnimation.GetComponent<Animation>());

        //Play the popup animation
        yield return new WaitForSeconds(ComplexGuiUtilities.PlayAnimationForwards(expandBounceAnimation) +
            GameDataManager.Instance.floatConstants["MISSION_COMPLETE_PRE_STAMP_ADDITIONAL_TIME"]);

        //Turn the stamp on to apply any pre-created setup logic
        stampAnimation.gameObject.SetActive(true);

        //Play the stamp and wait
        yield return new WaitForSeconds(ComplexGuiUtilities.PlayAnimationForwards(stampAnimation) +
            GameDataManager.Instance.floatConstants["MISSION_COMPLETE_POST_STAMP_ADDITIONAL_TIME"]);

        //Play the animation in reverse and wait till its done
        yield return new WaitForSeconds(ComplexGuiUtilities.PlayAnimationBackwards(expandBounceAnimation));

        //Destroy the window
        Destroy(this.gameObject);
    }
}
