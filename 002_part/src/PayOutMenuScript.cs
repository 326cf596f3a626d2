/*
 * Drives the payout context menu for the current district's special building, whose accrued coins,
 * capacity and upgrade level live in PlayerStateManager's lastCollectionTime entry keyed by
 * MapManager.Instance.name. Start picks the district icon, calls init and draws the payout once;
 * init binds the building, starts updatePayoutDisplay and prices the next upgrade. OpenTheMenu
 * sets isMenuUp, which keeps the refresh loop alive, and CloseTheMenu clears it and saves.
 * btn_COLLECT credits the whole-number payout as coins and reschedules the bonus notification.
 * btn_Power buys a capacity and earn-rate upgrade with bricks after confirmation, then re-runs
 * init.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PayOutMenuScript : MonoBehaviour {
	
	/// <summary>
	/// Keeps updatePayoutDisplay looping; OpenTheMenu sets it and CloseTheMenu clears it.
	/// </summary>
	public bool isMenuUp;
	
	public DamagableBuilding_Special building;
	
	public TextProcessor lastCollectedText;
	
	public GUIStatusBar statusBar;
	public TextProcessor statusbarCurrent;
	public TextProcessor statusBarMax;
	
	public TextProcessor titleText;
	public TextProcessor perHourText;
	
	public TextProcessor collectionButtonText;
	public TextProcessor pressStateText;
	
	public GUIToggleButton upgradeButton;
	
	public Material regularCostMaterial;
	public Material cantAffordMaterial;
	
	public List<GameObject> allIcons;
	
	public List<GameObject> buttonsToHideWhenMaxed;
	
	
	public GameObject bricksIcon;
	public GameObject coinsIcon;
	
	public TextProcessor priceText;
	
	public GUIButton collectionButton;
	
	
	public GameObject collectionParticlePrefab;
	
	/// <summary>
	/// While this holds a live effect, collect spawns no second one, and positionDefaultParticle
	/// keeps moving it until it is destroyed.
	/// </summary>
	public GameObject collectionParticleInstance;
	
	public int displayBucket;
	
	
	private void Start () {
		SetUpIcon();
		init(MapManager.Instance.specialBuilding);
		// init has just added the selection highlight, and this removes it again when the menu is
		// built through Start.
		MapManager.Instance.specialBuilding.removeSelectionHighlight();
		
		//check to see if the player has anything to collect; if they don't disable the collection button
		if((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout < 1) {
			// Together with the next check, this leaves the button enabled exactly when the
			// whole-number payout is at least 1.
			collectionButton.disable();
		}
		//if we previously disabled the button, but we do actually have something to collect, enable it again
		if(collectionButton.isDisabled() && (int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout > 0) {
			collectionButton.enable();
		}
		// Start repeats one pass of the refresh loop's body, so the numbers are right during the
		// loop's initial half-second wait.
		collectionButtonText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout));
		pressStateText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout));
		
		// The bar's fill is payout divided by the maxCapacity of the capKey entry, so a payout of
		// 300 against a capacity of 1200 gives 0.25.
		statusBar.updateCompletionStatus((float)(PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout / GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capKey].maxCapacity));
		// The English template is localized first, and then its XXX and YYY markers are replaced
		// with the payout and the capacity, for example "Capacity : 300 / 1200".
		string toDisplay = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Capacity : XXX / YYY");
		toDisplay = toDisplay.Replace("XXX", LanguageManager.Instance.formatIntNumber((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout));
		toDisplay = toDisplay.Replace("YYY", LanguageManager.Instance.formatIntNumber(GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capKey].maxCapacity));
		statusbarCurrent.OnSetTextNoLocalizing(toDisplay);
	}
	
	private void CleanUp() {
		Debug.Log("Cleaning");
	
	}
	
	public void init(DamagableBuilding_Special clickBuilding){
		building = clickBuilding;
		// The loop started here waits 0.5 seconds first and exits at once if isMenuUp is still
		// false; a later init call starts a new one.
		StartCoroutine(updatePayoutDisplay());
		
		GetComponentInChildren<Colourer>().Colourize(MapManager.Instance.getOurDistrictData().displayColour);
		titleText.OnSetText(building.displayName);
		// The per-hour rate comes from the earnKey entry in upgradeCosts and is followed by the
		// localized hours label.
		perHourText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].earnKey].earnRatePerHealthyBuilding)
			                       + " / " + LanguageManager.Instance.getCurrentLanguageStringFromKey("loc_time_display_hours"));
		
		building.addSelectionHighlight();
		
		displayBucket = (int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout;
		
		SetUpPrice();
	}
	
	public void SetUpPrice() {
		// Upgrades are offered only while capUpgrade is below MAX_PAYOUT_UPGRADE_LEVEL; at or
		// above it, the else branch hides the price, the icons and buttonsToHideWhenMaxed and
		// disables upgradeButton.
		if(PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capUpgrade < GameDataManager.Instance.integerConstants["MAX_PAYOUT_UPGRADE_LEVEL"]) {
			// The next level's key is the entry's id with capUpgrade + 1 appended, so id "x" at
			// level 2 looks up "x3".
			string key = PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].id + (PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capUpgrade + 1);
			bricksIcon.SetActive(true);
			coinsIcon.SetActive(false);
			priceText.OnSetTextNoLocalizing(GameDataManager.Instance.upgradeCosts[key].costBricks);
			// The price uses cantAffordMaterial when AccountManager reports that the brick cost
			// can't be paid.
			if(AccountManager.Instance.CanAffordBricksCost(GameDataManager.Instance.upgradeCosts[key].costBricks)) {
				priceText.renderer.material = regularCostMaterial;
			} else {
				priceText.renderer.material = cantAffordMaterial;
			}
		} else {
			upgradeButton.disable();
			foreach (GameObject g in buttonsToHideWhenMaxed) {
				g.SetActive(false);
			}
			priceText.gameObject.SetActive(false);
			bricksIcon.SetActive(false);
			coinsIcon.SetActive(false);
		}
	}
						
	public void SetUpIcon(){
		if(MapManager.Instance == null)	{
			return;
		}
		string key = string.Empty;
		// Each listed district name maps to the name of one child icon; the loop below activates
		// only the icon with that name and deactivates the rest.
		switch(MapManager.Instance.name){
		case "bankDistrict":
			key = "bank_icon";
			break;
		case "policeDistrict":
			key = "policestation_icon";
			break;
		case "fireDistrict":
			key = "firehall_icon";
			break;
		case "dockDistrict":
			key = "harbor_icon";
			break;
		case "towerDistrict":
			key = "skyscraper_icon";
			break;
		case "mansionDistrict":
			key = "hauntedhouse_icon";
			break;
		default:
			break;
		}
		
		foreach (GameObject g in allIcons) {
			if (g.name == key) {
				g.SetActive(true);
			} else {
				g.SetActive(false);
			}
		}
		
	}
	
	public IEnumerator updatePayoutDisplay() {
		yield return new WaitForSeconds(.5f);
		while (isMenuUp) {
			float updateTime = 1.0f;
			// The interval is the time it takes to earn one coin: buildings times the per-hour
			// rate over 3600 gives coins per second. With 2 buildings at 360 per hour that is 0.2,
			// so the loop waits 5 seconds; when the product isn't positive, the wait stays at 1
			// second.
			if(PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].lastBuildingCount * (GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].earnKey].earnRatePerHealthyBuilding / 3600.0f) > 0) {
				updateTime = 1.0f / (PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].lastBuildingCount * (GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].earnKey].earnRatePerHealthyBuilding / 3600.0f));
			}
			
			//check to see if the player has anything to collect; if they don't disable the collection button
			if((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout < 1) {
				collectionButton.disable();
			}
			//if we previously disabled the button, but we do actually have something to collect, enable it again
			if(collectionButton.isDisabled() && (int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout > 0) {
				collectionButton.enable();
			}
			collectionButtonText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout));
			pressStateText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout));
			
			statusBar.updateCompletionStatus((float)(PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout / GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capKey].maxCapacity));
			string toDisplay = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Capacity : XXX / YYY");
			toDisplay = toDisplay.Replace("XXX", LanguageManager.Instance.formatIntNumber((int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout));
			toDisplay = toDisplay.Replace("YYY", LanguageManager.Instance.formatIntNumber(GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capKey].maxCapacity));
			statusbarCurrent.OnSetTextNoLocalizing(toDisplay);
			
			// A cleared isMenuUp stops the loop only after the current wait has finished.
			yield return new WaitForSeconds(updateTime);
		}
	}
	
	public void CloseTheMenu(){
		// The outro plays only if the menu was up; the rest runs on every call, so closing twice
		// still resets the upgrade button and saves.
		if(isMenuUp) {
			CleanUp();
			gameObject.animation.Play("context_menu_outro");
		}
		if(building != null) {
			building.removeSelectionHighlight();
		}
		isMenuUp = false;
		upgradeButton.setOff();
		AnimatedButton b = upgradeButton.gameObject.GetComponent<AnimatedButton>();
		// The AnimatedButton is told to play its OFF animation only when its last state was ON.
		if(b.lastState == BUTTON_STATE.ON) {
			b.SendMessage("PlayAnimationForState", BUTTON_STATE.OFF);
		}
		PlayerStateManager.Instance.Save();
	}
	
	public void OpenTheMenu(){
		gameObject.animation.Play("context_menu_intro");
		isMenuUp = true;
	}
	
	private void collect() {
		Debug.Log("Collecting");
		// The payout is read before it is zeroed; the int cast truncates, so a payout of 12.7
		// credits 12 coins and the reset drops the 0.7.
		int amountToReplace = (int)PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout;
		AccountManager.Instance.UpdateCoins(amountToReplace, true);
		PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].payout = 0;
		// lastCollectionAt becomes the server time as seconds since ComplexGuiUtilities.unixEpoc.
		PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].lastCollectionAt = (WebRequestManager.Instance.ServerTime - ComplexGuiUtilities.unixEpoc).TotalSeconds;
		
		//nullcheck coins icon because it may get destroyed if other particle effects are clicked at the same time
		if(building.coinIcon == null || !building.updatingIcon) {
			if(collectionParticleInstance == null) {
				Debug.Log("Firing One Shot Particles");
				// The effect is parented to the HUD and destroyed after 1.6 seconds, which also
				// ends positionDefaultParticle, since its loop runs only while the instance is
				// non-null.
				collectionParticleInstance = (GameObject)Instantiate(collectionParticlePrefab);
				
				collectionParticleInstance.transform.parent = HUD.Instance.gameObject.transform;
				collectionParticleInstance.transform.localPosition = Vector3.zero;
				
				StartCoroutine(positionDefaultParticle());
				StartCoroutine(playDefaultParticle(collectionParticleInstance.GetComponentInChildren<ParticleSystem>()));
				
				Object.Destroy(collectionParticleInstance, 1.6f);
			}
		}
		
		// play the ching sound from MOB-232
		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/entercitydistrict", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		
		//and now just never update again since it's collected
		collectionButtonText.OnSetTextNoLocalizing(0);
		pressStateText.OnSetTextNoLocalizing(0);
		
		string toDisplay = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Capacity : XXX / YYY");
		toDisplay = toDisplay.Replace("XXX", "0");
		toDisplay = toDisplay.Replace("YYY", LanguageManager.Instance.formatIntNumber(GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capKey].maxCapacity));
		statusbarCurrent.OnSetTextNoLocalizing(toDisplay);
		statusBar.updateCompletionStatus(0.0f);
		
		// The building is given the exact amount credited, after the display has already been
		// reset to zero.
		building.onCollect(amountToReplace);
		
		collectionButton.disable();
		PlayerStateManager.Instance.Save();
		// The capacity index is the next level, clamped at 5: level 3 gives 4, and level 5 gives
		// 5. Fill time is maxCapacity divided by buildings times the earn rate per hour for that
		// key, in seconds, and it reschedules the building-bonus notification.
		int capIndex = (PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capUpgrade < 5) ? PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capUpgrade + 1 : 5;
		string capKey = PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].id + capIndex;
		// With maxCapacity 600, 4 buildings and a rate of 150 per hour, this gives 600 * 3600 /
		// 600 = 3600 seconds.
		double fillTimeInSeconds = GameDataManager.Instance.upgradeCosts[capKey].maxCapacity * 3600 / (PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].lastBuildingCount * GameDataManager.Instance.upgradeCosts[capKey].earnRatePerHealthyBuilding);
		NotificationManager.Instance.RestartNotification(fillTimeInSeconds, NotificationManager.NOTIFICATION_TYPE.BUILDING_BONUS);
	}
	
	public IEnumerator playDefaultParticle(ParticleSystem parSys) {
		// Two particles are emitted at once and four more 0.1 seconds later, six in all.
		parSys.Emit(2);
		yield return new WaitForSeconds(.1f);
		parSys.Emit(4);
	}
	
	public IEnumerator positionDefaultParticle() {
		Camera mainCam = GameObject.Find("Main Camera").GetComponent<Camera>();
		while (collectionParticleInstance != null) {
			// Each frame, the point 90 units above the building's clickable area and 40 lower on z
			// is passed through WorldPointFromOtherCamera with the main and HUD cameras, so the
			// HUD-parented effect follows the building.
			collectionParticleInstance.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(HUD.Instance.hudCamera, 150, mainCam, new Vector3(building.ClickableArea.gameObject.transform.position.x, building.ClickableArea.gameObject.transform.position.y + 90, building.ClickableArea.gameObject.transform.position.z - 40));
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForEndOfFrame();
	}
	
	private void OnGUIButtonClicked(GUIButton b){
		switch (b.name){
			case "btn_COLLECT":
				collect();
				break;
			case "btn_Power":
				// Uses the same level check and key rule as SetUpPrice, so once the maximum level
				// is reached, the only effect is turning upgradeButton off.
				if(PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capUpgrade < GameDataManager.Instance.integerConstants["MAX_PAYOUT_UPGRADE_LEVEL"]) {
					string upgradeKey = PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].id + (PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capUpgrade + 1);
					if(AccountManager.Instance.CanAffordBricksCost(GameDataManager.Instance.upgradeCosts[upgradeKey].costBricks)) {
						CostBricksPopupScript costBrickScript;
						costBrickScript = CostBricksPopupScript.makeNewPopup(GameDataManager.Instance.upgradeCosts[upgradeKey].costBricks);
						
						// Bricks are spent only when confirm fires: the cost goes negated to
						// UpdateBricks, then capacity and earn rate are upgraded and init redraws
						// the menu.
						costBrickScript.confirmButtonPressed += () => {
							SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
							AccountManager.Instance.UpdateBricks(-GameDataManager.Instance.upgradeCosts[upgradeKey].costBricks, true);
							building.upgradeCapacity();
							building.upgradeEarnRate();
							init(building); //simplest way to update the display back when we return
						};
					} else {
						// When the bricks can't be afforded, the treasury opens for
						// CurrencyType.BRICKS instead of showing a confirmation.
						DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);
					}
				}
				upgradeButton.setOff();
				break;
			default:
				break;
		}
	}
}
