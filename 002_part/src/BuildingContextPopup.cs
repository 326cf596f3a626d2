/*
 * Shows a context popup for one selected building and picks which action panel to show (rubble
 * clearing, general building actions or turret actions) from the building's type and damage state.
 * Awake reads the rubble clear cost and publishes the static instance, and init must follow before
 * any button is used. Clicks charge coins, start clearing or repairing on the building's
 * DamagableBuilding, and hand over to a coroutine that polls the remaining time until the work
 * ends. Finishing early goes through a brick-priced prompt. closePopup drops the selection
 * highlight from the enclosing InstallableLocation and destroys the popup, while a second
 * coroutine steps through two tutorial hints.
 */
using UnityEngine;
using System.Collections;

public class BuildingContextPopup : MonoBehaviour {

	
	/// <summary>
	/// Set in Awake to the most recently awakened popup.
	/// </summary>
	private static BuildingContextPopup instance;
	public static BuildingContextPopup Instance { get { return instance; } }
	
	//buttons
	public GameObject finishedButton;
	public GameObject clearButton;
	//labels
	public TextProcessor clearCostText;
	public TextProcessor timeText;
	public GUIStatusBar finishTimeStatusBar;
	//tutorial steps
	public GameObject tutorial1;
	public GameObject tutorial2;
	public GameObject tutorial11;
	public GameObject tutorial21;
	public GameObject tutorial3;
	
	private Building currentBuilding;
	private DamagableBuilding currentDamagableBuilding;
	private InstallableLocation parentInstallableLocation;
	/// <summary>
	/// Coins charged per rubble clear, read once in Awake and shown in clearCostText by init.
	/// </summary>
	private int clearCost;

	public GameObject ClearRubble;
	public GameObject BuildingContext;
	public GameObject TurretContext;

	public GameObject repairButton;
	public GameObject finishButton;
	public TextProcessor displayText;

	private void Awake()
	{
		// Awake has to run before init so that clearCost is set before init formats it into the
		// label.
		clearCost = GameDataManager.Instance.integerConstants["RUBBLE_CLEAR_COST"];
		instance = this;
	}

