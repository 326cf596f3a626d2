// The start: builds the game's first scene ("Bootloader") as the scene holds it: a PersistantObjects root that keeps
// the managers across scene loads, with the inspector values that the code reads.
using System.Collections.Generic;
using UnityEngine;

public static class FirstScene
{
	public static GameObject Build(string serverUrl)
	{
		GameObject root = new GameObject("PersistantObjects");
		// The root stays inactive while the managers are added and wired, so their Awake and
		// OnEnable wait until every inspector value below is set; they run together when the root
		// is activated at the end.
		root.SetActive(false);
		root.AddComponent<DontDestroyOnLoad>();

		Add<Bootloader>(root).enablePayoutSystem = true;
		ConfigurationManager configuration = Add<ConfigurationManager>(root);
		configuration.activeConfiguration = Configurations.PRODUCTION;
		configuration.version = "1.0";
		configuration.cheatModeEnabled = false;
		// The only entry is the production one that activeConfiguration selects, and it points at
		// the given server.
		configuration.configurations = new List<ConfigEntry> { new ConfigEntry { config = Configurations.PRODUCTION, url = serverUrl } };
		Add<WebRequestManager>(root);
		Add<ResourcesManifest>(root);
		Add<ResourceManager>(root).downloadScenes = false;
		Add<GameDataManager>(root);
		PlayerStateManager playerState = Add<PlayerStateManager>(root);
		playerState.uploadToServer = true;
		playerState.loadFromServer = true;
		// CountryDetection gets a child of its own under the root, and AccountManager holds a
		// reference to it.
		Add<AccountManager>(root).countryDetection = Add<CountryDetection>(root);
		Add<TutorialManager>(root);
		Add<DravotixManager>(root);
		Add<GameStateManager>(root);
		Add<InvasionManager>(root);
		Add<MissionManager>(root);
		Add<FriendManager>(root);
		Add<StoreManager>(root);
		QRManager qr = Add<QRManager>(root);
		qr.successfullyAddNewCodeMenuResource = "Prefabs/Menus/CodeScannedSuccesfullyMenu";
		qr.alreadyAddedCodeMenuResource = "Prefabs/Menus/CodeAlreadyScannedMenu";
		qr.failedToScanCodeMenuResource = "Prefabs/Menus/CodeFailedToScanMenu";
		Add<InterstitialManager>(root);
		Add<OmnitureHandler>(root);
		Add<OmnitureHandlerAndroid>(root);
		Add<OmnitureUtilities>(root);
		UnityAgapPlugin agap = Add<UnityAgapPlugin>(root);
		agap.apiKey = "city-defence";
		// This copies the configuration's version, so both report "1.0"; together with the URL
		// override, the plugin talks to the same server as the configuration.
		agap.version = configuration.version;
		agap.useOverride = true;
		agap.urlOverride = serverUrl;

		SceneManager scenes = Add<SceneManager>(root);
		GameObject fader = new GameObject("fader");
		fader.transform.parent = scenes.transform;
		fader.AddComponent<MeshRenderer>();
		// The fader object carries a MeshRenderer next to its Fader.
		scenes.fader = fader.AddComponent<Fader>();
		scenes.noInternetErrorMessage = Child(scenes.gameObject, "noInternetErrorMessage");
		// These two texts and the button sit under the no-internet message object, which is itself
		// a child of the scene manager's object.
		scenes.displayTitle = Text(scenes.noInternetErrorMessage, "displayTitle");
		scenes.displayMessage = Text(scenes.noInternetErrorMessage, "displayMessage");
		scenes.messageButton = Child(scenes.noInternetErrorMessage, "messageButton");
		GameObject splash = Child(scenes.gameObject, "SplashScreen");
		Animation splashAnimation = splash.AddComponent<Animation>();
		// The splash plays one clip, three seconds long, and it is the only clip in the list.
		splashAnimation.clip = new AnimationClip { name = "splash", length = 3f };
		splashAnimation.clips = new[] { splashAnimation.clip };
		SplashScreen splashScreen = splash.AddComponent<SplashScreen>();
		splashScreen.wellezoLogo = Child(splash, "logo");
		splashScreen.wellezoLogo.AddComponent<MeshRenderer>();
		splashScreen.splashAndroid = new Texture2D();

		// The as cast gives null when the resource is missing or is not a GameObject.
		Add<PopupManager>(root).popupSystemPrefab = Resources.Load("Prefabs/PopupSystem") as GameObject;
		Add<NotificationManager>(root);
		Add<PushNotificationManager>(root);
		Add<SoundManager>(root);
		// Nine languages are supported, with English first.
		Add<LanguageManager>(root).supportedLanguages = new List<SystemLanguage> { SystemLanguage.English, SystemLanguage.French,
			SystemLanguage.German, SystemLanguage.Spanish, SystemLanguage.Korean, SystemLanguage.Chinese, SystemLanguage.Russian, SystemLanguage.Japanese,
			SystemLanguage.Portuguese };
		Add<GUIController>(root);
		Add<StubScriptManager>(root);
		Add<NewLabelDisplayManager>(root);
		Add<TotalPurchaseManager>(root);
		Add<RatingsReview>(root);
		Add<PluginMessageReceiver>(root);
		Add<ObjectPool>(root);

		root.SetActive(true);
		return root;
	}

	// Each manager on its own object under the root, named after it, as the scene holds them.
	static T Add<T>(GameObject root) where T : Component
	{
		// For example, Add<GameStateManager> makes a child named "GameStateManager" and returns
		// the component, so callers can set its fields in the same statement.
		return Child(root, typeof(T).Name).AddComponent<T>();
	}

	// A text as the scenes and prefabs hold one: a TextMesh with its renderer, and the TextProcessor that sets it.
	public static TextProcessor Text(GameObject parent, string name)
	{
		GameObject text = Child(parent, name);
		// TextProcessor finds the TextMesh on its own object on first use, and its font swap
		// passes the object's renderer along, so both must be on the same object.
		text.AddComponent<TextMesh>();
		text.AddComponent<MeshRenderer>();
		return text.AddComponent<TextProcessor>();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		// Setting the parent through the transform makes the new object follow the root's active
		// state.
		child.transform.parent = parent.transform;
		return child;
	}
}
