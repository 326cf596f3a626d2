/*
 * Drives one store entry for a building or turret. Initialize stores the InstallableData, loads
 * its two icon textures and then calls Refresh, which fills in the name, prices, stat pips and
 * level lock and picks the locked or unlocked layout. Clicks arrive in OnGUIButtonClicked, which
 * unlocks, upgrades, finishes or buys by changing the account balance, sending analytics and
 * messaging parent objects through SendMessageUpwards. A turret upgrade runs as a coroutine that
 * polls the remaining time every frame and then restores the upgrade controls. OnBuildingInstalled
 * records whether the target location is occupied, and that decides whether buying first asks to
 * replace.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class InstallableOptionDisplayScript : StoreItem
{
	public InstallableData installableData;
	public TextProcessor displayNameFieldTextProcessor;
	public TextProcessor displayPriceFieldTextProcessor;
	public TextProcessor displayPriceField_UpTextProcessor;
	public TextProcessor upgradeCostTextProcessor;
	public TextProcessor upgradeCost_PressTextProcessor;
	public TextProcessor upgradeDescriptionField;
	public GUITickBar powerBar;
	public GUITickBar speedBar;
	public TextProcessor descriptionText;
	public TextProcessor maxDescriptionText;
	public Renderer icon;
	public GameObject mysteryIconBuilding;
	public GUIButton buyButton;
	public GUIButton replaceButton;
	public GUIButton upgradeButton;
	public GUIButton finishButton;
	public GameObject unlockButton;
	public GameObject previewButton;
	public GameObject coin;
	public GameObject brick;
	public GameObject upgradeCoin;
	public GameObject upgradeCoin_Press;
	public GameObject upgradeBrick;
	public GameObject upgradeBrick_Press;
	public TextProcessor buyText;
	public GameObject lockButton;
	public TextProcessor lockButtonLevelTextField;
	/// <summary>
	/// Starts true. displayAsUnlocked clears it for turrets, and HandleCoinOmniture reads it to tag
	/// spends as building_purchase or turret_purchase.
	/// </summary>
	private bool isBuilding = true;
	/// <summary>
	/// Data of the building already at the location, set by OnBuildingInstalled; its
	/// localizationKey fills the "Replace XXX with YYY?" prompt.
	/// </summary>
	private InstallableData locationData;
	private bool hasBuilding = false;
	
	public TextProcessor unlockPrice;
	public GameObject unlockBricksIcon;
	public GameObject unlockCoinsIcon;
	
	/// <summary>
	/// Swapped onto price text renderers to show whether the player can pay; each swap is followed
	/// by updateFontForCurrentLanguage on the same text.
	/// </summary>
	public Material cantAffordMaterial;
	public Material originalCostMaterial;
	
	public GameObject upgradeState;
	public GameObject checkMark;
	public GameObject lockedState;
	public GameObject unlockedState;
	public GameObject maxedState;
	
	public GameObject maxCount;
	public TextProcessor currentCount;
	public GameObject tinyYellows;
	
	/// <summary>
	/// Set by Initialize. When true, Refresh keeps the preview button while the player is under the
	/// minimum level, and unlocked turrets resume or finish their upgrade timer.
	/// </summary>
	private bool isDravotixStore;
	
	public void Initialize(InstallableData data, bool inDravotixStore = false)
	{
		installableData = data;
		this.isDravotixStore = inDravotixStore;
		
		// Textures load from "Icons/" plus iconIdentifier; the mystery variant appends "_m", so an
		// identifier "abc" loads "Icons/abc" and "Icons/abc_m".
		icon.material.mainTexture = ResourceManager.Instance.Load("Icons/"+installableData.iconIdentifier, true) as Texture2D;
		mysteryIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/"+installableData.iconIdentifier+"_m", true) as Texture2D;

		if(inDravotixStore)
		{
		    // Unity destroys objects at the end of the frame, so the Refresh call below still sees
		    // buyButton as non-null and fills its price text once.
		    Destroy(buyButton.gameObject);
		}
		
		Refresh();
	}
	
	override protected void Refresh()
	{
		// Turrets skip the per-building cap and the drop icons.
		if(installableData.buildingType != Building.BUILDING_TYPE.TURRET)
		{
			/* NEW BUILDING LIMIT*/
			int maxCount = 2;
			int currCount = 0;
			// Counts the map buildings with this item's id. Once the count reaches 2, the unlocked
			// layout is removed and the maxed state is shown with its button disabled; a third
			// match repeats the same steps.
			foreach(Building building in MapManager.Instance.buildings) {
				if(building.ourData.id == installableData.id) {
					currCount++;
					if(currCount >= maxCount) {
						// max out the display
						if(unlockedState != null)
							Destroy(unlockedState);
						
						maxedState.SetActive(true);
						maxedState.GetComponentInChildren<GUIButton>().disable();
					}
				}
			}
			
			// display the Droppables!
			// 
			// get the list of Droppables
			List<DroppableData> droppableTypes = GameDataManager.Instance.droppables[installableData.dropResource];
			
			List<string> pickedDrops = new List<string>();
			//
			// so we need to pick out the unique types...
			for(int i=0; i<droppableTypes.Count; i++) {
				if(droppableTypes[i].supplyType != SUPPLY_TYPE.NOTHING && droppableTypes[i].weight > 0 && !pickedDrops.Contains(droppableTypes[i].resource)) {
					pickedDrops.Add(droppableTypes[i].resource);
		
					float offset = 20f;
					switch(droppableTypes[i].resource) {
						case "SpeedBoost":
							GameObject speed = tinyYellows.transform.Find("icon_rocket").gameObject;
							speed.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							speed.renderer.enabled = true;
							break;
						case "HealthDrop":
							GameObject health = tinyYellows.transform.Find("icon_health").gameObject;
							health.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							health.renderer.enabled = true;
							break;
						case "WeaponDrop":
							GameObject weapon = tinyYellows.transform.Find("icon_weapon").gameObject;
							weapon.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							weapon.renderer.enabled = true;
							break;
						case "EnergyDrop":
							GameObject energy = tinyYellows.transform.Find("icon_energy").gameObject;
							energy.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							energy.renderer.enabled = true;
							break;
						case "StarPower":
							GameObject star = tinyYellows.transform.Find("icon_star").gameObject;
							star.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							star.renderer.enabled = true;
							break;
						case "CoinMagnet":
							GameObject magnet = tinyYellows.transform.Find("icon_magnet").gameObject;
							magnet.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							magnet.renderer.enabled = true;
							break;
						case "DoubleDamage":
							GameObject damage = tinyYellows.transform.Find("icon_damage").gameObject;
							damage.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							damage.renderer.enabled = true;
							break;
						case "Stealth":
							GameObject stealth = tinyYellows.transform.Find("icon_stealth").gameObject;
							stealth.transform.localPosition = new Vector3(pickedDrops.Count*offset, 0, 0);
							stealth.renderer.enabled = true;
							break;
					}
				}
			}
			
			// this.maxCount is the GameObject field, hidden here by the local int of the same
			// name; it is shown only when the item is unlocked.
			this.maxCount.SetActive(DravotixManager.Instance.IsUnlocked(installableData.id));
			// Uses the local cap, so one matching building reads "1/2".
			currentCount.OnSetTextNoLocalizing(currCount+"/"+maxCount);
		}
		
		// The English display name is translated here, so the text is set without another
		// localizing pass.
		displayNameFieldTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(installableData.displayName));

		// Price text is written only while the buy button exists.
		if(buyButton != null)
		{
			displayPriceFieldTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(installableData.coinsPrice));
			if(displayPriceField_UpTextProcessor != null)
			{
				displayPriceField_UpTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(installableData.coinsPrice));
			}
		}

		// Coins take precedence. When both prices are zero, neither icon is toggled and both keep
		// their prefab state.
		if(installableData.coinsPrice > 0)
        {
            if (coin!=null)
			{
                coin.SetActive(true);
			}

            if (brick!=null)
			{
                brick.SetActive(false);
			}
        }
		else 
        if (installableData.bricksPrice > 0)
        {            
            if (coin != null)
			{
                coin.SetActive(false);
			}

            if (brick != null)
			{
                brick.SetActive(true);
			}
        }
		
		if (descriptionText != null && descriptionText != null) {
			descriptionText.OnSetText(installableData.description);
		}
		
		if (maxDescriptionText != null && maxDescriptionText != null) {
			maxDescriptionText.OnSetText(installableData.description);
		}
		
		if (powerBar != null) {
			// The third argument is 0 at rest; OnStartUpgrade passes power + 1 while an upgrade is
			// running.
			powerBar.SetPips(installableData.maxUpgrades, installableData.power, 0);
		}
		
		if (speedBar != null) {
			speedBar.SetPips(installableData.maxUpgrades, installableData.speed, 0);
		}
		
		if (upgradeDescriptionField != null) {
			upgradeDescriptionField.OnSetTextWithSingleReplace("Upgrade all XXX's", installableData.displayName);
		}
		
		// Under the minimum level the lock button replaces the buy button, and turrets also hide
		// their finish, upgrade state and upgrade controls. The unlock check below runs either
		// way, so the lock button can appear together with either layout.
		if(AccountManager.Instance.Level < installableData.minLevel) {
			lockButton.SetActive(true);
			
			if(buyButton != null && buyButton.gameObject != null)
				buyButton.gameObject.SetActive(false);
			
			if(installableData.buildingType == Building.BUILDING_TYPE.TURRET) {
				if(buyButton != null && buyButton.gameObject != null)
					buyButton.gameObject.SetActive(false);
				
				finishButton.gameObject.SetActive(false);
				upgradeState.SetActive(false);
				upgradeButton.gameObject.SetActive(false);
			} else {
				if(upgradeBrick != null) {
					upgradeButton.gameObject.SetActive(false);
				}
			}
			
			// The XXX placeholder takes the level number, so minLevel 5 gives "(level 5)" before
			// any translation the text processor applies.
			lockButtonLevelTextField.OnSetTextWithSingleReplace("(level XXX)", installableData.minLevel.ToString());
		} else {
			// displayAsUnlocked may turn the preview button back on right after this.
			if(previewButton != null && !isDravotixStore) {
				previewButton.SetActive(false);
			}
			lockButton.SetActive(false);
		}
		
		// An item counts as unlocked if DravotixManager says so or if both unlock prices are zero.
		if(DravotixManager.Instance.IsUnlocked(installableData.id) || (installableData.unlockBricks == 0 && installableData.unlockCoins == 0))
		{
			displayAsUnlocked();
		}
		else
		{
			displayAsLocked();
		}
	}
	
	/// <summary>
	/// Shows the mystery icon and the unlock price. The unlock button appears only once the player
	/// reaches minLevel, so a locked item below that level shows only the price.
	/// </summary>
	private void displayAsLocked()
	{
		unlockedState.SetActive(false);
		lockedState.SetActive(true);
		mysteryIcon.gameObject.SetActive(true);
		
		if(mysteryIconBuilding != null) {
			mysteryIconBuilding.SetActive(true);
		}
		
		if(previewButton != null) {
			previewButton.SetActive(false);
		}
		
		unlockButton.SetActive((AccountManager.Instance.Level >= installableData.minLevel));
		
		// Bricks win whenever unlockBricks is positive, even if unlockCoins is also set. With
		// unlockBricks 0, unlockCoins 500 and a balance of 300 coins, the coin icon shows "500" in
		// the can't-afford material.
		bool priceIsInBricks = (installableData.unlockBricks > 0);
		unlockPrice.OnSetTextNoLocalizing(priceIsInBricks ? LanguageManager.Instance.formatIntNumber(installableData.unlockBricks) : LanguageManager.Instance.formatIntNumber(installableData.unlockCoins));
		unlockBricksIcon.SetActive(priceIsInBricks);
		unlockCoinsIcon.SetActive(!priceIsInBricks);
		
		if(priceIsInBricks)
		{
			if(installableData.unlockBricks > AccountManager.Instance.Bricks)
			{
					unlockPrice.renderer.material = cantAffordMaterial;
			}
			else
			{
					unlockPrice.renderer.material = originalCostMaterial;
			}
			unlockPrice.updateFontForCurrentLanguage();
		}
		else
		{
			if(installableData.unlockCoins > AccountManager.Instance.Coins)
			{
					unlockPrice.renderer.material = cantAffordMaterial;
			}
			else
			{
					unlockPrice.renderer.material = originalCostMaterial;
			}
			unlockPrice.updateFontForCurrentLanguage();
		}
	}
	
	/// <summary>
	/// Shows the real icon and preview, colours the upgrade and buy prices by affordability, and
	/// for turrets in the store resumes or finishes a pending upgrade.
	/// </summary>
	private void displayAsUnlocked()
	{
		lockedState.SetActive(false);
		if(unlockedState != null) {
			unlockedState.SetActive(true);
		}
		
		icon.enabled = true;
		
		if(previewButton != null) {
			previewButton.SetActive(true);
		}
		
		if(upgradeCostTextProcessor != null) {
			if(installableData.NextUpgradePrice != null) {
				// Either part being over the balance marks the cost unaffordable. A cost of 100
				// coins and 0 bricks against a balance of 80 coins uses cantAffordMaterial; with
				// no next price the cost keeps its normal look.
				if(installableData.NextUpgradePrice.costCoins > AccountManager.Instance.Coins || installableData.NextUpgradePrice.costBricks > AccountManager.Instance.Bricks)
				{
						upgradeCostTextProcessor.renderer.material = cantAffordMaterial;
				}
				else
				{
						upgradeCostTextProcessor.renderer.material = originalCostMaterial;
				}
			} else {
				upgradeCostTextProcessor.renderer.material = originalCostMaterial;
			}
			upgradeCostTextProcessor.updateFontForCurrentLanguage();
		
			
		}
		
		if(!AccountManager.Instance.CanAffordCoinsCost(installableData.coinsPrice))
		{
			if(displayPriceFieldTextProcessor != null)
			{
				displayPriceFieldTextProcessor.renderer.material = cantAffordMaterial;
			}
			
			if(displayPriceField_UpTextProcessor != null) {
				displayPriceField_UpTextProcessor.renderer.material = cantAffordMaterial;
			}
			
			displayPriceFieldTextProcessor.updateFontForCurrentLanguage();
			if(displayPriceField_UpTextProcessor != null) {
				displayPriceField_UpTextProcessor.updateFontForCurrentLanguage();
			}
		}
		else
		{
			if(displayPriceFieldTextProcessor != null)
			{
				displayPriceFieldTextProcessor.renderer.material = originalCostMaterial;
				displayPriceFieldTextProcessor.updateFontForCurrentLanguage();
			}
			
			if(displayPriceField_UpTextProcessor != null) {
				displayPriceField_UpTextProcessor.renderer.material = originalCostMaterial;
				displayPriceField_UpTextProcessor.updateFontForCurrentLanguage();
			}
		}
		
		// TimeLeft above zero restarts the countdown coroutine, below zero completes the upgrade
		// at once, and exactly zero does neither. UpdateUpgradeCost runs in every case.
		if(installableData.buildingType == Building.BUILDING_TYPE.TURRET) {
			isBuilding = false;
			// ok, it's a turret... set upgrade timer
			if(isDravotixStore) {
				if(installableData.upgradedStats.TimeLeft > 0) {
					// Started by name so the string must match OnStartUpgrade exactly; a rename
					// would stop the coroutine from starting without a compile error.
					StartCoroutine("OnStartUpgrade", installableData.upgradedStats.upgradingStat);
				} else if (installableData.upgradedStats.TimeLeft < 0) {
					installableData.OnUpgradeComplete();
				}
				UpdateUpgradeCost();
			} else {
				if(upgradeButton != null) {
					upgradeButton.gameObject.SetActive(false);
				}
			}
		}
		
		if(buyText != null) {
			if(AccountManager.Instance.CanAffordCoinsCost(installableData.coinsPrice)) {
				buyText.renderer.material = originalCostMaterial;
			} else {
				buyText.renderer.material = cantAffordMaterial;
			}
			buyText.updateFontForCurrentLanguage();
		}
	}
	
	/// <summary>
	/// True once upgradedStats power plus speed reach maxUpgrades: 3 + 2 with a cap of 5 returns
	/// true. UpdateUpgradeCost treats true as fully upgraded and hides the controls.
	/// </summary>
	private bool canBeUpgraded()
	{
		return (installableData.upgradedStats.power + installableData.upgradedStats.speed) >= installableData.maxUpgrades;
	}
	
	/// <summary>
	/// Sets both the normal and pressed versions of the upgrade cost. The upgrade entry is looked
	/// up by GetUpgradeId: bricks are shown when that cost is positive, coins otherwise. Numbers
	/// use plain ToString here, unlike the formatted prices elsewhere.
	/// </summary>
	private void UpdateUpgradeCost() {
		if(canBeUpgraded()) {
			// hide the upgrade cost button etc
			upgradeCostTextProcessor.OnSetTextNoLocalizing(string.Empty);
			upgradeCost_PressTextProcessor.OnSetTextNoLocalizing(string.Empty);
			upgradeButton.disable();
			upgradeCoin.SetActive(false);
			upgradeCoin_Press.SetActive(false);
			upgradeBrick.SetActive(false);
			upgradeBrick_Press.SetActive(false);
			upgradeState.SetActive(false);
		} else {
			string key = installableData.GetUpgradeId();
			int cost = GameDataManager.Instance.upgradeCosts[key].costCoins;
			int bricks = GameDataManager.Instance.upgradeCosts[key].costBricks;
			if(bricks > 0) {
				upgradeCoin.SetActive(false);
				upgradeCoin_Press.SetActive(false);
				upgradeBrick.SetActive(true);
				upgradeBrick_Press.SetActive(true);
				upgradeCostTextProcessor.OnSetTextNoLocalizing(bricks.ToString());
				upgradeCost_PressTextProcessor.OnSetTextNoLocalizing(bricks.ToString());
			} else {
				upgradeCoin.SetActive(true);
				upgradeCoin_Press.SetActive(true);
				upgradeBrick.SetActive(false);
				upgradeBrick_Press.SetActive(false);
				upgradeCostTextProcessor.OnSetTextNoLocalizing(cost.ToString());
				upgradeCost_PressTextProcessor.OnSetTextNoLocalizing(cost.ToString());
			}
		}
	}
	
	/// <summary>
	/// A filled location disables buying and keeps its data for the replace prompt; an empty one
	/// re-enables buying and clears it. The label is reset to "BUY" in both cases.
	/// </summary>
	public void OnBuildingInstalled(InstallableData data, bool locationFilled) {
		if(locationFilled) {
			buyButton.disable();
			if(buyText != null) {
				buyText.OnSetText("BUY");
			}
			
			locationData = data;
			hasBuilding = true;
		} else {
			
			buyButton.enable();
			if(buyText != null) {
				buyText.OnSetText("BUY");
			}
			locationData = null;
			hasBuilding = false;
		}		
	}
	
	private void OnGUIButtonPressed(GUIButton b) {
		switch(b.name) {
			// Three spellings of the preview button name are accepted. The preview starts on press
			// and ends from the coroutine below.
			case "btn_preview":
			case "btn_Preview":
			case "btn_PREVIEW":
				SendMessageUpwards("OnStartPreview", installableData);
				StartCoroutine(CheckPreviewState(b));
				break;
		}
    }
	
    /// <summary>
    /// Waits one frame at a time until the button's upObj becomes active again, then sends
    /// OnEndPreview to the parents.
    /// </summary>
    private IEnumerator CheckPreviewState(GUIButton b) {
		while(!b.upObj.activeSelf) {
			yield return null;
		}
		SendMessageUpwards("OnEndPreview");
	}
	
	/// <summary>
	/// Replaces the upgrade controls with the finish button while the timer runs, and draws the
	/// pending pip at power + 1.
	/// </summary>
	private IEnumerator OnStartUpgrade(string upgradeStat) {
		upgradeState.SetActive(false);
		upgradeButton.gameObject.SetActive(false);
		finishButton.gameObject.SetActive(true);
		
		powerBar.SetPips(installableData.maxUpgrades, installableData.power, installableData.power + 1);
		
		GUIStatusBar statusBar = finishButton.GetComponentInChildren<GUIStatusBar>();
		TextProcessor timeText = finishButton.transform.Find("cost_finish").GetComponent<TextProcessor>();
		
		// upgradeEndTime counts seconds since unixEpoc. With an end at 1000 s and a server time of
		// 940 s, the text shows 60 seconds left. The bar fills as TimeProgressed over TotalTime.
		DateTime upgradeEndDate = ComplexGuiUtilities.unixEpoc.AddSeconds(installableData.upgradedStats.upgradeEndTime);
		TimeSpan timeLeft = new TimeSpan();
		while(installableData.upgradedStats.TimeLeft > 0) {
			statusBar.updateCompletionStatus((float)(installableData.upgradedStats.TimeProgressed/installableData.upgradedStats.TotalTime));
			timeLeft = upgradeEndDate - WebRequestManager.Instance.ServerTime.ToUniversalTime();
			timeText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(timeLeft.TotalSeconds, 4, 4));
			yield return null;
		}
		
		// Reached once TimeLeft is no longer positive. The upgrade is applied, the pips are drawn
		// without the pending value, both timestamps are zeroed, the cost is recomputed, and the
		// upgrade button returns in place of the finish button.
		installableData.OnUpgradeComplete();
		
		if (powerBar != null) {
			powerBar.SetPips(installableData.maxUpgrades, installableData.power, 0);
		}
		
		if (speedBar != null) {
			speedBar.SetPips(installableData.maxUpgrades, installableData.speed, 0);
		}
		
		installableData.upgradedStats.upgradeEndTime = 0;
		installableData.upgradedStats.upgradeStartTime = 0;
		UpdateUpgradeCost();
		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		upgradeButton.gameObject.SetActive(true);
		finishButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// The popup is opened with the remaining time. Confirming applies the upgrade at once and
	/// calls Refresh to redraw the entry.
	/// </summary>
	private void tryToFinish() {
		FinishNowMenuPopupScript finish = FinishNowMenuPopupScript.makeNewPopup(installableData.upgradedStats.TimeLeft);
		finish.confirmButtonPressed += new System.Action(()=>{
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			installableData.OnUpgradeComplete();
			Refresh();
		});
	}
	
    public void OnGUIButtonClicked(GUIButton b) {
		// Inside the store menu, every click first reports the item name and the power bar's
		// string to the parents, before the per-button handling.
		if(DravotixStoreMenu.Instance != null) {
			SendMessageUpwards("StringReceiver", installableData.displayName);
			SendMessageUpwards("StringReceiver2", powerBar.ToString());
		}
		
		switch(b.name) {
			case "btn_UNLOCK":
				
				// Chooses the currency the same way as displayAsLocked. Missing bricks open the
				// treasury. Missing coins open it only after the build tutorial has been seen;
				// before that, the balance is topped up by the shortfall. A balance of 120 against
				// a price of 300 gains 180, and the deduction below leaves 0.
				bool priceIsInBricks = (installableData.unlockBricks > 0);
				if(priceIsInBricks && !AccountManager.Instance.CanAffordBricksCost(installableData.unlockBricks))
				{
					DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);
					return;
				}
				else if(!priceIsInBricks && !AccountManager.Instance.CanAffordCoinsCost(installableData.unlockCoins))
				{
					if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
					{
						DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
						return;
					}
					else
					{
						// Give them The money, we want them to unlock this
						AccountManager.Instance.UpdateCoins(installableData.unlockCoins - AccountManager.Instance.Coins);
					}
				}
				if(priceIsInBricks)
				{
					// In the bricks case the deduction happens inside the Yes callback of this
					// popup.
					YesNoPopupMenuScript popup = YesNoPopupMenuScript.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Spend Bricks?"), 
					                           LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithReplace("This item costs XXX bricks, are you sure?", installableData.unlockBricks.ToString()), 
					                           LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Yes"), 
					                           LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("No"));
					
					popup.yesButtonPressed += new System.Action( () => {
						// play kapow
						SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/unlock") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
						AccountManager.Instance.UpdateBricks(-installableData.unlockBricks);
					});
					
				}
				else
				{
					HandleCoinOmniture(-installableData.coinsPrice);
					SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/unlock") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
					AccountManager.Instance.UpdateCoins(-installableData.unlockCoins);
				}
				// Records the unlock, plays the unlock effect coroutine by name, refreshes the
				// parent menu and removes the tutorial prompts tied to unlocking.
				DravotixManager.Instance.Unlock(installableData);
				StartCoroutine("UnlockFX");
				SendMessageUpwards("Refresh");
                DestroyTutorialObject("tutorial1");
                DestroyTutorialObject("tutorial0");
                DestroyTutorialObject("tutorial6");

                // The analytics event reports the unlock prices as negative amounts. The eight
                // known turret names also attach that turret's level from the player state, and
                // any other name is relabelled as a building.
                string inventoryItem = installableData.GetName();
                Dictionary<string, object> inventoryParams = new Dictionary<string, object>
                {
                    {"inventory_type", "turret"},
                    {"coins" , -installableData.unlockCoins},
                    {"bricks", -installableData.unlockBricks},
                    {"inventory_item", inventoryItem}
                };
                switch (inventoryItem)
                {
                    case "turret_single":
                        inventoryParams.Add("turret_single_level", PlayerStateManager.Instance.GetDataMapper().turret_single_level);
                        break;
                    case "turret_double":
                        inventoryParams.Add("turret_double_level", PlayerStateManager.Instance.GetDataMapper().turret_double_level);
                        break;
                    case "turret_grenade":
                        inventoryParams.Add("turret_grenade_level", PlayerStateManager.Instance.GetDataMapper().turret_grenade_level);
                        break;
                    case "turret_cannon":
                        inventoryParams.Add("turret_cannon_level", PlayerStateManager.Instance.GetDataMapper().turret_cannon_level);
                        break;
                    case "turret_goo":
                        inventoryParams.Add("turret_goo_level", PlayerStateManager.Instance.GetDataMapper().turret_goo_level);
                        break;
                    case "turret_rapid":
                        inventoryParams.Add("turret_rapid_level", PlayerStateManager.Instance.GetDataMapper().turret_rapid_level);
                        break;
                    case "turret_water":
                        inventoryParams.Add("turret_water_level", PlayerStateManager.Instance.GetDataMapper().turret_water_level);
                        break;
                    case "turret_zapper":
                        inventoryParams.Add("turret_zapper_level", PlayerStateManager.Instance.GetDataMapper().turret_zapper_level);
                        break;
                    default:
                        inventoryParams["inventory_type"] = "building";
                        break;
                }
                UnityAgapPlugin.Instance.SendGeneralEvent("inventory_unlocked", inventoryParams);
                break;
			case "btn_UPGRADE":
				Debug.Log("Turret Upgrade?");
				// Affordability is judged only on the coin part of the upgrade cost for this
				// item's upgrade id. If the player cannot pay, the treasury opens and nothing is
				// upgraded.
				if(AccountManager.Instance.CanAffordCoinsCost(GameDataManager.Instance.upgradeCosts[installableData.GetUpgradeId()].costCoins)) {
					HandleCoinOmniture(-installableData.coinsPrice);
					installableData.UpgradeStat("power");
					SendMessageUpwards("RefreshItems", SendMessageOptions.DontRequireReceiver);
					// The countdown starts right after UpgradeStat, which sets the new end time
					// read just below.
					StartCoroutine("OnStartUpgrade","power");
					
					DateTime upgradeEndDate = ComplexGuiUtilities.unixEpoc.AddSeconds(installableData.upgradedStats.upgradeEndTime);
					TimeSpan timeLeft = new TimeSpan();
		            // Same remaining-time calculation as in OnStartUpgrade; the upgrade-complete
		            // notification is rescheduled for that many seconds.
		            timeLeft = upgradeEndDate - WebRequestManager.Instance.ServerTime.ToUniversalTime();
					NotificationManager.Instance.RestartNotification((double)timeLeft.TotalSeconds, NotificationManager.NOTIFICATION_TYPE.UPGRADE_COMPLETE);
				} else {
					DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
				}	
                DestroyTutorialObject("tutorial4");
				break;
			case "btn_FINISH":
				tryToFinish();
                DestroyTutorialObject("tutorial41");
				break;
            case "btn_maxed":
				GenericNoticePopupMenu.makeNewPopup("Maximum Number of Buildings", "You can only have 1 of each building, in each district", "OK", GenericNoticePopupMenu.BUTTON_COLOR.RED);
                break;				
			// Replace and the three buy button names share one path. Players under minLevel are
			// stopped here even if the button is visible.
			case "btn_REPLACE":			
			case "BuyButton":
			case "btn_buy":
			case "btn_BUY":
				if(AccountManager.Instance.Level < installableData.minLevel) {
					Debug.Log("Can't buy too low level");
					return;
				}
				// Same tutorial top-up rule as unlocking: before the build tutorial is seen, the
				// shortfall is granted so the purchase can go ahead.
				if(!AccountManager.Instance.CanAffordCoinsCost(installableData.coinsPrice))
				{
					if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
					{
						DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
						return;
					}
					else
					{
						// Give them The money, we want them to buy this
						AccountManager.Instance.UpdateCoins(installableData.coinsPrice - AccountManager.Instance.Coins);
					}
				}
				
				// XP is granted before the branch below. The first purchase of a displayName gives
				// xp and records that name; later purchases give xpDuplicate.
				if(AccountManager.Instance.CheckInstallable(installableData.displayName)) {
					AccountManager.Instance.AddExperience(installableData.xpDuplicate);
				} else {
					AccountManager.Instance.AddExperience(installableData.xp);
					AccountManager.Instance.AddInstallable(installableData.displayName);
				}
				
				// An occupied location asks for confirmation, and the coin deduction, mission
				// credit and install message all run only on Yes. An empty location runs the same
				// steps at once, plus analytics and the build sound.
				if(hasBuilding) {
					// Confirm buying 
					YesNoPopupMenuScript popup = YesNoPopupMenuScript.makeNewPopup("Replace Building", 
				                                                               LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithDoubleLocalizedReplace("Replace XXX with YYY?", locationData.localizationKey, installableData.localizationKey), 
					                                                           "Yes", 
																			   "No");
					popup.yesButtonPressed += new System.Action( () => {
						AccountManager.Instance.UpdateCoins(-installableData.coinsPrice);
						AccountManager.Instance.UpdateExperience();
						SendMessageUpwards("RefreshItems", SendMessageOptions.DontRequireReceiver);
						MissionManager.Instance.buildingBuilt(installableData.GetId());
						MapManager.Instance.RemoveInstallableArrows();
						SendMessageUpwards("OnInstallBuilding", installableData, SendMessageOptions.DontRequireReceiver);
					});
				} else {
					HandleCoinOmniture(-installableData.coinsPrice);
					AccountManager.Instance.UpdateCoins(-installableData.coinsPrice);
					AccountManager.Instance.UpdateExperience();
					SendMessageUpwards("RefreshItems", SendMessageOptions.DontRequireReceiver);
					MissionManager.Instance.buildingBuilt(installableData.GetId());
					MapManager.Instance.RemoveInstallableArrows();
					SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/ui_build_repair") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
					SendMessageUpwards("OnInstallBuilding", installableData, SendMessageOptions.DontRequireReceiver);
				}
                DestroyTutorialObject("tutorial1");
                DestroyTutorialObject("tutorial11");
                DestroyTutorialObject("tutorial3");
                // Runs for both branches, including while a replace prompt is still waiting for an
                // answer.
                MapManager.Instance.updateBuldingsList();
				break;
		}
	}

    public void DestroyTutorialObject(string gameObj)
    {
        // GameObject.Find matches by name and returns only active objects, so an inactive or
        // absent prompt is left alone.
        GameObject tutorialText = GameObject.Find(gameObj);
        if (tutorialText)
        {
            Destroy(tutorialText);
        }
    }
	
	/// <summary>
	/// Analytics routing works like this. In the store menu every spend is a turret_purchase in
	/// dravotix_hq_store. Elsewhere, buildings and turrets are told apart by isBuilding and tagged
	/// with the current district.
	/// </summary>
	private void HandleCoinOmniture(int amount) {
		if(DravotixStoreMenu.Instance != null) {
			OmnitureHandler.Instance.logEvent("ztrack_economy", new Dictionary<string,string>(){
                {"Amount", amount.ToString()},
                {"Currency", "kcvi_coins"},
                {"Kingdom", "turret_purchase"},
                {"Phylum",  installableData.displayName},
                {"Family", "dravotix_hq_store"}
            });
			
			// The same payload goes to both analytics handlers. One takes string values and the
			// other object values, so Amount is stringified for both, and a spend of 250 reads
			// "-250".
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string, object>{
				{"Amount", amount.ToString()},
				{"Currency", "kcvi_coins"},
				{"Kingdom", "turret_purchase"},
				{"Phylum",  installableData.displayName},
				{"Family", "dravotix_hq_store"}
			});
		} else if(this.isBuilding) {
			// Outside the store, Family is the current district's data as text, and only Kingdom
			// differs between the building and turret branches.
			OmnitureHandler.Instance.logEvent("ztrack_economy", new Dictionary<string,string>(){
                {"Amount", amount.ToString()},
                {"Currency", "kcvi_coins"},
                {"Kingdom", "building_purchase"},
                {"Phylum",  installableData.displayName},
                {"Family", MapManager.Instance.getOurDistrictData().ToString()}
            });
			
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string, object>{
				{"Amount", amount.ToString()},
				{"Currency", "kcvi_coins"},
				{"Kingdom", "building_purchase"},
				{"Phylum",  installableData.displayName},
				{"Family", MapManager.Instance.getOurDistrictData().ToString()}
			});
		} else {
			OmnitureHandler.Instance.logEvent("ztrack_economy", new Dictionary<string,string>(){
                {"Amount", amount.ToString()},
                {"Currency", "kcvi_coins"},
                {"Kingdom", "turret_purchase"},
                {"Phylum",  installableData.displayName},
                {"Family", MapManager.Instance.getOurDistrictData().ToString()}
            });
			
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string, object>{
				{"Amount", amount.ToString()},
				{"Currency", "kcvi_coins"},
				{"Kingdom", "turret_purchase"},
				{"Phylum",  installableData.displayName},
				{"Family", MapManager.Instance.getOurDistrictData().ToString()}
			});
		}
	}
}