	/// <summary>
	/// Sets up the popup for the tapped building. currentDamagableBuilding is dereferenced in the
	/// panel checks without a null test, so the building needs a DamagableBuilding child for init
	/// to get through.
	/// </summary>
	public void init (Building currentBuilding)
	{
		this.currentBuilding = currentBuilding;
		this.currentDamagableBuilding = this.currentBuilding.GetComponentInChildren<DamagableBuilding>();
		
		// Walks the building's ancestors to find its slot. The result may be null, and both later
		// uses of it check for that.
		this.parentInstallableLocation = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(this.currentBuilding);
		
		if (currentBuilding.ourData.displayName != null)
		{
			this.displayText.OnSetTextNoLocalizing(currentBuilding.ourData.displayName);
		}
		else
		{
			this.displayText.OnSetTextNoLocalizing(string.Empty);
		}
		
		// All three panels are hidden first so the checks below start from a known state. More
		// than one can then be enabled: a DESTROYED turret shows both ClearRubble and
		// TurretContext, while a DESTROYED ordinary building shows ClearRubble only, because the
		// next test excludes DESTROYED.
		this.ClearRubble.SetActive(false);
		this.BuildingContext.SetActive(false);
		this.TurretContext.SetActive(false);
		
		if(this.currentBuilding.ourData.buildingType == Building.BUILDING_TYPE.RUBBLE_START || this.currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE || this.currentDamagableBuilding.data.currentBuildingState == BuildingState.DESTROYED)
		{
			this.ClearRubble.SetActive(true);
		}
		// General actions appear only for buildings that are not turrets, gem generators or
		// rubble, and that are not in any construction or clearing state.
		if(this.currentBuilding.ourType != Building.BUILDING_TYPE.TURRET && 
			this.currentBuilding.ourType != Building.BUILDING_TYPE.GEM_GENERATOR && 
			this.currentBuilding.ourType != Building.BUILDING_TYPE.RUBBLE_START && 
			this.currentDamagableBuilding.data.currentBuildingState != BuildingState.CLEARING_RUBBLE && 
			this.currentDamagableBuilding.data.currentBuildingState != BuildingState.CONSTRUCTING && 
			this.currentDamagableBuilding.data.currentBuildingState != BuildingState.DESTROYED && 
			this.currentDamagableBuilding.data.currentBuildingState != BuildingState.FINISHED_CONSTRUCTING)
		{
			this.BuildingContext.SetActive(true);
			
			// Repair stays enabled only while current health is below starting health.
			if(this.currentDamagableBuilding.data.currentHealth >= this.currentDamagableBuilding.data.startingHealth)
			{
				this.BuildingContext.transform.FindChild("btn_repair").GetComponentInChildren<GUIButton>().disable();
			}
		}
		if(this.currentBuilding.ourType == Building.BUILDING_TYPE.TURRET && this.currentDamagableBuilding.data.currentBuildingState != BuildingState.CONSTRUCTING && this.currentDamagableBuilding.data.currentBuildingState != BuildingState.FINISHED_CONSTRUCTING)
		{
			this.TurretContext.SetActive(true);
			
			// Same rule as the general panel: at full health, for example 100 of 100, repair is
			// disabled.
			if(this.currentDamagableBuilding.data.currentHealth >= this.currentDamagableBuilding.data.startingHealth)
			{
				this.TurretContext.transform.FindChild("btn_repair").GetComponentInChildren<GUIButton>().disable();
			}
		}
		
		if(this.parentInstallableLocation != null)
		{
			this.parentInstallableLocation.addSelectionHighlight();
		}
		
		this.clearCostText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.clearCost));
		// A building that is already clearing rubble goes straight to the countdown view.
		// Otherwise the clear button is shown with its cost.
		if (currentDamagableBuilding != null && currentDamagableBuilding.isClearingRubble())
		{
			StartCoroutine("updateFinishButtonState");
		}
		else
		{
			finishedButton.gameObject.SetActive(false);
			clearButton.gameObject.SetActive(true);
		}
		
		StartCoroutine("tutorials");
	}
	
	/// <summary>
	/// Swaps the clear button for the finish button, then every 0.3 s refreshes the status bar and
	/// time label from TimeUntilRepaired. The bar gets remaining over total time, so 30 s left of
	/// 120 sets it to 0.25. When the time runs out, the popup closes and the building menu opens on
	/// the slot found up front.
	/// </summary>
	private IEnumerator updateFinishButtonState()
	{
		finishedButton.gameObject.SetActive(true);
		clearButton.gameObject.SetActive(false);
		InstallableLocation curInstallableLocation = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(currentBuilding);
		// The loop stops once currentBuilding is destroyed or the remaining time is zero or less.
		while (currentBuilding != null && currentDamagableBuilding.TimeUntilRepaired > 0)
		{
			finishTimeStatusBar.updateCompletionStatus((float)(currentDamagableBuilding.TimeUntilRepaired/currentDamagableBuilding.TotalTimeToRepair));
			timeText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(currentDamagableBuilding.TimeUntilRepaired, 2, 4));
			yield return new WaitForSeconds(0.3f);
		}
		closePopup();
		curInstallableLocation.OpenBuildingMenu();
	}
	
	/// <summary>
	/// Works on press rather than click: pressing the element named blocker closes the popup.
	/// </summary>
	public void OnGUIButtonPressed(GUIButton b){
		switch(b.name){
		case "blocker":
			closePopup();
			break;
		}
	}
	
	public void OnGUIButtonClicked(GUIButton b) 
	{
		Debug.Log("You clicked : "+b.name);
		switch(b.name)
		{
		// Coins are deducted before clearing starts. If the player can't afford the cost, the coin
		// treasury opens instead and nothing else changes.
		case "btn_clearrubble":
			if(AccountManager.Instance.CanAffordCoinsCost(clearCost))
			{
				AccountManager.Instance.UpdateCoins(-clearCost, true);
				this.currentDamagableBuilding.OnStartRubbleClear();
				StartCoroutine("updateFinishButtonState");
				// Destroying tutorial1 also ends the first wait loop in tutorials, which then
				// moves on to the second hint.
				if(tutorial1)
					GameObject.Destroy(tutorial1);
			}
			else
				DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
			break;
		case "btn_finishclearing":
			// The clear finishes only when the finish-now popup, which is given the remaining
			// time, is confirmed. tutorial2 is removed right away whatever the answer.
			FinishNowMenuPopupScript.makeNewPopup(currentDamagableBuilding.TimeUntilRepaired).confirmButtonPressed+= delegate() {
				this.currentDamagableBuilding.FinishClear();
				closePopup();
			};
			if(tutorial2)	//removes the second tutorial
				GameObject.Destroy(tutorial2);
			break;
		// Delete and move are refused here with a notice, and the title is filled from the
		// building's localization key.
		case "btn_delete":
			GenericNoticePopupMenu.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleLocalizedReplace("loc_XXX_is_Damaged", currentBuilding.ourData.localizationKey),
			                                    LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("You must repair the building before you can delete it."),
												LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("OK"), GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
			break;
		case "btn_move":
			GenericNoticePopupMenu.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleLocalizedReplace("loc_XXX_is_Damaged", currentBuilding.ourData.localizationKey),
			                                    LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Before you can move the building you must repair it."),
												LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("OK"), GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
			break;
		case "btn_remove":
			YesNoPopupMenuScript yesNoPopup = YesNoPopupMenuScript.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithReplace("Delete XXX ?",currentBuilding.ourData.displayName),
				LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Are you sure you want to delete this building?"),
				LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Yes"), 
				LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("No"));
			// Deletion happens only on Yes, and player state is saved straight after so that the
			// removal persists.
			yesNoPopup.yesButtonPressed+= delegate() {
				currentBuilding.GetComponentInChildren<DamagableBuilding>().DestroyBuilding();
				PlayerStateManager.Instance.Save();
			};
			
			break;
		case "btn_repair":
			// While a repair is running, this button acts as finish-early. Otherwise it charges
			// the current repair cost in coins, swaps repair for finish, starts the repair and
			// then starts the countdown.
			if(this.currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
			{
				this.FinishRepair();
			}
			else
			{
				int repairCost = this.currentDamagableBuilding.getCurrentRepairCost();
				
				if(AccountManager.Instance.CanAffordCoinsCost(repairCost))
				{
					AccountManager.Instance.UpdateCoins(-repairCost, true);
					
					this.repairButton.gameObject.SetActive(false);
					this.finishButton.gameObject.SetActive(true);
					
					this.currentDamagableBuilding.OnStartRepair();
					
					StartCoroutine("updateFinishButtonState");
				}
				else
				{
					DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
				}
			}
			break;
		case "btn_finish":
			// Finishing early is offered only while repairing or clearing rubble. In other states
			// the click does nothing.
			if(this.currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING || this.currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
			{
				this.FinishRepair();
			}
			break;
		}
	}
	
	/// <summary>
	/// The highlight is removed before Destroy. Unity defers Destroy to the end of the frame, so
	/// the tutorial check below still runs.
	/// </summary>
	void closePopup (){
		if (parentInstallableLocation != null)
			{
				parentInstallableLocation.removeSelectionHightlight();
			}
		Destroy(this.gameObject);
		
		// Between the rubble and build tutorials, the HUD's tutorialStep7 is removed too. The cast
		// needs HUD.Instance to be a MapCustomizationHud and throws otherwise.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) &&
			TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
		{
			Destroy(((MapCustomizationHud)HUD.Instance).tutorialStep7);
		}
	}
	
	/// <summary>
	/// Runs only if the rubble tutorial hasn't been seen. It shows the first hint and polls each
	/// frame until a clear click destroys tutorial1, then shows the second hint until a finish
	/// click destroys tutorial2. The details strings go to setTutorialDetails, and no receiver is
	/// required.
	/// </summary>
	IEnumerator tutorials()
	{
		if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL))
		{
			tutorial1.SetActive(true);
			tutorial11.SetActive(true);
			tutorial11.SendMessage("setTutorialDetails", "tutorial_story_17|Popup", SendMessageOptions.DontRequireReceiver);
			while(tutorial1 != null)
			{
				yield return new WaitForEndOfFrame();
			}
			
			Destroy (tutorial11);
			tutorial2.SetActive(true);
			tutorial21.SetActive(true);
			tutorial21.SendMessage("setTutorialDetails", "tutorial_story_18|Popup", SendMessageOptions.DontRequireReceiver);
			while(tutorial2 != null)
			{
				yield return new WaitForEndOfFrame();
			}
			
			Destroy (tutorial21);
		}
	}
	
	/// <summary>
	/// Prices the remaining time in bricks and hides the popup while the prompt is open, showing it
	/// again on either answer. Yes spends the bricks, hides the finish button and broadcasts
	/// OnFinishRepair through the building.
	/// </summary>
	private void FinishRepair()
	{
		// A missing component here only logs an error.
		DamagableBuilding damagableBuilding = currentBuilding.GetComponentInChildren<DamagableBuilding>();
		if (null == damagableBuilding)
		{
			Debug.LogError("Not sure how we got here but we are in FinishRepair and our building doesn't have a DamagableBuilding on it.");
		}
		else
		{
			double timeUntilFinished = damagableBuilding.TimeUntilRepaired;
			int brickCostToSpeedUp = AccountManager.Instance.GetBrickPriceToSpeedUp(timeUntilFinished);
			
			this.gameObject.SetActive(false);
			// If the player can't afford the bricks, the popup reappears at once with no prompt.
			if (AccountManager.Instance.CanAffordBricksCost(brickCostToSpeedUp))
			{
				YesNoPopupMenuScript prompt;
				
				// A cost of 0 or 1 uses fixed singular text. A cost of 5 fills XXX with "5".
				if (brickCostToSpeedUp <= 1)
				{
					prompt = YesNoPopupMenuScript.makeNewPopup("Quick Repair?", "Spend 1 brick to complete repairs?", "Yes", "No");
				}
				else
				{
					prompt = YesNoPopupMenuScript.makeNewPopup("Quick Repair?", LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithSingleLocalizedReplaceFromKey("Spend XXX bricks to complete repairs?", brickCostToSpeedUp.ToString()), "Yes", "No");
				}
				
				prompt.yesButtonPressed+= delegate() {
						this.gameObject.SetActive(true);
						AccountManager.Instance.UpdateBricks(-brickCostToSpeedUp, true);
						this.finishButton.gameObject.SetActive(false);
						
						currentBuilding.BroadcastMessage("OnFinishRepair");
				};
					
				prompt.noButtonPressed+= delegate() {
					this.gameObject.SetActive(true);
				};
			}
			else
			{
				this.gameObject.SetActive(true);
			}
		}
		
	}
}
