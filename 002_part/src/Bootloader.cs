/*
 * Runs app startup from a single MonoBehaviour. Awake stores the singleton and reads the Android
 * screen size class, and Start launches DoLoading. DoLoading signs in, loads the managers in
 * dependency order, and pauses on three WaitOnSignal objects: signinComplete (fired by OnSignIn),
 * gdmComplete and splashComplete. After an optional asset download prompt, it opens the first
 * scene, sends a game_start event built from player stats and district rubble, and sets
 * hasFinishedLoading. OnReceivedModifications applies server-sent changes to game state after
 * turning numeric-looking values into numbers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using LitJson;

public class Bootloader : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so it is null until this component has woken, and a later Awake on
	/// another instance replaces it.
	/// </summary>
	public static Bootloader Instance { get; private set; }
	public bool skipTutorialsInDevelopment = false;
	public bool loadSceneAfterFinishingLoading = true;
	/// <summary>
	/// Set true only as the last step of DoLoading, after the scene load, the stats send and the
	/// start of connection polling.
	/// </summary>
	public bool hasFinishedLoading = false;
	/// <summary>
	/// Fired by OnSignIn; DoLoading waits on it before loading player state.
	/// </summary>
	public WaitOnSignal signinComplete = new WaitOnSignal();
	/// <summary>
	/// DoLoading waits on this after starting GameDataManager.Load; this class never fires it
	/// itself.
	/// </summary>
	public WaitOnSignal gdmComplete = new WaitOnSignal();
	/// <summary>
	/// DoLoading waits on this right before BeginScenes, after every load and any download prompt.
	/// </summary>
	public WaitOnSignal splashComplete = new WaitOnSignal();

	public bool forceTablet = false; // for device testing
	public bool forcePhone = false; // for device testing

	public bool enablePayoutSystem = false;

	/// <summary>
	/// Set once in Awake from the Android screen layout, and IsTablet returns it as is.
	/// </summary>
	bool isTabletTypeDevice = false;

	public bool IsTablet()
	{
		return isTabletTypeDevice;
	}

	void Awake() {
		Instance = this;
		Screen.orientation = ScreenOrientation.LandscapeLeft;

		// http://forum.unity3d.com/threads/android-ipad-and-iphone4-call-java-method.303006/

		AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject resources = activity.Call<AndroidJavaObject>("getResources");
		AndroidJavaObject configuration = resources.Call<AndroidJavaObject> ("getConfiguration");
		// screenLayout packs several fields, and its low four bits hold the size class.
		int screenLayout = configuration.Get<int> ("screenLayout");
		int screenLayoutMask = 0x0000000f;

		// copied from: http://developer.android.com/guide/practices/screens_support.html#screen-size-layoutvals
		int xlarge = 0x00000004;
		int large = 0x00000003;

		// Masking keeps only the size class: screenLayout 0x13 gives 0x13 & 0xF = 3, which is
		// large, so the device counts as a tablet. The values 1 (small) and 2 (normal) count as
		// phone.
		bool screenIsXlarge = (screenLayout & screenLayoutMask) == xlarge;
		bool screenIsLarge = (screenLayout & screenLayoutMask) == large;

		isTabletTypeDevice = screenIsXlarge || screenIsLarge;

		Debug.Log ("isTabletTypeDevice = " + isTabletTypeDevice);
	}

	void Update() {
	}

	void Start() {
		this.StartSignalledCoroutine(DoLoading());
	}

	public void OnSignInFailed(string err)
	{
		// Only logs the error. signinComplete is not fired, so DoLoading does not get past its
		// sign-in wait by this path.
		Debug.LogError("SignInFailed : " + err);
	}

	public void OnSignIn()
	{
		// The WhoAmI request is sent before the signal fires, so it is in flight before DoLoading
		// goes on to load player state.
		WebRequestManager.Instance.WhoAmI();
		
		signinComplete.Fire();

        NotificationManager.Instance.RegisterDevice();
	}

	/// <summary>
	/// Hashes the UTF-8 bytes with MD5 and returns lowercase hex, two characters per byte.
	/// </summary>
	public string Md5Sum(string strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		// hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		// Convert the hash bytes to a string (base 16)
		string hashString = "";

		for (int i = 0; i < hashBytes.Length; i++)
		{
			// Convert.ToString(b, 16) drops leading zeros, so 0x0a gives "a"; PadLeft makes it
			// "0a". The 16 bytes then give 32 characters.
			hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}

		return hashString.PadLeft(32, '0');
	}

	public void OnReceivedModifications(List<ModifyRequest> changes)
	{
		foreach (ModifyRequest change in changes)
		{
			int castAsAnInt;
			// A value whose text parses as an int becomes an int, for example "5" gives 5.
			// Otherwise a float parse is tried, so "2.5" gives 2.5f. Anything else, such as a
			// bool, keeps its original object.
			if (Int32.TryParse(change.value.ToString(), out castAsAnInt))
			{
				change.value = castAsAnInt;
			}
			else
			{
				float castAsAFloat;
				if (float.TryParse(change.value.ToString(), out castAsAFloat))
				{
					change.value = castAsAFloat;
				}
			}

			// A RESET clears the consumable state and new-label locations and resets game state.
			// The break then ends the loop, so changes after a RESET in the same list are never
			// processed.
			if (change.type == MODIFY_TYPE.RESET)
			{
				PlayerStateManager.Instance.Data.super_consumable_state.Clear();
				PlayerStateManager.Instance.Data.consumable_state.Clear();
				PlayerStateManager.Instance.Data.newLabelDisplayLocations.Clear();
				GameStateManager.Instance.Reset();

				// The cast to bool only works if value holds a bool. Values that parsed as numbers
				// above were replaced with int or float.
				if (change.valueType == MODIFY_VALUE_TYPE.SKIP_FTUE && ((bool)change.value) == true)
				{
					TutorialManager.Instance.Skip();
					MissionManager.Instance.goToMission(6, false);
					AccountManager.Instance.SetLevel(5, true);
				}
				break;
			}

			GameStateManager.Instance.ProcessChange(change);
		}
	}

	IEnumerator DoLoading() {

		Debug.Log ("Obb downloading disabled since it isn't necessary anymore.");

		// Yields one frame before any manager is initialized.
		yield return null;

		ResourcesManifest.Instance.Initialize();
		// The game data load runs as its own coroutine alongside sign-in and player state loading.
		// Its completion is awaited later through gdmComplete.
		StartCoroutine(GameDataManager.Instance.Load());

        WebRequestManager.Instance.SignIn(AccountManager.Instance.Username, AccountManager.Instance.Password, () => OnSignIn(), (x) => OnSignInFailed(x));
		
		yield return signinComplete;
        Debug.Log("Sign in Complete after: " + Time.realtimeSinceStartup + " secs!");
		
		WaitOnSignal psmComplete;
		// This overload hands back a signal for the started coroutine, and the wait on it blocks
		// until player state has loaded.
		this.StartCoroutine( PlayerStateManager.Instance.Load(), out psmComplete ); 
		yield return psmComplete;
        Debug.Log("PlayerStateManager Complete after: " + Time.realtimeSinceStartup + " secs!");

		TutorialManager.Instance.Load ();

        DravotixManager.Instance.Load();

		// Tutorials are skipped only when the flag is set and the active configuration is
		// DEVELOPMENT or DEV_BACKUP.
		if(skipTutorialsInDevelopment) {
			if(ConfigurationManager.Instance.activeConfiguration == Configurations.DEVELOPMENT || ConfigurationManager.Instance.activeConfiguration == Configurations.DEV_BACKUP)
				TutorialManager.Instance.Skip();
		}

		// Everything below reads game data, such as the stringConstants lookups for
		// INITIAL_DRAVOTIX and INITIAL_MISSION, so it must come after this wait.
		yield return gdmComplete;
        Debug.Log("GameDataManager Complete after: " + Time.realtimeSinceStartup + " secs!");

		OmnitureHandler.Instance.Initialize();
		
		GameStateManager.Instance.Load();
		AccountManager.Instance.Load();
		InvasionManager.Instance.Load();
		
		MissionManager.Instance.Load();
		
		FriendManager.Instance.Load();
		
		StoreManager.Instance.SendMessage("OnLoadComplete");

		DravotixManager.Instance.SetupInitialDravotix(GameDataManager.Instance.stringConstants["INITIAL_DRAVOTIX"]);

		MissionManager.Instance.setInitialMission(GameDataManager.Instance.stringConstants["INITIAL_MISSION"]);

		QRManager.Instance.Load();

		// The request is asynchronous. OnReceivedModifications runs whenever the response arrives,
		// possibly after loading has finished; errors are only logged.
		WebRequestManager.Instance.GetModificationRequests(OnReceivedModifications, (error) => { Debug.LogError(error); });

		// Loading waits here until the scene check coroutine has finished.
		yield return this.StartSignalledCoroutine(ResourceManager.Instance.CheckScenesUpToDate());
		Debug.Log("Other Managers Complete after: " + Time.realtimeSinceStartup + " secs!");

        yield return null;

        InterstitialManager.Instance.Load();


		// The download prompt is considered only for players who have completed the tutorial, and
		// only when downloadScenes is on.
		if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE) && ResourceManager.Instance.downloadScenes) {

			WaitOnSignal downloadComplete = new WaitOnSignal();

			bool resourcesDownloaded = true;

			// Resources count as missing if the bundle is not downloaded or its districtsUpToDate
			// entry is false.
			if(!ResourceManager.Instance.IsAssetBundleDownloaded("Resources") || !ResourceManager.Instance.districtsUpToDate["Resources"])
				resourcesDownloaded = false;

			if(!resourcesDownloaded) {
				GameObject popup = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Popups/popup_downloadPrompt", true));
				// The popup receives downloadComplete and is expected to fire it. Loading stays
				// paused at the wait below until then.
				popup.GetComponent<DownloadPromptPopup>().Init(resourcesDownloaded, true, downloadComplete);

				yield return null;

				// Runs one frame after the popup is created, and gives the active popup camera a
				// depth of 99.5.
				PopupManager.Instance.GetActivePopupCamera().depth = 99.5f;

				yield return downloadComplete;
			}
		}

		yield return splashComplete;

        Debug.Log("Splash Screen Complete after: " + Time.realtimeSinceStartup + " secs!");
		
		BeginScenes();
		
		GatherAndSendStats();

		WebRequestManager.Instance.StartPollingForInternetConnection();

		hasFinishedLoading = true;
	}

	/// <summary>
	/// With loadSceneAfterFinishingLoading true, this loads cityView with a fade-in and records the
	/// device_launch and device_start events. With it false, it broadcasts performTest to this
	/// GameObject and its children instead.
	/// </summary>
	void BeginScenes() {
		if(loadSceneAfterFinishingLoading) {
			SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.DONT_FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
			OmnitureUtilities.Instance.OmnitureAssociateEvent("device_launch", ConfigurationManager.Instance.version.ToString(), "Android", SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier.ToString());
			OmnitureUtilities.Instance.OmnitureAssociateEvent("device_start", ConfigurationManager.Instance.version.ToString(), "Android", SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier.ToString());
		} else {
			BroadcastMessage("performTest");
		}
		
		Debug.Log("Done in: " + Time.realtimeSinceStartup + " secs!");
	}
	
	void GatherAndSendStats() {

		PersistantStateDataMapper builder = PlayerStateManager.Instance.GetDataMapper();
		
		List<int> weaponLevels = new List<int>();
		
		// Only SECONDARY weapons are listed. Each gets its weapon level if unlocked, or -1 if not,
		// in the enumeration order of weapons.Values.
		foreach (WeaponData data in GameDataManager.Instance.weapons.Values)
		{
			if (data.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY) {
				if (PlayerStateManager.Instance.Data.unlocked_items.weapons.Contains(data.id))
					weaponLevels.Add(data.ToWeaponStats().weaponLevel);
				else
					weaponLevels.Add(-1);
			}
		}
		
		// Keeps hats whose owner is unlocked. Below it is used only as a membership test, so the
		// shopOrder sort does not change the output order.
		List<HatData> orderedHats = GameDataManager.Instance.hats.Values.Where (x => DravotixManager.Instance.IsUnlocked(x.ownedBy)).OrderBy(hat => hat.shopOrder).ToList();
		
		List<int> hatHealth = new List<int>();
		List<int> hatSpeed = new List<int>();
		List<int> hatPower = new List<int>();
		List<int> hatFireRate = new List<int>();
		
		// The four lists have one entry per hat, in hats.Values order, so their indices line up. A
		// hat whose owner is locked gets -1 in every list.
		foreach (HatData data in GameDataManager.Instance.hats.Values) {
			if (orderedHats.Contains(data))
			{
				hatHealth.Add(data.getCurrentStatByString("health"));
				hatSpeed.Add(data.getCurrentStatByString("speed"));
				hatPower.Add(data.getCurrentStatByString("power"));
				hatFireRate.Add(data.getCurrentStatByString("fireRate"));
			}
			else
			{
				hatHealth.Add(-1);
				hatSpeed.Add(-1);
				hatPower.Add(-1);
				hatFireRate.Add(-1);
			}
		}
		
		//gather suit data
		List<SuitData> orderedSuits = GameDataManager.Instance.suits.Values.Where(x => DravotixManager.Instance.IsUnlocked(x.ownedBy)).OrderBy(suit => suit.shopOrder).ToList();
		
		List<int> suitHealth = new List<int>();
		List<int> suitSpeed = new List<int>();
		List<int> suitPower = new List<int>();
		List<int> suitFireRate = new List<int>();
		
		// Works like the hat lists: one entry per suit in suits.Values order, with -1 for each
		// suit whose owner is not unlocked.
		foreach (SuitData data in GameDataManager.Instance.suits.Values)
		{
			if (orderedSuits.Contains(data))
			{
				suitHealth.Add(data.getCurrentStatByString("health"));
				suitSpeed.Add(data.getCurrentStatByString("speed"));
				suitPower.Add(data.getCurrentStatByString("power"));
				suitFireRate.Add(data.getCurrentStatByString("fireRate"));
			}
			else 
			{
				suitHealth.Add(-1);
				suitSpeed.Add(-1);
				suitPower.Add(-1);
				suitFireRate.Add(-1);
			}
		}
		
		//gather destroyable rubble data
		
		List<bool> bankRubble = new List<bool>();
		List<bool> policeRubble = new List<bool>();
		List<bool> fireRubble = new List<bool>();
		List<bool> dockRubble = new List<bool>();
		List<bool> towerRubble = new List<bool>();
		List<bool> mansionRubble = new List<bool>();
		
		// Each district list holds one bool per building state string, in stored order, and is
		// true when that string contains "rubble".
		foreach(string buildingState in builder.district_buildings_bank)
		{
			if (buildingState.Contains("rubble"))
				bankRubble.Add(true);
			else
				bankRubble.Add(false);
		}
		
		foreach(string buildingState in builder.district_buildings_police)
		{
			if (buildingState.Contains("rubble"))
				policeRubble.Add(true);
			else
				policeRubble.Add(false);
		}
		
		foreach(string buildingState in builder.district_buildings_fire)
		{
			if (buildingState.Contains("rubble"))
				fireRubble.Add(true);
			else
				fireRubble.Add(false);
		}
		
		foreach(string buildingState in builder.district_buildings_dock)
		{
			if (buildingState.Contains("rubble"))
				dockRubble.Add(true);
			else
				dockRubble.Add(false);
		}
		
		foreach(string buildingState in builder.district_buildings_tower)
		{
			if (buildingState.Contains("rubble"))
				towerRubble.Add(true);
			else
				towerRubble.Add(false);
		}
		
		foreach(string buildingState in builder.district_buildings_mansion)
		{
			if (buildingState.Contains("rubble"))
				mansionRubble.Add(true);
			else
				mansionRubble.Add(false);
		}
		
		int weaponsGrenadeInventory = AccountManager.Instance.GetCurrentCount("item_grenade");
		int weaponsGrenadeFirstaid = AccountManager.Instance.GetCurrentCount("item_firstAid");
		
		Dictionary<string,object> genericParameters = new Dictionary<string,object> {
			{"timezone", System.TimeZone.CurrentTimeZone.StandardName},
			{"hat_health_bonus", hatHealth},
			{"hat_speed_bonus", hatSpeed},
			{"hat_power_bonus", hatPower},
			{"hat_firerate_bonus", hatFireRate},
			{"suit_health_bonus", suitHealth},
			{"suit_speed_bonus", suitSpeed},
			{"suit_power_bonus", suitPower},
			{"suit_firerate_bonus", suitFireRate},
			{"grenades", weaponsGrenadeInventory},
			{"firstaid", weaponsGrenadeFirstaid},
			{"minion_extractor_timeremaining", AccountManager.Instance.superConsumableTimeRemaining("kr_minionExtractor")},
			{"experience_extractor_timeremaining", AccountManager.Instance.superConsumableTimeRemaining("kr_experienceExtractor")},
			{"weapon_levels", weaponLevels},
			{"bankdistrict_rubble", bankRubble},
			{"policedistrict_rubble", policeRubble},
			{"firedistrict_rubble", fireRubble},
			{"dockdistrict_rubble", dockRubble},
			{"towerdistrict_rubble", towerRubble},
			{"mansiondistrict_rubble", mansionRubble}
		};

		// The data mapper goes along as the event's object payload, and genericParameters carries
		// the gathered lists and counts.
		UnityAgapPlugin.Instance.SendGeneralEvent("game_start", new object[] { builder }, genericParameters);
		
		// Asks the player state manager to save to the server right after the game_start event is
		// sent.
		PlayerStateManager.Instance.ServerSave();
	}
}
