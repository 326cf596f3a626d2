/*
 * Holds the player's save as a PersistantData tree and plugs it into StateManagerBase by turning
 * it to and from JSON through LitJson. Data returns the visited friend's tree while a visit is
 * active and the player's own otherwise, but serialization and the analytics mapper always use the
 * player's own tree. A visit loads the friend's JSON from a web request and reloads the city
 * scene; ending the visit clears it and reloads again. The alternate save and load methods point
 * the base class at a second file name only for the length of one call.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class PlayerStateManager : StateManagerBase {
    public class Config
    {
        public string current_dravotix = string.Empty;
        public string player_avatar = string.Empty;
        public int level;
        public int experience;
        public int coins;
        public int bricks;
        public int tickets;
        public int tokens;
        /// <summary>
        /// Defaults for a freshly created Config: full volume, three reinforcements and a last
        /// close time at Unix epoch 0.
        /// </summary>
        public int effects_volume = 100;
        public int music_volume = 100;
        public int reinforcements = 3;
        public DateTime last_close_time = ComplexGuiUtilities.DateTimeFromUnixTime(0);
        public string player_icon = string.Empty;
        public string version_id = string.Empty;
        public int missionChance = 0;
    }

    public class PersistantData
    {
        public Config config = new Config();
        public List<RecentPurchase> recentPurchases = new List<RecentPurchase>();
        public List<string> equipped_consumables = new List<string>();
        public Dictionary<string, ConsumableState> consumable_state = new Dictionary<string, ConsumableState>();
        public List<string> installables = new List<string>();
        public List<string> found_codes = new List<string>();
        public InvasionState current_story_mission_invasion;
        public Dictionary<string, string> map_state_storage = new Dictionary<string, string>();
        public Dictionary<string, InvasionState> current_invasions = new Dictionary<string, InvasionState>();
        public Dictionary<string, UpgradeStats> weapon_upgrades = new Dictionary<string, UpgradeStats>();
        public Dictionary<string, UpgradeStats> hat_suit_upgrades = new Dictionary<string, UpgradeStats>();
        public Dictionary<string, UpgradeStats> turret_upgrades = new Dictionary<string, UpgradeStats>();
        public Unlocks unlocked_items = new Unlocks();
        public Dictionary<string, DravotixBuild> dravotix_builds = new Dictionary<string, DravotixBuild>();
        public List<string> completed_missions = new List<string>();
        public Dictionary<string, MissionState> in_progress_missions = new Dictionary<string, MissionState>();
        public List<bool> tutorial_states = new List<bool>();
        public List<string> unlocked_avatars = new List<string>();
        public Dictionary<string, SuperConsumableState> super_consumable_state = new Dictionary<string, SuperConsumableState>();
        public List<string> newLabelDisplayLocations = new List<string>();
        public DravotixBuild lastDravotixBuild = new DravotixBuild();
        
        public Dictionary<string, PaymentCollectionState> lastCollectionTime = new Dictionary<string, PaymentCollectionState>();

		public int missionChance = 0;

		public double timeSinceLastMissionChance = 0;

		public bool freeMissionChance = true;

        public bool hasSeenTreasuryWarning = false;

		public double startNotificationTime = 0;

		public double endNotificationTime = 0;

        public bool hasToldOmnitureAboutAppInstall = false;

        public int defenceNumber = 0;

        public double lastTimeShownInterstitial = 0;

        public int skippedOpportunitiesSinceShownInterstitial = 0;

        public double lastTimeGivenReward = 0;
        public int dailyRewardCount = 0;

        public List<int> pastRewards = new List<int>();

        public Dictionary<string, int> tokenDravotixProgress = new Dictionary<string, int>();
        public Dictionary<string, int> tokenKreonsUnlocked = new Dictionary<string, int>();

        public Dictionary<string, float> stageScores = new Dictionary<string, float>();

        /// <summary>
        /// Runs once, before the first PersistantData is created or its statics are used, so every
        /// dictionary value type is registered with JsonDictionary before any save is read or
        /// written.
        /// </summary>
        static PersistantData()
        {
            JsonDictionary<DravotixBuild>.Register();
            JsonDictionary<MissionState>.Register();
            JsonDictionary<InvasionState>.Register();
            JsonDictionary<UpgradeStats>.Register();
            JsonDictionary<SuperConsumableState>.Register();
            JsonDictionary<ConsumableState>.Register();
            JsonDictionary<GooglePurchase>.Register();
            JsonDictionary<PaymentCollectionState>.Register();
            JsonDictionary<InterstitalListing>.Register();
        }
    }

    public bool VisitingFriend
    {
        // A visit is active exactly while friendData is non-null; both EndFriendVisit and Awake
        // clear it.
        get { return friendData != null; }
    }

    public PersistantData Data
    {
        get { return VisitingFriend ? friendData : myData; }
    }

    private PersistantData myData;
    private PersistantData friendData;

    private bool isUsingAltFile = false;

    public PersistantStateDataMapper GetDataMapper() {
        // Always maps the player's own save, even during a friend visit.
        return new PersistantStateDataMapper(myData);
    }

    public void SaveAlternate() {
        // The flag switches outputFileName to the alternate name for the base save call and is
        // reset afterward, so ordinary saves keep using the main file. When local saving is
        // disabled, only the flag is toggled.
        isUsingAltFile = true;
        if (!disableLocalSaving) {
            SaveData(StateBytes, ComplexGuiUtilities.ToUnixTime(WebRequestManager.Instance.ServerTime));
        }
        isUsingAltFile = false;
    }

    public void LoadAlternate() {
        isUsingAltFile = true;
        if (!disableLocalSaving) {
            LoadFromFile();
        }
        isUsingAltFile = false;
    }

    public override string outputFileName {
        get { return isUsingAltFile ? "PlayerI.txt" : "Player.txt"; }
    }

    public static PlayerStateManager Instance {
        get;
        private set;
    }

    private void Awake() {
        myData = new PersistantData();
        friendData = null;
        // Each manager builds its own empty save, but only the first becomes Instance.
        if( Instance == null )
            Instance = this;
    }

    public override void Reset() {
        // The upgrade dictionaries are replaced with empty ones before the hats and suits try to
        // recover their stats, and the base reset runs last.
        myData.hat_suit_upgrades = new Dictionary<string, UpgradeStats>();
        myData.turret_upgrades = new Dictionary<string, UpgradeStats>();
        myData.weapon_upgrades = new Dictionary<string, UpgradeStats>();

        foreach (var hat in GameDataManager.Instance.hats.Values) {
            hat.tryToRecoverUpgradeStats();
        }

        foreach (var suit in GameDataManager.Instance.suits.Values) {
            suit.tryToRecoverUpgradeStats();
        }

        base.Reset();
    }

    private void OnVisitSuccess(FileDownload friendFile) {
        // The friend's tree is parsed with the same JSON mapping as a local save. A failed request
        // only logs, leaving the player's own data in place.
        friendData = JsonMapper.ToObject<PersistantData>(friendFile.data);
        Debug.Log("In visiting mode = " + VisitingFriend);
        ReloadCityView();
    }

    private void OnVisitFailure(string err) {
        Debug.LogError(err);
    }

    public void StartFriendVisit(int friendId) {
        WebRequestManager.Instance.VisitFriend(friendId, OnVisitSuccess, OnVisitFailure);
    }

    public void EndFriendVisit() {
        friendData = null;
        ReloadCityView();
    }

    private void ReloadCityView() {
        SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
    }

    protected override string StateBytes {
        get {
            // Reading the state has a side effect: every serialization stamps the current server
            // time as the last close time.
            this.myData.config.last_close_time = WebRequestManager.Instance.ServerTime;
            return JsonMapper.ToJson(myData);
        }
        // Replaces the whole tree, so references held to the old PersistantData no longer reflect
        // the save.
        set { myData = JsonMapper.ToObject<PersistantData>(value); }
    }

    protected override void OnLoadComplete() {
        this.myData.config.version_id = ConfigurationManager.Instance.version;
        // Reinforcements change only when the sidekick count request succeeds. No failure callback
        // is passed, so on failure the loaded value stays.
        System.Action<int> successCallback = (int n) => {
            this.myData.config.reinforcements= n; 
        };

        WebRequestManager.Instance.GetSidekickCount(successCallback, null);
    }
}
