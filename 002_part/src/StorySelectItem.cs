/*
 * Shows one story mission in a scrolling list. setupStoryItem records the mission, lights its
 * earned stars and starts delayedSetText. After a short wait, delayedSetText picks a replay,
 * newly-available or locked look and fills in the texts. enableIcon loads the boss head texture
 * for the mission's invasion, and checkFinalBossIcon may replace it with a story icon. Pressing
 * play starts the story invasion when one mission chance is affordable; otherwise it opens a
 * refill popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StorySelectItem : MonoBehaviour{
	public TextProcessor descriptionText;
	public GameObject newBacker;
	public TextProcessor replayStoryText;
	public TextProcessor playNewStoryText;	
	public TextProcessor BonusText;
	public TextProcessor bonusValueText;
	public TextProcessor lockedtext1;
	public TextProcessor lockedtext2;
	public GUIButton playButton;
	private string myMission;
	private MissionData myMissionData;
	public GameObject myIcon;
	public GameObject myLockedIcon;
	private string tempDescription;
	public GameObject poof;
	public int positionOnScroller;
	private List<string> bossNames = new List<string> { "max_wheels_icon", "chief_zito_icon", "sulfur_icon", "zape_icon", "baron_batcakes_icon" };

	private float stars; 
	public List<GameObject> starObjects;

	private void Start () {
	}

	public void setupStoryItem(MissionData missionData, int position) {
		positionOnScroller = position;
		myMissionData = missionData;
		// Reads the first entry listed for the mission's objective key, so a missing key or an
		// empty list throws here.
		tempDescription = GameDataManager.Instance.objectives[missionData.objective][0].description;
		myMission = missionData.id;
		// Destroy only takes effect after the current frame, so the rest of this method still runs
		// and the caller still adds the object to the scroller.
		if (myMission == "story_04_boss") {
			Destroy(this.gameObject);
		}
		StartCoroutine("delayedSetText");
		displayStars ();
	}

	private void displayStars () {
		// Stars are switched on in index order. A score of 2 lights indices 0 and 1, and because
		// the int counter is compared with a float, 2.5 lights three. A score above
		// starObjects.Count throws.
		stars = ScoreManager.Instance.loadTotalScore(myMission);
		for (int i = 0; i < stars; i++) {
			starObjects[i].SetActive(true);
		}
		Debug.Log ((stars) + " Stars!!");
	}

	public IEnumerator delayedSetText() {
		yield return new WaitForSeconds(0.25f);
		descriptionText.gameObject.SetActive(true);
		BonusText.gameObject.SetActive(true);
		bonusValueText.gameObject.SetActive(true);
		// The first branch gives the replay look. Because && binds tighter than ||, the else-if
		// below is taken when the player meets the minimum level and this is the current story
		// mission, or when the id contains "tutorial" and FTUE has been seen. Anything else is
		// shown locked.
		if (MissionManager.Instance.hasCompletedMission(myMission) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
			enableIcon();
			replayStoryText.gameObject.SetActive(true);
		}
		else if (AccountManager.Instance.Level >= GameDataManager.Instance.missions[myMission].minimumPlayerLevel && MissionManager.Instance.getCurrentStoryMission() == myMission || myMissionData.id.Contains("tutorial") && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
			enableIcon();
			StartCoroutine("activatePoof");
			playNewStoryText.gameObject.SetActive(true);
			newBacker.SetActive(true);
		}
		else {
			playButton.disable();
			lockedtext1.gameObject.SetActive(true);
			lockedtext2.gameObject.SetActive(true);
			lockedtext2.OnSetTextWithSingleReplace("(Level XXX)", myMissionData.minimumPlayerLevel.ToString());
		}
		// This check runs after the branch above, so the level line stays hidden in every state
		// until that story mission is completed.
		if (!MissionManager.Instance.hasCompletedMission("story_01_04_harry_holdup")) {
			lockedtext2.gameObject.SetActive(false);
		}
		if (myMissionData.id.Contains("tutorial")) {
			// Tutorial descriptions have their placeholder replaced with the objective's minCount;
			// other descriptions are set unchanged.
			descriptionText.OnSetTextWithSingleReplace(tempDescription, GameDataManager.Instance.objectives[myMissionData.objective][0].minCount.ToString());
		} 
		else {
			descriptionText.OnSetText(tempDescription);
		}
		bonusValueText.OnSetTextNoLocalizing(2);
	}

	private IEnumerator activatePoof() {
		// RequireReceiver makes Unity log an error if no ancestor handles revealNewMission.
		// StorySelectPopup uses the position to decide whether to scroll to the end.
		SendMessageUpwards("revealNewMission", positionOnScroller, SendMessageOptions.RequireReceiver);
		yield return new WaitForSeconds(1f);
		poof.SetActive(true);
	}

	private void enableIcon() {
		// Looks up the boss enemy of the first objective's invasion. An empty name leaves the
		// locked icon showing.
		string iconName = GameDataManager.Instance.invasions[GameDataManager.Instance.objectives[myMissionData.objective][0].invasionId].bossEnemy;
		if (!string.IsNullOrEmpty(iconName)) {
			int storyIndex = iconName.IndexOf("story");
			// Removes only the first "story" occurrence. For example, "storyabc_" becomes "abc_",
			// which loads "Icons/Dravotix/heads/enemies/abc_icon".
			string pathName = (storyIndex < 0) ? iconName : iconName.Remove(storyIndex, 5);
			myIcon.renderer.material.mainTexture = ResourceManager.Instance.Load("Icons/Dravotix/heads/enemies/" + pathName + "icon", true) as Texture2D;
			checkFinalBossIcon(pathName);
			myIcon.SetActive(true);
			myLockedIcon.SetActive(false);
		}
	} 

	private void checkFinalBossIcon(string iconName) {
		foreach(string bossIcon in bossNames) {
			// iconName needs at least four characters or Substring throws. Every entry containing
			// the prefix loads its texture, so the last match wins; for example, the prefix "zape"
			// matches "zape_icon".
			if (bossIcon.Contains(iconName.Substring(0, 4))) {
				myIcon.renderer.material.mainTexture = ResourceManager.Instance.Load("Icons/story/"+bossIcon, true) as Texture2D;
			}
		}
	}

	private void OnGUIButtonClicked(GUIButton b) {
		switch(b.name) {
		case "btn_play":
			// On success, the HUD must be a MapCustomizationHud, because the as-cast result is
			// used without a null check. Closing the popup comes before the jump to the mission
			// and the invasion start.
			if (AccountManager.Instance.CanAffordMissionCost(1)) {
				SoundManager.Instance.PlayClipAtPoint((ResourceManager.Instance.Load("audio/sfx/sfx_button_play_invasion", true) as AudioClip), Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
				HUD.Instance.disableCameraControls();
				(HUD.Instance as MapCustomizationHud).startBtnPressed = true;
				SendMessageUpwards("ClosePopup");
				MissionManager.Instance.jumpToStoryMission(myMission);
				MapManager.Instance.StartStoryInvasion();
			}
			else {
				// On confirm with enough bricks for TOKEN_REFILL, the handler passes 5 to
				// UpdateMissionChance. It then sends delayedSetText upward so the popup's chance
				// text refreshes, and deducts the bricks. Without enough bricks, it opens the
				// brick treasury and closes the popup.
				FinishNowMenuPopupScript.makeMissionChancePopup().confirmButtonPressed += () => {
					if (AccountManager.Instance.CanAffordBricksCost(GameDataManager.Instance.integerConstants["TOKEN_REFILL"])) {
						AccountManager.Instance.UpdateMissionChance(5);
						SendMessageUpwards("delayedSetText");
						AccountManager.Instance.UpdateBricks(-(GameDataManager.Instance.integerConstants["TOKEN_REFILL"]));
						SoundManager.Instance.PlayClipAtPoint((ResourceManager.Instance.Load("audio/sfx/entercitydistrict", true) as AudioClip), Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
					} else {
						DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);
						SendMessageUpwards("ClosePopup", SendMessageOptions.DontRequireReceiver);
					}
				};
			}
			break;
		}
	}
}
