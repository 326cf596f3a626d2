/*
 * Fills in and runs the pre-battle popup. OnPopupAdded loads the invasion for the current district
 * or story mission, then sets the headline, the reinforcement count, the displayed Dravotix model
 * and the two equipped consumable slots. It then starts the tutorial coroutine and, on Android, a
 * back-key poll. Refresh recolours the two prices by affordability and runs again after each
 * purchase. OnGUIButtonClicked handles every click: it can cancel, start the battle after half the
 * start sound has played, call a reinforcement, cycle or shop for a Dravotix, or buy a slot's
 * item. Slot contents are read from AccountManager each time, not cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class PreBattlePopup : MonoBehaviour {
	/// <summary>
	/// Set in OnPopupAdded from the chosen InvasionState; the animation coroutine's error messages
	/// read its newspaperCharacter.
	/// </summary>
	private InvasionData invasionData;
	
	public TextProcessor newspaperTitle;
	
	public GUIButton 	startBattleButton;
	public GUIButton	useFriendButton;
	public GUIButton	closeButton;
	public GUIButton    changeDravotixButton;
	
	public GUIButton   item1Button;
	public GUIButton   item2Button;
	
	public GameObject tutorialArrow;
	public GameObject tutorialArrow2;
	public GameObject tutorialArrow3;
	/// <summary>
	/// Tutorial markers shown by checkTutorials; cycling the Dravotix destroys tutorialhealth1,
	/// which ends the coroutine's wait on it.
	/// </summary>
	public GameObject tutorialhealth1;
	public GameObject tutorialhealth2;
	public GameObject tutorialhealth3;
	
	public TextProcessor unlockConsumable1;
	public TextProcessor unlockConsumable2;
	public TextProcessor friendCount;
	
	public GameObject friendCheckmark;
	
	public Transform dravotixMount;
	public TextProcessor currentDravotixName;
	
	/// <summary>
	/// Created once by updateCurrentDravotix and reused; later calls only reconfigure it.
	/// </summary>
	private GameObject displayedDravotix;
	
	/// <summary>
	/// When true, OnPopupAdded uses the current story mission and shows its description with no
	/// building-name substitution.
	/// </summary>
	public bool showStoryMission = false;
	
	/// <summary>
	/// Refresh swaps these onto the price labels according to CanAfford.
	/// </summary>
	public Material cantAffordMaterial;
	public Material originalCostMaterial;
	/// <summary>
	/// Parallel lists indexed by slot; OnPopupAdded walks consumableButtons.Count, so the other
	/// three lists need at least as many entries.
	/// </summary>
	public List<ConsumableButton> consumableButtons;
	public List<TextProcessor> consumablePrices;
	public List<GameObject> consumable1CoinIcons;
	public List<GameObject> consumable1BrickIcons;
	
	/// <summary>
	/// Switched on by checkTutorials while the first battle tutorial points at the start button.
	/// </summary>
	public GameObject buttonBlocker;
	public GameObject buttonBlocker2;
	public GameObject buttonBlocker3;
	
	/// <summary>
	/// Disabled by checkTutorials until the store tutorial has been seen.
	/// </summary>
	public GUIButton nextBtn;
	public GUIButton prevBtn;

	
	//-----------------------//
	//-----My methods--------// 
	//-----------------------//
	
	
	//this gets called by PopupManager.
	public void OnPopupAdded(){
	
		// The district is identified by the MapManager object's name, which also yields the
		// district number sent with the view event.
		string districtName = MapManager.Instance.name;
		InvasionState invasionState;
		if(showStoryMission){
			invasionState = InvasionManager.Instance.getInvasionStateForCurrentStoryMission();
		} else {
			invasionState = InvasionManager.Instance.getCurrentInvasionForDistrict(districtName);
		}
		invasionData = invasionState.getInvasionData();
		
		if(showStoryMission){
			newspaperTitle.OnSetText(invasionData.startDescription);
		} else if(MapManager.Instance != null && MapManager.Instance.targetedPlot != null){
			Building supplyBuilding = null;
			foreach(Building building in MapManager.Instance.targetedPlot.GetComponentsInChildren<Building>()){
				if(building.ourData.buildingType == Building.BUILDING_TYPE.SUPPLY_BUILDING){
					supplyBuilding = building;
				}
			}
			string title = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(invasionData.startDescription);
			// When the lookup returns null, the headline is cleared.
			if(title == null){
				newspaperTitle.OnSetTextNoLocalizing(string.Empty);
			} else {
				if(supplyBuilding != null && supplyBuilding.ourData != null && !string.IsNullOrEmpty(supplyBuilding.ourData.displayName)){
					string buildingName = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(supplyBuilding.ourData.displayName);
					title = title.Replace("YYY", buildingName);
				}
				// Already localized above, so the non-localizing setter is used.
				newspaperTitle.OnSetTextNoLocalizing(title);
			}
		} else {
			// With no MapManager or no targeted plot, the raw description goes to OnSetText with
			// no YYY substitution.
			newspaperTitle.OnSetText(invasionData.startDescription);
		}

		UpdateFriendState();
	
		updateCurrentDravotix();
		
		// A slot left empty (an item taken off in the store) is shown empty by the loop below.
		ConsumableData cd0 = equippedConsumable(0);
		// A slot whose item needs a higher account level is locked. Otherwise, if the account
		// can't get more of the item, the button is disabled and its price hidden. For example,
		// minLevel 5 at level 3 locks the slot.
		if(cd0 != null && cd0.minLevel > AccountManager.Instance.Level){
			item1Button.GetComponent<ConsumableButton>().Lock();
		} else if(cd0 != null && !AccountManager.Instance.CanGetMore(cd0.id)) {
			item1Button.disable();
			consumablePrices[0].gameObject.SetActive(false);
		}
		
		ConsumableData cd1 = equippedConsumable(1);
		if(cd1 != null && cd1.minLevel > AccountManager.Instance.Level){
			item2Button.GetComponent<ConsumableButton>().Lock();
		}else if(cd1 != null && !AccountManager.Instance.CanGetMore(cd1.id)){
			item2Button.disable();
			consumablePrices[1].gameObject.SetActive(false);
		}
		
		// Each slot either shows its item and price or is cleared with its price and both currency
		// icons hidden. The price is in bricks when unlockBricks is at least 1 and in coins
		// otherwise; for example, unlockBricks 0 and unlockCoins 250 shows 250 with the coin icon.
		for(int i = 0; i < consumableButtons.Count; i++){
			if(i < AccountManager.Instance.EquippedConsumables.Count && !string.IsNullOrEmpty(AccountManager.Instance.EquippedConsumables[i])){
				consumableButtons[i].setCurrentItem(AccountManager.Instance.EquippedConsumables[i]);
				
				ConsumableData cd =GameDataManager.Instance.items[AccountManager.Instance.EquippedConsumables[i]];
				if(cd.unlockBricks >=1){
					consumablePrices[i].OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(cd.unlockBricks));
					consumable1CoinIcons[i].SetActive(false);
					consumable1BrickIcons[i].SetActive(true);
				}else{
					consumablePrices[i].OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(cd.unlockCoins));
					consumable1CoinIcons[i].SetActive(true);
					consumable1BrickIcons[i].SetActive(false);
				}
			} else {
				consumableButtons[i].setCurrentItem(null);	
				consumablePrices[i].gameObject.SetActive(false);
				consumable1CoinIcons[i].SetActive(false);
				consumable1BrickIcons[i].SetActive(false);
			}
		}
		
		// The close button stays disabled until the store-to-battle step has been seen;
		// checkTutorials re-enables it during that step.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TO_BATTLE))
		{
			closeButton.disable();
		}
		
		// Runs after the slots are filled so the price materials match the current balance.
		Refresh();
		
		// Run as a coroutine so the tutorial stages can wait on timers and on markers being
		// destroyed.
		StartCoroutine("checkTutorials", "beforeBuyingGrenade" );

		if(Application.platform == RuntimePlatform.Android)
		{
			// Only on Android does the Escape key get polled to cancel the popup.
			StartCoroutine("androidEscapeKey");
		}
		
		
		string districtNumber = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
		
		// The view event is tagged "story" or "invasion" depending on the mission type.
		if (MapManager.Instance.isDoingStoryMission)
		{	
			OmnitureUtilities.Instance.OmnitureUIEvent("start_battle_dialog", districtNumber, "story", "view", MapManager.Instance.currentInvasion.invasionId);
		}
		else
		{
			OmnitureUtilities.Instance.OmnitureUIEvent("start_battle_dialog", districtNumber, "invasion", "view", MapManager.Instance.currentInvasion.invasionId);
		}
	}

	
	/// <summary>
	/// Touches only the level captions and price materials, reading the equipped slots afresh, so
	/// it is safe to call after any coin or brick change.
	/// </summary>
	private void Refresh(){
		ConsumableData cd0 = equippedConsumable(0);
		ConsumableData cd1 = equippedConsumable(1);
		
		//update title based on level
		if(cd0 != null && AccountManager.Instance.Level < cd0.minLevel){
			unlockConsumable1.OnSetTextWithSingleReplace("(level XXX)", cd0.minLevel.ToString());
		}
		if(cd1 != null && AccountManager.Instance.Level < cd1.minLevel){
			unlockConsumable2.OnSetTextWithSingleReplace("(level XXX)", cd1.minLevel.ToString());
		}
		
		
		// An empty slot counts as affordable, so its price keeps the normal material.
		if(cd0 == null || AccountManager.Instance.CanAfford(cd0)){
			consumablePrices[0].renderer.material = originalCostMaterial;
		} else {
			consumablePrices[0].renderer.material = cantAffordMaterial;
		}
		consumablePrices[0].updateFontForCurrentLanguage();
		
		if(cd1 == null || AccountManager.Instance.CanAfford(cd1)){
			consumablePrices[1].renderer.material = originalCostMaterial;
		} else {
			consumablePrices[1].renderer.material = cantAffordMaterial;
		}
		consumablePrices[1].updateFontForCurrentLanguage();
	}
	
	// The item equipped in a slot, or null when the slot is empty or past the equipped list.
	private ConsumableData equippedConsumable(int slot){
		List<string> equipped = AccountManager.Instance.EquippedConsumables;
		if(slot < equipped.Count && !string.IsNullOrEmpty(equipped[slot])){
			return GameDataManager.Instance.items[equipped[slot]];
		}
		return null;
	}
	
	/// <summary>
	/// Shows the reinforcement count. While a reinforcement is incoming, the friend button is
	/// disabled and the checkmark shown; this method never re-enables the button.
	/// </summary>
	public void UpdateFriendState(){
		friendCount.OnSetTextNoLocalizing(AccountManager.Instance.Reinforcements.ToString());
		if(AccountManager.Instance.IsReinforcementIncoming){
			this.useFriendButton.disable();
		}
		friendCheckmark.SetActive(AccountManager.Instance.IsReinforcementIncoming);
	}
	
	private void updateCurrentDravotix( ){
	
		// The model is built once and parented to dravotixMount at its origin. It is turned 180
		// degrees about Y and scaled up five times. Its TouchRotator is aimed at the popup camera.
		if(displayedDravotix == null){
			displayedDravotix = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Characters/PlayerCharacter_Menu");
			displayedDravotix.transform.parent = dravotixMount;
			displayedDravotix.transform.localPosition = Vector3.zero;
			displayedDravotix.transform.localEulerAngles = new Vector3(0, 180, 0);
			displayedDravotix.transform.localScale = Vector3.one;
			displayedDravotix.transform.localScale = new Vector3(5f, 5f, 5f);
			TouchRotator tr = displayedDravotix.GetComponentInChildren<TouchRotator>();
			if(tr != null){
				tr.rayCastingCamera = PopupManager.Instance.GetActivePopupCamera(); // making sure the dravotix rotator will work in the popup
			}
		}
		
		// Sent on every call so cycling the Dravotix restyles the same model with the current
		// build.
		displayedDravotix.SendMessage("ConfigureDravotix", DravotixManager.Instance.GetCurrentDravotixBuild());	

		// The gun mount, if the model has one, is hidden in this view.
		Transform mountGun = ComplexGuiUtilities.FindRecursively(displayedDravotix.transform, "mount_gun");	
		
		
		if(mountGun != null){
			mountGun.gameObject.SetActive(false);
		}
		
	
		// Set after ConfigureDravotix so the whole current hierarchy, including anything the
		// configuration added, sits on the HUD layer.
		ComplexGuiUtilities.SetLayerRecursively(displayedDravotix, LayerMask.NameToLayer("HUD"), true);
		currentDravotixName.OnSetText(DravotixManager.Instance.GetCurrentDravotixData().displayName);
	}
	
	
	/// <summary>
	/// this ugliness exists because there is no other way to consistently have the animation
	/// start at frame 0, without it being an ugly hack like this.  Unless we were to wait an 
	/// unknown (and, in fact, in constantly-changing) number of seconds.
	/// </summary>
	/// <returns>
	/// The a frame then play character animation.
	/// </returns>
	/// <param name='loadedDravotix'>
	/// Loaded dravotix.
	/// </param>
	/// <param name='animationToPlay'>
	/// Animation to play.
	/// </param>
	private IEnumerator waitAFrameThenPlayCharacterAnimation( Transform loadedDravotix , string animationToPlay ){
		//wait until the very end of the frame, so that the newspaper object
        //has a chance to call "play" on it in its "OnEnable" method (which
        //happens automatically at the beginning of the frame)
        yield return new WaitForEndOfFrame();
		Animation loadedDravotixAnimation = loadedDravotix.GetComponentInChildren<Animation>();
		if(loadedDravotixAnimation != null){
			// Animation's string indexer gives null for a clip the component lacks, so a missing
			// clip is logged instead of played.
			if(loadedDravotixAnimation[ animationToPlay ] != null){
				loadedDravotixAnimation.Play( animationToPlay );
			}else{
				Debug.LogError("we were requested to play the animation: " + animationToPlay + " on the character: " + invasionData.newspaperCharacter + " but it isn't installed there");
			}
		}else{
			Debug.LogError("we were requested to play the animation: " + animationToPlay + " on the character: " + invasionData.newspaperCharacter + " but the character doesn't have an Animation");
		}
	}
	
	void OnGUIButtonClicked(GUIButton b)
	{
		// Buttons are told apart by their GameObject name.
		switch(b.name)
		{
			case "btn_Cancel":
			case "btn_X":
				// Cancelling closes the popup, re-updates the story mission, returns the camera to
				// its rig, reports the cancelled start to MapManager and destroys any units
				// already under the spawn root.
				SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
				MissionManager.Instance.reupdateCurrentStoryMission();
				MapManager.Instance.returnCameraToRigParent();
				if(MapManager.Instance != null){
					MapManager.Instance.startInvasionCanceled();
				}
				ComplexGuiUtilities.destoryAllChildren(RegimentRunner.Instance.spawnRoot);
				
				// The statue animation is reset only in the mansion district.
				if(MapManager.Instance.name.Contains("mansion")){
					StatueController.Instance.resetAnimationState();
				}
				break;
			
			case "btn_StartBattle":
				// The start and item buttons are shut off at once so that neither a purchase nor a
				// second start can happen during the half-sound delay before the popup closes.
				startBattleButton.disable();
				item1Button.inactive = true;
				item2Button.inactive = true;
				
				StartCoroutine(StartInvasion());
				// Starting a story mission lowers the mission chance count by one.
				if(MapManager.Instance.isDoingStoryMission){
					AccountManager.Instance.UpdateMissionChance(-1, true);
				}
				handleOmniture();
				break;
			case "btn_useFriend":
				// The friend button is disabled after any press, even when no reinforcement was
				// available.
				if(AccountManager.Instance.ReinforcementsAvailable){
					AccountManager.Instance.CallReinforcement( this );
					
				}
				b.disable();
				break;
			case "dravotixIcon":
				
				// The store hides this popup rather than destroying it, and its close callback
				// shows the popup again with its state intact.
				var ksm = ComplexGuiUtilities.createGameObjectAndGetComponent<DravotixStoreMenu>("Prefabs/Menus/DravotixStore");
				ksm.onCloseAction = delegate() {
					this.gameObject.SetActive(true);
				};
				this.gameObject.SetActive(false);
				break;
				
			case "item1":
				tryPurchaseOfItem(0);
				break;
			case "item2":
				tryPurchaseOfItem(1);
				break;
			case "btn_nextDRAVOTIX":
			case "btn_prevDRAVOTIX":
				
				// Both arrow buttons share this case. After the current Dravotix changes, the
				// shown model is reconfigured and the first health marker destroyed. The HUD icon
				// is also updated if a HUD exists.
				if(b.name == "btn_nextDRAVOTIX"){
					DravotixManager.Instance.GetNextDravotix();
				}else{
					DravotixManager.Instance.GetPrevDravotix();
				}
				updateCurrentDravotix()	;
				if(tutorialhealth1) Destroy(tutorialhealth1);
				if(HUD.Instance != null)
					HUD.Instance.updateDravotixIcon();
				break;

			default:
				break;
		}
	}
	
	/// <summary>
	/// Sends game-start and battle-start events with the mission type, experience, level, current
	/// Dravotix stats and equipment, and coins, all read at the moment Start is pressed.
	/// </summary>
	private void handleOmniture(){
		string districtNumber = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
		if(MapManager.Instance.isDoingStoryMission){
			OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("story", districtNumber, MapManager.Instance.currentInvasion.invasionId, string.Empty, "game_start", string.Empty);
		  }else{
 			OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("challenge", districtNumber, MapManager.Instance.currentInvasion.invasionId, string.Empty, "game_start", string.Empty);
		}
		OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("xp", string.Empty, string.Empty, string.Empty, "game_start", AccountManager.Instance.Experience.ToString());
		OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("level", string.Empty, string.Empty, string.Empty, "game_start", AccountManager.Instance.Level.ToString());
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("start_battle", districtNumber, "story", "start_battle", MapManager.Instance.currentInvasion.invasionId, string.Empty);
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("dravotix", DravotixManager.Instance.GetCurrentDravotixData().displayName, string.Empty, string.Empty, "battle_start", string.Empty);
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("equipment", "hat", DravotixManager.Instance.GetCurrentHatData().displayName, string.Empty, "battle_start", string.Empty);
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("equipment", "suit", DravotixManager.Instance.GetCurrentSuitData().displayName, string.Empty, "battle_start", string.Empty);
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("equipment", "weapon", string.Empty + DravotixManager.Instance.GetRandomUnlockedWeapon(), string.Empty, "battle_start", string.Empty);
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("effective_speed", string.Empty, string.Empty, string.Empty, "battle_start", DravotixManager.Instance.GetCurrentDravotixData().speed.ToString());
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("effective_weaponpowerbonus", string.Empty, string.Empty, string.Empty, "battle_start", DravotixManager.Instance.GetCurrentDravotixData().power.ToString());
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("effective_weaponfireratebonus", string.Empty, string.Empty, string.Empty, "battle_start", DravotixManager.Instance.GetCurrentDravotixData().fireRate.ToString());
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("xp", string.Empty, string.Empty, string.Empty, "battle_start", AccountManager.Instance.Experience.ToString());
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("level", string.Empty, string.Empty, string.Empty, "battle_start", AccountManager.Instance.Level.ToString());
		OmnitureUtilities.Instance.OmnitureGameplayBattleEvent("coins", string.Empty, string.Empty, string.Empty, "battle_start", AccountManager.Instance.Coins.ToString());
	
	}

	/// <summary>
	/// Plays the start sound, waits half its length, then closes the popup and starts the invasion;
	/// a 2 s clip starts the battle after 1 s.
	/// </summary>
	private IEnumerator StartInvasion(){
		AudioClip preinvasionSound = ResourceManager.Instance.Load("audio/sfx/button_preinvasionpopup_play", true) as AudioClip;
		SoundManager.Instance.PlayClipAtPoint(preinvasionSound, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		yield return new WaitForSeconds(preinvasionSound.length * 0.5f);
		SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);

		MapManager.Instance.StartInvasion();
		if(MapManager.Instance.name.Contains("mansion")){
			// In the mansion, the statue for the invasion's boss enemy is switched off.
			StatueController.Instance.statueOnOff(MapManager.Instance.currentInvasion.getInvasionData().bossEnemy, false);
		}
	}
	
	/// <summary>
	/// An empty slot does nothing. Otherwise the item is bought when the account can afford it and
	/// get more of it. If not, the treasury opens on coins when the price is in coins, or on bricks
	/// otherwise.
	/// </summary>
	private void tryPurchaseOfItem(int i){
		if(i < AccountManager.Instance.EquippedConsumables.Count && !string.IsNullOrEmpty(AccountManager.Instance.EquippedConsumables[i])){
			ConsumableData cd = GameDataManager.Instance.items[AccountManager.Instance.EquippedConsumables[i]];
			if(AccountManager.Instance.CanAfford(cd) && AccountManager.Instance.CanGetMore(cd.id)){
				if(cd.isUnlockPriceInCoins){
					// UnlockPrice is negated so the update subtracts it; a price of 300 takes 300
					// coins.
					AccountManager.Instance.UpdateCoins(-cd.UnlockPrice, true);
				}else{
					AccountManager.Instance.UpdateBricks(-cd.UnlockPrice, true);
				}
				// Refreshed straight after the deduction so the other slot's price turns to the
				// can't-afford material if the balance dropped below it.
				Refresh();
				
				cd.Buy();
				
				AudioClip buySoundEffect = ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip;
				SoundManager.Instance.PlayClipAtPoint(buySoundEffect, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
				
				
				// The bought slot's button is disabled and plays its particle effect, its price is
				// hidden, and the new held count is shown.
				if(i == 0){
					item1Button.disable();
					item1Button.GetComponentInChildren<ParticleSystem>().Play();
				}else{
					item2Button.disable();
					item2Button.GetComponentInChildren<ParticleSystem>().Play();
				}
				
				consumablePrices[i].gameObject.SetActive(false);
				consumableButtons[i].updateDisplay(AccountManager.Instance.GetCurrentCount(cd.id));
			
				OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("consumable", "item", cd.displayName, string.Empty, "equip", "1");
				
				UnityAgapPlugin.Instance.SendGeneralEvent("consumable_purchased", new Dictionary<string, object>{
					{"coins", -cd.unlockCoins}
				});
			} else if (cd.isUnlockPriceInCoins){
				DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
			} else {
				DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);
			}
		}
	}
	
	#region tutorial functions
	/// <summary>
	/// Runs the tutorial stages in order in one coroutine, each gated by tutorial seen flags.
	/// </summary>
	private IEnumerator checkTutorials(string whichTutorial){
		// Seeing the second turret tutorial marks the first as seen too.
		if( TutorialManager.Instance.hasSeenTutorial( TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2) && TutorialManager.Instance.hasntSeenTutorial( TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL ) ){
			TutorialManager.Instance.setSeenTutorial( TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL, true );
		}		
		
		if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL)){
			nextBtn.disable();
			prevBtn.disable();
		}
		
		
		// Before the tutorial is complete, the friend, close and start buttons are disabled. After
		// half a second the arrow points at the start button, which alone is re-enabled while the
		// blockers cover the rest.
		if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)){
			useFriendButton.disable();
			closeButton.disable();
			startBattleButton.disable();
			
			yield return new WaitForSeconds(.5f);		
			tutorialArrow.SetActive(true);
			tutorialArrow.SendMessage("setTutorialDetails", "tutorial_story_22|Popup", SendMessageOptions.DontRequireReceiver);
			startBattleButton.enable();
			tutorialArrow3.SetActive(false);
			buttonBlocker.SetActive(true);
			buttonBlocker2.SetActive(true);
		}
		
		// In the store-to-battle step, the first health marker is shown and checked once per frame
		// until it is destroyed. The second marker then appears, and the step is marked seen.
		if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TO_BATTLE)){
				closeButton.enable();
				tutorialhealth1.SetActive(true);
				tutorialhealth1.SendMessage("setTutorialDetails", "tutorial_story_72b|Popup", SendMessageOptions.DontRequireReceiver);
				while(tutorialhealth1 != null){
					yield return new WaitForEndOfFrame();
				}
				tutorialhealth2.SetActive(true);
				tutorialhealth2.SendMessage("setTutorialDetails", "tutorial_story_72c|Popup", SendMessageOptions.DontRequireReceiver);
				while(tutorialhealth1 != null){
					yield return new WaitForEndOfFrame();
				}
			TutorialManager.Instance.setSeenTutorial (TutorialManager.TUTORIAL_STEPS.STORE_TO_BATTLE, true);
		}

		// In the FTUE stage, the coroutine waits 2.1 s and then plays tutorial_story_80 and
		// tutorial_story_81 in turn, each waiting on tutorialDone. Only then is Start re-enabled
		// and FTUE marked seen.
		if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.PRE_INVASION) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)){
			closeButton.disable();
			startBattleButton.disable();
			
			yield return new WaitForSeconds(2.1f); //transition from shop to battle
		
			for(int i = 80; i <= 81; i++){
				TutorialManager.Instance.showTutorialSequence( "tutorial_story_"+i, "IndependantPopup");
				while(!TutorialManager.Instance.tutorialDone){
					yield return 0;//wait untilthe previous was done
				}
			}
			startBattleButton.enable();
			
			TutorialManager.Instance.setSeenTutorial (TutorialManager.TUTORIAL_STEPS.FTUE, true);	
		}
	}
	#endregion

	/// <summary>
	/// Checked once per frame; after the after-FTUE tutorial, holding Escape closes the popup,
	/// cancels the invasion start, destroys the spawned units and stops the polling.
	/// </summary>
	IEnumerator androidEscapeKey()
	{
		while(true)
		{
			if(Input.GetKey(KeyCode.Escape) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE)){
				SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
				
				if(MapManager.Instance != null){
					MapManager.Instance.startInvasionCanceled();
				}
				ComplexGuiUtilities.destoryAllChildren(RegimentRunner.Instance.spawnRoot);
				
				StopCoroutine("androidEscapeKey");
			}
			yield return null;
		}
	}
	
	
}
