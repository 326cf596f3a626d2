/*
 * Runs the screen shown after an invasion is won, settling rewards and offering a paid retry when
 * anything was damaged. Start banks score, tokens and coins, shows the retry cost, then goes
 * straight to setVictoryDetails for players who have not seen the FTUE tutorial, or runs
 * wannaRetry otherwise. wannaRetry counts damaged buildings and turrets and, if any are damaged,
 * hides this popup behind a RetryPopup. Accepting resets the map from the alternate player state
 * and charges bricks, while cancelling leads to setVictoryDetails, which spawns the character
 * model and runs checkTutorials. The Finish button awards XP, sends an analytics summary with
 * per-plot health and closes the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VictoryPopup : MonoBehaviour
{
	/// <summary>
	/// Filled from GameDataManager.invasions using RegimentRunner's last invasion id, in both
	/// wannaRetry and setVictoryDetails; the animation error messages read it.
	/// </summary>
	InvasionData invasionData;
	public TextProcessor newspaperTitle;
	public GameObject tutorialArrow;
	public GameObject tutorial2;
	public GameObject tutorial3;
	public Transform dravotixMount;
	public GUIButton finishBtn, retryBtn;
	public AudioClip victoryMusic;
	public GameObject btnBlocker;
	/// <summary>
	/// Created once by setVictoryDetails; the null check there stops a second model from being
	/// spawned if the details are shown again.
	/// </summary>
	private GameObject loadedDravotix;
	public TextProcessor BuildingsDamagedNone;
	public TextProcessor TurretsDamagedNone;
	public TextProcessor BuildingsDamagedCount;
	public TextProcessor TurretsDamagedCount;
	public TextProcessor upCostText;
	public TextProcessor pressedCostText;
	public GUIButton RetryButton;
	WinLoseIncrement winLoseIncrement;
	/// <summary>
	/// Set to true by showDamagedBuildingCounts when either damage count is above zero; wannaRetry
	/// reads it to decide whether to offer the retry prompt.
	/// </summary>
	bool buildingIsDamaged = false;
	/// <summary>
	/// Tutorial steps already seen before a retry, filled by saveTutorialStates; entries are
	/// appended on each call, so running wannaRetry twice adds duplicates.
	/// </summary>
	List<TutorialManager.TUTORIAL_STEPS> tutorialList = new List<TutorialManager.TUTORIAL_STEPS>();
	string retryText;
	/// <summary>
	/// Bricks charged by the retry prompt's yes handler: zero unless AccountManager.isRetry is set,
	/// in which case it is the RETRY_BRICKS_COST constant.
	/// </summary>
	int retryAmnt;

	void Start()
	{
		//calculate the final score
		if (MapManager.Instance.isDoingStoryMission) {
			// The total score is only calculated for story missions.
			ScoreManager.Instance.calculateTotalScore ();
		}
		HUD.Instance.disableCameraControls ();
		// kill the pool, free memory
		ObjectPool.Instance.destroyObjectsInPool ();

		//hold onto our regiment rewards and continue on with the victory popup
		RegimentRunner.Instance.updateTokensGainedDuringInvasion (2);
		// Passes the tokens RegimentRunner has accumulated during the invasion to the account.
		AccountManager.Instance.UpdateTokens (RegimentRunner.Instance.tokensGainedDuringInvasion, true);
		RegimentRunner.Instance.udpateCoinsGainedDuringInvasion (0, true);
		AccountManager.Instance.UpdateCoins (0, true);

		// The retry button starts disabled.
		retryBtn.disable();

		winLoseIncrement = GetComponent<WinLoseIncrement>();

		// Showing a cost of 0 unless this is a retry; the retry prompt checks and charges the cost
		// shown.
		if(!AccountManager.Instance.isRetry)
		{
			retryAmnt = 0;
		}else{
			// For example, with isRetry set and RETRY_BRICKS_COST of 50, both cost labels below
			// show "50"; with isRetry clear they show "0".
			retryAmnt = GameDataManager.Instance.integerConstants ["RETRY_BRICKS_COST"];
		}
		upCostText.OnSetTextNoLocalizing(retryAmnt.ToString());
		pressedCostText.OnSetTextNoLocalizing(retryAmnt.ToString());

		// A player who has not seen the FTUE tutorial skips the retry check and damage prompt and
		// goes straight to the victory details.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
			setVictoryDetails ();
		} else {
			StartCoroutine ("wannaRetry");
		}

		// Reports a view event tagged with the district number and whether this was a story
		// mission or an invasion.
		string distNum = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
		if(MapManager.Instance.isDoingStoryMission)
		{
			OmnitureUtilities.Instance.OmnitureUIEvent ("start_battle_dialog", distNum, "story", "view", MapManager.Instance.currentInvasion.invasionId);
		}
		else
		{
			OmnitureUtilities.Instance.OmnitureUIEvent ("start_battle_dialog", distNum, "invasion", "view", MapManager.Instance.currentInvasion.invasionId);
		}
	}
	IEnumerator wannaRetry()
	{
		// Snapshot the tutorial flags before any retry, so loadTutorialStates can reapply them
		// after the alternate player state is loaded.
		saveTutorialStates (); //Tutorial forced reset thru retry hack
		// Updates the damage labels and sets buildingIsDamaged, which is checked after the short
		// wait below.
		showDamagedBuildingCounts ();

		string currentInvasionID =  RegimentRunner.Instance.getLastInvasionId();
		invasionData = GameDataManager.Instance.invasions[currentInvasionID];

		// Boss invasions get "mission" wording; every other type gets "invasion" wording.
		if (invasionData.invasionType == InvasionData.InvasionType.BOSS) {
			retryText = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString ("At least one building or turret was damaged! Retry this mission?");
		} else {
			retryText = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString ("At least one turret or building was damaged! Retry this invasion?");
		}

		yield return new WaitForSeconds (0.1f);

		if (buildingIsDamaged) {

			string retryTitle = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString ("Retry?");
			string RETRYText = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString ("RETRY");
			string CANCELText = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString ("CANCEL");

			RetryPopup newPopup = RetryPopup.makeNewPopupNoLocalizing (retryTitle,  retryText, RETRYText, CANCELText);
			
			// Accepting a retry resets the map in order: restore alternate state, reinit each
			// location and hide its repair prefab, reset the story mission, clear plot indicators
			// and targets, rebuild the invasion, hide the invasion cone and switch to shooting
			// mode.
			newPopup.yesButtonPressed += () => {
				if(AccountManager.Instance.CanAffordBricksCost(retryAmnt))
				{
					PlayerStateManager.Instance.LoadAlternate();
					Debug.LogWarning ("Loaded alternate");

					InstallableLocation[] installableLocationArray = MapManager.Instance.GetComponentsInChildren<InstallableLocation>();
					foreach(InstallableLocation l in installableLocationArray)
					{
						l.ReInit();
						ComplexGuiUtilities.SetActiveIfNotNull(l.inRepairPrefab, false);
					}
					MissionManager.Instance.resetCurrentStoryMission();
					MapManager.Instance.targetablesRoot.BroadcastMessage("OnPlotIndicatorsChanged", string.Empty);
					MapManager.Instance.targetablesRoot.BroadcastMessage("BecomeNotATarget", SendMessageOptions.DontRequireReceiver);
					
					MapManager.Instance.updateCurrentInvasion(MapManager.Instance.isDoingStoryMission);
					
					if(MapManager.Instance.GetComponentInChildren<InvasionCone>() != null)
					{
						ComplexGuiUtilities.SetActiveIfNotNull(MapManager.Instance.GetComponentInChildren<InvasionCone>().gameObject, false);
					}
					
					MapManager.Instance.OnSwitchMode(MapMode.Shooting);

					// A negative amount deducts the retry cost from the player's bricks.
					AccountManager.Instance.UpdateBricks(-retryAmnt, true);

					// This second pass over the same locations runs only after the switch to
					// shooting mode.
					foreach(InstallableLocation l in installableLocationArray)
					{
						l.stateManager.ShiftFromRepair();
					}

					// The cost is reported as a negative number; story_mission is null when there
					// is no current story mission data.
					UnityAgapPlugin.Instance.SendGeneralEvent("defence_retry", new Dictionary<string, object>(){
						{"defence_number", PlayerStateManager.Instance.GetDataMapper().defenceNumber()},
						{"retry_cost", -retryAmnt},
						{"story_mission", MissionManager.Instance.getCurrentStoryMissionData() != null ? (object)MissionManager.Instance.getCurrentStoryMissionData().id : null}
					});

					RegimentRunner.Instance.clearSliceData();
					// Reapplies the seen flags captured by saveTutorialStates; this runs after
					// LoadAlternate so the restored flags are not replaced by it.
					loadTutorialStates ();
					PopupManager.Instance.OnRemovePopup(newPopup.gameObject);
					// The object is reactivated before StartCoroutine because Unity cannot start a
					// coroutine on an inactive GameObject.
					gameObject.SetActive(true);
					StartCoroutine(delayedDestroy());
				}
				else
				{
					// When the player cannot afford the retry, the bricks treasury opens and the
					// retry popup stays up.
					DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);
					DravotixStoreMenu.Instance.disableButtonsExceptTreasury();
				}
			};
			
			// Cancelling clears the retry flag and shows the normal victory details.
			newPopup.noButtonPressed += () => {
				Destroy (newPopup.gameObject);
				gameObject.SetActive(true);
				AccountManager.Instance.isRetry = false; // Retry Cancelled
				setVictoryDetails ();
			};

			// The victory popup is hidden while the retry popup is shown; both handlers above turn
			// it back on.
			gameObject.SetActive(false);
		} else {
			setVictoryDetails ();	
		}
	}

	/// <summary>
	/// Walks every value of TUTORIAL_STEPS and records the ones already marked seen.
	/// </summary>
	void saveTutorialStates () {
		foreach(TutorialManager.TUTORIAL_STEPS tutorialEnum in System.Enum.GetValues(typeof(TutorialManager.TUTORIAL_STEPS)))
		{
			if(TutorialManager.Instance.hasSeenTutorial(tutorialEnum))
			{
				tutorialList.Add(tutorialEnum);
			}
		}
	}

	/// <summary>
	/// Only sets flags to seen; steps that are not in the list are left as they are.
	/// </summary>
	void loadTutorialStates () {
		foreach(TutorialManager.TUTORIAL_STEPS tutorialEnum in tutorialList)
		{
			TutorialManager.Instance.setSeenTutorial(tutorialEnum, true);
		}
	}

	/// <summary>
	/// Moves the popup away, waits half a second, then asks PopupManager to remove it.
	/// </summary>
	IEnumerator delayedDestroy()
	{
		gameObject.transform.position = new Vector3(-100000, -100000, -100000);
		yield return new WaitForSeconds(0.5f);
		PopupManager.Instance.OnRemovePopup(gameObject);
	}
	/// <summary>
	/// Counts damaged, non-special buildings by the type of Building in their parent installable:
	/// turrets in one count, supply and defense buildings in the other, and any other type in
	/// neither. For example, two damaged turrets and one damaged supply building show "2" and "1"
	/// and set buildingIsDamaged.
	/// </summary>
	void showDamagedBuildingCounts () {
		int damagedTurrets = 0;
		int damagedBuildings = 0;
		DamagableBuilding[] buildingArray = MapManager.Instance.GetComponentsInChildren<DamagableBuilding> ();
		foreach (DamagableBuilding building in buildingArray) {
			// DamagableBuilding_Special instances and buildings in the HEALTHY state are skipped.
			if (!(building is DamagableBuilding_Special) && building.data.currentBuildingState != BuildingState.HEALTHY) {
				Debug.Log ("Damaged : " + building.ourParentInstallable.GetComponentInChildren<Building> ().ourType);
				// Installables with turrets in them
				if (building.ourParentInstallable.GetComponentInChildren<Building> ().ourType == Building.BUILDING_TYPE.TURRET) {
					damagedTurrets++;
				}
				// Installables with actual buildings in them
				else if ( building.ourParentInstallable.GetComponentInChildren<Building> ().ourType == Building.BUILDING_TYPE.SUPPLY_BUILDING || building.ourParentInstallable.GetComponentInChildren<Building> ().ourType == Building.BUILDING_TYPE.DEFENSE_BUILDING) {
					damagedBuildings++;
				}
			}
		}

		if (damagedBuildings > 0) {
			ComplexGuiUtilities.SetActiveIfNotNull (BuildingsDamagedNone.gameObject, false);
			ComplexGuiUtilities.SetActiveIfNotNull (BuildingsDamagedCount.gameObject, true);
			BuildingsDamagedCount.OnSetTextNoLocalizing (LanguageManager.Instance.formatIntNumber (damagedBuildings));
			buildingIsDamaged = true;
		}

		if (damagedTurrets > 0) {
			ComplexGuiUtilities.SetActiveIfNotNull (TurretsDamagedNone.gameObject, false);
			ComplexGuiUtilities.SetActiveIfNotNull (TurretsDamagedCount.gameObject, true);
			TurretsDamagedCount.OnSetTextNoLocalizing (LanguageManager.Instance.formatIntNumber (damagedTurrets));
			buildingIsDamaged = true;
		}
		// With nothing damaged the retry button is disabled and the "None" labels are left
		// unchanged.
		if (damagedTurrets == 0 && damagedBuildings == 0) {
			RetryButton.disable();
		}
	
	}
	/// <summary>
	/// Shows the invasion result: initialises the win/lose counter, updates the damage counts, sets
	/// the newspaper title, spawns the posed character and starts the tutorial checks and victory
	/// music.
	/// </summary>
	void setVictoryDetails()
	{
		winLoseIncrement.init ();
		string currentInvasionID =  RegimentRunner.Instance.getLastInvasionId();
		// Without a last invasion id it logs an error and returns early, so no character,
		// tutorials or music are started.
		if (currentInvasionID == null)
		{
			Debug.LogError("VictoryPopup being shown when there isn't a last invasion on Regiment Runner");
			return;
		}
		showDamagedBuildingCounts ();
		invasionData = GameDataManager.Instance.invasions [currentInvasionID];

		newspaperTitle.OnSetText (invasionData.finishDescription);
		
		if (loadedDravotix == null) {
			// The menu character is loaded from Resources and parented under dravotixMount, offset
			// downward and turned 180 degrees about Y.
			loadedDravotix = ComplexGuiUtilities.createGameObjectFromResources ("Prefabs/Characters/PlayerCharacter_Menu");
			loadedDravotix.transform.parent = dravotixMount;
			loadedDravotix.transform.localPosition = new Vector3 (0, -40, 0);
			loadedDravotix.transform.localEulerAngles = new Vector3(0,180,0);
			loadedDravotix.transform.localScale = Vector3.one;
			
			loadedDravotix.transform.localScale = new Vector3 (5, 5, 5);
			MotionAnimator motionAnimator = loadedDravotix.GetComponentInChildren<MotionAnimator> ();
			// Disabling the MotionAnimator and, below, the TouchRotator keeps the model in its win
			// pose instead of being driven by motion or touch.
			motionAnimator.enabled = false;
			
			loadedDravotix.GetComponentInChildren<Animation> ().Play ("player_win");
			// Delay sets the win animation's speed to 1 half a second after it starts playing.
			StartCoroutine("Delay");
			
			TouchRotator touchRotator = loadedDravotix.GetComponentInChildren<TouchRotator> ();
			touchRotator.enabled = false;
			
			// Applies the player's current character build to the spawned model through a
			// SendMessage call.
			loadedDravotix.SendMessage ("ConfigureDravotix", DravotixManager.Instance.GetCurrentDravotixBuild ());
			Transform mountGun = ComplexGuiUtilities.FindRecursively (loadedDravotix.transform, "mount_gun");

			// The gun mount is hidden only if it exists in the model.
			if (mountGun != null) {
				mountGun.gameObject.SetActive (false);
			} 

			// Puts the whole model on the HUD layer.
			ComplexGuiUtilities.SetLayerRecursively (loadedDravotix.gameObject, LayerMask.NameToLayer ("HUD"), true);
			ComplexGuiUtilities.SetLayerRecursively (loadedDravotix, LayerMask.NameToLayer ("HUD"), true);
		}
		StartCoroutine ("checkTutorials");
		SoundManager.Instance.playMusic (ResourceManager.Instance.Load ("audio/music/music_invasion_victory", true) as AudioClip, false);
	}

	IEnumerator Delay()
	{
		yield return new WaitForSeconds(0.5f);
		loadedDravotix.GetComponentInChildren<Animation>()["player_win"].speed = 1;
	}

	/// <summary>
	/// Restarts the damage check and retry prompt flow.
	/// </summary>
	void Refresh()
	{
		StartCoroutine ("wannaRetry");
	}

	/// <summary>
	/// Routes by button name; each check below is independent, and the retry branch only runs if
	/// the player can afford RETRY_BRICKS_COST.
	/// </summary>
	void OnGUIButtonClicked(GUIButton b) {
		if (b.name == "btn_Finish") {
			// get xp
			int oldLevel = AccountManager.Instance.Level;
			// The XP award is the invasion XP times (1 + victory bonus) times (1 + map bonus),
			// rounded up; for example 100 × 1.25 × 1.1 = 137.5, which gives 138.
			int xpToGain = Mathf.CeilToInt(RegimentRunner.Instance.xpGainedDuringInvasion * (1 + GameDataManager.Instance.floatConstants["INVASION_VICTORY_BONUS_AMOUNT"]) * (1 + MapManager.Instance.bonusXp));
			AccountManager.Instance.AddExperience(xpToGain);
			AccountManager.Instance.UpdateExperience(true);

			int newLevel = AccountManager.Instance.Level;

			// A level gain opens the level-up menu; otherwise pending unlocks are offered instead.
			if (newLevel > oldLevel) {
				LevelUpMenu lvlMenu = (Instantiate(ResourceManager.Instance.Load("Prefabs/Menus/levelup_menu", true)) as GameObject).GetComponent<LevelUpMenu>();
				lvlMenu.Init(newLevel);
			} else {
				AccountManager.Instance.TryBringUpUnlocks();
			}

			// District music is set here only when no LevelUpMenu exists in the scene.
			if (FindObjectOfType(typeof(LevelUpMenu)) == null) {
				// dravotix has leveled up, so he may be a veteran, so we do this
				(HUD.Instance as MapCustomizationHud).SetDistrictMusic();
			}

			// Each story-completion message is shown once, guarded by its own seen flag, which is
			// set right after the sequence is shown.
			if(MissionManager.Instance.hasCompletedMission("story_05_boss") &&
			   TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.POST_ZAPE_KILLED))
			{
				TutorialManager.Instance.showTutorialSequence ("oneOff_8_firstStoryArcCompleted", "IndependantPopup");
			    TutorialManager.Instance.setSeenTutorial (TutorialManager.TUTORIAL_STEPS.POST_ZAPE_KILLED, true);
			}
			if(MissionManager.Instance.hasCompletedMission("story_06_boss_stone") &&
			   TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.POST_BARON_STATUE_KILLED))
			{
				TutorialManager.Instance.showTutorialSequence ("oneOff_hauntedDistrictFinished", "IndependantPopup");
				TutorialManager.Instance.setSeenTutorial (TutorialManager.TUTORIAL_STEPS.POST_BARON_STATUE_KILLED, true);
			}

			
			string distNum = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
			if(MapManager.Instance.isDoingStoryMission)
			{
				OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent ("story", distNum, MapManager.Instance.currentInvasion.invasionId, string.Empty, "update", string.Empty);
			}
			else
			{
				OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent ("challenge", distNum, MapManager.Instance.currentInvasion.invasionId, string.Empty, "update", string.Empty);
			}
			
			OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent ("xp", string.Empty, string.Empty, string.Empty, "update", xpToGain.ToString());

			
			// The defence counter is incremented before the analytics summary below is sent.
			PlayerStateManager.Instance.Data.defenceNumber++;
			
			
			PersistantStateDataMapper thePlayerData = PlayerStateManager.Instance.GetDataMapper ();
			int grenades = AccountManager.Instance.GetCurrentCount("item_grenade");
			int firstAidKits = AccountManager.Instance.GetCurrentCount("item_firstAid");
			
			
			List<float> hp = new List<float>();
			List<float> thp = new List<float>();
			
			List<TargetablePlot> tpList = new List<TargetablePlot>(MapManager.Instance.targetablesRoot.GetComponentsInChildren<TargetablePlot>());
			// Plots are sorted by name so the health list keeps a stable order; a plot without a
			// DamagableBuilding records 0.
			tpList.Sort((TargetablePlot p1, TargetablePlot p2)=>{return p1.name.CompareTo(p2.name);});
			foreach(TargetablePlot p in tpList)
			{
				DamagableBuilding plotBuilding = p.GetComponentInChildren<DamagableBuilding>();
				if(plotBuilding != null)
				{
					hp.Add(plotBuilding.getCurrentHealth());
				}
				else
				{
					hp.Add(0);
				}
			}
			
			List<InstallableLocation> ILList = new List<InstallableLocation>(MapManager.Instance.targetablesRoot.GetComponentsInChildren<InstallableLocation>()); 
			ILList.Sort((InstallableLocation l1, InstallableLocation l2)=>{return l1.name.CompareTo(l2.name);});
			foreach(InstallableLocation i in ILList)
			{
				// Only locations whose name contains "Turret" add an entry, with 0 when they have
				// no DamagableBuilding.
				if(i.name.Contains("Turret"))
				{
					DamagableBuilding tb = i.GetComponentInChildren<DamagableBuilding>();
					if(tb != null)
					{
						thp.Add(tb.getCurrentHealth());
					}
					else
					{
						thp.Add(0);
					}
				}
			}
			
			Dictionary<string, object> result = new Dictionary<string, object>(){
				{"district", MapManager.Instance.name},
				{"defence_target", MapManager.Instance.targetedPlot},
				{"grenades", grenades},
				{"firstaid", firstAidKits},
				{"XP", xpToGain},
				{"coins", WinLoseIncrement.Instance.GetCoinsFromInvasion()},
				{"building_health", hp},
				{"turret_health", thp}
			};
			
			// Quitting takes precedence over death when setting the success field; if neither
			// happened it is "success".
			if(MissionManager.Instance.MissionWasQuit)
			{
				result.Add("success", "quit");
			}
			else if (PlayerCharacter.Instance.isDead)
			{
				result.Add("success", "died");
			}
			else
			{
				result.Add("success", "success");
			}
			
			// The event is labelled story only when the mission data exists; otherwise it is
			// labelled invasion.
			if(MapManager.Instance.isDoingStoryMission && MissionManager.Instance.getCurrentStoryMissionData() != null)
			{
				result.Add("defence_type", "story");
				result.Add("story_mission", MissionManager.Instance.getCurrentStoryMissionData().id);
			}
			else
			{
				result.Add("defence_type", "invasion");
			}
			
			UnityAgapPlugin.Instance.SendGeneralEvent("defence_ended", new object[]{thePlayerData, RegimentRunner.Instance}, result);
			
			MapManager.Instance.specialBuilding.StartUp();
			RatingsReview.Instance.CheckForRatings ();
			// Closing is handed to whichever component on this object handles ClosePopup.
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
		}
		
		// This path charges the full RETRY_BRICKS_COST regardless of isRetry and destroys the
		// popup at once. It does not do the mission reset, tutorial restore or repair shift that
		// wannaRetry's yes handler performs.
		if (b.name == "btn_Retry" && AccountManager.Instance.CanAffordBricksCost(GameDataManager.Instance.integerConstants["RETRY_BRICKS_COST"])) {
            PlayerStateManager.Instance.LoadAlternate();
			Debug.Log("Loaded alternate");

			InstallableLocation[] installableLocationArray = MapManager.Instance.GetComponentsInChildren<InstallableLocation>();
			foreach(InstallableLocation l in installableLocationArray)
			{
				l.ReInit();
				ComplexGuiUtilities.SetActiveIfNotNull(l.inRepairPrefab, false);
			}
			
			MapManager.Instance.targetablesRoot.BroadcastMessage("OnPlotIndicatorsChanged", string.Empty);
			MapManager.Instance.targetablesRoot.BroadcastMessage("BecomeNotATarget", SendMessageOptions.DontRequireReceiver);
			
			MapManager.Instance.updateCurrentInvasion(MapManager.Instance.isDoingStoryMission);
			
			if(MapManager.Instance.GetComponentInChildren<InvasionCone>() != null)
			{
				ComplexGuiUtilities.SetActiveIfNotNull(MapManager.Instance.GetComponentInChildren<InvasionCone>().gameObject, false);
			}
			
			MapManager.Instance.OnSwitchMode(MapMode.Shooting);

			AccountManager.Instance.UpdateBricks(-GameDataManager.Instance.integerConstants["RETRY_BRICKS_COST"], true);
	        Destroy(gameObject);
	    }
	}

	/// <summary>
	/// Waits until the end of the frame, then plays the named clip if the model has an Animation
	/// with that clip, and logs an error otherwise.
	/// </summary>
	IEnumerator waitAFrameThenPlayCharacterAnimation(GameObject loadedDravotix, string animationToPlay)
	{
		yield return new WaitForEndOfFrame();
		Animation loadedDravotixAnimation = loadedDravotix.GetComponentInChildren<Animation>();
		if(loadedDravotixAnimation != null)
		{
			if(loadedDravotixAnimation[animationToPlay] != null)
			{
				loadedDravotixAnimation.Play(animationToPlay);
			}
			else
			{
				Debug.LogError("we were requested to play the animation: "+animationToPlay+" on the character: "+invasionData.newspaperCharacter+" but it isn't installed there");
			}
		}
		else
		{
			Debug.LogError("we were requested to play the animation: "+animationToPlay+" on the character: "+invasionData.newspaperCharacter+" but the character doesn't have an Animation");
		}
	}

	/// <summary>
	/// Sets tutorial follow-up flags and may block the popup's buttons for four seconds.
	/// </summary>
	IEnumerator checkTutorials () {
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_BUILDING)) {
			// Retry stays disabled until the AFTER_BUILDING step has been seen.
			retryBtn.disable();
		}
		if(MapManager.Instance.FenceInstance != null) {
			// destroy original fence object so we don't waste memory
			Destroy(MapManager.Instance.FenceInstance);
		}
		// Marks the after-turret, after-store and after-building steps as seen once their matching
		// tutorial has been seen.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2)) {
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_TURRET, true);
		} 

		if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL)) { //Just saw it in the while going thru steps
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE, true);
		}
		
		if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2)) { //Just saw it
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_BUILDING, true);
		}

		// If the turret tutorial is still unseen, the buttons are blocked for four seconds and
		// then the tutorial arrow is shown; if only the store tutorial is unseen, they are just
		// blocked for four seconds.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL)) {
			btnBlocker.SetActive (true);
			yield return new WaitForSeconds(4);
			btnBlocker.SetActive (false);
			tutorialArrow.SetActive(true);
			tutorialArrow.SendMessage("setTutorialDetails", "tutorial_story_27|Popup", SendMessageOptions.DontRequireReceiver);
		} 
		else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL)) {
			btnBlocker.SetActive (true);
			yield return new WaitForSeconds(4);
			btnBlocker.SetActive (false);
		}
	}
}
