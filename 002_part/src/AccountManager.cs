using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AccountManager : MonoBehaviour {
    
    public string developer_email;
    public const double ONE_HOUR_IN_SECONDS = 3600;
    public const double ONE_DAY_IN_SECONDS = 24 * ONE_HOUR_IN_SECONDS;
    public const double ONE_WEEK_IN_SECONDS = 7 * ONE_DAY_IN_SECONDS;
    
    public const int CONSUMABLE_EQUIP_COUNT = 2;
    private  const string DEFAULT_AVATAR_ID = "1";
    															
	/// <summary>
	/// Field defaults are replaced by InitializeConstants during Load, so these numbers only apply
	/// if constants are read before Load runs.
	/// </summary>
	private int STARTING_TICKETS = 1;
	private int STARTING_COINS = 1000;
	private int INITIAL_BRICKS = 15;
	
    public bool suckInItems;
    public bool tutorialState; //public to avoid inline 
    public bool destroyTurretTutorial;
    public bool destroyRubbleTutorial;
    public bool destroyBuildTutorial;
    public bool isTunnelAnimator;
    public bool isRetry;
    public bool unlocksMutex;
    public bool allowRubble = true;
    public bool allowBuilding = true;
    public bool allowCityUI = true;
    public CountryDetection countryDetection;
    /// <summary>
    /// Pending unlock ids; TryBringUpUnlocks opens the unlock menu while either list is non-empty.
    /// </summary>
    public List<string> enqueuedDravotixUnlocks = new List<string>();
    public List<string> enqueuedDistrictUnlocks = new List<string>();

    private DateTime newCrewTime;
    private int oldElapsedCrewTime;
    
    
    private static AccountManager instance;
	
    /**
     *  Delegate for calling others when value changes  
     */
    public Action<int> bricksUpdated;
    /// <summary>
    /// Each listener receives the stored value after clamping (for example the new coin total),
    /// except missionChanceUpdated, which is passed the delta.
    /// </summary>
    public Action<int> coinsUpdated;
    public Action<int> ticketsUpdated;
    public Action<int> tokensUpdated;
    public Action<int> missionChanceUpdated;
    public Action<int> crewUpdated;
    public Action<int> experienceUpdated;

	/**
	 * Copy of current values for purchase notifications
	 */
	private static Dictionary<string, int> pn;
    
	private string GetDeviceAccountName()
	{
		// Guest name built from the device id, so the same device yields the same name between
		// runs.
		return SystemInfo.deviceUniqueIdentifier + "@guest";
	}

	/// <summary>
	/// A non-empty developer_email takes precedence over the device-based guest name.
	/// </summary>
	public string Username 
	{
        get 
		{
			if(string.IsNullOrEmpty(developer_email))
			{
				return GetDeviceAccountName();
			}
			else
			{
        		return developer_email;
			}
        }
	}
	
	
	
	/// <summary>
	/// Returns Username; the attribute labels it with the key userID.
	/// </summary>
	[AGAP.AGAPData("userID")]
	private string getUsername()
	{
		return this.Username;
	}

    /// <summary>
    /// Returns the same string as Username.
    /// </summary>
    public string Password {
        get {
            return this.Username;
        }
    }

    /// <summary>
    /// These private properties read and write straight into the shared player data object, so any
    /// assignment here changes what the next Save writes.
    /// </summary>
    private DateTime lastCloseTime
    {
        get { return PlayerStateManager.Instance.Data.config.last_close_time; }
        set { PlayerStateManager.Instance.Data.config.last_close_time = value; }
    }
    private List<string> unlockedAvatarImages //mixture of avatar IDs and imagenames - eventually avatar ids
    {
        get { return PlayerStateManager.Instance.Data.unlocked_avatars; }
        set { PlayerStateManager.Instance.Data.unlocked_avatars = value; }
    }

    private string avatarImageID
    {
        get { return PlayerStateManager.Instance.Data.config.player_avatar; }
        set { PlayerStateManager.Instance.Data.config.player_avatar = value; }
    }

    private Dictionary<string, SuperConsumableState> superConsumablesState
    {
        get { return PlayerStateManager.Instance.Data.super_consumable_state; }
        set { PlayerStateManager.Instance.Data.super_consumable_state = value; }
    }

    public int Bricks
    {
        get { return PlayerStateManager.Instance.Data.config.bricks; }
        private set { PlayerStateManager.Instance.Data.config.bricks = value; }
    }

    public int Coins
    {
        get { return PlayerStateManager.Instance.Data.config.coins; }
        private set { PlayerStateManager.Instance.Data.config.coins = value; }
    }

    public int Tickets
    {
        get { return PlayerStateManager.Instance.Data.config.tickets; }
        private set { PlayerStateManager.Instance.Data.config.tickets = value; }
    }

    public int Tokens
    {
        get { return PlayerStateManager.Instance.Data.config.tokens; }
        private set { PlayerStateManager.Instance.Data.config.tokens = value; }
    }
    
     public int MissionChance
    {
        get { return PlayerStateManager.Instance.Data.config.missionChance; }
        private set { PlayerStateManager.Instance.Data.config.missionChance = value; }
    }

    public int Experience
    {
        get { return PlayerStateManager.Instance.Data.config.experience; }
        private set { PlayerStateManager.Instance.Data.config.experience = value; }
    }
    public int Level {
        get { return PlayerStateManager.Instance.Data.config.level; }
        // Reads the old level before writing so the level_gained event is sent only when the level
        // went up, with both the new and the old level.
        private set {
            int oldLevel = PlayerStateManager.Instance.Data.config.level;
            PlayerStateManager.Instance.Data.config.level = value;
            if (oldLevel < Level){
                UnityAgapPlugin.Instance.SendGeneralEvent("level_gained", new Dictionary<string, object>() {
                    {"level", Level},
                    {"old_level", oldLevel}
                });
            }
        }
    }
    public bool IsAtMaxLevel
    {
        get
        {
            // The top level is the first level with no xpForLevels entry for level + 1; for
            // example, with entries up to 20, level 20 is the maximum.
            return !GameDataManager.Instance.xpForLevels.ContainsKey(Level + 1);
        }
    }
    public int LevelUpExperienceRequired
    {
        get
        {
            if (IsAtMaxLevel)
            {
                // int.MaxValue keeps every Experience >= required check false at the cap, so no
                // further level-up can happen.
                return int.MaxValue;
            }
            return GameDataManager.Instance.xpForLevels[Level + 1];
        }
    }

    public float ExperienceFrac
    {
        get
        {
            // Gives a 0..1 progress value for the XP bar; for example Experience 150 against 200
            // required gives 0.75, and anything above the requirement is shown as 1.
            if (LevelUpExperienceRequired <= 0)
            {
                return 0;
            }
            else if (Experience > LevelUpExperienceRequired)
            {
                return 1;
            }
            return (float)Experience / (float)LevelUpExperienceRequired;
        }
    }

    public int EffectsVolume
    {
        get { return PlayerStateManager.Instance.Data.config.effects_volume; }
        private set { PlayerStateManager.Instance.Data.config.effects_volume = value; }
    }

    public int MusicVolume
    {
        get { return PlayerStateManager.Instance.Data.config.music_volume; }
        private set { PlayerStateManager.Instance.Data.config.music_volume = value; }
    }

    public int Reinforcements
    {
        get { return PlayerStateManager.Instance.Data.config.reinforcements; }
        private set { PlayerStateManager.Instance.Data.config.reinforcements = value; }
    }

    public bool ReinforcementsAvailable
    {
        get
        {
            // Needs at least one reinforcement and none already on its way.
            return Reinforcements > 0 && !Instance.IsReinforcementIncoming;
        }
    }

    private void OnSidekickFailed(string err)
    {
        Debug.LogError("Reinforcements failed : " + err);
    }

    public void TryBringUpUnlocks()
    {
        if (enqueuedDistrictUnlocks.Count > 0 || enqueuedDravotixUnlocks.Count > 0)
        {
            // unlocksMutex stays true once the menu is created, so later calls create no second
            // menu until something else clears the flag.
            if (!unlocksMutex)
            {
                unlocksMutex = true;
                Instantiate(ResourceManager.Instance.Load("Prefabs/Menus/unlocks_menu"));
            }
        }
    }

    public void CallReinforcement(PreBattlePopup popup)
    {
        
        // Runs only on the sidekick request's success callback: the count from the server replaces
        // the local one, marks a reinforcement as incoming and refreshes the popup's friend state.
        Action<int> setReinforcements = (newNumber) => {
            Reinforcements = newNumber;
            IsReinforcementIncoming = true;
            popup.UpdateFriendState();
        };
        WebRequestManager.Instance.UseSidekick(setReinforcements, OnSidekickFailed);
    }

    public List<string> EquippedConsumables
    {
        get { return PlayerStateManager.Instance.Data.equipped_consumables; }
        set { PlayerStateManager.Instance.Data.equipped_consumables = value; }
    }
    public Dictionary<string, ConsumableState> ConsumablesState
    {
        get { return PlayerStateManager.Instance.Data.consumable_state; }
        set { PlayerStateManager.Instance.Data.consumable_state = value; }
    }
    public List<string> installables
	{
		get { return PlayerStateManager.Instance.Data.installables; }
		set { PlayerStateManager.Instance.Data.installables = value; }
	}
    public bool IsReinforcementIncoming { get; set; }

    
    public static AccountManager Instance {
        get {
            return instance;
        }
    }
    
    void Awake() {
        // The first instance to wake becomes the singleton and later ones do not replace it;
        // Instance is null until some Awake has run.
        if (instance == null) {
            instance = this;
        }
    }
    
    public void Load() {
        // Constants are loaded first so CreateNewAccount uses the configured starting amounts
        // rather than the field defaults.
        this.InitializeConstants();
        // A stored level above zero marks an existing account; level 0 means no account has been
        // created yet.
        if (PlayerStateManager.Instance.Data.config.level > 0) {
            LoadExistingAccount();
            // The literal true selects the bool overload, which applies any pending level-up and
            // the tutorial level overrides, then saves.
            UpdateExperience(true);
        } else {
            CreateNewAccount();
        }
    }

    private void InitializeConstants()
    {
        STARTING_TICKETS = GameDataManager.Instance.integerConstants["STARTING_TICKETS"];
				STARTING_COINS = GameDataManager.Instance.integerConstants["STARTING_COINS"];
				INITIAL_BRICKS = GameDataManager.Instance.integerConstants["INITIAL_BRICKS"];
    }

    private void addInDefaultItemIfHaveNone(string id, int count)
    {
        // Skipped for an empty id or an item the player already has; the item is equipped only if
        // a slot is free.
        if (!string.IsNullOrEmpty(id) && !ConsumablesState.ContainsKey(id))
        {
            AddConsumable(id, count);
            EquipConsumable(id);
        }
    }
    
    private void LoadExistingAccount() {
    }

    private void save() {
        PlayerStateManager.Instance.Save();
    }
				
    private void CreateNewAccount() {
        // Values are written through the private setters, so no listener fires and no per-currency
        // analytics is sent; the single save at the end stores them all.
        Coins           =  STARTING_COINS;
        Bricks          =  INITIAL_BRICKS;
        Tokens          =  0;
        Experience      =  0;
        MissionChance   =  0;
        Level           =  1;
        EffectsVolume   =  100;
        MusicVolume     =  100;
        Tickets         =  STARTING_TICKETS;
        avatarImageID   =  DEFAULT_AVATAR_ID;
        Reinforcements  =  3;
        // The same key is used in both constant tables: the string table gives the item id and the
        // integer table its starting count.
        addInDefaultItemIfHaveNone(GameDataManager.Instance.stringConstants["INTIAL_ITEM_TYPE_1"], GameDataManager.Instance.integerConstants["INTIAL_ITEM_TYPE_1"]);
        addInDefaultItemIfHaveNone(GameDataManager.Instance.stringConstants["INTIAL_ITEM_TYPE_2"], GameDataManager.Instance.integerConstants["INTIAL_ITEM_TYPE_2"]);
		// Installables are replaced with an empty list, while consumables and unlocked avatars are
		// kept and only added to, so Reset leaves items already owned in place.
		installables                =   new List<string>();
        HandleOmnitureOnStart();
        unlockedAvatarImages.Add("1");
        save();
    }

    private void HandleOmnitureOnStart()
    {
        // Each starting balance is reported to both analytics channels as a free credit with
        // Kingdom "seed".
        OmnitureHandler.Instance.logEvent( "ztrack_economy", new Dictionary<string,string>(){{"Amount",Coins.ToString()},{"Currency","kcvi_coins"},{"Currency_flow","free_credit"},{"Kingdom","seed"}});
        OmnitureHandler.Instance.logEvent( "ztrack_economy", new Dictionary<string,string>(){{"Amount",Bricks.ToString()},{"Currency","kcvi_bricks"},{"Currency_flow","free_credit"},{"Kingdom","seed"}});
        OmnitureHandler.Instance.logEvent( "ztrack_economy", new Dictionary<string,string>(){{"Amount",Tickets.ToString()},{"Currency","kcvi_tickets"},{"Currency_flow","free_credit"},{"Kingdom","seed"}});

        UnityAgapPlugin.Instance.SendGeneralEvent( "ztrack_economy", new Dictionary<string,object>(){{"Amount",Coins.ToString()},{"Currency","kcvi_coins"},{"Currency_flow","free_credit"},{"Kingdom","seed"}});
        UnityAgapPlugin.Instance.SendGeneralEvent( "ztrack_economy", new Dictionary<string,object>(){{"Amount",Bricks.ToString()},{"Currency","kcvi_bricks"},{"Currency_flow","free_credit"},{"Kingdom","seed"}});
        UnityAgapPlugin.Instance.SendGeneralEvent( "ztrack_economy", new Dictionary<string,object>(){{"Amount",Tickets.ToString()},{"Currency","kcvi_tickets"},{"Currency_flow","free_credit"},{"Kingdom","seed"}});
    }

    private void LoadUnlockedAvatars(string avatarIDs) {
        // Only the whole string is trimmed, so "1, 2" stores "1" and " 2"; entries are appended
        // without checking for duplicates.
        string[] unlockedAvatars = avatarIDs.Trim().Split(',');
        foreach (string unlockedAvatar in unlockedAvatars) {
            unlockedAvatarImages.Add(unlockedAvatar);
        }
    }	
    
    public void SetCoins(int coins, bool saveAfter = true) {
        // Negative requests are stored as 0, for example SetCoins(-5) stores 0 and the listener
        // receives 0.
        Coins = Mathf.Max(0, coins);
        if (coinsUpdated != null){
            coinsUpdated(Coins);
        }
        if (saveAfter) {
            this.save();
        }
    }

    public void SetBricks(int bricks, bool saveAfter = true) {
        Bricks = Mathf.Max(0, bricks);
        if (bricksUpdated != null){
            bricksUpdated(Bricks);
        }
        if (saveAfter) {
            this.save();
        }
    }

    public void SetLevel(int level, bool saveAfter = true) {
        // At the level cap only a lower level is accepted; equal or higher requests are ignored.
        if (this.IsAtMaxLevel && level >= this.Level)
        {
            return;
        }

        // Setting a level always resets Experience to 0 and does not notify experienceUpdated.
        Level = Mathf.Max(0, level);
        Experience = 0;
        if (saveAfter) {
            this.save();
        }
    }

    public void SetExperience(int xpPercent, bool saveAfter = true) {
        if (this.IsAtMaxLevel)
        {
            return;
        }
        // The argument is a percentage of the XP needed for the next level; with 200 required, 50
        // stores ceil(0.5 × 200) = 100, and 100 stores 200, which then triggers the level-up
        // below.
        Experience = Mathf.CeilToInt(xpPercent * 0.01f * this.LevelUpExperienceRequired);
        if (Experience >= LevelUpExperienceRequired) {
            Level++;
            Experience = 0;
        }
        if (experienceUpdated != null) {
            experienceUpdated(Experience);
        }
        if (saveAfter) {
            this.save();
        }
    }

    public void SetTickets(int tickets, bool saveAfter = true) {
        Tickets = tickets;
        Tickets = Mathf.Max(0, Tickets);
        if (ticketsUpdated != null){
            ticketsUpdated(Tickets);
        }
        if (saveAfter) {
            this.save();
        }
    }

    public void UpdateLevel(int delta, bool saveAfter = true) {
        if (this.IsAtMaxLevel)
        {
            return;
        }
        
        // Delta is not clamped, so a negative delta can lower the level below 1; the level_gained
        // event is sent only when the result is higher.
        Level += delta;
        Experience = 0;
        if (saveAfter) {
            this.save();
        }
    }
    
    public void UpdateExperience(int delta, bool saveAfter = true) 
    {
        if (this.IsAtMaxLevel)
        {
            return;
        }
        
        // Experience / LevelUpExperienceRequired is integer division and is 0 whenever Experience
        // is below the requirement; for example Experience 40, required 200, delta 10 adds ceil(0
        // + 20.0) = 20, giving 60.
        Experience += Mathf.CeilToInt(Experience/LevelUpExperienceRequired + delta * 0.01f * LevelUpExperienceRequired);
        // Only one level is gained per call and any surplus XP is dropped, since Experience is
        // reset to 0.
        if (Experience >= LevelUpExperienceRequired) {
            Level++;
            Experience = 0;
        }
        if (experienceUpdated != null) {
            experienceUpdated(Experience);
        }
        if (saveAfter) {
            this.save();
        }

    }
    
    public void UpdateCoins(int delta, bool saveAfter = true) {
        Coins += delta;	
        Coins = Mathf.Max(0, Coins);
        if (coinsUpdated != null){
            coinsUpdated(Coins);
        }
        if (saveAfter) {
            // Coin analytics is sent only when saving, unlike UpdateTickets and UpdateBricks,
            // which send it on every call.
            OmnitureHandleUpdates(Coins, "Coins");
            save();
        }
    }
		
    public void UpdateTokens(int delta, bool saveAfter = true) {
        // Tokens are clamped at 0 like the other currencies but are not reported to analytics.
        Tokens += delta;	
        Tokens = Mathf.Max(0, Tokens);
        if (tokensUpdated != null){
            tokensUpdated(Tokens);
        }
        if (saveAfter) {
            this.save();
        }
    }

    public void UpdateMissionChance(int delta, bool saveAfter = true) {
        // Mission chance is not clamped, so it can go negative.
        MissionChance += delta;	
        if (missionChanceUpdated != null){
            missionChanceUpdated(delta);
        }
        if (saveAfter) {
            this.save();
        }
    }

    
    
    public void UpdateTickets(int delta, bool saveAfter = true) {
        Tickets += delta;		
        Tickets = Mathf.Max(0, Tickets);
        OmnitureHandleUpdates(Tickets, "Tickets");
        
        if (ticketsUpdated != null){
            ticketsUpdated(Tickets);
        }
        if (saveAfter) {
            this.save();
        }
    }
    public void UpdateBricks(int delta, bool saveAfter = true) {
        Bricks += delta;	
        Bricks = Mathf.Max(0, Bricks);
        OmnitureHandleUpdates(Bricks, "Bricks");
        if (bricksUpdated != null){
            bricksUpdated(Bricks);
        }
        if (saveAfter) {
            this.save();
        }
    }

    private void OmnitureHandleUpdates(int amount, String typeName){
        // The argument is the new total, not the change, so a coin total of 250 is logged with
        // Amount "-250".
        amount = -(amount); // we are tracking the amount spent, not total tally

        // The per-currency earned events are sent only while a RegimentRunner instance exists; the
        // count events below are sent in either case.
        if (RegimentRunner.Instance != null)
        {
            // Any typeName other than "Coins" or "Bricks" falls through to the tickets branch.
            if (typeName == "Coins")
            {
                OmnitureHandler.Instance.logEvent( "ztrack_economy", new Dictionary<string,string>(){{"Amount",amount.ToString()},{"Currency","kcvi_coins"},{"Currency_flow","free_credit"},{"Kingdom","earned"},{"Phylum","end_of_round"}});
                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string,object>(){{"Amount",amount.ToString()},{"Currency","kcvi_coins"},{"Currency_flow","free_credit"},{"Kingdom","earned"},{"Phylum","end_of_round"}});
            } else if (typeName == "Bricks"){
                OmnitureHandler.Instance.logEvent( "ztrack_economy", new Dictionary<string,string>(){{"Amount",amount.ToString()},{"Currency","kcvi_bricks"},{"Currency_flow","free_credit"},{"Kingdom","earned"},{"Phylum","end_of_round"}});
                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string,object>(){{"Amount",amount.ToString()},{"Currency","kcvi_bricks"},{"Currency_flow","free_credit"},{"Kingdom","earned"},{"Phylum","end_of_round"}});
            } else {
                // TICKETS
                OmnitureHandler.Instance.logEvent( "ztrack_economy", new Dictionary<string,string>(){{"Amount",amount.ToString()},{"Currency","kcvi_tickets"},{"Currency_flow","free_credit"},{"Kingdom","earned"}});
                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string,object>(){{"Amount",amount.ToString()},{"Currency","kcvi_tickets"},{"Currency_flow","free_credit"},{"Kingdom","earned"}});
            }
        }
        
        // All three count events carry the same Amount from the one currency being updated, paired
        // with each currency's current total.
        OmnitureHandler.Instance.logEvent( "ztrack_count", new Dictionary<string,string>(){{"Amount",amount.ToString()},{"Counter",Coins.ToString()},{"Currency","kcvi_coins"},{"Kingdom","coins"}});
        UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_count", new Dictionary<string,object>(){{"Amount",amount.ToString()},{"Counter",Coins.ToString()},{"Currency","kcvi_coins"},{"Kingdom","coins"}});
        
        OmnitureHandler.Instance.logEvent( "ztrack_count", new Dictionary<string,string>(){{"Currency","kcvi_bricks"},{"Counter",Bricks.ToString()},{"Amount",amount.ToString()},{"Kingdom","bricks"}});
        UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_count", new Dictionary<string,object>(){{"Currency","kcvi_bricks"},{"Counter",Bricks.ToString()},{"Amount",amount.ToString()},{"Kingdom","bricks"}});
        
        OmnitureHandler.Instance.logEvent( "ztrack_count", new Dictionary<string,string>(){{"Currency","kcvi_tickets"},{"Counter",Tickets.ToString()},{"Amount",amount.ToString()},{"Kingdom","tickets"}});
        UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_count", new Dictionary<string,object>(){{"Currency","kcvi_tickets"},{"Counter",Tickets.ToString()},{"Amount",amount.ToString()},{"Kingdom","tickets"}});
    }

    public bool HasConsumable(string itemId)
    {
        // An item with an entry but a count of 0 counts as not owned.
        return ConsumablesState.ContainsKey(itemId) && ConsumablesState[itemId].count > 0;
    }

    public bool CanGetMore(string itemId)
    {
        // An item never owned can always be obtained; otherwise the owned count must be below
        // MAX_ITEM_COUNT.
        if (!ConsumablesState.ContainsKey(itemId))
        {
            return true;
        }
        return ConsumablesState[itemId].count < GameDataManager.Instance.integerConstants["MAX_ITEM_COUNT"];
    }

    public int GetCurrentCount(string itemId)
    {
        if (ConsumablesState.ContainsKey(itemId))
        {
            return ConsumablesState[itemId].count;
        }
        return 0;
    }

    public bool isEquipped(string itemId)
    {
        return EquippedConsumables.Contains(itemId);
    }
    public void EquipConsumable(string itemId)
    {
    	// Does nothing when every slot is taken; it does not check whether the item is already
    	// equipped, so the same id can fill two slots.
    	if (ConsumableSlotsAvailable)
    	{
    		int availableSlot = getNextAvailableConsumableSlot();
    		// A returned index inside the list reuses an empty entry, and an index equal to Count
    		// means the list grows by one.
    		if (availableSlot < EquippedConsumables.Count)
    		{
    			EquippedConsumables[availableSlot] = itemId;
    		}
    		else
    		{
    			EquippedConsumables.Add(itemId);
    		}
    	}
    }

    public void UnequipConsumable(string itemId)
    {
    	if (EquippedConsumables.Contains(itemId))
    	{
    		// List.Remove deletes the first matching entry and shifts later items down rather than
    		// leaving an empty slot.
    		EquippedConsumables.Remove(itemId);
    	}
    	else
    	{
    		Debug.LogError("Account manager asked to Unequip Consumable: " + itemId + " but that item wasn't equipped");
    	}
    }
    public void AddConsumable(string itemId, int delta = 1)
    {
    	if (ConsumablesState.ContainsKey(itemId))
    	{
    		ConsumablesState[itemId].count += delta;
    	}
    	else
    	{
    		ConsumablesState.Add(itemId, new ConsumableState(itemId, delta));
    	}
    	// The count is capped after adding; for example a count of 8 plus 5 with MAX_ITEM_COUNT 10
    	// is stored as 10.
    	if (ConsumablesState[itemId].count > GameDataManager.Instance.integerConstants["MAX_ITEM_COUNT"])
    	{
    		ConsumablesState[itemId].count = GameDataManager.Instance.integerConstants["MAX_ITEM_COUNT"];
    	}
    }

    public void RemoveConsumable(string itemId, int delta = 1)
    {
    	if (ConsumablesState.ContainsKey(itemId))
    	{
    		// Removing more than is owned logs an error and leaves the count at 0 instead of going
    		// negative.
    		if (ConsumablesState[itemId].count >= delta)
    		{
    			ConsumablesState[itemId].count -= delta;
    		}
    		else
    		{
    			Debug.LogError("Account manager was asked to take away " + delta + " " + itemId + " but we don't have that many, setting us to have 0 instead.");
    			ConsumablesState[itemId].count = 0;
    		}
    	}
    	else
    	{
    		Debug.LogError("Account manager was asked to take away " + delta + " " + itemId + " but we don't have any of them and never have had any.");
    	}
    }

    public bool ConsumableSlotsAvailable
    {
    	get
    	{
    		return getNextAvailableConsumableSlot() >= 0;
    	}
    }
    public int getNextAvailableConsumableSlot()
    {
    	// Empty or null entries are reused first; for example ["a", ""] returns 1, ["a"] returns 1
    	// by appending, and ["a", "b"] returns -1 because CONSUMABLE_EQUIP_COUNT is 2.
    	for (int i = 0; i < EquippedConsumables.Count; i++)
    	{
    		if (string.IsNullOrEmpty(EquippedConsumables[i]))
    		{
    			return i;
    		}
    	}
    	if (EquippedConsumables.Count < CONSUMABLE_EQUIP_COUNT)
    	{
    		return EquippedConsumables.Count;
    	}
    	return -1;
    }
    
    public void giveReward(Dictionary<string, float> rewards, bool saveAfter = true) {
        // Fractional rewards are rounded up, so 12.2 coins grants 13; coins and bricks are updated
        // without saving.
        foreach (string rewardType in rewards.Keys) {
            switch (rewardType)
            {
                case "COINS":
                    UpdateCoins(Mathf.CeilToInt(rewards["COINS"]), false);
                    break;
                case "BRICKS":
                    UpdateBricks(Mathf.CeilToInt(rewards["BRICKS"]), false);
                    break;
                case "XP": 
                    // XP scales with the current level; a reward of 0.5 at level 3 with
                    // CHALLENGE_XP_PER_LEVEL 10 adds ceil(15) = 15 XP, but AddExperience does not
                    // level up or save.
                    AddExperience(Mathf.CeilToInt(rewards["XP"] * this.Level * GameDataManager.Instance.integerConstants["CHALLENGE_XP_PER_LEVEL"]));
                    break;
                default:
                    Debug.LogError("Unknown reward type: "+rewardType);
                    break;
            }
        }
        
        // Level-ups from reward XP and the only save in this method happen in this call, so
        // outside the shooting map mode, or with no MapManager, the rewards stay unsaved until
        // something else saves.
        if (MapManager.Instance != null && MapManager.Instance.CurrentMapMode != MapMode.Shooting) {
            UpdateExperience(saveAfter);
        }
        
    }
    
    public bool CanAfford(DravotixStoreData item) {
        // Both the coin and the brick price must be covered.
        return CanAffordCoinsCost(item.unlockCoins) && CanAffordBricksCost( item.unlockBricks);
    }
    
       
    public bool CanAffordCoinsCost(int cost) {
        return Coins >= cost;	
    }
    
    public bool CanAffordBricksCost(int cost) {
        return Bricks >= cost;	
    }
    
    public bool CanAffordTicketCost(int cost) {
        return Tickets >= cost;	
    }
    
    public bool CanAffordTokenCost(int cost) {
        return Tokens >= cost;	
    }
    
    public bool CanAffordMissionCost(int cost) {
        return MissionChance >= cost;	
    }

    
    public void UnlockAvatar(string unlockedID, bool saveAfter = true) {
        // IDs are appended without a duplicate check.
        unlockedAvatarImages.Add(unlockedID);
                
        if (saveAfter) {
            save();
        }
    }

    /// <summary>
    /// Accumulates raw XP only; UpdateExperience(bool) later turns it into a level-up, notifies
    /// listeners and saves.
    /// </summary>
    public void AddExperience(int amount) 
    {
		if (this.IsAtMaxLevel)
		{
			return;
		}
        Experience += amount;
    }

    public void UpdateExperience(bool saveAfter = true) 
    {
        if (this.IsAtMaxLevel)
        {
			return;
        }
        // At most one level per call and surplus XP is dropped; with 200 required and 350 stored,
        // the level rises by one and Experience becomes 0.
        if (Experience >= LevelUpExperienceRequired) {
            Level++;
            Experience = 0;
        }
        // ugly hack to fix the xp problem in the tutorial instead of adding hard numbers in globals.xml later
        if (MissionManager.Instance.hasCompleted("tutorial_01_a") && (!MissionManager.Instance.hasCompleted("story_01_02_billy_bandit")) )
        {
            // Each story check pins the level to a fixed value whatever XP was earned, which can
            // also lower a level gained above; only the last check, once that mission is done,
            // acts as a floor of 5.
            Level = 2;
            Experience = 0;
        }
        if (MissionManager.Instance.hasCompleted("story_01_02_billy_bandit") && (!MissionManager.Instance.hasCompleted("story_01_03_jack_jewels")))
        {
            Level = 3;
            Experience = 0;
        }
        if(MissionManager.Instance.hasCompleted("story_01_03_jack_jewels") && (!MissionManager.Instance.hasCompleted("story_01_04_harry_holdup")))
        {
            Level = 4;
            Experience = 0;
        }
        if(MissionManager.Instance.hasCompleted("story_01_04_harry_holdup") && Level < 5)
        {
            Level = 5;
            Experience = 0;
        }
        if (experienceUpdated != null) {
            experienceUpdated(Experience);
        }

        if (saveAfter) {
            this.save();
        }
    }

    public void AddInstallable(string installable, bool saveAfter = true) {
        // Duplicates are kept; CheckInstallable only needs one match.
        installables.Add(installable);
        
        if (saveAfter) {
            save();
        }
    }

    public bool CheckInstallable(string incomingInstallable) 
    {
        foreach(string installable in installables)
        {
            // Uses string.Equals, an ordinal, case-sensitive comparison.
            if(installable.Equals(incomingInstallable))
            {
                return true;
            }
        }
        return false;
    }

    public void Reset() {
        // Restores starting values and saves.
        CreateNewAccount();
    }
    
    public int GetBrickPriceToSpeedUp(double timeInSeconds) 
    {
        int brickPriceToSpeedUp = 0;
        // The price is pro-rated within the smallest tier that fits: with a one-hour cost of 10
        // bricks, 1800 seconds costs ceil(0.5 × 10) = 5; with a one-day cost of 48, 7200 seconds
        // costs ceil(7200 / 86400 × 48) = 4.
        if (timeInSeconds <= ONE_HOUR_IN_SECONDS) 
        {
            brickPriceToSpeedUp = Mathf.CeilToInt((float)((timeInSeconds / ONE_HOUR_IN_SECONDS) * GameDataManager.Instance.integerConstants["SPEED_UP_ONE_HOUR_COST_IN_BRICKS"]));
        } 
        else if (timeInSeconds <= ONE_DAY_IN_SECONDS) 
        {
            brickPriceToSpeedUp = Mathf.CeilToInt((float)((timeInSeconds / ONE_DAY_IN_SECONDS ) * GameDataManager.Instance.integerConstants["SPEED_UP_ONE_DAY_COST_IN_BRICKS"]));
        } 
        else 
        {
            brickPriceToSpeedUp = Mathf.CeilToInt((float)((timeInSeconds / ONE_WEEK_IN_SECONDS) * GameDataManager.Instance.integerConstants["SPEED_UP_ONE_WEEK_COST_IN_BRICKS"]));
        }
        // clamp to the minimum cost possible
        int minimumSpeedUpCost = GameDataManager.Instance.integerConstants["SPEED_UP_COST_MINIMUM_IN_BRICKS"];
        // Zero or negative times give a price of 0 or less and so end up at the minimum.
        if ( brickPriceToSpeedUp < minimumSpeedUpCost )
        {
            brickPriceToSpeedUp = minimumSpeedUpCost;
        }
        return brickPriceToSpeedUp;
    }

    public void startSuperConsumable(string superConsumableId, bool save = true)
    {
        SuperConsumableState superConsumableState;
        // Starting an entry that already exists restarts it, overwriting its start time.
        if (superConsumablesState.ContainsKey(superConsumableId))
        {
            superConsumableState = superConsumablesState[superConsumableId];
        }
        else
        {
            superConsumableState = new SuperConsumableState();
            superConsumableState.id = superConsumableId;
            superConsumablesState.Add(superConsumableId, superConsumableState);
        }
        // The start time is stored as seconds since the Unix epoch, taken from server time in UTC.
        superConsumableState.startTime = WebRequestManager.Instance.ServerTime.ToUniversalTime().Subtract(ComplexGuiUtilities.unixEpoc).TotalSeconds;
        if (save)
        {
            this.save();
        }
    }

    public void stopSuperConsumable(string superConsumableId, bool save = true)
    {
        SuperConsumableState superConsumableState;
        if (superConsumablesState.ContainsKey(superConsumableId))
        {
            superConsumableState = superConsumablesState[superConsumableId];
        }
        else
        {
            Debug.LogWarning("Super consumable does not exist! "+superConsumableId);
            return;
        }
        // Stopping is delegated to the stored state; the entry stays in the dictionary.
        superConsumableState.Stop();
        
        if (save)
        {
            this.save();
        }
    }

    public List<string> getActiveSuperConsumableIds()
    {
        List<string> superConsumableIds = new List<string>();
        // Running status is looked up again by id for each stored state.
        foreach(SuperConsumableState state in superConsumablesState.Values)
        {
            if( isSuperConsumableRunning(state.id) )
            {
                superConsumableIds.Add(state.id);
            }
        }
        
        return superConsumableIds;
    }

    public bool isSuperConsumableRunning(string superConsumableId)
    {
        // Unknown ids count as not running, with 0 time left and a remaining fraction of 0.
        if (superConsumablesState.ContainsKey(superConsumableId))
        {
            return superConsumablesState[superConsumableId].isRunning;
        }
        
        return false;
    }

    public double superConsumableTimeRemaining(string superConsumableId)
    {
        if (superConsumablesState.ContainsKey(superConsumableId))
        {
            return superConsumablesState[superConsumableId].TimeLeft;
        }
        else
        {
            return 0;
        }
    }

    public float superConsumableRemainingFrac(string superConsumableId)
    {
        if (superConsumablesState.ContainsKey(superConsumableId))
        {
            return superConsumablesState[superConsumableId].FracRemaining;
        }
        return 0;
    }

    public int applyPickupCoinBonus(int originalAmount)
    {
        if (Instance.isSuperConsumableRunning("kr_minionExtractor"))
        {
            SuperItem superItem = GameDataManager.Instance.superItems["kr_minionExtractor"];
            // superItem.amount is applied as a fractional bonus; if it were 0.25, 10 coins would
            // become ceil(12.5) = 13.
            return Mathf.CeilToInt(originalAmount * (1 + superItem.amount));
        }
        return originalAmount;
    }
    public int applyMonsterKillXPBonus(int originalAmount)
    {
        if (Instance.isSuperConsumableRunning("kr_experienceExtractor"))
        {
            SuperItem superItem = GameDataManager.Instance.superItems["kr_experienceExtractor"];
            return Mathf.CeilToInt(originalAmount * (1 + superItem.amount));
        }
        return originalAmount;
    }

    public void clearAllTutorials() {
		// Only a city HUD holds these tutorial objects; with any other HUD nothing happens.
		if (HUD.Instance as CityHUD != null)
		{
	        if( (HUD.Instance as CityHUD).tutorialStep1 != null ) {
	            Destroy((HUD.Instance as CityHUD).tutorialStep1);
	        }
	        if( (HUD.Instance as CityHUD).tutorialStep2 != null ) {
	           Destroy((HUD.Instance as CityHUD).tutorialStep2);
	        }
	        if( (HUD.Instance as CityHUD).tutorialStep21 != null ) {
	           Destroy((HUD.Instance as CityHUD).tutorialStep21);
	        }
		} 
    }
	                                               
}
