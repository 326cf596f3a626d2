/*
 * Shows the failure screen at the end of a defence and handles a paid retry or the finish. Start
 * resets mission, camera, pool and currency displays, plays the fail music, sets the retry cost
 * labels and logs a view event. A caller then passes a mission or invasion id, and
 * SetInvasionDetails counts damaged turrets and buildings. If any are damaged, this popup is
 * hidden behind a retry prompt; otherwise the lose-pose character is spawned and the win/lose
 * counters start. The finish button awards experience, logs a summary event and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class FailurePopup : MonoBehaviour {
	public TextProcessor newspaperTitle;
	/// <summary>
	/// Parent transform for the spawned character, which is placed at its origin, turned 180
	/// degrees and scaled by 5.
	/// </summary>
	public Transform dravotixMount;
	public AudioClip failMusic;
	/// <summary>
	/// Stays null until populateData spawns the character; the null check there keeps a second call
	/// from spawning another.
	/// </summary>
	private GameObject loadedDravotix;
	/// <summary>
	/// Set in SetInvasionDetails. It supplies the newspaper title and is read again by the
	/// animation error messages.
	/// </summary>
	private InvasionData invasionData;

	//new replacement for bodyText
	public TextProcessor BuildingsDamagedNone;
	public TextProcessor TurretsDamagedNone;
	public TextProcessor BuildingsDamagedCount;
	public TextProcessor TurretsDamagedCount;
	/// <summary>
	/// Disabled in Start; retrying goes through the prompt built in wannaRetry instead.
	/// </summary>
	public GUIButton RetryButton;
	public TextProcessor upCostText;
	public TextProcessor pressedCostText;
	
	
	/// <summary>
	/// Set true by checkDamagedBuilding and never reset here; it picks the retry prompt over the
	/// normal result screen.
	/// </summary>
	private bool buildingIsDamaged = false;
	
	/// <summary>
	/// Taken from this same GameObject in populateData and initialised only when the character is
	/// first spawned.
	/// </summary>
	private WinLoseIncrement winLoseIncrement;
	
	
	private void Start(){
		MissionManager.Instance.reupdateCurrentStoryMission();
		HUD.Instance.disableCameraControls();
		ObjectPool.Instance.destroyObjectsInPool();
		RegimentRunner.Instance.udpateCoinsGainedDuringInvasion(0, true);
		AccountManager.Instance.UpdateCoins(0, true);
		SoundManager.Instance.playMusic(failMusic, false);
		
		// The cost is 0 unless AccountManager.isRetry is set, in which case it is
		// RETRY_BRICKS_COST. The yes handler later uses the same retryAmnt for both the
		// affordability check and the charge.
		if(!AccountManager.Instance.isRetry)
		{
			retryAmnt = 0;
		}
		else
		{
			retryAmnt = GameDataManager.Instance.integerConstants["RETRY_BRICKS_COST"];
		}
		
		// Both faces of the cost label show the same amount, so the cost reads the same whether or
		// not the button is pressed.
		upCostText.OnSetTextNoLocalizing(retryAmnt.ToString());
		pressedCostText.OnSetTextNoLocalizing(retryAmnt.ToString());
		
		RetryButton.disable();
		
		// The map's GameObject name serves as the district name here, and again for the mansion
		// check below.
		string districtName = MapManager.Instance.name;
		string districtNumber = OmnitureUtilities.Instance.districtNumberFromName(districtName);
		
		if(MapManager.Instance.isDoingStoryMission)
		{		
			OmnitureUtilities.Instance.OmnitureUIEvent("start_battle_dialog", districtNumber, "story", "view", MapManager.Instance.currentInvasion.invasionId);
		}
		else
		{
			OmnitureUtilities.Instance.OmnitureUIEvent("start_battle_dialog", districtNumber, "invasion", "view", MapManager.Instance.currentInvasion.invasionId);
		}
	
		// The boss enemy's statue is turned on only for story missions in a district whose name
		// contains "mansion".
		if(MapManager.Instance.name.Contains("mansion") && MapManager.Instance.isDoingStoryMission) 
		{
			StatueController.Instance.statueOnOff(MapManager.Instance.currentInvasion.getInvasionData().bossEnemy, true);
		}
	}
	
	public void SetMissionDetails(string missionID) {
		MissionData associatedMission = GameDataManager.Instance.missions[missionID];
		// With no associated invasion, only the error is logged; nothing past Start's setup is
		// filled in.
		if(associatedMission.doesObjectiveHaveAnAssociatedInvasion()) {
			SetInvasionDetails(associatedMission.getObjectiveAssociatedInvasion());
		} else {
			Debug.LogError("FailurePopup called for a mission that doesn't have an associated invasion");
		}
	}

    public void SetInvasionDetails(string invasionId)
    {
		invasionData = GameDataManager.Instance.invasions[invasionId];
		newspaperTitle.OnSetText(invasionData.failedDescription);
		
		// Must run before the branch below, because it is what sets buildingIsDamaged.
		checkDamagedBuilding();
		
		// Boss invasions word the prompt as a mission, all other types as an invasion. retryText
		// is read by wannaRetry only after its first yield, so it is already set by then.
		if(invasionData.invasionType == InvasionData.InvasionType.BOSS)
		{
			retryText = (LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("At least one building or turret was damaged! Retry this mission?"));
		}
		else
		{
			retryText = (LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("At least one turret or building was damaged! Retry this invasion?"));
		}
		
		if(!buildingIsDamaged)
		{
			populateData();
		}
		else
		{
			StartCoroutine("wannaRetry");
		}
	}
	
	private void populateData()
	{
		winLoseIncrement = gameObject.GetComponent<WinLoseIncrement>();
		// Everything down to winLoseIncrement.init sits inside this check, so a second call after
		// the character exists does nothing.
		if(loadedDravotix == null) {
				
				loadedDravotix = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Characters/PlayerCharacter_Menu");
				loadedDravotix.transform.parent = dravotixMount;
				loadedDravotix.transform.localPosition =  Vector3.zero;
				loadedDravotix.transform.localEulerAngles =  new Vector3(0, 180f, 0);
				loadedDravotix.transform.localScale = Vector3.one;
				// This overrides the unit scale set on the line above, so the character ends up
				// five times larger.
				loadedDravotix.transform.localScale = new Vector3(5f, 5f, 5f);
				
				MotionAnimator motionAnimator = loadedDravotix.GetComponentInChildren<MotionAnimator>();
				// MotionAnimator and TouchRotator are turned off so the player_lose clip plays on
				// its own. Delay then sets that clip's speed to 1 after 0.5 s.
				motionAnimator.enabled = false;
				loadedDravotix.GetComponentInChildren<Animation>().Play("player_lose");
				StartCoroutine("Delay");
				TouchRotator touchRotator = loadedDravotix.GetComponentInChildren<TouchRotator>();
				touchRotator.enabled = false;
				
				
				
				// SendMessage with default options expects a ConfigureDravotix receiver on the
				// character's root object, and it passes the current build to it.
				loadedDravotix.SendMessage("ConfigureDravotix", DravotixManager.Instance.GetCurrentDravotixBuild());
				// The gun mount is hidden only if it is found anywhere in the hierarchy.
				Transform mountGun = ComplexGuiUtilities.FindRecursively(loadedDravotix.transform,"mount_gun");
				if ( mountGun != null ) {
					mountGun.gameObject.SetActive(false);
				}
				ComplexGuiUtilities.SetLayerRecursively(loadedDravotix.gameObject, LayerMask.NameToLayer("HUD"), true);
				ComplexGuiUtilities.SetLayerRecursively(loadedDravotix, LayerMask.NameToLayer("HUD"), true);
			
			if(winLoseIncrement)
			{
				winLoseIncrement.init();
			}
			else
			{
				Debug.LogWarning("WINloSE IS NULL!!");
			}
		}
	}
	
	/// <summary>
	/// Saves the seen tutorials, waits 0.1 s, then builds a localized prompt. This popup stays
	/// hidden until a button on the prompt is pressed.
	/// </summary>
	private IEnumerator wannaRetry()
	{
		saveTutorialStates();
		yield return new WaitForSeconds(.1f);
		string retryTitle = (LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Retry?"));
		string RETRYText = (LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("RETRY"));
		string CANCELText = (LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("CANCEL"));
	 	RetryPopup newPopup = RetryPopup.makeNewPopupNoLocalizing(retryTitle, retryText, RETRYText, CANCELText);
		newPopup.yesButtonPressed += delegate {
			
			// Affordability is checked against retryAmnt, the cost the button showed: 0 when
			// isRetry was false.
			if(AccountManager.Instance.CanAffordBricksCost(retryAmnt))
			{
				//this makes sure that the data is there for use by player state manager
				PlayerStateManager.Instance.LoadAlternate();
				Debug.LogWarning("Loaded alternate");
			
				// The installables are gathered once, before the reset. The same array is used
				// again after the mode switch to take each one out of repair.
				InstallableLocation[] installables = MapManager.Instance.GetComponentsInChildren<InstallableLocation>();

				foreach(InstallableLocation installable in installables)
				{
					installable.ReInit();
					ComplexGuiUtilities.SetActiveIfNotNull(installable.inRepairPrefab, false);
				}
			
			
				MissionManager.Instance.resetCurrentStoryMission();
				// Each plot under targetablesRoot first gets an empty indicator update and then
				// the BecomeNotATarget message. Only the second message tolerates children that
				// have no receiver.
				MapManager.Instance.targetablesRoot.BroadcastMessage("OnPlotIndicatorsChanged", string.Empty);
				MapManager.Instance.targetablesRoot.BroadcastMessage("BecomeNotATarget", SendMessageOptions.DontRequireReceiver);
				MapManager.Instance.updateCurrentInvasion(MapManager.Instance.isDoingStoryMission);
				
				if(MapManager.Instance.GetComponentInChildren<InvasionCone>() != null)
				{
					ComplexGuiUtilities.SetActiveIfNotNull(MapManager.Instance.GetComponentInChildren<InvasionCone>().gameObject, false);
				}
		
				MapManager.Instance.OnSwitchMode(MapMode.Shooting);
				// The charge is the cost shown and checked, retryAmnt.
				AccountManager.Instance.UpdateBricks(-retryAmnt, true);
				
				//Force this out for all of the installable locations to make sure they are ready to use
				foreach(InstallableLocation installable in installables)
				{
					installable.stateManager.ShiftFromRepair();
				}
				
				// retry_cost is logged as a negative amount, and story_mission is null when there
				// is no current story mission.
				UnityAgapPlugin.Instance.SendGeneralEvent("defence_retry", new Dictionary<string,object>{{"defence_number", (PlayerStateManager.Instance.GetDataMapper().defenceNumber())}, {"retry_cost",(-retryAmnt)}, {"story_mission", MissionManager.Instance.getCurrentStoryMissionData() != null ? (object)MissionManager.Instance.getCurrentStoryMissionData().id : null}});
				
				RegimentRunner.Instance.clearSliceData();
				
				// Re-marks as seen every tutorial recorded before the prompt opened, after
				// LoadAlternate and the mission reset have run.
				loadTutorialStates();
				
				PopupManager.Instance.OnRemovePopup(newPopup.gameObject);
				// The object is reactivated first because Unity cannot start a coroutine on an
				// inactive GameObject. delayedDestroy then moves it off screen and removes it.
				gameObject.SetActive(true);
				StartCoroutine(delayedDestroy());
			}
			else 
			{
				DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);
				//We don not need that option in Retry menu
				DravotixStoreMenu.Instance.disableButtonsExceptTreasury();
			}
		};
		newPopup.noButtonPressed += delegate {
			// Declining clears isRetry and shows the normal result screen through populateData.
			Destroy(newPopup.gameObject);
			gameObject.SetActive(true);
			AccountManager.Instance.isRetry = false;
			populateData();
	
		};
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Records every TUTORIAL_STEPS value already seen. The list is not cleared, so each run of
	/// wannaRetry appends to it again.
	/// </summary>
	private void saveTutorialStates()
	{
		foreach(TutorialManager.TUTORIAL_STEPS tutorial in System.Enum.GetValues(typeof(TutorialManager.TUTORIAL_STEPS)))
		{
			if(TutorialManager.Instance.hasSeenTutorial(tutorial))
			{
				tutorialList.Add(tutorial);
			}
		}
	}
	
	/// <summary>
	/// Only sets flags to true; a tutorial not in the list keeps whatever state the reset left it
	/// in.
	/// </summary>
	private void loadTutorialStates()
	{
		foreach(TutorialManager.TUTORIAL_STEPS tutorial in tutorialList)
		{
			TutorialManager.Instance.setSeenTutorial(tutorial, true);
		}
	}
	
	private IEnumerator delayedDestroy(){

		// Moves the popup far off screen so it stays hidden for the 0.5 s before PopupManager
		// removes it.
		gameObject.transform.position = new Vector3(-100000, -100000, -100000);
		yield return new WaitForSeconds(.5f);
		PopupManager.Instance.OnRemovePopup(gameObject);
	}
	
	private List<TutorialManager.TUTORIAL_STEPS> tutorialList = new List<TutorialManager.TUTORIAL_STEPS>();
	
	private string retryText;
	private int retryAmnt;
	//checks for damaged non-sentinal buildings (turret and regualar building)
	private void checkDamagedBuilding()
	{
		int numDamagedTurret = 0;
		int numDamagedBuilding = 0;
		
		DamagableBuilding[] damagableBuilidngs = MapManager.Instance.GetComponentsInChildren<DamagableBuilding>();
		foreach(DamagableBuilding damagableBuilding in damagableBuilidngs)
		{
			// Special buildings are skipped. Any state other than HEALTHY counts as damaged, and
			// the type is read from the Building under the parent installable.
			if(damagableBuilding is DamagableBuilding_Special)
			{
				continue;	
			}
			if(damagableBuilding.data.currentBuildingState != BuildingState.HEALTHY)
			{
				// Types other than turret, supply or defense are not counted. For example, two
				// damaged supply buildings and one damaged turret show "2" and "1" and set
				// buildingIsDamaged.
				if(damagableBuilding.ourParentInstallable.GetComponentInChildren<Building>().ourType == Building.BUILDING_TYPE.TURRET)
				{
					numDamagedTurret++;
				}
				else if(damagableBuilding.ourParentInstallable.GetComponentInChildren<Building>().ourType == Building.BUILDING_TYPE.SUPPLY_BUILDING|| 
				damagableBuilding.ourParentInstallable.GetComponentInChildren<Building>().ourType == Building.BUILDING_TYPE.DEFENSE_BUILDING)
				{
					numDamagedBuilding++;
				}
			}
		}
		
		if(numDamagedBuilding> 0)
		{
			ComplexGuiUtilities.SetActiveIfNotNull(BuildingsDamagedNone.gameObject, false);
			ComplexGuiUtilities.SetActiveIfNotNull(BuildingsDamagedCount.gameObject, true);
			
			BuildingsDamagedCount.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(numDamagedBuilding));
			buildingIsDamaged = true;
		}
		
		if(numDamagedTurret > 0)
		{
			ComplexGuiUtilities.SetActiveIfNotNull(TurretsDamagedNone.gameObject, false);
			ComplexGuiUtilities.SetActiveIfNotNull(TurretsDamagedCount.gameObject, true);
			
			TurretsDamagedCount.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(numDamagedTurret));
			buildingIsDamaged = true;
		}	
	}

	private IEnumerator Delay(){

		yield return new WaitForSeconds(0.5f);
		loadedDravotix.GetComponentInChildren<Animation>()["player_lose"].speed = 1;
	}
	private IEnumerator waitAFrameThenPlayCharacterAnimation(GameObject loadedDravotix, string animationToPlay){
		
		//we really don't want to use this function obviously, but Building modifies the animations after the fact
		//which means we have to wait a bit before playing it
		yield return new WaitForEndOfFrame();
		
		Animation loadedDravotixAnimation = loadedDravotix.GetComponentInChildren<Animation>();
		if(loadedDravotixAnimation != null){
			
			if(loadedDravotixAnimation[animationToPlay] != null){
				
				loadedDravotixAnimation.Play(animationToPlay);
				
			}
			else{
				
				Debug.LogError("we were requested to play the animation: " + animationToPlay + " on the character: " + invasionData.newspaperCharacter + 
					" but it isn't installed there");
			}
		}
		else{
			
			Debug.LogError("we were requested to play the animation: " + animationToPlay + " on the character: " + invasionData.newspaperCharacter + 
					" but the character doesn't have an Animation");
		}
	}
	
	//is called from retry popup
	private void Refresh()
	{
		// Reopens the retry prompt, which saves the tutorial states once more before showing it.
		StartCoroutine("wannaRetry");
	}
	
    void OnGUIButtonClicked(GUIButton b)
    {
        // Only btn_Finish is handled; clicks from any other button fall through unchanged.
        switch (b.name)
        {
            case "btn_Finish":
				//get level before processing end of invasion results
				int levelBefore = AccountManager.Instance.Level;

				//set experience based upon number of kills
				int toAdd = (int)(RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp));
				AccountManager.Instance.AddExperience(toAdd);
				AccountManager.Instance.UpdateExperience(true);

				//get level after processing end of invasion results
				int levelAfter = AccountManager.Instance.Level;

				//if level changed, show level up popup
				if (levelAfter > levelBefore)
				{
					LevelUpMenu newLevelup = ((GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Menus/levelup_menu", true))).GetComponent<LevelUpMenu>();
					newLevelup.Init(levelAfter);
				}

				// Because a level-up menu created just above would be found here, district music
				// is set only when no level-up menu exists and the HUD is a MapCustomizationHud.
				if (FindObjectOfType(typeof(LevelUpMenu)) == null && HUD.Instance as MapCustomizationHud != null)
				{
					(HUD.Instance as MapCustomizationHud).SetDistrictMusic();
				}
				
				
				// The counter is raised before the data mapper is read, so the defence_ended event
				// carries the new number.
				PlayerStateManager.Instance.Data.defenceNumber++;
				PersistantStateDataMapper playerState = PlayerStateManager.Instance.GetDataMapper();
				
				int grenadeCountBegin = AccountManager.Instance.GetCurrentCount("item_grenade");
				int firstAidCountBegin = AccountManager.Instance.GetCurrentCount("item_firstAid");
				List<float> buildingHealths = new List<float>();
				List<float> turretHealths = new List<float>();
				
				List<TargetablePlot> list = new List<TargetablePlot>(MapManager.Instance.targetablesRoot.GetComponentsInChildren<TargetablePlot>());
				// Plots are sorted by name so each health list keeps a stable order. A plot with
				// no DamagableBuilding records 0 instead of being skipped.
				list.Sort((TargetablePlot p1,TargetablePlot p2) => p1.name.CompareTo(p2.name));
				foreach(TargetablePlot plot in list) {
					DamagableBuilding building = plot.GetComponentInChildren<DamagableBuilding>();
					if(building != null)
					{
						buildingHealths.Add(building.getCurrentHealth());
					}
					else
					{
						buildingHealths.Add(0);
					}
				}
				
				List<InstallableLocation> list2 = new List<InstallableLocation>(MapManager.Instance.targetablesRoot.GetComponentsInChildren<InstallableLocation>());
                list2.Sort((InstallableLocation l1, InstallableLocation l2) => l1.name.CompareTo(l2.name));
                foreach (InstallableLocation installableLocation in list2) {
					// Turrets are picked out by "Turret" in the installable's name, and a missing
					// DamagableBuilding again records 0.
					if(installableLocation.name.Contains("Turret"))
					{
						DamagableBuilding turret = installableLocation.GetComponentInChildren<DamagableBuilding>();
						if(turret != null) {
							turretHealths.Add(turret.getCurrentHealth());
						}
						else {
							turretHealths.Add(0);
						}
					}
				}
				
				OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("xp", string.Empty, string.Empty, string.Empty, "update", toAdd.ToString());	
				
				Dictionary<string, object> parameters = new Dictionary<string,object>
                            {{"district", MapManager.Instance.name},{"defence_target", MapManager.Instance.targetedPlot}
				, {"grenades", grenadeCountBegin}
				, {"firstaid", firstAidCountBegin}
				, {"XP", toAdd}
				, {"coins", WinLoseIncrement.Instance.GetCoinsFromInvasion() }
				, {"building_health", buildingHealths}					
				, {"turret_health", turretHealths}
                            };

				// The success field is checked in order: quit first, then died if the player is
				// missing or dead, otherwise "success".
				if (MissionManager.Instance.MissionWasQuit)
				{
					parameters.Add("success", "quit");
				}
				else if(PlayerCharacter.Instance == null || PlayerCharacter.Instance.isDead)
				{
					parameters.Add("success", "died");
				}
				else
				{
					parameters.Add("success", "success");
				}

                if (MapManager.Instance.isDoingStoryMission && MissionManager.Instance.getCurrentStoryMissionData() != null)
                {
                    parameters.Add("defence_type", "story");
                    parameters.Add("story_mission", MissionManager.Instance.getCurrentStoryMissionData().id);
                }
                else
                {
                    parameters.Add("defence_type", "invasion");
                }

                UnityAgapPlugin.Instance.SendGeneralEvent("defence_ended", new object[] { playerState, RegimentRunner.Instance }, parameters);
				// The special building is started up and the ratings check runs before ClosePopup
				// is sent. That message tolerates a missing receiver.
				MapManager.Instance.specialBuilding.StartUp();

				RatingsReview.Instance.CheckForRatings();
				SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
				break;
		}
	}
}
