/*
 * Lists the current map's story missions and manages mission chances. On Start it credits chances
 * earned while away, using server time and a refill period read from floatConstants, then builds
 * one StorySelectItem per story mission of this map. Each frame it counts down to the next chance
 * while the player holds fewer than five. Every refill stamps the server time into player state
 * and saves it, so the next opening measures elapsed time from that stamp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StorySelectPopup : MonoBehaviour {
	public Scroller scroller;
	public TextProcessor missionChanceText;
	public TextProcessor missionTimerText;
	public double missionTimer;
	public GameObject closeBtn;

	// Use this for initialization
	void Start () {
		// A free chance sets the timer to exactly one period. The check below then passes by
		// equality, missionChanceReward's loop runs zero times, and only the timestamp reset and
		// save happen.
		if (PlayerStateManager.Instance.Data.freeMissionChance){
			Debug.Log("FREE CHANCE!");
			AccountManager.Instance.UpdateMissionChance(5);
			missionTimer = GameDataManager.Instance.floatConstants["DEFAULT_MISSION_TIMER"];
			PlayerStateManager.Instance.Data.freeMissionChance = false;
		}
		else {
			// The timer first holds the seconds elapsed since the last stamp, then is turned into
			// the seconds remaining.
			missionTimer = WebRequestManager.Instance.serverSecondsSinceEpoc - PlayerStateManager.Instance.Data.timeSinceLastMissionChance;
		}
		
		if (missionTimer >= GameDataManager.Instance.floatConstants["DEFAULT_MISSION_TIMER"]) {
			missionChanceReward();
		}
		else {
			missionTimer = GameDataManager.Instance.floatConstants["DEFAULT_MISSION_TIMER"] - missionTimer;
		}

		Debug.Log(missionTimer);
		PopulateMenu();
		StartCoroutine("delayedSetText");
		if (!MissionManager.Instance.hasCompletedMission("story_01_02_billy_bandit")) {
			closeBtn.SetActive(false);
		}
	}

	private void missionChanceReward() {
		// Adds one chance per whole period beyond the first. For example, 2.5 periods elapsed adds
		// two chances (2.5 and 1.5 both exceed one period) and stops at 0.5; exactly 2 periods
		// adds one. Leftover time is discarded and the timer restarts at a full period. Each
		// increment happens only while the player holds fewer than five chances.
		while (missionTimer > GameDataManager.Instance.floatConstants["DEFAULT_MISSION_TIMER"]) {
			if (AccountManager.Instance.MissionChance < 5) {
				AccountManager.Instance.UpdateMissionChance(1);
			}
			missionTimer -= GameDataManager.Instance.floatConstants["DEFAULT_MISSION_TIMER"];
		}
		missionTimer = GameDataManager.Instance.floatConstants["DEFAULT_MISSION_TIMER"];

		PlayerStateManager.Instance.Data.timeSinceLastMissionChance = WebRequestManager.Instance.serverSecondsSinceEpoc;
		PlayerStateManager.Instance.Save();

	}

	private IEnumerator delayedSetText() {
		yield return new WaitForSeconds(0.5f);
		missionChanceText.gameObject.SetActive(true);
		missionTimerText.gameObject.SetActive(true);
		missionChanceText.OnSetTextNoLocalizing(AccountManager.Instance.MissionChance);
		missionTimerText.OnSetTextNoLocalizing("20:00");
	}
	// Update is called once per frame
	void Update () {

		// The countdown runs only below five chances, so at the cap the timer freezes and no
		// refill fires.
		if (AccountManager.Instance.MissionChance < 5) {
			missionTimer -= Time.deltaTime;
			System.TimeSpan time = System.TimeSpan.FromSeconds(missionTimer);
			// TimeSpan.Minutes drops whole hours, so 3725 seconds displays as "2:05".
			string intoFormat = time.Minutes + ":" + time.Seconds.ToString("00");
			missionTimerText.OnSetTextNoLocalizing(intoFormat);
		}
		if (missionTimer <= 0) {
			missionTimer = GameDataManager.Instance.floatConstants["DEFAULT_MISSION_TIMER"];
			if (AccountManager.Instance.MissionChance < 5) {
				AccountManager.Instance.UpdateMissionChance(1);
			}
			missionChanceText.OnSetTextNoLocalizing(AccountManager.Instance.MissionChance);
			PlayerStateManager.Instance.Data.timeSinceLastMissionChance = WebRequestManager.Instance.serverSecondsSinceEpoc;
			PlayerStateManager.Instance.Save();
		}
	}

	private void PopulateMenu() {
		int startingIndex = 0;
		// Item positions follow the dictionary's enumeration order.
		foreach (KeyValuePair<string, MissionData> item in GameDataManager.Instance.missions) {
			if (MapManager.Instance.name == item.Value.locationID && item.Value.missionType == MissionType.STORY) {
				StorySelectItem thisItem = ComplexGuiUtilities.createGameObjectAndGetComponent<StorySelectItem>("Prefabs/Menus/story_list_item");
				thisItem.setupStoryItem(item.Value, startingIndex);
				scroller.OnAddEntry(thisItem.gameObject);
				startingIndex += 1;
			}
		}
		scroller.OnUpdate (true);
	}

	private IEnumerator revealNewMission(int position) {
		yield return new WaitForSeconds(0.5f);
		scroller.OnUpdate(true);
		// Items at positions 0 to 2 stay in view; later ones scroll the list to its end.
		if (position > 2) {
			scroller.OnScrollToEnd();
		}
	}

	private void OnGUIButtonClicked(GUIButton b) {
		switch (b.name){
		case "btn_X":
			Debug.Log("CLOSE");
			SendMessage("ClosePopup");
			break;
		}
	}

}
