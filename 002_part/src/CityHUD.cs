/*
 * Runs the city screen's heads-up display for as long as the screen is open. Start sets up the
 * buttons, ticket count and version label, then launches coroutines that keep running.
 * DeferredInitialization builds one indicator per city location over several frames, and Update
 * moves those indicators only after isInitializationComplete is set. A loop every 30 seconds adds
 * to each district's coin payout and spawns a gold icon, at most one per district key; clicking it
 * goes through OnGUIButtonClicked to collectPayment. The tutorial sequence, ambient sounds, the
 * daily bonus check and the Android back key each run in their own coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class CityHUD : HUD
{
	public GameObject indicatorPrefab;
	public Transform unpinnedRoot;
	public TextProcessor versionDisplay;
	public GameObject goldenTicketButton;
	public TextProcessor ticketCountIndicator;
	private Dictionary<string, CityLocation> cityLocationsByDistrictId;
	public Dictionary<string, CityLocation> CityLocationsByDistrictId
	{
		get
		{
			return cityLocationsByDistrictId;
		}
	}
	
	/// <summary>
	/// Added in world space after an indicator is projected onto the HUD camera, so it shifts every
	/// indicator by the same amount.
	/// </summary>
	public Vector3 indicatorOffset = new Vector3(-30f, 0f, 500f);
	/// <summary>
	/// Screen anchor per district id: the location's indicator_mount child if it has one, otherwise
	/// its invasion_mount.
	/// </summary>
	private Dictionary<string, Transform> cityLocationIndicatorMountsById;
	/// <summary>
	/// Keyed by location name and null until DeferredInitialization runs. hideAllHighlihtsForSpots
	/// and showHighlightForSpot check it for null before using it.
	/// </summary>
	private Dictionary<string, CityDistrictIndicator> indicators;

	private CityLocation highlightedCityLocation;
	private GameObject indicator;
	private bool isInitializationComplete;
	
	private Camera myCamera;
	private Camera mainCamera;
	public GameObject tutorialStep1;
	public GameObject tutorialStep2;
	public GameObject tutorialStep211;
	public GameObject tutorialStep3;
	public GameObject tutorialStep4;
	public GameObject tutorialStep5;
	public GameObject tutorialStep41;
	public GameObject tutorialStep51;
	public GameObject tutorialStep6;
	public GameObject tutorialStep21;
	private bool startBtnPressed;
	
	public MissionObjectiveDisplay missionObjectiveDisplay;
	/// <summary>
	/// The indicator most recently shown by showHighlightForSpot. DeselectDistrict hides it and
	/// clickCounter presses it.
	/// </summary>
	private CityDistrictIndicator lastCDI;
	/// <summary>
	/// Set to -1 by the story button and by the MissionQueue path. clickCounter presses lastCDI
	/// once this reaches 1.
	/// </summary>
	public int clicks;
	
	public AudioClip cityMusic;
	public AudioClip destructionMusic;
	
	public List<AudioClip> ambientSounds;
	
	public GameObject storyButton;
	
	public GameObject cheatButton;
	public GameObject whiteBlast;
	/// <summary>
	/// District keys that have a live gold icon. displayCoinIcon uses it to block duplicates, and a
	/// click on the icon removes the key.
	/// </summary>
	public List<string> updatingIcons;
	public List<GameObject> currentIconObjects;
	public GUIButton scanQRButton;
	
	public Transform locationGoldMount;
	
	protected override void Start()
	{
		base.Start();

		// The QR scan button is enabled only on devices that report a camera.
		if(scanQRButton != null)
		{
			if(DeviceExtensions.hasCamera())
			{
				scanQRButton.enable();
			}
			else
			{
				scanQRButton.disable();
			}
		}

		isInitializationComplete = false;
		
		// A ScreenPinner must sit on this object. Its camera is the HUD camera that indicators and
		// the white blast are placed against.
		myCamera = GetComponent<ScreenPinner>().myCamera;
		mainCamera = Camera.mainCamera;
		
		// Started by name, which lets StopCoroutine stop it by the same string.
		StartCoroutine("DeferredInitialization");
		StartCoroutine(waitThenSpawnTutorials());
		// Called once by hand so the button matches the current count before any change event
		// arrives.
		ticketsUpdated(AccountManager.Instance.Tickets);
		AccountManager.Instance.ticketsUpdated += ticketsUpdated;
		
		//if cheat mode is disabled, destroy the cheat button
		if(!ConfigurationManager.Instance.cheatModeEnabled)
		{
			Destroy(cheatButton);
		}
		checkPostZapeMission();

		MissionData sMission = MissionManager.Instance.getCurrentStoryMissionData();
		if(sMission != null)
		{
			storyButton.SendMessage("Colourize", sMission.getMissionDistrict().displayColour);
		}
		else
		{
			storyButton.gameObject.SetActive(false);
		}

		
		// Takes the second space-separated word of the label's current text as the version. Text
		// with fewer than two words makes the indexer throw.
		string verString = versionDisplay.GetComponent<TextMesh>().text.Split(' ')[1];
		versionDisplay.OnSetTextNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleReplace("loc_Version_XXX",verString));	
		
		if(whiteBlast != null)
		{
			// The blast is parented to the HUD camera 500 units in front of it and destroyed after
			// 2.3 seconds.
			GameObject go = Instantiate(whiteBlast) as GameObject;
			go.transform.parent = myCamera.transform;
			go.transform.localPosition = new Vector3(0,0,500);
			Destroy(go, 2.3f);
		}
				
		StartCoroutine(playAmbientSounds());

		if(Application.platform == RuntimePlatform.Android)
		{
			StartCoroutine("androidEscapeKey");
		}
		
		//update coins payout
		StartCoroutine(updateCoinsPayout());

		OmnitureUtilities.Instance.OmnitureUIEvent("city_view","view");

		StartCoroutine("CheckDailyBonus");
	}


	private IEnumerator DeferredInitialization()
	{
		// Wait Moment
		yield return new WaitForSeconds(0.1f);
		
		//create the indicators
		cityLocationsByDistrictId = new Dictionary<string, CityLocation>();
		cityLocationIndicatorMountsById = new Dictionary<string, Transform>();
		indicators = new Dictionary<string, CityDistrictIndicator>();
		
		// Each location's GameObject name must be a key in the districts table. A name missing
		// from it throws, and a name used twice throws at the Add below.
		CityLocation[] locations = CityUI.Instance.GetComponentsInChildren<CityLocation>();
		
		foreach(CityLocation location in locations)
		{
			// yield return a moment every go around, to defer initialization over multiple frames.
			yield return null;
			
			//pull the data out of game data manager
			DistrictData districtData = GameDataManager.Instance.districts[location.name];
			
			cityLocationsByDistrictId.Add(location.name, location);
			
			string districtDisplayColourIdentifier = districtData.displayColour.ToString();
			
			//instantiate the indicator based on the display colour of the district data (red, orange, green, yellow, purple)
			CityDistrictIndicator curIndicator = ComplexGuiUtilities.createGameObjectAndGetComponent<CityDistrictIndicator>("Prefabs/Buttons/" + "btn_Location" + districtDisplayColourIdentifier);
			
			//assume the name of our gameobject is our unique map id
			Transform excavationMount = location.transform.Find("invasion_mount");

			// use the indicator mount when the location has one, otherwise the invasion mount
			Transform indicatorMount = location.transform.Find("indicator_mount");
			if(indicatorMount != null)
			{
				cityLocationIndicatorMountsById[location.name] = indicatorMount;
			}
			else
			{
				cityLocationIndicatorMountsById[location.name] = excavationMount;
			}

			indicators.Add(location.name, curIndicator);

			
			//parent the instantiated indicator to the 3D to the transform container for ScreenPinner
			curIndicator.transform.parent = unpinnedRoot;
			
			//make sure our position and rotation are identity since we're going to move our obj with ScreenPinner anyways
			curIndicator.transform.localPosition = Vector3.zero;
			curIndicator.transform.localRotation = Quaternion.identity;
			
			//disable our indicator until we actually need to show it
			curIndicator.gameObject.SetActive(false);
		}
		// One more frame passes before the flag is set, so Update only starts once every
		// dictionary is filled.
		yield return null;

		// Were done
		isInitializationComplete = true;

		MissionData currentMissionData = MissionManager.Instance.getCurrentStoryMissionData();

		if(currentMissionData != null) 
		{
		   if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		   {
		   }
		}
	}


	public IEnumerator updateCoinsPayout()
	{
		// The first pass runs 2 seconds after Start, and each later pass 30 seconds after the
		// previous one, for the life of this object.
		yield return new WaitForSeconds(2);
		while(true)
		{
			foreach(string key in GameDataManager.Instance.districts.Keys)
			{
				// Skips dockDistrict, districts with no collection record, and districts with no
				// buildings, so none of these ever accrue coins or show an icon.
				if(key.Equals("dockDistrict") || !PlayerStateManager.Instance.Data.lastCollectionTime.ContainsKey(key) || PlayerStateManager.Instance.Data.lastCollectionTime[key].lastBuildingCount <= 0)
				{
					continue;
				}
				else
				{
					// Current server time as seconds since the Unix epoch.
					double currentCheck = (WebRequestManager.Instance.ServerTime - ComplexGuiUtilities.unixEpoc).TotalSeconds;
					double currentDif = currentCheck - PlayerStateManager.Instance.Data.lastCollectionTime[key].lastCheck;
					// The earn rate is per hour, so it is divided by 3600. Example: 60 seconds
					// since lastCheck, 3 buildings and a rate of 120 give 60 × 3 × 120 / 3600 = 6
					// coins added.
					PlayerStateManager.Instance.Data.lastCollectionTime[key].payout += currentDif * (PlayerStateManager.Instance.Data.lastCollectionTime[key].lastBuildingCount * (GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[key].earnKey].earnRatePerHealthyBuilding / 3600f));
					// Clamps the payout to the capacity of the district's current cap key.
					if(PlayerStateManager.Instance.Data.lastCollectionTime[key].payout > GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[key].capKey].maxCapacity)
					{
						PlayerStateManager.Instance.Data.lastCollectionTime[key].payout = GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[key].capKey].maxCapacity;
					}
					// Moving lastCheck forward means the next pass counts only the time since this
					// one.
					PlayerStateManager.Instance.Data.lastCollectionTime[key].lastCheck = currentCheck;
					// Example: a payout of 60, a capacity of 100 and a threshold of 0.5 give 0.6,
					// which is above 0.5, so the icon is shown.
					if(PlayerStateManager.Instance.Data.lastCollectionTime[key].payout / GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[key].capKey].maxCapacity > GameDataManager.Instance.floatConstants["COIN_ICON_DISPLAY_THRESHOLD"])
					{
						displayCoinIcon (key);
					}
				}
			}
			yield return new WaitForSeconds(30);
		}
	}
	
	public void displayCoinIcon(string key)
	{
		// At most one icon per district. The key is freed again when the icon is clicked.
		if(updatingIcons.Contains(key))
			return;
		else
		{
			updatingIcons.Add(key);
		}
		
		GameObject tempCoin = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Buttons/btn_LocationGold");
		currentIconObjects.Add(tempCoin);
		tempCoin.transform.parent = locationGoldMount;
		tempCoin.transform.localPosition = Vector3.zero;
		tempCoin.transform.localEulerAngles = Vector3.zero;
		
		tempCoin.GetComponent<PaymentButtonManager>().assignedKey = key;

		// Keeps the icon over the district on screen until the icon is destroyed.
		StartCoroutine(updateCoinIconPositions(tempCoin, key));
		Debug.Log("This is our mount point maybe? " + CityUI.Instance.cityLocationsByDistrictId[key].cloudMount.ToString());
	}
	
	void collectPayment(GameObject button, string key)
	{
		// The cast drops the fraction, and the reset below discards it, so a payout of 12.9 pays
		// 12.
		int coinAmmount = (int)PlayerStateManager.Instance.Data.lastCollectionTime[key].payout;
		AccountManager.Instance.UpdateCoins(coinAmmount, true);
		PlayerStateManager.Instance.Data.lastCollectionTime[key].payout = 0;
		PlayerStateManager.Instance.Data.lastCollectionTime[key].lastCollectionAt = (WebRequestManager.Instance.ServerTime - ComplexGuiUtilities.unixEpoc).TotalSeconds;
		PlayerStateManager.Instance.Save();
		// The next cap upgrade level, capped at 5. Example: capUpgrade 2 gives 3, and 5 gives 5.
		int nextUpgradeId = (PlayerStateManager.Instance.Data.lastCollectionTime[key].capUpgrade < 5) ? PlayerStateManager.Instance.Data.lastCollectionTime[key].capUpgrade + 1 : 5;
		// The upgrade key is the record's id with the level appended.
		string nextKey = PlayerStateManager.Instance.Data.lastCollectionTime[key].id + nextUpgradeId;
		// secondsUntilFull = maxCapacity × 3600 / (buildings × earnRatePerHealthyBuilding), the rate
		// being per hour. A building count of zero makes this divide by zero.
		double secondsUntilFull = GameDataManager.Instance.upgradeCosts[nextKey].maxCapacity * 3600 / (PlayerStateManager.Instance.Data.lastCollectionTime[key].lastBuildingCount * GameDataManager.Instance.upgradeCosts[nextKey].earnRatePerHealthyBuilding);
		// Reschedules the building bonus notification for when the next capacity would fill.
		NotificationManager.Instance.RestartNotification(secondsUntilFull, NotificationManager.NOTIFICATION_TYPE.BUILDING_BONUS);
		
		// Disabling the button and its collider below keeps later clicks from replaying the
		// particles and the exit animation.
		if(!button.GetComponent<GUIButton>().isDisabled())
		{
			StartCoroutine(playCoinParticle(button, coinAmmount, key));
			button.gameObject.GetComponent<PaymentButtonManager>().coinAdd.SetActive(true);

			button.gameObject.GetComponent<PaymentButtonManager>().coinAddText.OnSetTextNoLocalizing(coinAmmount);
			button.GetComponent<GUIButton>().disable();
			button.collider.enabled = false;
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/entercitydistrict", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			// The button is destroyed after the delay that PlayAnimationForwards returns for the
			// exit animation.
			Destroy(button, ComplexGuiUtilities.PlayAnimationForwards(button.gameObject.GetComponent<PaymentButtonManager>().coinTabAnim, "coin_tab_exit"));
		}
	}
	
	public IEnumerator playCoinParticle(GameObject button, int ammount, string key)
	{
		// The collected amount as a fraction of capacity. It chooses how many particles are
		// emitted; for example, 0.3 gives 5 and then 10.
		double particleMod = (double)ammount/(double)GameDataManager.Instance.upgradeCosts[PlayerStateManager.Instance.Data.lastCollectionTime[key].capKey].maxCapacity;
		int low = 0;
		int high = 0;
		
		if(particleMod >= 0 && particleMod <= 0.1)
		{
			low = 2;
			high = 4;
		}
		if(particleMod >= 0.11 && particleMod <= 0.5)
		{
			low = 5;
			high = 10;
		}
		if(particleMod >= 0.51 && particleMod <= 0.7)
		{
			low = 10;
			high = 20;
		}
		if(particleMod >= 0.71 && particleMod <= 1)
		{
			low = 20;
			high = 40;
		}
		Debug.Log("PARTICLE MOD : " + particleMod);
		button.gameObject.GetComponent<PaymentButtonManager>().coinFX.Emit(low);
		
		// The particles go out in two bursts 0.1 seconds apart.
		yield return new WaitForSeconds(0.1f);
		
		button.gameObject.GetComponent<PaymentButtonManager>().coinFX.Emit(high);
		
	}
	
	IEnumerator updateCoinIconPositions(GameObject coinIcon, string key)
	{
		// Both cameras are looked up by GameObject name, so each must exist under exactly that
		// name.
		Camera mainCam = GameObject.Find("Main Camera").GetComponent<Camera>();
		Camera hudCam = GameObject.Find("HUDCamera").GetComponent<Camera>();
		
		// A destroyed icon compares equal to null, which ends the loop after collection.
		while(coinIcon != null)
		{
			// Projects the district's cloud mount from the main camera onto the HUD camera at
			// depth 150, once per frame.
			coinIcon.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(hudCam, 150f, mainCam, CityUI.Instance.cityLocationsByDistrictId[key].cloudMount.position);
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForEndOfFrame();
	}

	public override void disableHudElementsForMenu(GameObject menu)
	{	
		base.disableHudElementsForMenu(menu);
		// Opening a menu also hides every district indicator.
		hideAllHighlihtsForSpots();
	}
	public void displayObjectivePopup(string missionId)
	{
		missionObjectiveDisplay.displayMission(missionId);
	}
	
	private void Update()
	{
		if(isInitializationComplete)
		{
			foreach(string districtId in indicators.Keys)
			{
				// Each frame, the district's mount is projected from the main camera onto the HUD
				// camera, and the offset is added afterwards.
				indicators[districtId].transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(myCamera, 0, mainCamera, cityLocationIndicatorMountsById[districtId].position);
				indicators[districtId].transform.position += indicatorOffset;
			}
		}
	}
	
	private void CheatButtonPressed()
	{
		Instantiate(ResourceManager.Instance.Load("Prefabs/Menus/CheatWindow", true));
	}

	
	/// <summary>
	/// Buttons are told apart by their GameObject name. The default case compares against the cheat
	/// button object itself.
	/// </summary>
	private void OnGUIButtonClicked(GUIButton b)
	{
		//we just clicked our indicator. welcome to the next phase YAY!
		switch(b.name)
		{
		case "btn_LocationGold":
			print(b.gameObject.GetComponent<PaymentButtonManager>().assignedKey);
			collectPayment(b.gameObject, b.gameObject.GetComponent<PaymentButtonManager>().assignedKey);
			// Frees the district key so the payout loop can spawn a new icon for it later.
			updatingIcons.Remove(b.gameObject.GetComponent<PaymentButtonManager>().assignedKey);
			currentIconObjects.Remove(b.gameObject);
			break;

		case "btn_collections":
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/UI_collections_menu");
			break;
		
		case "ScanQRCode":
		case "btn_scanQRcode":
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/CodeScanningIntroMenu");
			break;
			
		case "btn_goldenticket":
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/spinit_menu");
			break;

		case "btn_dravotixHQ":
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/DravotixStore");
			break;

		case "avatar_blocker": // Changing player avatar
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Popups/popup_avatarSelector");
			break; 

		case "btn_friends":
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Popups/popup_friends");
			break;

		case "btn_story":
			AccountManager.Instance.allowCityUI = true;
			MissionData sMissionData = MissionManager.Instance.getCurrentStoryMissionData();
			if(sMissionData != null)
			{
				// Resetting clicks to -1 means the first click counted through clickCounter brings
				// it only to 0. The waiting tutorial coroutine reads startBtnPressed.
				clicks = -1;
				showHighlightForSpot( sMissionData.locationID);
				displayObjectivePopup( sMissionData.id);
				startBtnPressed=true;
			}
			break;
			
		case "btn_settings":
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Popups/UI_OPTIONS");
			break;
			
		case "btn_privacy":
			string privacyLoc = GameDataManager.Instance.stringConstants["WELLEZO_PRIVACY_POLICY_URL"];
			EtceteraAndroid.showWebView(privacyLoc);
			break;
		default:
			if(b.gameObject == cheatButton) CheatButtonPressed();
			break;
		}
	}
	
	public void hideAllHighlihtsForSpots()
	{
		if( indicators != null )
		{
			foreach(string missionObjectiveId in indicators.Keys)
			{
				// An entry may have been destroyed, and Unity's null check catches that.
				if(indicators[missionObjectiveId] != null)
				{
					indicators[missionObjectiveId].gameObject.SetActive(false);
				}
			}
		}
	}
	
	public void showHighlightForSpot(string locationName)
	{
		
		// bankDistrict can be highlighted at any time. Other districts can be highlighted only
		// after the FTUE tutorial step.
		if(locationName.Equals("bankDistrict") || TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
		{


			if(AccountManager.Instance.allowCityUI)
			{
				// Does nothing before DeferredInitialization has built the indicators, or while
				// the train sequence runs.
				if(indicators == null || CityUI.Instance.startedTrainSequence )
				{
					return;
				}

				hideAllHighlihtsForSpots();
				// Throws if locationName has no indicator.
				CityDistrictIndicator tempIndicator = indicators[locationName];
				tempIndicator.updateDisplayToMatchZoneAndMission(locationName);
				tempIndicator.gameObject.SetActive(true);
				
				foreach(Animation a in tempIndicator.GetComponentsInChildren<Animation>())
				{
					a.Play();
				}

				if(lastCDI != tempIndicator)
				{
					lastCDI = tempIndicator;
				}
				if (CityUI.Instance != null)
					{
						CityUI.Instance.movePlotInvasionOverDistrict(locationName);
					}
			}		
		}		
	}
	
	public void DeselectDistrict()
	{
		// Acts only while the last indicator is visible, so repeated calls do not lower clicks
		// again.
		if(lastCDI != null && lastCDI.gameObject.activeSelf == true)
		{
			lastCDI.gameObject.SetActive(false);
			clicks -= 1;
			CityUI.Instance.HidePlotInvasion();
		}
	}
	public void clickCounter(string cameFrom)
	{
		// "CityHUD" adds one and "MissionQueue" resets to -1. Starting from -1, the first
		// "CityHUD" call gives 0 and the second gives 1, which presses the indicator.
		if(cameFrom.Equals("CityHUD"))
		{
			clicks += 1;
		}
		if(cameFrom.Equals("MissionQueue"))
		{
			clicks  = -1;
		}
		// Reaching one or more clicks acts as a press on the last indicator shown.
		if(clicks >= 1)
		{
			lastCDI.OnGUIButtonClicked(null);
		}
	}
	public void ticketsUpdated(int newTicketCount)
	{
		if(goldenTicketButton != null && ticketCountIndicator != null)
		{
			// The button's visibility depends on the account's current ticket count, not on the
			// parameter. The parameter only sets the label text.
			if(AccountManager.Instance.Tickets > 0 && DravotixManager.Instance.hasLockedKreons())
			{
				goldenTicketButton.SetActive(true);
				ticketCountIndicator.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(newTicketCount));
			}
			else
			{
				goldenTicketButton.SetActive(false);
			}
		}
	}

	IEnumerator playAmbientSounds()
	{
		float minTime = GameDataManager.Instance.floatConstants["AMBIENTSFXMIN"];
		float maxTime = GameDataManager.Instance.floatConstants["AMBIENTSFXMAX"];
		while(true)
		{
			// Random.Range with int arguments excludes the upper bound, so this picks 0 or 1, and
			// ambientSounds must hold at least two clips.
			int soundToPlay = UnityEngine.Random.Range(0, 2);
			float timeToWait = UnityEngine.Random.Range(minTime, maxTime);
			yield return new WaitForSeconds(timeToWait);
			SoundManager.Instance.PlayClipAtPoint(ambientSounds[soundToPlay], Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			
		}
	}
	
	IEnumerator waitThenSpawnTutorials()
	{		
		// City music starts and the building bonus notification restarts with 0 even when no
		// tutorial follows.
		SoundManager.Instance.playMusic(cityMusic, true);
		
		NotificationManager.Instance.RestartNotification(0, NotificationManager.NOTIFICATION_TYPE.BUILDING_BONUS);

		yield return new WaitForSeconds(0.1f);
		// ステップがfalseなら
		if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			
			// On the full tutorial path, city selection, rubble, building, HUD elements and camera
			// controls are all locked first.
			AccountManager.Instance.allowCityUI = false;
			AccountManager.Instance.allowRubble = false;
			AccountManager.Instance.allowBuilding = false;
			HUD.Instance.disableHudElementsForMenu(null);
			HUD.Instance.disableCameraControls();
			yield return new WaitForSeconds(3);
		GameObject missionQ = GameObject.Find("MissionQueue");
			
			if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE) && missionQ != null)
			{
				
				missionQ.SetActive(false);
			}
			if(missionQ)
			{
				missionQ.SetActive(false);
			}
			cutscene = true;
			yield return StartCoroutine(TutorialManager.Instance.handleShowTutorialSequence("tutorial_story_1" , "IndependantPopup"));
			SoundManager.Instance.stopMusic();
			SoundManager.Instance.playMusic(destructionMusic, true);
			yield return StartCoroutine(TutorialManager.Instance.handleShowTutorialSequence( "tutorial_story_2" , "IndependantPopup"));
			
			// Waits until the plot invasion has moved over bankDistrict before the next story
			// popups.
			yield return CityUI.Instance.StartCoroutine(CityUI.Instance.movePlotInvasionOverDistrictCoroutine("bankDistrict"));
			// Shows popups 9 and 10 in turn, waiting on tutorialDone for each. City music comes
			// back after popup 9.
			for (int i = 9; i <= 10; i++)
			{
				TutorialManager.Instance.showTutorialSequence( "tutorial_story_" + i , "IndependantPopup");
				while(!TutorialManager.Instance.tutorialDone)
				{
					yield return 0;
				}
				if(i>=9)cutscene = false;
				if(i == 9)
				{
					SoundManager.Instance.stopMusic();
					SoundManager.Instance.playMusic(cityMusic, true);
				}
			}			
			yield return new WaitForSeconds(0.35f);
			if(missionQ)
			{
				missionQ.SetActive(true);
			}
			storyButton.animation.Play();
			storyButton.animation["tut_pulse"].speed = 2;
			tutorialStep5.SetActive(true);
			tutorialStep51.SetActive(true);
			tutorialStep51.SendMessage("setTutorialDetails", "tutorial_story_11|CityHud", SendMessageOptions.DontRequireReceiver);
				// Waits until other code destroys tutorialStep51.
				while(tutorialStep51 != null)
				{
						yield return new WaitForEndOfFrame();
				}
				Destroy(tutorialStep5);
			storyButton.animation.Stop();
			tutorialStep2.SetActive(true);
			tutorialStep211.SetActive(true);
			tutorialStep211.SendMessage("setTutorialDetails", "tutorial_story_12|CityHud", SendMessageOptions.DontRequireReceiver);
				// Waits for the story button. The click is counted through clickCounter, and then
				// the step is destroyed, which ends the loop.
				while(tutorialStep211 != null)
				{
					if(startBtnPressed)
					{
						clickCounter("CityHUD");
						Destroy(tutorialStep211);
					}
					yield return new WaitForEndOfFrame();
				}
			Destroy(tutorialStep2);
			tutorialStep3.SetActive(true);
			tutorialStep6.SetActive(true);
			tutorialStep6.SendMessage("setTutorialDetails", "tutorial_story_13|CityHud", SendMessageOptions.DontRequireReceiver);
				// Waits until other code destroys tutorialStep3, then removes tutorialStep6 if it
				// is still there.
				while(tutorialStep3 != null)
				{
					yield return new WaitForEndOfFrame();
				}
				if(tutorialStep6 != null)
				{
					Destroy(tutorialStep6);
				}
		}
		else if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
		{
			AccountManager.Instance.allowCityUI = false;
			AccountManager.Instance.allowRubble = false;
			AccountManager.Instance.allowBuilding = false;
			HUD.Instance.disableHudElementsForMenu(null);
			HUD.Instance.disableCameraControls();
			yield return new WaitForSeconds(3);
			HUD.Instance.enableHudElementsForMenu(null);
			tutorialStep2.SetActive(true);
			tutorialStep211.SetActive(true);
			tutorialStep211.SendMessage("setTutorialDetails", "tutorial_story_12|CityHud", SendMessageOptions.DontRequireReceiver);
				// On this path the loop waits on tutorialStep2, which is destroyed once the story
				// button has been pressed.
				while(tutorialStep2 != null)
				{
					if(startBtnPressed)
					{
						Destroy(tutorialStep2);
					}
					yield return new WaitForEndOfFrame();
				}
			Destroy(tutorialStep211);
			tutorialStep3.SetActive(true);
			tutorialStep6.SetActive(true);
			tutorialStep6.SendMessage("setTutorialDetails", "tutorial_story_13|CityHud", SendMessageOptions.DontRequireReceiver);
				while(tutorialStep3 != null)
				{
					yield return new WaitForEndOfFrame();
				}
				if(tutorialStep6 != null)
				{
					Destroy(tutorialStep6);
				}
			}
	}
	/// <summary>
	/// Seconds since the last daily reward, by the server clock.
	/// </summary>
	private double timeSinceLastReward;
	private double rewardTimeInterval;
	private int dailyCoinAmount;
	private int dailyBrickAmount;
	private int weeklyCoinAmount;
	private int weeklyBrickAmount;
	private float coinBonusMultiplier;

	private IEnumerator CheckDailyBonus()
	{
		if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE))
		{

			timeSinceLastReward = (WebRequestManager.Instance.serverSecondsSinceEpoc - PlayerStateManager.Instance.Data.lastTimeGivenReward);

			rewardTimeInterval = GameDataManager.Instance.floatConstants ["DAILY_BONUS_TIME"];

			Debug.LogWarning(timeSinceLastReward + " : " + (rewardTimeInterval*2)); 
			// Missing more than two intervals resets the streak. Example: with an interval of 100
			// and 250 seconds elapsed, 250 > 200, so the count goes to 0 and the reward time
			// becomes now.
			if(timeSinceLastReward > rewardTimeInterval*2)
			{
				PlayerStateManager.Instance.Data.lastTimeGivenReward = WebRequestManager.Instance.serverSecondsSinceEpoc; 			
				PlayerStateManager.Instance.Data.dailyRewardCount = 0;
				PlayerStateManager.Instance.Save();
			}

			yield return new WaitForSeconds(1);
			// Still uses the elapsed time measured before any reset, so in the example above 250 >
			// 100 and the popup opens after 1 second.
			if (timeSinceLastReward > rewardTimeInterval ) 
			{
				DailyBonusPopup pop = ComplexGuiUtilities.createGameObjectAndGetComponent<DailyBonusPopup>("Prefabs/Popups/popup_dailybonus");
				pop.setup();
			}
		}
	}
	
	private void checkPostZapeMission()
	{
		MissionData sMissionData = MissionManager.Instance.getCurrentStoryMissionData();
		// Sends the player to a fixed mission index when there is no current story mission,
		// story_05_boss is complete and story_06_01_max is not.
		if(sMissionData == null && MissionManager.Instance.hasCompleted("story_05_boss") && !MissionManager.Instance.hasCompleted("story_06_01_max"))
		{
			Debug.Log("POST MESSAGE!!");
			MissionManager.Instance.goToMission( 29, false );
		}
	}
	
	IEnumerator androidEscapeKey()
	{
		while(true)
		{
			// Escape quits the app only when no popup is open and the AFTER_FTUE step has been
			// seen. The check runs every frame.
			if(Input.GetKey(KeyCode.Escape) && !PopupManager.Instance.HasPopups() && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE))
			{
				Application.Quit();
			}
			yield return new WaitForEndOfFrame();
		}
	}
}
