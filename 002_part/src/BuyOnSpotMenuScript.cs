/*
 * A store menu for one building slot on the map. setCurrentBuilding binds it to a building and its
 * installation location, highlights the slot and focuses the camera on it, then switches to the
 * tab for the slot's accepted building type. Each tab change fills the scroller with matching
 * installables, and Reset then refreshes the currency labels and check marks. Button clicks
 * delete, move, repair or speed up the bound building, and OnInstallBuilding swaps in a newly
 * bought one, sends analytics and closes the menu. While the menu is open, a timer repeating every
 * 0.1 seconds drives the tutorial popups.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Runtime;
using System.Collections.Generic;
using System.Linq;

public class BuyOnSpotMenuScript : StoreMenuBase
{		
	public TextProcessor repairPriceUp;
	public TextProcessor repairPricePress;
	public TextProcessor coinsTextProcessor;
	public TextProcessor bricksTextProcessor;

	/// <summary>
	/// Category used by GetBuildings to filter installables; setCurrentBuilding copies it from the
	/// slot's acceptable type.
	/// </summary>
	public Building.BUILDING_TYPE selectedBuildingCategory = Building.BUILDING_TYPE.NONE;
	
	Building currentBuilding = null;
	/// <summary>
	/// Looked up from the bound building's children and may be null; OnGUIButtonClicked reads it to
	/// block delete and move while the building is not healthy.
	/// </summary>
	DamagableBuilding damagableBuilding;
	InstallableLocation currentInstallationLocation = null;
	
	public DateTime upgradeStartDate;
	public TextProcessor timeText;
	
	public List<GameObject> uiElements = new List<GameObject>();
	private ClearRubblePopup rubbpop;
	
	//tut stuffs
	public GameObject tutorial0;
	public GameObject tutorial1;
	public GameObject tutorial11;
	public GameObject tutorial2;
	public GameObject tutorial3;
	public GameObject tutorial4;
	public GameObject tutorial41;
	public GameObject tutorial5;
	public GameObject tutorial6;
	public GameObject closeBtn;
	
	public BuildingContextHUD contextHUD;
	
	public bool buildTutorial = false;
	
	void Awake() {
		if(MapManager.Instance!=null)
		{
			MapManager.Instance.updateBuldingsList();
		}
	}

	protected override void Start () {
		base.Start();
		contextHUD = (HUD.Instance as MapCustomizationHud).BuildingContextHUD.GetComponent<BuildingContextHUD>();
		// Polls tutorials every 0.1 seconds from the first frame until that method cancels the
		// repeat.
		InvokeRepeating("tutorials", 0, .1f);	
	}
	
	/// <summary>
	/// Yields installables whose type equals selectedBuildingCategory, not the argument; the
	/// argument only decides whether each one is yielded as a new InstallableData built from the
	/// stored entry (TURRET) or as the stored entry itself.
	/// </summary>
	IEnumerable<InstallableData> GetBuildings(Building.BUILDING_TYPE newBuildingCategory)
	{
		foreach (KeyValuePair<string, InstallableData> curInstallableData in GameDataManager.Instance.installables) 
		{
			if(curInstallableData.Value.buildingType == selectedBuildingCategory)
			{
				if(newBuildingCategory == Building.BUILDING_TYPE.TURRET)
				{
					yield return new InstallableData(curInstallableData.Value);
				}
				else
				{
					yield return curInstallableData.Value;
				}
			}
		}
	}
	
	/// <summary>
	/// Must run before any tab change, because OnTabChanged, Reset and OnClose all read the
	/// building and location stored here. ChangeTab is called only for TURRET, DEFENSE_BUILDING and
	/// SUPPLY_BUILDING slots, so other slot types leave the store unpopulated.
	/// </summary>
	public void setCurrentBuilding(Building newCurrentBuilding, InstallableLocation newCurrentInstallationLocation){
		this.currentBuilding = newCurrentBuilding;
		this.currentInstallationLocation = newCurrentInstallationLocation;
		this.damagableBuilding = currentBuilding.GetComponentInChildren<DamagableBuilding>();
		
		if(CameraAutoFader.Instance != null)
		{
			CameraAutoFader.Instance.startFadingForWithMinAlpha(currentInstallationLocation.transform, 0);
		}
		
		currentInstallationLocation.addSelectionHighlight();
		
		selectedBuildingCategory = currentInstallationLocation.acceptableBuildingType;

		// Focus the camera on the installation location		
		currentInstallationLocation.focusCameraOnUs();
		
		// Both branches send the same "view" event and differ only in the dialog name.
		if(currentInstallationLocation.acceptableBuildingType==Building.BUILDING_TYPE.TURRET){
			string district = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
			OmnitureUtilities.Instance.OmnitureUIEvent("turret_dialog", district, newCurrentBuilding.transform.parent.name, "view");
		} else {
			string district = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
			OmnitureUtilities.Instance.OmnitureUIEvent("building_dialog", district, newCurrentBuilding.transform.parent.name, "view");
		}
		
		switch(currentInstallationLocation.acceptableBuildingType)
		{
			case Building.BUILDING_TYPE.TURRET:
				this.ChangeTab("Turrets");
				break;
			case Building.BUILDING_TYPE.DEFENSE_BUILDING:
				this.ChangeTab("DefenseBuildings");
				break;
			case Building.BUILDING_TYPE.SUPPLY_BUILDING:
				this.ChangeTab("SupplyBuildings");
				break;
		}
	}

    /// <summary>
    /// An item is listed when the player level is at least its minLevel minus
    /// SHOP_VIS_LEVELS_BUILDINGS. For example, with minLevel 10 and the constant at 2, it appears
    /// from level 8. Items are sorted by shopOrder before populating.
    /// </summary>
    protected override void OnTabChanged(string tabName)
    {
        this.PopulateStore<InstallableData>(
			this.GetBuildings(currentInstallationLocation.acceptableBuildingType).Where(x => AccountManager.Instance.Level >= x.minLevel - GameDataManager.Instance.integerConstants["SHOP_VIS_LEVELS_BUILDINGS"]).OrderBy(installable => installable.shopOrder).ToList(), 
			false
		);  
        foreach (Tabs curTab in this.tabs)
        {
            if (curTab.name == tabName)
            {
                curTab.button.setOn();
                break;
            }
        }
    }

    protected override void OnPopulateComplete()
    {
        this.Reset();
    }
	
	private void Reset()
	{		
		coinsTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(AccountManager.Instance.Coins));
		bricksTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(AccountManager.Instance.Bricks));
		
		foreach (GameObject curGameObject in this.purchasableItemsScroller.Entries) 
		{
			InstallableOptionDisplayScript curInstallableOptionDisplayScript = curGameObject.GetComponent<InstallableOptionDisplayScript>();

			// Clears the check mark on every entry except the one whose id matches the current
			// building, which the next test turns on. Only the first test checks for a null
			// checkMark.
			if (curInstallableOptionDisplayScript.checkMark != null && curInstallableOptionDisplayScript.installableData.id != this.currentBuilding.ourData.id)
			{
				curInstallableOptionDisplayScript.checkMark.SetActive(false);
			}
			
			if (curInstallableOptionDisplayScript.installableData.id == this.currentBuilding.ourData.id)
			{
				curInstallableOptionDisplayScript.checkMark.SetActive(true);
			}
			
			// The second argument is true unless the current building is an INSTALLABLE_MOUNT.
			curInstallableOptionDisplayScript.OnBuildingInstalled(this.currentBuilding.ourData, this.currentBuilding != null && this.currentBuilding.ourType!=Building.BUILDING_TYPE.INSTALLABLE_MOUNT);
		}
	}
	
	private double getTimeLeft(DateTime upgradeEndTime, TimeSpan timeTillRepaired){
		// Returns the seconds from the server's UTC time to upgradeEndTime, so the result is
		// negative once that time has passed.
		return (upgradeEndTime - WebRequestManager.Instance.ServerTime.ToUniversalTime()).TotalSeconds;
	}
	
	protected override void OnClose()
	{
		// Tutorial arrows on the HUD are destroyed here only after their tutorial step is marked
		// seen.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL)){
			Destroy((HUD.Instance as MapCustomizationHud).tutorialStep8);
		}
		
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_TURRET)){
				Destroy((HUD.Instance as MapCustomizationHud).tutorialStep6);
		}
		
		// Undoes what setCurrentBuilding and the preview did: highlight, camera position and
		// fading, and restores the installable arrows.
		currentInstallationLocation.removeSelectionHightlight();
		MapManager.Instance.returnCameraToRigParent();
		MapManager.Instance.AddInstallableArrows();
		currentInstallationLocation.unpreviewBuilding();
		
		if(CameraAutoFader.Instance != null)
		{
			CameraAutoFader.Instance.stopFading();
		}
		
		if(DravotixStoreMenu.Instance != null)
		{
			DravotixStoreMenu.Instance.checkForBuyOnSpot = false;
		}
	}

	protected override void OnGUIButtonClicked(GUIButton b) 
	{
		base.OnGUIButtonClicked(b);

		// Check to see if the damagable building is damaged, because if it is we shouldn't let them delete it or move it, because it wouldn't show up in the right location then.
		if(damagableBuilding != null && damagableBuilding.data.currentBuildingState!=BuildingState.HEALTHY)
		{
			// Delete and move stop here with a notice popup whenever the building's state is
			// anything other than HEALTHY.
			switch (b.name) {
			case "btn_delete":
				GenericNoticePopupMenu.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleLocalizedReplace("loc_XXX_is_Damaged", currentInstallationLocation.currentBuilding.ourData.localizationKey), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("You must repair the building before you can delete it."), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("OK"), GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
				return;
			case "btn_move":
				GenericNoticePopupMenu.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleLocalizedReplace("loc_XXX_is_Damaged", currentInstallationLocation.currentBuilding.ourData.localizationKey), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Before you can move the building you must repair it."), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("OK"), GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
				return;
			}
		}
		
		switch (b.name) {
		case "btn_delete":
			YesNoPopupMenuScript newDeletePopup = YesNoPopupMenuScript.makeNewPopup(LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithReplace("Delete XXX ?", currentInstallationLocation.currentBuilding.ourData.localizationKey), "Are you sure you want to delete this building?", "Yes", "No");
			// Only on Yes: destroys the building, closes the menu, saves player state, then runs
			// Reset.
			newDeletePopup.yesButtonPressed += () => {
				
				currentBuilding.GetComponentInChildren<DamagableBuilding>().DestroyBuilding();
				
				Close();
	
				PlayerStateManager.Instance.Save();
				
				this.Reset();
	
			};
			
			break;
		case "btn_move":
	
	
			// StartMove is broadcast to every component under MapManager that has that method.
			MapManager.Instance.BroadcastMessage("StartMove", currentInstallationLocation);	
			
			// Save the current state of things in case the player cancels the move
			CancelPopupPrefab cancelPopupScript = CancelPopupPrefab.makeNewCancelPopup();
	
			// Cancelling stops the move and opens a fresh menu bound to the same building and
			// location, because this one closes right below.
			cancelPopupScript.cancelButtonPressed += () => {
				MapManager.Instance.BroadcastMessage("StopMove");
				
				BuyOnSpotMenuScript newBuyOnSpot = GameDataManager.menuBuyOnSpot.createGameObjectAndGetComponent<BuyOnSpotMenuScript>();
				newBuyOnSpot.setCurrentBuilding(currentBuilding, currentInstallationLocation);
			};
		
			Close();
	
			break;
		case "btn_repair":
			// While a repair is already running, the button offers a brick speed-up instead.
			// Otherwise it charges the coin repair cost, or opens the coin treasury when the
			// player cannot afford it.
			if(damagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
			{
				this.FinishRepair();
			} else {
				int repairCost = damagableBuilding.getCurrentRepairCost();
				if(AccountManager.Instance.CanAffordCoinsCost(repairCost)){
					AccountManager.Instance.UpdateCoins(-repairCost, true);
					damagableBuilding.OnStartRepair();
				} else {
					DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
				}
			}
			break;
		case "btn_finish":
	
			// Speed-up is offered only while repairing or clearing rubble; any other state does
			// nothing.
			if(damagableBuilding.data.currentBuildingState == BuildingState.REPAIRING || damagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
			{
				this.FinishRepair();
			}
			break;
	
		}
		
	}

	/// <summary>
	/// Any existing building whose type is not NONE is sold first. The new one is installed, and
	/// currentBuilding is re-read from the location because installBuilding replaces it there.
	/// </summary>
	private void OnInstallBuilding(InstallableData data) {
		
		if (currentBuilding != null && currentBuilding.ourType != Building.BUILDING_TYPE.NONE) {
			currentInstallationLocation.sellBuilding();
		}

		currentInstallationLocation.installBuilding(data, true, true);
		
		currentBuilding = currentInstallationLocation.currentBuilding;

		if(currentBuilding.GetComponentInChildren<DamagableBuilding>() != null)
		{
			
			currentBuilding.GetComponentInChildren<DamagableBuilding>().OnConstructionStart();
			
		}
		
		// Reopens the context HUD on the new building so the player sees its actions right after
		// buying.
		currentBuilding.contextHUD = contextHUD;
		
		Reset();
		currentInstallationLocation.ShiftToBuilding();
		
		
		contextHUD.animation.Play("context_menu_intro");
		contextHUD.CleanUp();
		contextHUD.parentInstallableLocation = currentInstallationLocation;
		currentInstallationLocation.addSelectionHighlight();
		contextHUD.init(currentBuilding);
		contextHUD.isContextUp = true;
		contextHUD.buttonPressed = true;
		
		// Analytics
		PersistantStateDataMapper dataMapper = PlayerStateManager.Instance.GetDataMapper();
		object[] parameters = { data, dataMapper };
		string constructionType = string.Empty;
		if (data.buildingType == Building.BUILDING_TYPE.TURRET)
			constructionType = "turret";
		else
			constructionType = "building";
		
		Dictionary<string, object> omnitureOptional;
		
		// Prices are logged as negative numbers, so 200 coins is sent as -200.
		omnitureOptional = new Dictionary<string, object>{
				{"location", currentInstallationLocation.LocationName},
				{"district", currentInstallationLocation.MapName},
				{"coins", -(data.coinsPrice)},
				{"bricks", -(data.bricksPrice)},
				{"construction_type", constructionType}
			};
		
		// One flag per Building found under MapManager, in GetComponentsInChildren order, true
		// where that building is rubble; the list goes under the map name plus "_rubble".
		List<bool> rubbleOptions = new List<bool>();
		foreach (Building building in MapManager.Instance.GetComponentsInChildren<Building>()) {
			rubbleOptions.Add(building.isRubble());
		}
		omnitureOptional.Add(currentInstallationLocation.MapName+"_rubble", rubbleOptions);
		
		UnityAgapPlugin.Instance.SendGeneralEvent("construction_start", parameters, omnitureOptional);
		StartCoroutine(HandleBuildingAnims(currentBuilding));
		
		Close();
	}
	
	public IEnumerator HandleBuildingAnims(Building building)
	{
		// Rubble-start, empty and turret types get no birth animation or stomp effect.
		if( building.ourType != Building.BUILDING_TYPE.RUBBLE_START && 
			building.ourType != Building.BUILDING_TYPE.NONE &&
			building.ourType != Building.BUILDING_TYPE.TURRET)
		{
			// Waits for the duration returned by PlayAnimationForwards before the particles fire.
			yield return new WaitForSeconds(building.GetComponentInChildren<Animation>().PlayAnimationForwards("building_birth"));
		
			// Particles
			
			currentInstallationLocation.stateManager.stompFX.gameObject.SetActive(true);
			currentInstallationLocation.stateManager.stompFX.Play();
			currentInstallationLocation.stateManager.stompFX.gameObject.SetActive(false);	
		}
	}
	
	/// <summary>
	/// Marks the store for a buy-on-spot recheck and asks each entry to refresh. Nothing happens
	/// when there is no DravotixStoreMenu.
	/// </summary>
	public void RefreshItems()
	{
		
		if(DravotixStoreMenu.Instance != null)
		{
			DravotixStoreMenu.Instance.checkForBuyOnSpot = true;
			
			foreach(GameObject curGameObject in purchasableItemsScroller.Entries)
			{
				// DontRequireReceiver lets entries with no Refresh method be skipped without an
				// error.
				curGameObject.SendMessage("Refresh", SendMessageOptions.DontRequireReceiver);
			}
			
		}
	}
	
	private void OnStartPreview(InstallableData data) {
		currentInstallationLocation.previewBuilding(data);
	}
	
	private void OnEndPreview() {
		currentInstallationLocation.unpreviewBuilding();
	}
	
	
	/// <summary>
	/// Hides this menu while the brick speed-up popup is up, and shows it again on Yes or No. When
	/// the player can't afford it, no popup opens and the menu shows again at once.
	/// </summary>
	private void FinishRepair()
	{
		DamagableBuilding currentBuildingDamagableBuilding = currentBuilding.GetComponentInChildren<DamagableBuilding>();
		if(currentBuildingDamagableBuilding == null)
		{
			Debug.LogError("Not sure how we got here but we are in FinishRepair and our building doesn't have a DamagableBuilding on it.");
			return;
		}
		
		double timeLeft = currentBuildingDamagableBuilding.TimeUntilRepaired;
		
		// The brick price comes from the seconds left until the repair completes.
		int brickCostToSpeedUp = AccountManager.Instance.GetBrickPriceToSpeedUp(timeLeft);
		
		// The menu stays hidden until the player answers, or until the affordability check fails.
		this.gameObject.SetActive(false);
		
		if(AccountManager.Instance.CanAffordBricksCost(brickCostToSpeedUp))
		{
			YesNoPopupMenuScript newYesNoPopup;
			// A cost of 0 or 1 uses the fixed one-brick text, so a cost of 0 still reads "Spend 1
			// brick".
			if(brickCostToSpeedUp <= 1)
			{
				newYesNoPopup = YesNoPopupMenuScript.makeNewPopup("Quick Repair?", "Spend 1 brick to complete repairs?", "Yes", "No");
			}
			else
			{
				newYesNoPopup = YesNoPopupMenuScript.makeNewPopup("Quick Repair?", LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithSingleLocalizedReplaceFromKey("Spend XXX bricks to complete repairs?", brickCostToSpeedUp.ToString()), "Yes", "No");
			}

			newYesNoPopup.yesButtonPressed += () => {
				this.gameObject.SetActive(true);
				// Charges the quoted bricks, tells every component on the building to finish
				// repairing, then runs the close cleanup directly.
				AccountManager.Instance.UpdateBricks(-brickCostToSpeedUp, true);
				currentBuilding.BroadcastMessage("OnFinishRepair");
				this.OnClose();
			};
			
			newYesNoPopup.noButtonPressed += () => {
				this.gameObject.SetActive(true);
			};
		}
		else
		{
			this.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// A GameObject that has been destroyed tests false, so each branch moves on to the next popup
	/// once the previous tutorial object is gone.
	/// </summary>
	private void tutorials()
	{
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL)){
			purchasableItemsScroller.enabled = false;
			closeBtn.SetActive(false);
		}
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL))
		{
			// While MID_TURRET is unseen, tutorial6 shows. The tutorial3 branch marks MID_TURRET
			// seen, so later ticks show tutorial3 again and again.
			if(tutorial6 && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_TURRET))
			{
				tutorial6.SetActive(true);
				tutorial6.SendMessage("setTutorialDetails", "tutorial_story_46b|Popup", SendMessageOptions.DontRequireReceiver);
			}
			else if(tutorial3)
			{
				tutorial3.SetActive(true);
				tutorial3.SendMessage("setTutorialDetails", "tutorial_story_47|Popup", SendMessageOptions.DontRequireReceiver);
				AccountManager.Instance.destroyTurretTutorial=true;
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_TURRET, true);
			}
		}
		else if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
		{
			if(tutorial0 && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_BUILDING1))
			{
				tutorial0.SetActive(true);
				tutorial0.SendMessage("setTutorialDetails", "tutorial_story_41|Popup", SendMessageOptions.DontRequireReceiver);
			}
			else if(tutorial1 && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_BUILDING2))
			{
				tutorial1.SetActive(true);
				tutorial1.SendMessage("setTutorialDetails", "tutorial_story_41a|Popup", SendMessageOptions.DontRequireReceiver);
				// Showing tutorial1 marks MID_BUILDING1 seen, so tutorial0 is not chosen again.
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_BUILDING1, true);
			}
			else if(tutorial5)
			{
				tutorial5.SetActive(true);
				tutorial5.SendMessage("setTutorialDetails", "tutorial_story_40|Popup", SendMessageOptions.DontRequireReceiver);
			}
			else if(tutorial11)
			{
				tutorial11.SetActive(true);
				tutorial11.SendMessage("setTutorialDetails", "tutorial_story_42|Popup", SendMessageOptions.DontRequireReceiver);
				AccountManager.Instance.destroyBuildTutorial=true;
				// This is the only place that stops the repeating poll started in Start.
				CancelInvoke("tutorials");
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_BUILDING2, true);
			}
		}
	}
}
