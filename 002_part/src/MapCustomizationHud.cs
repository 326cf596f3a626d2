/*
 * Runs the district customization map screen. When the scene starts it sets up the HUD, camera and
 * workers, and it handles clicks on the store, city view, story menu, invasion, gold collection
 * and collections buttons. It also drives the first-time tutorial as a chain of coroutines.
 * Tutorial progress lives in TutorialManager flags, and each stage runs only while one flag is
 * seen and a later one is not, so entering the scene again resumes at the matching stage. Most
 * stages show a prompt object and a companion, then poll each frame until the prompt is destroyed
 * elsewhere or a click flag is raised.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using LumenWorks.Framework.IO.Csv;


public class MapCustomizationHud : HUD
{
	/// <summary>
	/// Delay in seconds used by waitAMomentThenDisplayMission before it shows a mission, and by the
	/// build tutorial stage before it shows its prompt.
	/// </summary>
	public const float EXTRA_TIME_TO_WAIT_FOR_NON_STORY_MISSION_DISPLY_DURING_STORY_MODE = .3f;
	
	public Transform DravotixNameRoot;
	
	/// <summary>
	/// Store menu prefab, loaded once in Awake and instantiated again on every HQ button click.
	/// </summary>
	public UnityEngine.Object storeResource;
	/// <summary>
	/// Raised by the start-battle or start-invasion click and polled by the tutorial loops to end a
	/// step early; Start and resetButtons clear it.
	/// </summary>
	public bool startBtnPressed = false;
	/// <summary>
	/// Raised by the HQ button click and polled by the store tutorial stage; no shown code clears
	/// it, so once set it stays true for this HUD's life.
	/// </summary>
	private bool storeBtnPressed = false;
	public TextProcessor districtNameField;
	
	/// <summary>
	/// executeTutorial reads this list as consecutive pairs starting at index 2, each a prompt
	/// followed by its companion; entries 0 and 1 are not touched there.
	/// </summary>
	public List<GameObject> tutorials = new List<GameObject>();
	
	public GameObject tutorialStep1;
	public GameObject tutorialStep2;
	public GameObject tutorialStep3;
	public GameObject tutorialStep4;
	public GameObject tutorialStep5;
	public GameObject tutorialStep6;
	public GameObject tutorialStep61;
	public GameObject tutorialStep7;
	public GameObject tutorialStep71;
	public GameObject tutorialStep8;
	public GameObject tutorialStep81;
	public GameObject tutorialStep9;
	public GameObject tutorialStep91;
	public GameObject tutorialStepBuild;
	public GameObject tutorialStepBuild1;
	public GameObject tutorialStepTurret;
	public GameObject tutorialStepTurret1;
	public GameObject lastTutorial;
	public GameObject lastTutorial1;
	public GameObject lastTutorial2;
	public GameObject lastTutorial3;
	public GameObject congratsTutorial;
	public GameObject congratsTutorial2;
	public GameObject congratsTutorial21;
	public GameObject bakerTutorial;
	public GameObject repairTutorial1;
	public GameObject repairTutorial2;
	public GameObject repairTutorial3;
	public GameObject repairTutorial4;
	public GameObject repairTutorial41;
	public GameObject repairTutorial5;
	public GameObject repairTutorial51;
	
	public GameObject preInvasion;
	public GameObject preInvasion2;
	public GameObject hudBlocker;
	public GameObject preBattlePopup;
	
	public GameObject afterStoreTutorial;
	public GameObject afterStoreTutorial1;
	public GameObject tutorialStepSpotlight;

	public Renderer whiteFader;
	public MissionObjectiveDisplay missionObjectiveDisplay;
	
	public GUIButton storyStartButton;
	public GameObject genericStartButton;
	public GameObject genericStartButtonLockedState;
	public GameObject genericStartButtonLockedText;
	

	/// <summary>
	/// Guards ContinueTutorial against starting a second BuildingTutorials run. It is raised only
	/// after that coroutine's first three-second wait and cleared at its end.
	/// </summary>
	bool isDoingBuildingTutorial = false;

	/// <summary>
	/// playAmbientSounds picks index 0 or 1 from this list, so it needs at least two clips.
	/// </summary>
	public List<AudioClip> ambientSounds;
	/// <summary>
	/// UpdateDravotixName keeps moving a bubble until this field becomes null or its timer runs
	/// out. After a replacement the field points at the new bubble, so the old loop runs on until
	/// its own timer ends.
	/// </summary>
	public GameObject CurrentDravotixNameBubble;

	public GameObject PayOutMenu;

	public GameObject playerTarget; //this is the object that appears when you click something that is targettable...
	
	public GameObject BuildingContextHUD;
	/// <summary>
	/// Makes sure the interstitial opportunity is offered at most once per HUD instance.
	/// </summary>
	private bool triedToDisplayInterstitial;
	
	protected override void Awake()
	{
		base.Awake();
		this.storeResource = ResourceManager.Instance.Load("Prefabs/Menus/DravotixStore");
	}

	protected override void Start()
	{
	    if (!this.gameObject.activeSelf) //HACK -- this is needed if we are entering this scene from one ifnot not initially active; otherwise your approach is incorrecrt
	    {
	        this.gameObject.SetActive(true);
	    }
		base.Start();
		//It seems like this needs to be called before rebaking the navmesh off a building, which is the first thing that happens in the Customiztion Map
		MapManager.Instance.AddInstallableArrows();
		
		// The flag is cleared before the button refresh and before the tutorial coroutine starts
		// polling it, so a stale value cannot end a tutorial step.
		this.startBtnPressed = false;
		updateStartButtonState();
		
		// StartCoroutine runs the body up to its first yield right away. That yield only comes
		// inside the tutorial branches, so the allowBuilding and allowRubble flags take effect
		// before Start continues.
		StartCoroutine(waitThenSpawnTutorials());
		
		setCameraPosition();
		
		// A player who finished the tutorial but has not seen AFTER_FTUE2 re-enters the
		// BuildingTutorials chain, whose last branch shows ftue_finish_1 and marks AFTER_FTUE2
		// seen.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE2)) {
			ContinueTutorial("building");
		}
		
		MapManager.Instance.ShowTheWorkers();
		HUD.Instance.enableCameraControls();
		// dontAllowHudBackIn is inherited; when it is set, DelayedStart restores the HUD one frame
		// later.
		if(dontAllowHudBackIn)
		{
			StartCoroutine(DelayedStart());
		}
		StartCoroutine(playAmbientSounds());

		// Back-key polling runs only on Android. It is started by name so that it can stop itself
		// by name with StopCoroutine.
		if (Application.platform == RuntimePlatform.Android)
		{
			StartCoroutine("androidEscapeKey");
		}
		
		StartCoroutine(SetDistrictMusic());
		MapManager.Instance.repairBuildings();


		// Reports a district view analytics event with the district number derived from the map's
		// name.
		string districtNum = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
		OmnitureUtilities.Instance.OmnitureUIEvent("district_view", districtNum, "view");
	}
	
	/// <summary>
	/// Waits one frame. If the HUD was deactivated meanwhile, it reactivates it and disables its
	/// menu elements. It then unlocks HUD returning and turns the waypoint renderer back on if it
	/// is off.
	/// </summary>
	public System.Collections.IEnumerator DelayedStart()
	{
		yield return null;
		if (!this.gameObject.activeSelf)
		{
	        this.gameObject.SetActive(true);
			disableHudElementsForMenu(this.gameObject);
		}
		unlockHUDReturning();
		
		if(MapManager.Instance.waypointRenderer!=null && (!MapManager.Instance.waypointRenderer.renderer.enabled)) {
			MapManager.Instance.waypointRenderer.renderer.enabled = true;
		}
	}
	
	/// <summary>
	/// The interstitial is offered only the first time the HUD finishes coming in active, and never
	/// while MapManager reports a starting tutorial.
	/// </summary>
	protected override void hudFinishedComingIn(bool setActive)
	{
        base.hudFinishedComingIn(setActive);
		if (setActive && !this.triedToDisplayInterstitial && !MapManager.Instance.startingTutorial)
		{
			this.triedToDisplayInterstitial = true;
			InterstitialManager.Instance.showInterstitialOpportunity();
		}
	}
	
	/// <summary>
	/// An experience change can move the player across the general-invasion level threshold, so the
	/// start buttons are refreshed after the base handling.
	/// </summary>
	public override void experienceUpdated(int newAmount)
	{
		base.experienceUpdated(newAmount);
		updateStartButtonState();
		
	}
	

	
	
	public void resetButtons()
	{
		this.startBtnPressed = false;
	}
	
	/// <summary>
	/// Only in the window between the store tutorial and the end of FTUE, camera controls are
	/// turned off one second later through DisableCameraDelay.
	/// </summary>
	public override void AfterStoreTutorial()
	{
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
			StartCoroutine(DisableCameraDelay());
		}
	}

	private IEnumerator DisableCameraDelay()
	{
		yield return new WaitForSeconds(1);
		disableCameraControls();
	}
	
	/// <summary>
	/// Dispatches on the clicked object's name. The context HUD's current tab is copied into the
	/// inherited tab field before any case runs, and names with no case do nothing.
	/// </summary>
	void OnGUIButtonClicked(GUIButton b)  //note that this might also be a gameobject and not a an actual GUIButton Class
	{
		BuildingContextHUD bct = BuildingContextHUD.GetComponent<BuildingContextHUD>();
		tab = bct.currentTab;
		switch (b.name)
		{
			// Sets storeBtnPressed so the store tutorial stage in BuildingTutorials can finish,
			// then opens the store menu.
			case "btn_dravotixHQ":
				this.storeBtnPressed = true;
				ComplexGuiUtilities.createGameObjectFromResources(this.storeResource);
				break;
			case "btn_cityView":
				SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN);
				break;
			case "btn_story":
				if(!checkToSeeIfThereIsAnActiveBuildingToStartInvasion()) {
					GenericNoticePopupMenu.makeNewPopup("Can't Start Invasion", "You need a healthy building to play the Story or Invasions.", "OK", GenericNoticePopupMenu.BUTTON_COLOR.RED);
				} else {
					ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/UI_story_menu");
				}
				break;
			// Both names start a generic invasion, but only when
			// checkToSeeIfThereIsAnActiveBuildingToStartInvasion passes. Otherwise a notice popup
			// says a healthy building is needed.
			case "btn_startbattle":
			case "btn_startInvasion":
				if(!checkToSeeIfThereIsAnActiveBuildingToStartInvasion()) {
					GenericNoticePopupMenu.makeNewPopup("Can't Start Invasion", "You need a healthy building to play the Story or Invasions.", "OK", GenericNoticePopupMenu.BUTTON_COLOR.RED);
				} else {
					SoundManager.Instance.PlayClipAtPoint(
					ResourceManager.Instance.Load("audio/sfx/sfx_button_play_invasion") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
					startBtnPressed = true;
					// Blocks repeated clicks for three seconds; Delayed re-enables the same button
					// afterwards.
					b.disable();
					StartCoroutine(Delayed(3,delegate(){
						b.enable();
					}));
					// If the context menu belongs to a selected location, its highlight is removed
					// and the menu plays its outro before the invasion starts.
					if (bct.parentInstallableLocation != null) {
						bct.parentInstallableLocation.removeSelectionHightlight();
						BuildingContextHUD.animation.Play("context_menu_outro");
					}
					MapManager.Instance.StartGenericInvasion();
					
					// In the window between the store tutorial and the end of FTUE, the
					// tutorial_step_16 object is removed and camera controls are restored.
					if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
						DestroyTutorialObject("tutorial_step_16");						
						HUD.Instance.enableCameraControls();
					}
				}
				break;
			case "avatar_blocker":
			
				GameObject avSel; 
				avSel = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Popups/popup_avatarSelector");
				break;

			// Moves this district's stored payout into the player's coins and zeroes it. It stamps
			// lastCollectionAt with the server time as seconds since the Unix epoch, then disables
			// the button's collider so it cannot be clicked again. Player state is saved last.
			case "btn_LocationGold":
				int payout = (int)PlayerStateManager.Instance.Data.lastCollectionTime [MapManager.Instance.name].payout;
			AccountManager.Instance.UpdateCoins(payout);
			PlayerStateManager.Instance.Data.lastCollectionTime [MapManager.Instance.name].payout = 0;
			PlayerStateManager.Instance.Data.lastCollectionTime [MapManager.Instance.name].lastCollectionAt = (WebRequestManager.Instance.ServerTime - ComplexGuiUtilities.unixEpoc).TotalSeconds;
			MapManager.Instance.specialBuilding.onCollect(payout);
			b.collider.enabled = false;
			
			SoundManager.Instance.PlayClipAtPoint(
			ResourceManager.Instance.Load("audio/sfx/entercitydistrict") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			PlayerStateManager.Instance.Save();
			break;
			case "btn_collections":
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/UI_collections_menu");
			break;
		}
	}
	
	/// <summary>
	/// Returns true without scanning when the player is below the
	/// LEVEL_TO_START_REQUIRING_BUILDING_TO_START_INVASIONS_AT level, has not finished FTUE, or is
	/// in dockDistrict or mansionDistrict. Otherwise it checks each InstallableLocation under
	/// targetablesRoot that accepts a supply building and returns true on the first whose child
	/// DamagableBuilding reports IsWorking. With none found or none working it returns false. For
	/// example, with the constant at 5, a level 4 player always passes.
	/// </summary>
	public bool checkToSeeIfThereIsAnActiveBuildingToStartInvasion() {
		if(AccountManager.Instance.Level<GameDataManager.Instance.integerConstants["LEVEL_TO_START_REQUIRING_BUILDING_TO_START_INVASIONS_AT"] || TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE) || MapManager.Instance.name=="dockDistrict" || MapManager.Instance.name == "mansionDistrict") {
			return true;
		}
		InstallableLocation[] ila = MapManager.Instance.targetablesRoot.GetComponentsInChildren<InstallableLocation>();
		foreach(InstallableLocation location in ila) {
			if (location.acceptableBuildingType==Building.BUILDING_TYPE.SUPPLY_BUILDING) {
				DamagableBuilding db = location.GetComponentInChildren<DamagableBuilding>();
				if (db!=null && db.IsWorking) {
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Runs action once after delay seconds; destroying this HUD before then cancels it along with
	/// its other coroutines.
	/// </summary>
	IEnumerator Delayed (float delay, System.Action action) {
		yield return new WaitForSeconds (delay);
		action();
	}
	
	/// <summary>
	/// Sets the building and rubble permissions for the current tutorial stage. It then runs at
	/// most one of two sequences: the opening story tutorial while TUTORIAL_COMPLETE is unseen, or
	/// the building repair prompt after FTUE.
	/// </summary>
	private IEnumerator waitThenSpawnTutorials()
	{
		// hudBlocker covers the HUD while FTUE is unfinished; the stages below turn it off before
		// showing their own prompts.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE) && hudBlocker != null) {
			hudBlocker.SetActive(true);
		}

		// Between the store and rubble tutorials, building is allowed but rubble clearing is not.
		// After FTUE both are allowed, and if both conditions hold the FTUE check runs last and
		// leaves rubble allowed.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL)) {
			hudBlocker.SetActive(false);
			AccountManager.Instance.allowBuilding = true;
			AccountManager.Instance.allowRubble = false;
		}
		
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
			AccountManager.Instance.allowBuilding = true;
			AccountManager.Instance.allowRubble = true;
		}
		
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			yield return new WaitForSeconds(.1f);

			// After a short wait the HUD and camera are locked and the generic start button is
			// hidden. Four more seconds pass before the opening story sequence.
			HUD.Instance.disableHudElementsForMenu(null);
			HUD.Instance.disableCameraControls();
			genericStartButton.SetActive(false);
				yield return new WaitForSeconds(4f);	
			
			hudBlocker.SetActive(false);
			
			// cutscene is true only during the showTutorialSequence call, since no yield comes
			// between setting and clearing it.
			cutscene = true;
			
			TutorialManager.Instance.showTutorialSequence("tutorial_story_14", "IndependantPopup");
			cutscene = false;
			
			yield return new WaitForSeconds(.35f);
			
			// The prompt and the spotlight both get the tutorial_story_16 details, and the story
			// start button is shown for the player to press.
			tutorialStep2.SetActive(true);
			tutorialStepSpotlight.SetActive(true);
			tutorialStep2.SendMessage("setTutorialDetails", "tutorial_story_16|MapCustHud", SendMessageOptions.DontRequireReceiver);
			tutorialStepSpotlight.SendMessage("setTutorialDetails", "tutorial_story_16|MapCustHud", SendMessageOptions.DontRequireReceiver);
			storyStartButton.gameObject.SetActive(true);
			
			// Ends when the prompt is destroyed elsewhere, or when startBtnPressed is raised; in
			// that case the HUD is locked and both objects are destroyed here.
			while (tutorialStep2 != null)
			{
				if (startBtnPressed)
				{
					HUD.Instance.disableHudElementsForMenu(null);
					Destroy(tutorialStep2);
					Destroy(tutorialStepSpotlight);
					break;
				}
				yield return new WaitForEndOfFrame();
			}

		
			
			// One second later the pre-battle popup opens with its story mission shown.
			yield return new WaitForSeconds(1f);

			PreBattlePopup pbp = ComplexGuiUtilities.createGameObjectAndGetComponent<PreBattlePopup>("Prefabs/Popups/popup_preBattle");
			pbp.showStoryMission = true;
		}
		else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILDING_REPAIR_TUTORIAL)) {
			// Picks the first building in the DAMAGE_1 or DAMAGE_2 state. If none is damaged,
			// nothing runs and the repair flag stays unset, so the check runs again the next time
			// this coroutine starts.
			DamagableBuilding targetBuilding = null;
			DamagableBuilding[] buildings = MapManager.Instance.targetablesRoot.GetComponentsInChildren<DamagableBuilding>();

			foreach (DamagableBuilding db in buildings)
			{
				if (db.data.currentBuildingState == BuildingState.DAMAGE_1 || db.data.currentBuildingState == BuildingState.DAMAGE_2)
				{
					Debug.Log("Found a damaged building");
					targetBuilding = db;
					break;
				}
			}
			if (targetBuilding != null) {
				Debug.Log("Starting tutorial sequence for building repairs");
				HUD.Instance.disableCameraControls();
				yield return new WaitForSeconds(3.5f);
				// Waits 3.5 seconds, then polls every half second until PopupManager reports no
				// popups, so the repair prompt does not open over another popup.
				while (PopupManager.Instance.HasPopups()) 
				{
					yield return new WaitForSeconds(0.5f);
				}
				// The camera moves to the damaged building over three seconds while the repair
				// sequence plays. The flag is set only after tutorialSequenceDone turns true.
				MapManager.Instance.myCameraController.startAnimatingToPosition(targetBuilding.gameObject.transform.position, Vector3.zero, 3.0f);
				TutorialManager.Instance.showTutorialSequence("oneOff_7_Building_Repair", "IndependantPopup");
				while(!TutorialManager.Instance.tutorialSequenceDone){ yield return 0; }
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILDING_REPAIR_TUTORIAL,true);
			}
		}
	}
	
	/// <summary>
	/// Starts BuildingTutorials by name with the message as its single argument. The guard only
	/// takes effect once that coroutine has passed its first three-second wait.
	/// </summary>
	public void ContinueTutorial(string tutorialMessage) {
		if (!this.isDoingBuildingTutorial) {
			StartCoroutine("BuildingTutorials", tutorialMessage);
		}
	}
	
	
	/// <summary>
	/// Walks the building tutorial stages in order, each gated by TutorialManager flags, so one run
	/// can play several stages back to back. Most stages show a prompt and a companion and send
	/// setTutorialDetails with a key and MapCustHud. They wait until the prompt is destroyed
	/// elsewhere, destroy the companion and send the step's first tutorial text to analytics. On
	/// reaching its end the run clears isDoingBuildingTutorial and re-enables the camera and HUD.
	/// </summary>
	private IEnumerator BuildingTutorials(string tutorialMessage)
	{
		HUD.Instance.disableHudElementsForMenu(null);
		HUD.Instance.disableCameraControls();
		
		yield return new WaitForSeconds(3f); //we have a "Tap da building!" message flying here that we should wait for to finish.
		
		isDoingBuildingTutorial = true;
		while (PopupManager.Instance.HasPopups()) 
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		// The turret stage runs only for the building message and only while TURRET_TUTORIAL is
		// unseen.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL) && tutorialMessage.Equals("building")) {
			yield return new WaitForSeconds(1f);
			
			hudBlocker.SetActive(false);
			cutscene = true;
			
			// Plays tutorial_story_33 and then tutorial_story_34, waiting on tutorialDone for
			// each. cutscene stays true through the first sequence and is cleared once it ends.
			for(int tutNum = 33; tutNum <= 34; tutNum++) {
				TutorialManager.Instance.showTutorialSequence("tutorial_story_"+tutNum, "IndependantPopup");
				while(!TutorialManager.Instance.tutorialDone){ yield return 0; }
				if(tutNum == 33)
					cutscene = false;
			}
			
			// After the story popups the HUD comes back, the camera pans over three seconds to a
			// fixed map position, and building is allowed for the turret step.
			HUD.Instance.enableHudElementsForMenu(null);
			MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(-72, -14f, -170), Vector3.zero, 3.0f);
			
			HUD.Instance.disableCameraControls();
			
			AccountManager.Instance.allowBuilding = true;
			tutorialStep6.SetActive(true);
			tutorialStep61.SetActive(true);
			
			tutorialStep6.SendMessage("setTutorialDetails", "tutorial_story_46|MapCustHud", SendMessageOptions.DontRequireReceiver);

			HUD.Instance.disableCameraControls();

			yield return new WaitForSeconds(3f);
			while (tutorialStep6 != null) //We wait for the player to drag a turret
			{
				yield return new WaitForEndOfFrame();
			}

			// Once the prompt is gone, its companion is destroyed and destroyTurretTutorial is
			// raised on AccountManager.
			Destroy(tutorialStep61);
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_46", GameDataManager.Instance.tutorialData["tutorial_story_46"][0].text);
			AccountManager.Instance.destroyTurretTutorial = true;
		}
		
		
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2))
		{
			// TURRET_TUTORIAL2 is marked seen before its prompt shows, so leaving the scene in the
			// middle of this step skips it on the next visit.
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2, true);
			HUD.Instance.enableHudElementsForMenu(null);
			
			HUD.Instance.disableCameraControls();
			
			yield return new WaitForSeconds(.5f);
			
			hudBlocker.SetActive(false);
			congratsTutorial2.SetActive(true);
			congratsTutorial21.SetActive(true);
			congratsTutorial2.SendMessage("setTutorialDetails", "tutorial_story_50|MapCustHud", SendMessageOptions.DontRequireReceiver);
			
			HUD.Instance.disableCameraControls();
			

			while (congratsTutorial2 != null)
			{
				yield return new WaitForEndOfFrame();
			}
			
			Destroy(congratsTutorial21);

			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_50", GameDataManager.Instance.tutorialData["tutorial_story_50"][0].text);
		}

		// The next three stages exclude each other: AFTER_TURRET comes first, else the store
		// tutorial, else the rubble tutorial once AFTER_STORE is seen.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_TURRET)) {
			hudBlocker.SetActive(false);
			AccountManager.Instance.allowBuilding = false;
			
			HUD.Instance.disableCameraControls();
			

			lastTutorial3.SetActive(true);
			lastTutorial1.SetActive(true);
			lastTutorial3.SendMessage("setTutorialDetails", "tutorial_story_52|MapCustHud", SendMessageOptions.DontRequireReceiver);
			
			HUD.Instance.disableCameraControls();
			

			// Like the opening story step, this ends when the prompt is destroyed or when
			// startBtnPressed is raised.
			while (lastTutorial3 != null)
			{
				if (startBtnPressed)
				{
					HUD.Instance.disableHudElementsForMenu(null);
					Destroy(lastTutorial3);
					Destroy(lastTutorial1);
					break;
				}
				yield return new WaitForEndOfFrame();
			}
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_52", GameDataManager.Instance.tutorialData["tutorial_story_52"][0].text);
			}
		
		else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
		{
			// The store prompt shows only if lastTutorial still exists, because Unity's implicit
			// bool is false for an unassigned or destroyed object. Otherwise the stage goes
			// straight on to the analytics event and the follow-up.
			hudBlocker.SetActive(false);
			
			HUD.Instance.disableCameraControls();
			
			HUD.Instance.enableHudElementsForMenu(null);
			
			if (lastTutorial) {
				lastTutorial.SetActive(true);
				
				lastTutorial2.SetActive(true);
				lastTutorial.SendMessage("setTutorialDetails", "tutorial_story_52e|MapCustHud", SendMessageOptions.DontRequireReceiver);
				
				// Ends when the prompt is destroyed elsewhere or when the HQ button raises
				// storeBtnPressed.
				while (lastTutorial != null) {
					if (storeBtnPressed) {
						Destroy(lastTutorial);
						Destroy(lastTutorial2);
						break;			
					}
					yield return new WaitForEndOfFrame();
				}
			}
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_52e", GameDataManager.Instance.tutorialData["tutorial_story_52e"][0].text);

			// The after-store prompt waits one second, then polls each second until PopupManager
			// reports no popups. Building is allowed again once the prompt is gone.
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE))
			{
				hudBlocker.SetActive(false);

				HUD.Instance.disableCameraControls();

				yield return new WaitForSeconds(1f);
				
				while (PopupManager.Instance.HasPopups()) 
				{
					yield return new WaitForSeconds(1f);
				}
				
				afterStoreTutorial.SetActive(true);
				afterStoreTutorial1.SetActive(true);
				afterStoreTutorial.SendMessage("setTutorialDetails", "tutorial_story_72a|MapCustHud", SendMessageOptions.DontRequireReceiver);
				while (afterStoreTutorial != null)
				{
					yield return new WaitForEndOfFrame();
				}
				
				Destroy(afterStoreTutorial1);
				AccountManager.Instance.allowBuilding = true;
				OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_72a", GameDataManager.Instance.tutorialData["tutorial_story_72a"][0].text);

			}
		}
		
		else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE) &&TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL)) {
		 	AccountManager.Instance.allowBuilding = false; //We're telling the player, don't drag a building, just drag rubble to clear slots.
			// destroyRubbleTutorial is raised both before and after the rubble prompt, and
			// building stays off until a later stage turns it back on.
			AccountManager.Instance.destroyRubbleTutorial = true;
			MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(-66f, -14f, 148f), Vector3.zero, 3.0f);

HUD.Instance.disableCameraControls();
			
			yield return new WaitForSeconds(1f);
			hudBlocker.SetActive(false);
			
			HUD.Instance.enableHudElementsForMenu(null);
			
			AccountManager.Instance.allowRubble = true;

			tutorialStep7.SetActive(true);
			tutorialStep71.SetActive(true);
			tutorialStep7.SendMessage("setTutorialDetails", "tutorial_story_35|MapCustHud", SendMessageOptions.DontRequireReceiver);
			while (tutorialStep7 != null) {
				yield return new WaitForEndOfFrame();
			}
			Destroy(tutorialStep71);
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_35", GameDataManager.Instance.tutorialData["tutorial_story_35"][0].text);
			AccountManager.Instance.destroyRubbleTutorial = true;
		
		}
	
		// Because this is a separate if, this stage can follow the rubble stage in the same run if
		// RUBBLE_TUTORIAL has become seen by then.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) &&TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL)) {
			yield return new WaitForSeconds(EXTRA_TIME_TO_WAIT_FOR_NON_STORY_MISSION_DISPLY_DURING_STORY_MODE);//We need to wait for the mission timers to popup first;
			hudBlocker.SetActive(false);
			
			AccountManager.Instance.allowBuilding = true;
			
			HUD.Instance.enableHudElementsForMenu(null);
			
			tutorialStep8.SetActive(true);
			tutorialStep81.SetActive(true);
			tutorialStep8.SendMessage("setTutorialDetails", "tutorial_story_39|MapCustHud", SendMessageOptions.DontRequireReceiver);
			
			MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(-66f, -14f, 148f), Vector3.zero, 3.0f);
			
			HUD.Instance.disableCameraControls();
			
			while (tutorialStep8 != null) {
				yield return new WaitForEndOfFrame();
			}
			Destroy(tutorialStep81);
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_39", GameDataManager.Instance.tutorialData["tutorial_story_39"][0].text);
			AccountManager.Instance.destroyBuildTutorial = true;
		}
			
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_BUILDING2) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2)) {
		}
	
		// Shows two congratulation prompts one after the other, and the second gets a spotlight
		// position. When both are gone, BUILD_TUTORIAL is marked seen and both building and rubble
		// are allowed.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_BUILDING)) {
			HUD.Instance.disableCameraControls();
			
			AccountManager.Instance.allowBuilding = false;
			yield return new WaitForSeconds(1f);
			
			
			hudBlocker.SetActive(false);
			congratsTutorial.SetActive(true);
			congratsTutorial.SendMessage("setTutorialDetails", "tutorial_story_45|MapCustHud", SendMessageOptions.DontRequireReceiver);
			
			while (congratsTutorial != null)
			{
				yield return new WaitForEndOfFrame();
			}
			
			congratsTutorial2.SetActive(true);
			congratsTutorial21.SetActive(true);
			congratsTutorial2.SendMessage("setTutorialDetails", "tutorial_story_45b|MapCustHud", SendMessageOptions.DontRequireReceiver);
			congratsTutorial21.SendMessage("setSpotlightPosition", new Vector3(-1000f, -74f, 0f), SendMessageOptions.DontRequireReceiver);			
			
			while (congratsTutorial2 != null) {
				yield return new WaitForEndOfFrame();
			}
			
			Destroy(congratsTutorial21);
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_45b", GameDataManager.Instance.tutorialData["tutorial_story_45b"][0].text);
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL,true);
			AccountManager.Instance.allowRubble = true;
			AccountManager.Instance.allowBuilding = true;
		}
	
		else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
			// The pre-invasion stage locks building and rubble, marks PRE_INVASION seen up front,
			// and plays the mission tab and start button animations.
			AccountManager.Instance.allowRubble = false;
			AccountManager.Instance.allowBuilding = false;
			
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.PRE_INVASION,true);

			HUD.Instance.disableCameraControls();
			
			HUD.Instance.enableHudElementsForMenu(null);
			
			GameObject missionTab = GameObject.Find("missiontab");
			if (missionTab)
				missionTab.animation.Play();
			
			yield return new WaitForSeconds(.5f);
			hudBlocker.SetActive(false);
			

			genericStartButton.animation.Play();
			

			tutorialStep9.SetActive(true);
			tutorialStep91.SetActive(true);
			tutorialStep9.SendMessage("setTutorialDetails", "tutorial_story_73|MapCustHud", SendMessageOptions.DontRequireReceiver);
			
			// After tutorialStep9 is dismissed, the preInvasion prompt is shown with a spotlight.
			// The start button animation stops once that prompt is gone.
			while (tutorialStep9 != null) {
				yield return new WaitForEndOfFrame();
			}
			
			Destroy(tutorialStep91);
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_73", GameDataManager.Instance.tutorialData["tutorial_story_73"][0].text);
			
			preInvasion.SetActive(true);
			preInvasion.SendMessage("setTutorialDetails", "tutorial_story_74|MapCustHud", SendMessageOptions.DontRequireReceiver);

			preInvasion.SendMessage("setSpotlightPosition", new Vector3(-106, -573, 0), SendMessageOptions.DontRequireReceiver);			
			
			GameObject tap = GameObject.Find("tap_icon");
			if(tap)
				tap.SetActive(true);
				
			while (preInvasion != null)
			{
				yield return new WaitForEndOfFrame();
			}
			
			genericStartButton.animation.Stop();
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_74", GameDataManager.Instance.tutorialData["tutorial_story_74"][0].text);
			
		// executeTutorial runs as its own coroutine starting from tutorial_story_75. This run does
		// not wait for it and goes straight on to its closing lines.
		StartCoroutine(executeTutorial(75));
			
		}
		else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE2))

		{
			// AFTER_FTUE2 is marked seen before the finish sequence plays, so this branch runs
			// only once.
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE2, true);
				
			TutorialManager.Instance.showTutorialSequence("ftue_finish_1", "IndependantPopup");
			while(!TutorialManager.Instance.tutorialDone){ yield return 0; }
		}

		// Reached after every stage that applied; clearing the guard lets ContinueTutorial start a
		// new run.
		isDoingBuildingTutorial = false;
		HUD.Instance.enableCameraControls();
		HUD.Instance.enableHudElementsForMenu(null);
		
	}

	/// <summary>
	/// Shows the tutorials list as pairs, sending tutorial_story_ plus count to each prompt and
	/// waiting for it to be destroyed elsewhere. After each pair the companion is destroyed and the
	/// game unpaused. The analytics event is then sent with count already incremented: starting at
	/// 75, the pair at index 2 shows 75 and reports 76.
	/// </summary>
	private IEnumerator executeTutorial(int count)
	{	
		HUD.Instance.disableCameraControls();

		// With eight entries the pairs are (2,3), (4,5) and (6,7); a trailing odd entry is never
		// shown.
		for (int i = 2; i + 1 < tutorials.Count; i += 2)
		{
			tutorials[i].SetActive(true);
			tutorials[i+ 1].SetActive(true);

			tutorials[i].SendMessage("setTutorialDetails", "tutorial_story_" + count + "|MapCustHud", SendMessageOptions.DontRequireReceiver);
			
			// Press finger animation "take over"
			if (i == 8)
			{
				// Only the pair at index 8, which shows tutorial_story_78 when started at 75,
				// waits 2.5 seconds and pauses the game. It also changes the finger_pulse
				// animation speed if finger_press is found.
				yield return new WaitForSeconds(2.5f);
				PopupManager.Instance.pauseGame();
				
				// Hack
				GameObject finger = GameObject.Find("finger_press");
				if (finger != null)
				{
					finger.animation["finger_pulse"].speed = 1000000;
				}
			}
			
			
			while (tutorials[i] != null)
			{
				yield return new WaitForEndOfFrame();
			}
			
			// unpauseGame is called after every pair, including pairs that never paused.
			PopupManager.Instance.unpauseGame();
			Destroy(tutorials[i + 1]);
			
			count++;
			OmnitureUtilities.Instance.OmnitureFTUEEvent("tutorial_story_" + count, GameDataManager.Instance.tutorialData["tutorial_story_" + count][0].text);
		}
	}
	
	/// <summary>
	/// Destroys the named scene object if GameObject.Find locates one; a name that is not found is
	/// ignored.
	/// </summary>
	void DestroyTutorialObject(string tutorialObject)
	{
		GameObject target = GameObject.Find(tutorialObject);
		if (target) {
			Destroy(target);
		}
	}
	
	/// <summary>
	/// Only after FTUE, and only when the last mission was not quit, the camera pans over three
	/// seconds to a preset point for five named districts. Any other district keeps its current
	/// view.
	/// </summary>
	private void setCameraPosition()
	{
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE) && !MissionManager.Instance.MissionWasQuit)
		{
			if (MapManager.Instance.name.Equals("bankDistrict"))
			{
				MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(0f, -14f, -100f), Vector3.zero, 3.0f);
			}
			else if (MapManager.Instance.name.Equals("policeDistrict"))
			{
				MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(33f, 50f, 150f), Vector3.zero, 3.0f);
			}
			else if (MapManager.Instance.name.Equals("fireDistrict"))
			{
				MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(174f, 50f, 33f), Vector3.zero, 3.0f);
			}
			else if (MapManager.Instance.name.Equals("dockDistrict"))
			{
				MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(-310f, 50f, 9f), Vector3.zero, 3.0f);
			}
			else if (MapManager.Instance.name.Equals("towerDistrict"))
			{
				MapManager.Instance.myCameraController.startAnimatingToPosition(new Vector3(-285f, -14f, 4f), Vector3.zero, 3.0f);
			}
		}
	}
	
	/// <summary>
	/// Keeps a bubble 60 units above toTrack by mapping that world point from the main camera into
	/// the HUD camera once per frame. The loop stops when CurrentDravotixNameBubble becomes null or
	/// the CITIZEN_DRAVOTIX_NAME_TIMER time runs out, and the bubble is destroyed one frame later.
	/// </summary>
	private IEnumerator UpdateDravotixName(GameObject bubble, Transform toTrack)
	{
		// Find camera positions
		Camera mainCam = GameObject.Find("Main Camera").GetComponent<Camera>();

		float timeToLive = GameDataManager.Instance.floatConstants["CITIZEN_DRAVOTIX_NAME_TIMER"];
		while (CurrentDravotixNameBubble != null && timeToLive > 0)
		{
			// A bubble already destroyed by ShowDravotixName is skipped here while the loop keeps
			// counting down its timer.
			if (bubble != null)
			{
				bubble.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(hudCamera, 55, mainCam, new Vector3(toTrack.position.x, toTrack.position.y+60, toTrack.position.z));	
			}

			yield return new WaitForEndOfFrame();
			// The timer drops by each frame's delta after the wait, so a 3-second constant gives
			// about 3 seconds of tracking at any frame rate.
			timeToLive -= Time.deltaTime;
		}
		
		// Wait a frame then delete bubble
		yield return new WaitForEndOfFrame();
		Destroy(bubble);
	}
	
	/// <summary>
	/// Destroys the previous bubble, then creates a NameBubble, sets its text and parents it under
	/// DravotixNameRoot.
	/// </summary>
	public void ShowDravotixName(string toQuip, Transform toTrack)
	{
		if (CurrentDravotixNameBubble != null)
		{
			Destroy(CurrentDravotixNameBubble);
		}
		
		GameObject toSet = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/NameBubble");
		CurrentDravotixNameBubble = toSet;	
		toSet.transform.Find("text_contents").GetComponent<TextProcessor>().OnSetText(toQuip);
		
		// The bubble is parented under DravotixNameRoot with a zeroed local transform before its
		// first tracked position is set.
		toSet.transform.parent = DravotixNameRoot;
		toSet.transform.localPosition = Vector3.zero;
		toSet.transform.localRotation = Quaternion.identity;
		
		// From here on, the tracking coroutine is what removes the bubble.
		StartCoroutine(UpdateDravotixName(toSet, toTrack));
	}
	
	/// <summary>
	/// Loops for the life of the HUD: it waits a random time between AMBIENTSFXMIN and
	/// AMBIENTSFXMAX seconds, then plays one sound effect.
	/// </summary>
	private IEnumerator playAmbientSounds()
	{
		float minTime = GameDataManager.Instance.floatConstants["AMBIENTSFXMIN"];
		float maxTime = GameDataManager.Instance.floatConstants["AMBIENTSFXMAX"];

		while (true)
		{
			// The integer overload of Range excludes its upper bound, so this is 0 or 1 and only
			// the first two clips are ever played.
			int soundToPlay = UnityEngine.Random.Range(0, 2);
			float timeToWait = UnityEngine.Random.Range(minTime, maxTime);

			yield return new WaitForSeconds(timeToWait);
			SoundManager.Instance.PlayClipAtPoint(ambientSounds[soundToPlay], Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}

	/// <summary>
	/// Starts a random district track three seconds after Start launches this coroutine.
	/// </summary>
	public System.Collections.IEnumerator SetDistrictMusic()
	{
		yield return new WaitForSeconds(3f);
		SoundDataManager.Instance.PlayRandomDistrictTrack();
	}
	
	/// <summary>
	/// Destroying the HUD object also stops every coroutine it started, including the endless sound
	/// and back-key loops.
	/// </summary>
	private void OnHUDOut()
	{
		Destroy(this.gameObject);
	}

	/// <summary>
	/// The payout menu is set up with the clicked building before it opens, and the mission
	/// objective display is hidden.
	/// </summary>
	public void displayPayoutBox(DamagableBuilding_Special clickedBuilding)
	{
		PayOutMenuScript p = PayOutMenu.GetComponent<PayOutMenuScript>();
		p.init(clickedBuilding);
		p.OpenTheMenu(); 


		missionObjectiveDisplay.Hide();
	}
	
	public void hidePayoutBox()
	{
		PayOutMenuScript p = PayOutMenu.GetComponent<PayOutMenuScript>();
		p.CloseTheMenu();
	}

	/// <summary>
	/// Closes the building context menu and the payout box before showing the mission.
	/// </summary>
	public void displayObjectivePopup(String missionId)
	{
		BuildingContextHUD bct = BuildingContextHUD.GetComponent<BuildingContextHUD>();
		bct.CloseTheMenu();
		hidePayoutBox();
		missionObjectiveDisplay.displayMission(missionId);
	}
	
	/// <summary>
	/// Shows the mission after the 0.3-second delay, but only if this HUD and its display still
	/// exist once the wait ends.
	/// </summary>
	IEnumerator waitAMomentThenDisplayMission(String missionId)
	{
		yield return new WaitForSeconds(EXTRA_TIME_TO_WAIT_FOR_NON_STORY_MISSION_DISPLY_DURING_STORY_MODE);
		if(this!=null && missionObjectiveDisplay!=null) {
			missionObjectiveDisplay.displayMission(missionId);
		}
	}

	/// <summary>
	/// Refreshes the start buttons after the base class refreshes the mission queue, so they carry
	/// the current story mission state.
	/// </summary>
	public override void tryRefreshMissionQue()
	{
		base.tryRefreshMissionQue();
		updateStartButtonState();
	}	
	
	/// <summary>
	/// Forces the story button active and pushes the current story mission state and district
	/// colour to it and to this HUD. It then locks or unlocks the generic invasion button by level.
	/// With MIN_LEVEL_TO_ACCESS_GENERAL_INVASIONS at 5, a level 4 player gets a disabled button
	/// with the locked state shown and genericStartButtonLockedText hidden; at level 5 or above the
	/// two objects swap.
	/// </summary>
	private void updateStartButtonState()
	{
		storyStartButton.gameObject.SetActive(true);
		// BroadcastMessage also reaches the button's children, while the Colourize calls only
		// reach components on the button and on this HUD object.
		storyStartButton.BroadcastMessage("SetMissionData", MissionManager.Instance.getCurrentStoryMissionState(), SendMessageOptions.DontRequireReceiver);
		storyStartButton.SendMessage("Colourize",MapManager.Instance.getOurDistrictData().displayColour, SendMessageOptions.DontRequireReceiver);
		SendMessage("Colourize",MapManager.Instance.getOurDistrictData().displayColour, SendMessageOptions.DontRequireReceiver);

		if (AccountManager.Instance.Level < GameDataManager.Instance.integerConstants["MIN_LEVEL_TO_ACCESS_GENERAL_INVASIONS"])
		{
			genericStartButton.GetComponent<GUIButton>().disable();
			genericStartButtonLockedState.SetActive(true);
			genericStartButtonLockedText.SetActive(false);
		}
		else
		{
			genericStartButton.GetComponent<GUIButton>().enable();
			genericStartButtonLockedState.SetActive(false);
			genericStartButtonLockedText.SetActive(true);
		}
	}
	
	/// <summary>
	/// Checks every frame. GetKey stays true while Escape is held, and the check acts only when no
	/// popup is open and AFTER_FTUE has been seen.
	/// </summary>
	private IEnumerator androidEscapeKey()
	{
		// should have a poll timer, but check on every frame to make sure she can respond to phone backs asap
		while (true)
		{
			if (Input.GetKey(KeyCode.Escape))
			{
				if (!PopupManager.Instance.HasPopups())
				{
					if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE))
					{
						// The coroutine stops itself by name before loading the city view, so a
						// held key triggers only one scene load.
						StopCoroutine("androidEscapeKey");
						SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN);
					}
				}
			}
			yield return null;
		}
	}
}
