/*
 * Fills a mission-complete newspaper popup for one mission ID: headline, XP and coin rewards,
 * objective progress, a story stamp, a character model on dravotixMount and a stamp material
 * matching the mission district's colour. SetMissionDetails must run before the finish button is
 * pressed, because the click handler reads the missionData it stores. If the mission names an
 * animation, a coroutine plays it on the character after the frame ends. Pressing btn_Finish
 * completes the mission through MissionManager, refreshes the HUD mission queue and destroys the
 * popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MissionCompletePopup : MonoBehaviour {
	public Action onRewardAccept;

	public Material greenStartButtonMaterial;
	public Material blueStartButtonMaterial;
	public Material brownStartButtonMaterial;
	public Material yellowStartButtonMaterial;
	public Material whiteStartButtonMaterial;
	public Material purpleStartButtonMaterial;

	public Renderer stampRenderer;
	public GameObject tutorialArrow;
	public GameObject arrow;

	private MissionState missionState;
	private MissionData missionData;

	public TextProcessor newspaperTitle;
	public TextProcessor xpDisplay;
	public TextProcessor coinsDisplay;
	public TextProcessor objectiveStateText;
	public GameObject storyStamp;
	public Transform dravotixMount;

	private void Start () {
	}
	
	public void SetMissionDetails(string missionID) {
		// The state comes from MissionManager and the static data is read from that state, so both
		// describe the same mission ID.
		missionState = MissionManager.Instance.getMissionState(missionID);
		missionData = missionState.getMissionData();

		MissionObjective objective = missionData.getObjective();
		newspaperTitle.OnSetText(missionData.descriptionOnComplete);
		xpDisplay.OnSetText(missionState.getRewardAmount("XP").ToString());
		coinsDisplay.OnSetText(missionState.getRewardAmount("COINS").ToString());

		// The objective description gets two replacements: the value from getBoundedProgress and
		// objective_required as text.
		objectiveStateText.OnSetTextWithDoubleReplace(objective.description,  missionState.getBoundedProgress(), missionState.objective_required.ToString());
		// The stamp object is shown only for STORY missions and hidden for every other mission
		// type.
		storyStamp.SetActive(missionData.missionType == MissionType.STORY);

		// The character prefab is loaded by name from the Characters folder. It is parented to
		// dravotixMount, moved to the mount's origin, turned 180 degrees about Y and scaled evenly.
		// It is put on the HUD layer recursively so the HUD camera renders every child.
		Transform loadedDravotix = ComplexGuiUtilities.createGameObjectAndGetComponent<Transform>("Prefabs/Characters/" + missionData.newspaperCharacter);
		loadedDravotix.parent = dravotixMount;
		loadedDravotix.localPosition = Vector3.zero;
		loadedDravotix.localEulerAngles = new Vector3(0, 180, 0);
		loadedDravotix.localScale = new Vector3(missionData.newspaperCharacterScale, missionData.newspaperCharacterScale, missionData.newspaperCharacterScale);
		ComplexGuiUtilities.SetLayerRecursively(loadedDravotix.gameObject, LayerMask.NameToLayer("HUD"), true);

		// Maps the district's colour to one of the six inspector materials; a colour outside these
		// cases leaves the stamp's material as it was.
		switch (missionData.getMissionDistrict().displayColour) {
			case DISTRICT_COLOUR.BLUE:
				stampRenderer.material = blueStartButtonMaterial;
				break;
			case DISTRICT_COLOUR.BROWN:
				stampRenderer.material = brownStartButtonMaterial;
				break;
			case DISTRICT_COLOUR.GREEN:
				stampRenderer.material = greenStartButtonMaterial;
				break;
			case DISTRICT_COLOUR.PURPLE:
				stampRenderer.material = purpleStartButtonMaterial;
				break;
			case DISTRICT_COLOUR.WHITE:
				stampRenderer.material = whiteStartButtonMaterial;
				break;
			case DISTRICT_COLOUR.YELLOW:
				stampRenderer.material = yellowStartButtonMaterial;
				break;
		}

		if (!string.IsNullOrEmpty(missionData.animationToPlayWhileInNewspaper)) {
			StartCoroutine(waitAFrameThenPlayCharacterAnimation(loadedDravotix, missionData.animationToPlayWhileInNewspaper));
		}
	}

	IEnumerator waitAFrameThenPlayCharacterAnimation(Transform loadedDravotix, string animationToPlay) {
		// The Animation lookup runs only after the end of the frame in which the character was
		// created.
		yield return new WaitForEndOfFrame();

		Animation loadedDravotixAnimation = loadedDravotix.GetComponentInChildren<Animation>();
		if (loadedDravotixAnimation != null) {
			// Indexing by clip name gives null when that clip isn't on the Animation, and that
			// case is logged instead of played.
			if (loadedDravotixAnimation[animationToPlay] != null) {
				loadedDravotixAnimation.Play(animationToPlay);
			} else {
				Debug.LogError("we were requested to play the animation: " + animationToPlay + " on the character: " 
							   + missionData.newspaperCharacter + " but it isn't installed there");
			}
		} else {
			Debug.LogError("we were requested to play the animation: " + animationToPlay + " on the character: " 
						   + missionData.newspaperCharacter + " but the character doesn't have an Animation");
		}
	}

	private void OnGUIButtonClicked(GUIButton b){
		// Only btn_Finish is handled; the mission is completed before the queue refresh, and the
		// popup destroys itself last.
		if (b.name == "btn_Finish") {
			MissionManager.Instance.CompleteMission(missionData.id, true, false);
			HUD.Instance.tryRefreshMissionQue();
			Destroy(gameObject);
		}
	}
}
