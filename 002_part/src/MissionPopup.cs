/*
 * Shows a mission's description and its first objective in tasks[0], and hides the rows at indices
 * 1 and 2, so tasks needs at least three entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionPopup : MonoBehaviour {
	public TextProcessor newspaperTitle;
	public List<MissionPopupObjective> tasks;

	protected MissionData missionData;
	protected MissionState missionState;

	public virtual void SetMissionDetails(string missionID) {
		missionState = MissionManager.Instance.getMissionState(missionID);
		missionData = GameDataManager.Instance.missions[missionID];
		newspaperTitle.OnSetText(missionData.description);
		tasks[0].setDisplayForMissionAndObjective(missionData, missionState, 0);
		
		for (int i = 1; i < 3; i++) {
			tasks[i].gameObject.SetActive(false);
		}
	}
}
