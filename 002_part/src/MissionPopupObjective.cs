/*
 * Shows one mission objective's task text and progress: a partly filled charger with "n / m" while
 * unfinished, or a check mark with localized "COMPLETE" once progress reaches the required count.
 * When the mission has no objective the whole object is hidden and nothing else is set.
 */
using UnityEngine;

public class MissionPopupObjective : MonoBehaviour
{
    public GameObject chargeComplete;
    public GUIStatusBar charger;
    public TextMesh textProgress;
    public TextMesh textTask;
    public GameObject checkMark;

    public void setDisplayForMissionAndObjective(MissionData missionData,MissionState missionState,int objectiveToDisplay)
    {
        MissionObjective objective = missionData.getObjective();
        if (objective == null)
        {
            gameObject.SetActive(false);
            return;
        }
        int minCount = missionState.objective_required;
        int progress = missionState.objective_progress;
        // Clamping makes over-completion, such as 12 of 10, show as complete rather than
        // over-full.
        if (progress > minCount)
            progress = minCount;

        textTask.text = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(objective.description);
        if (progress < minCount)
        {
            checkMark.SetActive(false);
            textProgress.text = progress+" / "+ minCount;
            charger.gameObject.SetActive(true);
            chargeComplete.SetActive(false);
            // Float division gives the fill fraction, for example 3 of 4 gives 0.75; a required
            // count of zero never gets here because it takes the complete branch.
            charger.updateCompletionStatus((float)progress / (float)minCount);
                
        }
        else
        {
            checkMark.SetActive(true);
            textProgress.text = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("COMPLETE");
            charger.gameObject.SetActive(false);
            chargeComplete.SetActive(true);
        }
    }
}
