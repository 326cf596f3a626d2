/*
 * Drives one button in the mission queue. SetMissionData must be called first: it looks up the
 * mission and district records that every later handler reads, tints the button by district colour
 * and shows the story, generic or timed layout. For an unfinished timed mission, a coroutine polls
 * the mission state every 0.3 seconds to update the countdown text, and it fails the mission once
 * it expires. A click either opens a notice or reports the selection upwards. When the loaded map
 * belongs to another district, the click shows a location change indicator, and clicking that
 * indicator leads to a download prompt or a scene load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionQueueButton : MonoBehaviour
{
	/// <summary>
	/// Set by SetMissionData; missionData and missionDistrict are looked up from it, and all three
	/// stay null until then.
	/// </summary>
	private MissionState missionState;

	private MissionData missionData;

	/// <summary>
	/// Found through the mission's locationID; it supplies the colour, the scene name and the id
	/// used for download checks.
	/// </summary>
	private DistrictData missionDistrict;

	public Color blueParticleColour;

	public Color brownParticleColour;

	public Color greenParticleColour;

	public Color purpleParticleColour;

	public Color whiteParticleColour;

	public Color yellowParticleColour;

	public List<ParticleSystem> particlesToColourize;

	public Material blueMaterial;

	public Material brownMaterial;

	public Material greenMaterial;

	public Material purpleMaterial;

	public Material whiteMaterial;

	public Material yellowMaterial;

	/// <summary>
	/// These renderers get the material that matches the district colour and are left unchanged if
	/// the colour has no case below.
	/// </summary>
	public List<Renderer> objectsToColourize;

	public GameObject storyMisionBase;

	public GameObject storyMissionOnCityHUDRing;

	public GameObject storyModeText;

	public List<GameObject> storyMissionActiveElements;

	public List<GameObject> storyMissionInactiveElements;

	public GameObject storyMissionLockedCircle;

	public List<GameObject> storyMissionLockedInactiveElements;

	public GameObject storyMissionLock;

	public TextProcessor storyMissionUnlockLevelDisplayTextProcessor;

	public List<GameObject> storyMissionCompleteElements;

	public GameObject storyMissionParticles;

	public GameObject genericMissionBase;

	public GameObject genericMissionExclamationMark;

	public List<GameObject> genericMissionCompleteElements;

	public GameObject timedMissionBase;

	public List<GameObject> timedMissionWaitingToStartElements;

	public TextProcessor timedMissionWaitingText;

	public List<GameObject> timedMissionInProgressElements;

	public GameObject timedMissionCheckmark;

	public GameObject timeRemainingBoxBase;

	public TextProcessor timeRemainingText;

	public List<GameObject> timedMissionCompleteElements;

	public GameObject locationChangeIndicator;

	/// <summary>
	/// Cached in SetMissionData and reused by the show and hide coroutines, which play it forwards
	/// and backwards.
	/// </summary>
	private Animation locationChangeIndicatorAnimation;

	/// <summary>
	/// True from the start of displayLocationChangeIndicator until the hide coroutine finishes;
	/// hideLocationChangeIndicators acts only while this is true and the hiding flag is false.
	/// </summary>
	private bool isShowingLocationChangeIndicator = false;

	private bool isHidingLocationChangeIndicator = false;

	/// <summary>
	/// Played on each click, but only for animations whose object is active in the hierarchy.
	/// </summary>
	public List<Animation> justBounceAnimations;

	/// <summary>
	/// Must run before any click, because OnGUIButtonClicked reads missionData and missionDistrict
	/// without null checks.
	/// </summary>
	public void SetMissionData(MissionState state)
	{
		missionState = state;
		missionData = GameDataManager.Instance.missions[missionState.name];
		missionDistrict = GameDataManager.Instance.districts[missionData.locationID];
		// Stays null when displayColour matches none of the six cases, and then neither the
		// particles nor the renderers are recoloured.
		Material material = null;
		switch (missionDistrict.displayColour)
		{
		case DISTRICT_COLOUR.BLUE:
			material = blueMaterial;
			foreach (ParticleSystem item in particlesToColourize)
			{
				item.startColor = blueParticleColour;
			}
			break;
		case DISTRICT_COLOUR.BROWN:
			material = brownMaterial;
			foreach (ParticleSystem item2 in particlesToColourize)
			{
				item2.startColor = brownParticleColour;
			}
			break;
		case DISTRICT_COLOUR.GREEN:
			material = greenMaterial;
			foreach (ParticleSystem item3 in particlesToColourize)
			{
				item3.startColor = greenParticleColour;
			}
			break;
		case DISTRICT_COLOUR.PURPLE:
			material = purpleMaterial;
			foreach (ParticleSystem item4 in particlesToColourize)
			{
				item4.startColor = purpleParticleColour;
			}
			break;
		case DISTRICT_COLOUR.WHITE:
			material = whiteMaterial;
			foreach (ParticleSystem item5 in particlesToColourize)
			{
				item5.startColor = whiteParticleColour;
			}
			break;
		case DISTRICT_COLOUR.YELLOW:
			material = yellowMaterial;
			foreach (ParticleSystem item6 in particlesToColourize)
			{
				item6.startColor = yellowParticleColour;
			}
			break;
		}
		if (material != null)
		{
			foreach (Renderer item7 in objectsToColourize)
			{
				item7.material = material;
			}
		}
		// Parks the indicator far along x so it stays out of view until
		// displayLocationChangeIndicator moves it back to the origin.
		locationChangeIndicator.transform.localPosition = new Vector3(10000f, 0f, 0f);
		locationChangeIndicatorAnimation = locationChangeIndicator.animation;
		switch (missionData.missionType)
		{
		case MissionType.STORY:
			ComplexGuiUtilities.SetActiveIfNotNull(storyMisionBase, true);
			ComplexGuiUtilities.SetActiveIfNotNull(genericMissionBase, false);
			ComplexGuiUtilities.SetActiveIfNotNull(timedMissionBase, false);
			// On the city HUD, a story button shows only the ring when the player level is high
			// enough, or else the locked circle, the lock and the unlock level text; the complete
			// elements and particles follow the mission state.
			if (HUD.Instance is CityHUD)
			{
				ComplexGuiUtilities.SetActive(storyMissionActiveElements, false);
				ComplexGuiUtilities.SetActive(storyMissionInactiveElements, false);
				ComplexGuiUtilities.SetActive(storyMissionLockedInactiveElements, false);
				ComplexGuiUtilities.SetActiveIfNotNull(storyModeText, false);
				ComplexGuiUtilities.SetActiveIfNotNull(storyMissionOnCityHUDRing, missionData.isHighEnoughLevelToUnlock());
				ComplexGuiUtilities.SetActiveIfNotNull(storyMissionLockedCircle, !missionData.isHighEnoughLevelToUnlock());
				ComplexGuiUtilities.SetActiveIfNotNull(storyMissionLock, !missionData.isHighEnoughLevelToUnlock());
				if (storyMissionUnlockLevelDisplayTextProcessor != null)
				{
					ComplexGuiUtilities.SetActiveIfNotNull(storyMissionUnlockLevelDisplayTextProcessor.gameObject, !missionData.isHighEnoughLevelToUnlock());
					storyMissionUnlockLevelDisplayTextProcessor.OnSetTextNoLocalizing(missionData.minimumPlayerLevel.ToString());
				}
				ComplexGuiUtilities.SetActive(storyMissionCompleteElements, missionState.isComplete());
				ComplexGuiUtilities.SetActiveIfNotNull(storyMissionParticles, missionState.isComplete());
			}
			else
			{
				// On any other HUD, the parent object is told by message to enable or disable,
				// depending on whether the player meets the mission's minimum level.
				ComplexGuiUtilities.SetActiveIfNotNull(storyMissionOnCityHUDRing, false);
				ComplexGuiUtilities.SetActiveIfNotNull(storyMissionLockedCircle, false);
				if (missionData.isHighEnoughLevelToUnlock())
				{
					base.transform.parent.SendMessage("enable");
					ComplexGuiUtilities.SetActiveIfNotNull(storyMissionLockedCircle, false);
					ComplexGuiUtilities.SetActiveIfNotNull(storyMissionLock, false);
					if (storyMissionUnlockLevelDisplayTextProcessor != null)
					{
						ComplexGuiUtilities.SetActiveIfNotNull(storyMissionUnlockLevelDisplayTextProcessor.gameObject, false);
					}
					ComplexGuiUtilities.SetActive(storyMissionActiveElements, false);
					ComplexGuiUtilities.SetActive(storyMissionInactiveElements, true);
					ComplexGuiUtilities.SetActive(storyMissionCompleteElements, missionState.isComplete());
					ComplexGuiUtilities.SetActiveIfNotNull(storyMissionParticles, missionState.isComplete());
				}
				else
				{
					// A locked story button still shows its minimum level text but hides its
					// active, inactive and complete elements.
					base.transform.parent.SendMessage("disable");
					ComplexGuiUtilities.SetActive(storyMissionLockedInactiveElements, true);
					ComplexGuiUtilities.SetActive(storyMissionActiveElements, false);
					ComplexGuiUtilities.SetActive(storyMissionInactiveElements, false);
					ComplexGuiUtilities.SetActive(storyMissionCompleteElements, false);
					if (storyMissionUnlockLevelDisplayTextProcessor)
					{
						storyMissionUnlockLevelDisplayTextProcessor.OnSetTextNoLocalizing(missionData.minimumPlayerLevel.ToString());
					}
					ComplexGuiUtilities.SetActiveIfNotNull(storyMissionParticles, false);
				}
			}
			break;
		case MissionType.GENERIC:
			ComplexGuiUtilities.SetActiveIfNotNull(storyMisionBase, false);
			ComplexGuiUtilities.SetActiveIfNotNull(genericMissionBase, true);
			ComplexGuiUtilities.SetActiveIfNotNull(timedMissionBase, false);
			// The exclamation mark shows before completion and the complete elements after it, so
			// exactly one of them is visible.
			ComplexGuiUtilities.SetActiveIfNotNull(genericMissionExclamationMark, !missionState.isComplete());
			ComplexGuiUtilities.SetActive(genericMissionCompleteElements, missionState.isComplete());
			break;
		case MissionType.TIMED:
			ComplexGuiUtilities.SetActiveIfNotNull(storyMisionBase, false);
			ComplexGuiUtilities.SetActiveIfNotNull(genericMissionBase, false);
			ComplexGuiUtilities.SetActiveIfNotNull(timedMissionBase, true);
			ComplexGuiUtilities.SetActiveIfNotNull(timedMissionCheckmark, missionState.isComplete());
			ComplexGuiUtilities.SetActive(timedMissionInProgressElements, !missionState.isComplete());
			ComplexGuiUtilities.SetActive(genericMissionCompleteElements, missionState.isComplete());
			// Only an unfinished timed mission needs the countdown; a finished one hides its
			// waiting elements and time box instead.
			if (!missionState.isComplete())
			{
				StartCoroutine(updateTimingLoop());
			}
			else
			{
				ComplexGuiUtilities.SetActive(timedMissionWaitingToStartElements, false);
				ComplexGuiUtilities.SetActiveIfNotNull(timeRemainingBoxBase, false);
			}
			break;
		}
	}

	/// <summary>
	/// Deactivating a GameObject stops its coroutines, so an unfinished timed mission restarts its
	/// countdown when the button is enabled again; before SetMissionData, nothing happens here.
	/// </summary>
	private void OnEnable()
	{
		if (missionData != null && missionData.missionType == MissionType.TIMED && missionState != null && !missionState.isComplete())
		{
			StopCoroutine("updateTimingLoop");
			StartCoroutine("updateTimingLoop");
		}
		// If the button was disabled during a hide, the hide coroutine never reached its parking
		// step, so the indicator is parked here instead.
		if (isHidingLocationChangeIndicator)
		{
			locationChangeIndicator.transform.localPosition = new Vector3(10000f, 0f, 0f);
			locationChangeIndicatorAnimation = locationChangeIndicator.animation;
		}
	}

	/// <summary>
	/// Steps run in a fixed order: tutorial cleanup, bounce animations, the location check, then a
	/// notice or the selection message. A story mission in a district other than the loaded map is
	/// never selected from here. Its first click shows the indicator, and a click on the object
	/// named locationChangeIndicator starts the download or scene check. Generic and timed missions
	/// in another district show the indicator and are still selected.
	/// </summary>
	private void OnGUIButtonClicked(GUIButton b)
	{
		// At most one tutorial object is removed per click: step 2 while the main tutorial is
		// unseen, otherwise step 12 while the FTUE step is unseen.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			DestroyTutorialObject("tutorial_step_2");
		}
		else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
		{
			DestroyTutorialObject("tutorial_step_12");
		}
		foreach (Animation justBounceAnimation in justBounceAnimations)
		{
			if (justBounceAnimation.gameObject.activeInHierarchy)
			{
				justBounceAnimation.Play();
			}
		}
		if (MapManager.Instance != null && MapManager.Instance.name != missionData.locationID)
		{
			if (b.name == "locationChangeIndicator")
			{
				// This flag is false when the "Resources" bundle is missing. It is passed straight
				// into DownloadPromptPopup.Init.
				bool resourcesDownloaded = true;
				if (!ResourceManager.Instance.IsAssetBundleDownloaded("Resources"))
				{
					resourcesDownloaded = false;
				}
				Debug.Log(missionDistrict.id);
				// A missing or outdated district bundle opens the download prompt with a last
				// argument of false; if only the Resources bundle is missing, the prompt gets true
				// instead.
				if (!ResourceManager.Instance.IsAssetBundleDownloaded(missionDistrict.sceneName) || !ResourceManager.Instance.districtsUpToDate[missionDistrict.id])
				{
					GameObject gameObject = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Popups/popup_downloadPrompt", true));
					gameObject.GetComponent<DownloadPromptPopup>().Init(missionDistrict.id, false, resourcesDownloaded, false);
				}
				else if (!resourcesDownloaded)
				{
					GameObject gameObject2 = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Popups/popup_downloadPrompt", true));
					gameObject2.GetComponent<DownloadPromptPopup>().Init(missionDistrict.id, false, resourcesDownloaded, true);
				}
				else
				{
					// This branch is reached only when the district is marked up to date, so the
					// argument is false and OnSceneCheckComplete loads the scene.
					OnSceneCheckComplete(!ResourceManager.Instance.districtsUpToDate[missionDistrict.id]);
				}
			}
			else
			{
				startShowLocationIndicator();
			}
		}
		// A timed mission still waiting for its start time, or a story mission above the player's
		// level, gets a notice instead of being selected.
		if (missionData.missionType == MissionType.TIMED && !missionState.isComplete() && missionState.isWaitingToBeAbleToBeStart())
		{
			GenericNoticePopupMenu.makeNewPopup("Mission Not Ready", "Sorry, you need to wait until the lock icon on this mission disappears to be able to start it.", "OK", GenericNoticePopupMenu.BUTTON_COLOR.RED);
		}
		else if (missionData.missionType == MissionType.STORY && !missionData.isHighEnoughLevelToUnlock())
		{
			GenericNoticePopupMenu.makeNewPopup("Insufficient Level", "You aren't high enough level to start this mission.", "OK", GenericNoticePopupMenu.BUTTON_COLOR.RED);
		}
		else if (MapManager.Instance == null || MapManager.Instance.name == missionData.locationID || missionData.missionType != MissionType.STORY)
		{
			SendMessageUpwards("OnMissionSelected", missionData.id);
		}
	}

	/// <summary>
	/// True opens the district's download prompt with all three flags false; false loads the
	/// district scene with a fade out and a fade in.
	/// </summary>
	private void OnSceneCheckComplete(bool update)
	{
		if (update)
		{
			GameObject gameObject = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Popups/popup_downloadPrompt", true));
			gameObject.GetComponent<DownloadPromptPopup>().Init(missionDistrict.id, false, false, false);
		}
		else
		{
			SceneManager.Instance.OnLoadScene(missionDistrict.sceneName, SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
		}
	}

	/// <summary>
	/// Runs in two polling phases, each refreshing its text every 0.3 seconds: first the time until
	/// the mission may start, then the time left to complete it. A phase is skipped if its
	/// condition is already false on entry, and both phases end as soon as the mission is complete.
	/// </summary>
	private IEnumerator updateTimingLoop()
	{
		ComplexGuiUtilities.SetActiveIfNotNull(timedMissionCheckmark, false);
		if (missionState.isWaitingToBeAbleToBeStart() && !missionState.isComplete())
		{
			ComplexGuiUtilities.SetActive(timedMissionWaitingToStartElements, true);
			ComplexGuiUtilities.SetActive(timedMissionInProgressElements, false);
			do
			{
				timedMissionWaitingText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(missionState.getTimeRemainingBeforeMissionCanBeStarted(), (LanguageManager.Instance.currentLanguage == SystemLanguage.Chinese) ? 1 : 2, 4));
				yield return new WaitForSeconds(0.3f);
			}
			while (missionState.isWaitingToBeAbleToBeStart() && !missionState.isComplete());
		}
		if (!missionState.hasMissionExpired() && !missionState.isComplete())
		{
			ComplexGuiUtilities.SetActive(timedMissionWaitingToStartElements, false);
			ComplexGuiUtilities.SetActive(timedMissionInProgressElements, true);
			do
			{
				timeRemainingText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(missionState.getTimeRemainingToCompleteMission(), (LanguageManager.Instance.currentLanguage == SystemLanguage.Chinese) ? 1 : 2, 4));
				yield return new WaitForSeconds(0.3f);
			}
			while (!missionState.hasMissionExpired() && !missionState.isComplete());
		}
		// Waits one frame before the final check. It then fails a mission that expired without
		// being completed and asks the HUD, if there is one, to refresh the queue.
		yield return null;
		if (missionState.hasMissionExpired() && !missionState.isComplete())
		{
			MissionManager.Instance.failMission(missionData.id, true);
			if (HUD.Instance != null)
			{
				HUD.Instance.tryRefreshMissionQue();
			}
		}
	}

	/// <summary>
	/// Hides every indicator in the queue first, then resets both flags and restarts the display
	/// coroutine, so a repeated click restarts the four second timer.
	/// </summary>
	public void startShowLocationIndicator()
	{
		MissionQueue.Instance.hideAllLocationChangeIndicators();
		isHidingLocationChangeIndicator = false;
		isShowingLocationChangeIndicator = false;
		StopCoroutine("displayLocationChangeIndicator");
		StopCoroutine("hideLocationChangeIndicators");
		StartCoroutine("displayLocationChangeIndicator");
	}

	/// <summary>
	/// Moves the indicator to the button's origin and plays its animation forwards; after four
	/// seconds it hands over to the hide coroutine.
	/// </summary>
	private IEnumerator displayLocationChangeIndicator()
	{
		isShowingLocationChangeIndicator = true;
		locationChangeIndicator.transform.localPosition = Vector3.zero;
		ComplexGuiUtilities.PlayAnimationForwards(locationChangeIndicatorAnimation, null);
		yield return new WaitForSeconds(4f);
		StartCoroutine("handleHidingLocationChangeIndicator");
	}

	/// <summary>
	/// Does nothing unless the indicator is showing and not already hiding, so a second call during
	/// a hide does not restart the reverse animation.
	/// </summary>
	private void hideLocationChangeIndicators()
	{
		if (isShowingLocationChangeIndicator && !isHidingLocationChangeIndicator)
		{
			StopCoroutine("displayLocationChangeIndicator");
			StopCoroutine("hideLocationChangeIndicators");
			StartCoroutine("handleHidingLocationChangeIndicator");
		}
	}

	/// <summary>
	/// Waiting for the clip's full length lets the reverse animation finish before the indicator is
	/// moved away and both flags are cleared.
	/// </summary>
	private IEnumerator handleHidingLocationChangeIndicator()
	{
		isHidingLocationChangeIndicator = true;
		ComplexGuiUtilities.PlayAnimationBackwards(locationChangeIndicatorAnimation, null);
		yield return new WaitForSeconds(locationChangeIndicatorAnimation.clip.length);
		locationChangeIndicator.transform.localPosition = new Vector3(10000f, 0f, 0f);
		isHidingLocationChangeIndicator = false;
		isShowingLocationChangeIndicator = false;
	}

	/// <summary>
	/// Looks the object up by name across the scene and destroys it only if it is found, so later
	/// clicks after it is gone do nothing.
	/// </summary>
	private void DestroyTutorialObject(string tutorialObject)
	{
		GameObject gameObject = GameObject.Find(tutorialObject);
		if (gameObject)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
