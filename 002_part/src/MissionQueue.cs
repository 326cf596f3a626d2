/*
 * Keeps a static reference to the most recently awakened queue, lists in-progress non-story
 * missions as buttons in fixed slots, and routes a mission selection either to the completion
 * popup or to the current HUD's objective popup. RefreshMissions destroys the buttons it made and
 * rebuilds them after asking MissionManager to update general missions. openWindow, for a
 * completed mission only, creates the complete popup, plays the sound, fills the popup, marks the
 * mission complete and asks the HUD to refresh the queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionQueue : MonoBehaviour 
{
	public GameObject invasionButtonPrefab;
	public GameObject buildButtonPrefab;
	public GameObject repairButtonPrefab;
	public GameObject recruitButtonPrefab;
	public GameObject supplyButtonPrefab;
	public List<Transform> missionSlots = new List<Transform>();
	private List<GameObject> activeButtons = new List<GameObject>();
    /// <summary>
    /// Null until Awake runs; a later Awake on another queue replaces it.
    /// </summary>
    private static MissionQueue instance;
	
    public static MissionQueue Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
    }

    public void RefreshMissions()
    {
        foreach (GameObject button in activeButtons)
        {
            Destroy(button);
        }
        // Clearing the list keeps later refreshes from destroying these buttons a second time.
        activeButtons.Clear();

        DisplayMissions();
    }
	
	private void DisplayMissions()
	{
        int currentSlot = 0;

        // refresh general missions
        MissionManager.Instance.updateGeneralMissions(true);

	    foreach (MissionState missionState in MissionManager.Instance.MissionsInProgress.Values)
	    {
            // Buttons fill slots in the order MissionsInProgress enumerates; story missions never
            // take a slot, and with 3 slots and 5 other missions only the first 3 are shown.
            if (currentSlot < missionSlots.Count && missionState.getMissionData().missionType != MissionType.STORY)
            {
                GameObject newButton = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Buttons/MissionQueueButton");
                newButton.GetComponent<MissionQueueButton>().SetMissionData(missionState);
                // Each button is parented to its slot at the slot's local origin.
                newButton.transform.parent = missionSlots[currentSlot];
                newButton.transform.localPosition = Vector3.zero;
                activeButtons.Add(newButton);

                currentSlot++;
            }
	    }
	}
	
	public void OnMissionSelected(string missionId)
	{
		MissionData missionData = GameDataManager.Instance.missions[missionId];
        MissionStatus missionStatus = MissionManager.Instance.getMissionStatus(missionId);
		// Completed missions open the completion popup; others go to whichever HUD is active, and
		// a HUD that is neither a CityHUD nor a MapCustomizationHud gets nothing.
		if (missionStatus == MissionStatus.COMPLETED)
        {
                openWindow(missionId);
                return;
        }
		else{

            if (HUD.Instance is CityHUD)
            {
                (HUD.Instance as CityHUD).showHighlightForSpot(missionData.locationID);
                (HUD.Instance as CityHUD).displayObjectivePopup(missionId);
            }    
            else if (HUD.Instance is MapCustomizationHud)
            {
                // On the customization HUD a story mission first refreshes the mission queue, then
                // the objective popup is shown.
                if(missionData.missionType == MissionType.STORY)
                    HUD.Instance.tryRefreshMissionQue();
                (HUD.Instance as MapCustomizationHud).displayObjectivePopup(missionId);
            }
		}
	}
	
	public void openWindow(string missionId)
	{
		MissionStatus mStatus = MissionManager.Instance.getMissionStatus(missionId);
		
        // Only completed missions produce a popup; any other status does nothing.
        if (mStatus == MissionStatus.COMPLETED)
        {
            Debug.LogError("Playing mission complete sound");
            MissionCompleteDisplay missionCompleteWindow = ComplexGuiUtilities.createGameObjectAndGetComponent<MissionCompleteDisplay>("Prefabs/Popups/popup_missionComplete");

            MissionManager.Instance.PlayMissionCompleteSound();
            // The popup is filled before CompleteMission runs, so it reads the mission's state as
            // it was before completion.
            missionCompleteWindow.displayMission(missionId);

            MissionManager.Instance.CompleteMission(missionId, true, false);
            HUD.Instance.tryRefreshMissionQue();
        }
	}
    public void hideAllLocationChangeIndicators()
    {
        // Reaches every component on this object and its children that defines
        // hideLocationChangeIndicators.
        BroadcastMessage("hideLocationChangeIndicators");
    }
    
}
