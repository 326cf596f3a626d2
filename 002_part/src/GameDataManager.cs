/*
 * Loads the game's definition tables and answers lookups against them. Load fetches a versioned
 * definition response, passing the MD5 of any cached copy, and hands the result to
 * ReadDefinitionResponse. That method caches or reloads the text and starts a coroutine that
 * parses each CSV table into the public dictionaries. The coroutine yields between tables so the
 * work spreads over frames, and it fires Bootloader's gdmComplete only after the last table. The
 * lookup methods at the bottom, such as GetEncounter and GetTierSpec, assume that loading has
 * finished, and most of them index the tables directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AGAP;
using System.Security.Cryptography;
using System;
using LitJson;

public class GameDataManager : MonoBehaviour
{
    public static string menuBuyOnSpot = "Prefabs/Menus/BuyOnSpotMenu";
	public static string buildingPopup = "Prefabs/Menus/BuildingPopUp";
	/// <summary>
	/// Static, so it is shared by every instance; Load assigns it only while it is still null, so
	/// the clip is loaded at most once.
	/// </summary>
	public static AudioClip globalButtonDownSfx;

    /// <summary>
    /// Collects the rows of most tables in load order. Rows from Constants, StatusEffects,
    /// InitialRubble, RegSwarms, BoatSpeedTiers and BoatSpeedTierDamage are never added.
    /// </summary>
    public List<DefinitionBase> allDefinitions = new List<DefinitionBase>();

    public List<AchievementData> achievements = new List<AchievementData>();
    public Dictionary<string, DravotixData> kreons = new Dictionary<string, DravotixData>();
    public Dictionary<string, WeaponData> weapons = new Dictionary<string, WeaponData>();
    public Dictionary<string, ConsumableData> items = new Dictionary<string, ConsumableData>();
    public Dictionary<string, UpgradeCostData> upgradeCosts = new Dictionary<string, UpgradeCostData>();
    public Dictionary<string, SuitData> suits = new Dictionary<string, SuitData>();
    public Dictionary<string, SuitData> suitsByOwner = new Dictionary<string, SuitData>();
    public Dictionary<string, SuperItem> superItems = new Dictionary<string, SuperItem>();
    public Dictionary<string, HatData> hats = new Dictionary<string, HatData>();
    public Dictionary<string, HatData> hatsByOwner = new Dictionary<string, HatData>();
    public Dictionary<string, TreasuryData> treasury = new Dictionary<string, TreasuryData>();
    public Dictionary<string, DistrictData> districts = new Dictionary<string, DistrictData>();
    public Dictionary<string, MissionData> missions = new Dictionary<string, MissionData>();
    public Dictionary<string, int> integerConstants = new Dictionary<string, int>();
    public Dictionary<string, float> floatConstants = new Dictionary<string, float>();
    public Dictionary<string, string> stringConstants = new Dictionary<string, string>();
    public Dictionary<string, StatusEffect> statusEffects = new Dictionary<string, StatusEffect>();
    public Dictionary<string, List<Vector2>> interpolationConstants = new Dictionary<string, List<Vector2>>();
    public Dictionary<string, EnemyData> enemies = new Dictionary<string, EnemyData>();
    public Dictionary<string, EnemyGroup> enemyGroups = new Dictionary<string, EnemyGroup>();
    public Dictionary<string, List<EncounterSpec>> otherEncounters = new Dictionary<string, List<EncounterSpec>>();// encounter id => list of specs, mostly used for npc attack in missions
    public Dictionary<string, Dictionary<string, List<EncounterSpec>>> districtEncounters = new Dictionary<string, Dictionary<string, List<EncounterSpec>>>();
    public Dictionary<string, List<RegSwarmData>> regSwarms = new Dictionary<string, List<RegSwarmData>>();
    public Dictionary<string, LootGroup> lootGroups = new Dictionary<string, LootGroup>();
    public Dictionary<string, List<MissionObjective>> objectives = new Dictionary<string, List<MissionObjective>>();
    public Dictionary<string, InvasionData> invasions = new Dictionary<string, InvasionData>();
    public Dictionary<string, InstallableData> installables = new Dictionary<string, InstallableData>();
    public Dictionary<string, InstallableData> installablesByPrefabName = new Dictionary<string, InstallableData>();
    public Dictionary<string, List<DroppableData>> droppables = new Dictionary<string, List<DroppableData>>();
    public Dictionary<int, int> xpForLevels = new Dictionary<int, int>();
    public Dictionary<string, List<TutorialData>> tutorialData = new Dictionary<string, List<TutorialData>>();
    public Dictionary<string, AvatarIcons> avatarIcons = new Dictionary<string, AvatarIcons>();
    public Dictionary<string, Dictionary<string, List<EnemyQuipData>>> enemyQuipsByEnemyId = new Dictionary<string, Dictionary<string, List<EnemyQuipData>>>();// enemyQuipId => enemyId => array of quip definitions
    public Dictionary<string, Dictionary<string, List<EnemyQuipData>>> enemyQuipsByEnemyType = new Dictionary<string, Dictionary<string, List<EnemyQuipData>>>();// enemyQuipId => enemyType => array of quip definitions
    public Dictionary<string, Dictionary<string, string>> districtInitialRubble = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Each tier's tierNumber must equal its index + 1; the loader logs an error for every row that
    /// breaks this.
    /// </summary>
    public List<TierData> speedTiers = new List<TierData>();// note list index + 1 === the tier level, 1 lowest tier, N Tiers so 0 to N-1 for tiers
    /// <summary>
    /// Keyed by player tier minus enemy tier, so with N tiers the loader expects keys from 1-N to
    /// N-1.
    /// </summary>
    public Dictionary<int, TierDamageData> speedTierDamage = new Dictionary<int, TierDamageData>();
    public Dictionary<string, LocalizationData> localization = new Dictionary<string, LocalizationData>();
    public Dictionary<string, QRCodeData> qrCodeData = new Dictionary<string, QRCodeData>();
    public Dictionary<string, List<string>> dravotixUnlockEvents = new Dictionary<string, List<string>>(); // Setup of unlock events listed under unlock_event in the definition data
    public Dictionary<string, List<string>> districtUnlockEvents = new Dictionary<string, List<string>>(); // Setup of unlock events listed under unlock_mission in the definition data

	public Dictionary<string, DailyBonusRewards> dailyBonusRewards = new Dictionary<string, DailyBonusRewards>();

    public Dictionary<string, NotificationData> notificationData = new Dictionary<string, NotificationData>();

    public Dictionary<string, CollectionData> collections = new Dictionary<string, CollectionData>();
    public Dictionary<string, Collections> tokens = new Dictionary<string, Collections>();


    private static GameDataManager m_instance;
    /// <summary>
    /// Null until Awake has run; if more than one instance wakes, the last one to run Awake wins.
    /// </summary>
    public static GameDataManager Instance { get { return m_instance; } }

    void Awake()
    {
        m_instance = this;
    }


    [AGAPData]
    string[] distrcits_unlocked()
    {
        List<string> toInclude = new List<string>();
        foreach(string id in districts.Keys) {
            if (MissionManager.Instance.isZoneUnlocked(id)) {
                toInclude.Add(id);
            }
        }
        return toInclude.ToArray();
    }



	// Definitions are encoded: our serialization system returns a definitionresponse which we map to a CSV and then deseralize from there
	void ReadDefinitionResponse(string response)
	{

        // The literal string "null" is the signal to reuse the cached copy; any other text
        // replaces the cache file before it is parsed.
        string decompressed = response;
        if (decompressed != "null") {
            File.WriteAllText(Application.persistentDataPath + "/downloadedResponse", decompressed);
            Debug.Log(Application.persistentDataPath + " Downloded");
        }
        else {
            // Reached on a "null" response. OnLoadVersionDataFailure only passes "null" after
            // checking that the file exists, but a "null" response from the download path with no
            // cache would make ReadAllText throw.
            decompressed = File.ReadAllText(Application.persistentDataPath + "/downloadedResponse");
        }

		Debug.Log("Ready to start sheets after: " + Time.realtimeSinceStartup + " secs!");

        // Parsing runs as a coroutine so that the tables are filled over several frames instead of
        // in one blocking call.
        this.StartSignalledCoroutine(ReadDefinitionResponseAsync(decompressed));
	}

    IEnumerator ReadDefinitionResponseAsync(string response)
    {
        // Shared by the mission, objective, enemy and localization loops and never reset. A yield
        // in a later table can therefore come early: after 120 missions the counter is at 120, so
        // objectives first yield when it reaches 150, after only 30 objectives.
        int pauseCounter = 0;

        // Parsing does not start until the splash screen signals completion.
        yield return Bootloader.Instance.splashComplete;

        DefinitionResponse defs = JsonMapper.ToObject<DefinitionResponse>(response);

        yield return new WaitForEndOfFrame();

        // boot sequence
        Debug.Log("Starting Sheets after: " + Time.realtimeSinceStartup + " secs!");
        // Each constant row writes all three typed tables under its id, so callers pick the type
        // they need. A later row with the same id overwrites the earlier values.
        foreach (DefConstant constant in CSVMapper.ReadObjects<DefConstant>(defs.Constants))
        {
            integerConstants[constant.id] = constant.integerValue;
            floatConstants[constant.id] = constant.floatValue;
            stringConstants[constant.id] = constant.stringValue;
        }

        Debug.Log("Done Constants after: " + Time.realtimeSinceStartup + " secs!");
        yield return new WaitForEndOfFrame();

        foreach (StatusEffectData constant in CSVMapper.ReadObjects<StatusEffectData>(defs.StatusEffects))
        {
            statusEffects[constant.id] = constant.compiledEffect;
        }
        yield return new WaitForEndOfFrame();

        // Rows sharing an id become one list of control points (atDisplayValue, resultValue), kept
        // in CSV row order; GetLinearInterpolationForConstant reads them.
        foreach (InterpolationConstant constant in CSVMapper.ReadObjects<InterpolationConstant>(defs.InterpolationConstants))
        {
            if (!interpolationConstants.ContainsKey(constant.id))
            {
                interpolationConstants[constant.id] = new List<Vector2>();
            }
            interpolationConstants[constant.id].Add(new Vector2(constant.atDisplayValue, constant.resultValue));

            allDefinitions.Add(constant);
        }
        yield return new WaitForEndOfFrame();

        foreach (LevelExperience def in CSVMapper.ReadObjects<LevelExperience>(defs.LevelExperience))
        {
            // int.Parse throws on a non-numeric id, and Add throws on a repeated level. Either one
            // ends this coroutine before later tables load and before gdmComplete fires.
            xpForLevels.Add(int.Parse(def.id), def.experience);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

		foreach (DailyBonusRewards def in CSVMapper.ReadObjects<DailyBonusRewards>(defs.DailyBonusRewards))
		{
			dailyBonusRewards.Add(def.id, def);
			
			allDefinitions.Add(def);
		}
		yield return new WaitForEndOfFrame();
        
        foreach (NotificationData def in CSVMapper.ReadObjects<NotificationData>(defs.NotificationData))
        {
            notificationData.Add(def.id, def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        // Rows sharing an id form one CollectionData whose collectionTypes and weights lists stay
        // parallel by index.
        foreach (Collections def in CSVMapper.ReadObjects<Collections>(defs.Collections))
        {
            if (!collections.ContainsKey(def.id))
            {
                collections[def.id] = new CollectionData(def.id);
            }
            collections[def.id].collectionTypes.Add(def.characterID);
            collections[def.id].weights.Add(def.weight);

            
            // tokens is keyed by characterID, so two collection rows that use the same character
            // id make Add throw.
            tokens.Add(def.characterID, def);

            allDefinitions.Add(def);
        }
        Debug.Log("Done Collections after: " + Time.realtimeSinceStartup + " secs!");
        yield return new WaitForEndOfFrame();


        // order matters, its used in drawing the menu
        foreach (TutorialData def in CSVMapper.ReadObjects<TutorialData>(defs.TutorialData, false))
		{
            if (!tutorialData.ContainsKey(def.id))
			{
                tutorialData.Add(def.id, new List<TutorialData>());
			}
            List<TutorialData> curList = tutorialData[def.id];
			curList.Add(def);

			allDefinitions.Add(def);
		}
        yield return new WaitForEndOfFrame();

        Dictionary<string, List<TutorialData>> tempTutorialData = new Dictionary<string, List<TutorialData>>();

        // sort uses priority to sequence them
        foreach (string id in tutorialData.Keys)
		{
			List<TutorialData> curList = tutorialData[id];


			// keysList holds each row's sequenceNumber at the same index as its row, so Array.Sort
			// can reorder the rows by those keys.
			List<int> keysList = new List<int>();
			for (int i=0; i < curList.Count; i++) {
				keysList.Add(curList[i].sequenceNumber);
			}


			TutorialData[] toSortValues = curList.ToArray();
			// A group of zero or one row is already ordered, so sorting is skipped.
			if (curList.Count >= 2) {
				Array.Sort(keysList.ToArray(), toSortValues);
			}

			tempTutorialData.Add(id, new List<TutorialData>(toSortValues));
			
		}
        // The sorted lists go into a new dictionary that then replaces the old one, because
        // entries are not reassigned while tutorialData.Keys is being enumerated.
        tutorialData = tempTutorialData;
        yield return new WaitForEndOfFrame();

        foreach (AvatarIcons def in CSVMapper.ReadObjects<AvatarIcons>(defs.AvatarIcons))
        {
            avatarIcons.Add(def.id, def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        // The indexer lets a repeated id overwrite the earlier row, while the unlock-event list
        // below still receives the id once per row.
        foreach (DravotixData def in CSVMapper.ReadObjects<DravotixData>(defs.Kreons))
        {
            kreons[def.id] = def;

            allDefinitions.Add(def);
            if (!string.IsNullOrEmpty(def.unlockEvent))
            {
                if (!dravotixUnlockEvents.ContainsKey(def.unlockEvent))
                {
                    dravotixUnlockEvents[def.unlockEvent] = new List<string>();
                }
                dravotixUnlockEvents[def.unlockEvent].Add(def.id);
            }
        }
        yield return new WaitForEndOfFrame();

        foreach (ConsumableData def in CSVMapper.ReadObjects<ConsumableData>(defs.Items))
        {
            items.Add(def.id, def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (HatData def in CSVMapper.ReadObjects<HatData>(defs.Hats))
        {
            hats.Add(def.id, def);
            // Add throws if two hats share the same ownedBy value, so each owner may have at most
            // one hat.
            hatsByOwner.Add(def.ownedBy, def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (WeaponData def in CSVMapper.ReadObjects<WeaponData>(defs.Weapons))
        {
            weapons[def.id] = def;

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (UpgradeCostData def in CSVMapper.ReadObjects<UpgradeCostData>(defs.upgradeCosts))
        {
            upgradeCosts[def.id] = def;

            allDefinitions.Add(def);
        }
        Debug.Log("Done UpgradeCost after: " + Time.realtimeSinceStartup + " secs!");
        yield return new WaitForEndOfFrame();

        foreach (SuperItem def in CSVMapper.ReadObjects<SuperItem>(defs.SuperItems))
        {
            superItems.Add(def.id, def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (SuitData def in CSVMapper.ReadObjects<SuitData>(defs.Suits))
        {
            suits.Add(def.id, def);
            // As with hats, each ownedBy value may appear on only one suit.
            suitsByOwner.Add(def.ownedBy, def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (TreasuryData def in CSVMapper.ReadObjects<TreasuryData>(defs.Treasury))
        {
            treasury.Add(def.id, def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (InstallableData def in CSVMapper.ReadObjects<InstallableData>(defs.Installables))
        {
            installables[def.id] = def;
            
            // The key is the last path segment of onMapResource; for example "Prefabs/Map/Tower"
            // becomes "Tower".
            string[] splitOnMapResource = def.onMapResource.Split('/');
            // installables tolerates repeated ids, but this Add throws if two installables end in
            // the same prefab name.
            installablesByPrefabName.Add(splitOnMapResource[splitOnMapResource.Length - 1], def);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        // Rows with the same id are collected into one list in CSV order.
        foreach (DroppableData def in CSVMapper.ReadObjects<DroppableData>(defs.Droppables, false))
        {
            if (!droppables.ContainsKey(def.id))
            {
                droppables.Add(def.id, new List<DroppableData>());
            }
            droppables[def.id].Add(def);

            allDefinitions.Add(def);
        }
        Debug.Log("Done DroppableData after: " + Time.realtimeSinceStartup + " secs!");
        yield return new WaitForEndOfFrame();

        foreach (DistrictData def in CSVMapper.ReadObjects<DistrictData>(defs.Districts))
        {
            districts.Add(def.id, def);

            allDefinitions.Add(def);

            // Districts with an unlockMission are listed under that mission id, so one mission can
            // unlock several districts.
            if (!string.IsNullOrEmpty(def.unlockMission))
            {
                if (!districtUnlockEvents.ContainsKey(def.unlockMission))
                {
                    districtUnlockEvents[def.unlockMission] = new List<string>();
                }
                districtUnlockEvents[def.unlockMission].Add(def.id);
            }
        }
        yield return new WaitForEndOfFrame();

        foreach (InitialRubbleData def in CSVMapper.ReadObjects<InitialRubbleData>(defs.InitialRubble))
        {
            if (!districtInitialRubble.ContainsKey(def.district))
            {
                districtInitialRubble[def.district] = new Dictionary<string, string>();
            }
            // Within a district, a later row for the same installableLocation replaces the earlier
            // rubble value.
            districtInitialRubble[def.district][def.installableLocation] = def.rubbleInstalled;
        }
        yield return new WaitForEndOfFrame();

        foreach (MissionData def in CSVMapper.ReadObjects<MissionData>(defs.Missions))
        {
            missions[def.id] = def;

            allDefinitions.Add(def);

            pauseCounter++;
            // Yields every 50 rows of the shared counter to keep frame times short while loading
            // large tables.
            if (pauseCounter % 50 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        yield return new WaitForEndOfFrame();

        // order matters
        foreach (MissionObjective def in CSVMapper.ReadObjects<MissionObjective>(defs.Objectives, false))
        {
            def.parseSpecification();

            if (!objectives.ContainsKey(def.id))
            {
                objectives.Add(def.id, new List<MissionObjective>());
            }
            objectives[def.id].Add(def);

            allDefinitions.Add(def);

            pauseCounter++;
            if (pauseCounter % 50 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        yield return new WaitForEndOfFrame();

        foreach (InvasionData def in CSVMapper.ReadObjects<InvasionData>(defs.Invasions))
        {
            // Rows without an id are skipped entirely and are not added to allDefinitions.
            if (def.id == null)
            {
                continue;
            }

            invasions[def.id] = def;

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();
        
        foreach (RegSwarmData def in CSVMapper.ReadObjects<RegSwarmData>(defs.RegSwarms))
        {
            if (!regSwarms.ContainsKey(def.id))
            {
                regSwarms[def.id] = new List<RegSwarmData>();
            }
            regSwarms[def.id].Add(def);
        }
        Debug.Log("Done RegSwarm after: " + Time.realtimeSinceStartup + " secs!");
        yield return new WaitForEndOfFrame();

        foreach (EnemyData def in CSVMapper.ReadObjects<EnemyData>(defs.Enemies)) // note ok to not fire signals since there is a loading bar that tracks all assets (we may want a way to turn off loading bars and just have a 'in process' loading view)
        {
            // Enemy group data for each enemy is parsed at load time, before the enemy is stored.
            def.parseEnemyGroups();

            enemies[def.id] = def;

            allDefinitions.Add(def);

            pauseCounter++;
            if (pauseCounter % 50 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        yield return new WaitForEndOfFrame();

        // Rows sharing an id build one EnemyGroup whose enemyIds and weights lists stay parallel
        // by index; GetEnemyForGroup and GetEncounter read them.
        foreach (EnemyGroupSpec def in CSVMapper.ReadObjects<EnemyGroupSpec>(defs.EnemyGroups))
        {
            if (!enemyGroups.ContainsKey(def.id))
            {
                enemyGroups[def.id] = new EnemyGroup(def.id);
            }
            enemyGroups[def.id].enemyIds.Add(def.enemyId);
            enemyGroups[def.id].weights.Add(def.weight);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (LootGroupSpec def in CSVMapper.ReadObjects<LootGroupSpec>(defs.LootGroups))
        {
            if (!lootGroups.ContainsKey(def.id))
            {
                lootGroups[def.id] = new LootGroup(def.id);
            }
            // The same parallel-list layout as enemy groups: the item at index i uses the weight
            // at index i.
            lootGroups[def.id].itemDropTypes.Add(def.item);
            lootGroups[def.id].weights.Add(def.weight);

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (EncounterSpec def in CSVMapper.ReadObjects<EncounterSpec>(defs.Encounters))
        {
            // An encounter row with no district goes to otherEncounters under its id. Otherwise it
            // is filed by district and then by id, so the same encounter id can have different
            // specs in each district.
            if (string.IsNullOrEmpty(def.district))
            {
                if (!otherEncounters.ContainsKey(def.id))
                {
                    otherEncounters[def.id] = new List<EncounterSpec>();
                }
                otherEncounters[def.id].Add(def);
            }
            else
            {
                if (!districtEncounters.ContainsKey(def.district))
                {
                    districtEncounters[def.district] = new Dictionary<string, List<EncounterSpec>>();
                }
                if (!districtEncounters[def.district].ContainsKey(def.id))
                {
                    districtEncounters[def.district][def.id] = new List<EncounterSpec>();
                }
                districtEncounters[def.district][def.id].Add(def);
            }

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (AchievementData def in CSVMapper.ReadObjects<AchievementData>(defs.Achievements)) // note ok to not fire signals since there is a loading bar that tracks all assets (we may want a way to turn off loading bars and just have a 'in process' loading view)
        {
            achievements.Add(def);

            allDefinitions.Add(def);
        }
        Debug.Log("Done Achievement after: " + Time.realtimeSinceStartup + " secs!");
        yield return new WaitForEndOfFrame();

        // intentionally order matters, is used in setting the tier
        foreach (TierData def in CSVMapper.ReadObjects<TierData>(defs.BoatSpeedTiers))
        {
            speedTiers.Add(def);
        }
        yield return new WaitForEndOfFrame();

        // assert tiers in right order
        for (int i = 0; i < speedTiers.Count; i++)
        {
            // Only logs the mismatch. Loading continues and GetTierSpec still indexes by list
            // position.
            if (speedTiers[i].tierNumber != i + 1)
            {
                Debug.LogError("BoatSpeedTiers is not defined in the correct order!");
            }
        }
        yield return new WaitForEndOfFrame();

        foreach (TierDamageData def in CSVMapper.ReadObjects<TierDamageData>(defs.BoatSpeedTierDamage))
        {
            speedTierDamage[def.playerTierMinusEnemyTier] = def;
        }
        yield return new WaitForEndOfFrame();

        // With 3 tiers this checks the keys -2, -1, 0, 1 and 2, one for every possible
        // player-minus-enemy tier difference. Missing keys are only logged.
        for (int i = 1-speedTiers.Count; i < speedTiers.Count; i++)
        {
            if (!speedTierDamage.ContainsKey(i))
            {
                Debug.LogError("BotSpeedTierDamage is missing a specification for value: " + i);
            }
        }
        yield return new WaitForEndOfFrame();

        foreach (EnemyQuipData def in CSVMapper.ReadObjects<EnemyQuipData>(defs.EnemyQuips))
        {
            // A quip with both an enemyId and a type is indexed in both tables; one with neither
            // is only added to allDefinitions.
            if (!string.IsNullOrEmpty(def.enemyId))
            {
                if (!enemyQuipsByEnemyId.ContainsKey(def.id))
                {
                    enemyQuipsByEnemyId[def.id] = new Dictionary<string, List<EnemyQuipData>>();
                }
                if (!enemyQuipsByEnemyId[def.id].ContainsKey(def.enemyId))
                {
                    enemyQuipsByEnemyId[def.id][def.enemyId] = new List<EnemyQuipData>();
                }
                enemyQuipsByEnemyId[def.id][def.enemyId].Add(def);
            }

            if (!string.IsNullOrEmpty(def.type))
            {
                if (!enemyQuipsByEnemyType.ContainsKey(def.id))
                {
                    enemyQuipsByEnemyType[def.id] = new Dictionary<string, List<EnemyQuipData>>();
                }
                if (!enemyQuipsByEnemyType[def.id].ContainsKey(def.type))
                {
                    enemyQuipsByEnemyType[def.id][def.type] = new List<EnemyQuipData>();
                }
                enemyQuipsByEnemyType[def.id][def.type].Add(def);
            }

            allDefinitions.Add(def);
        }
        yield return new WaitForEndOfFrame();

        foreach (LocalizationData def in CSVMapper.ReadObjects<LocalizationData>(defs.Localization))
        {
            // The first row for an id is the one kept; later rows with that id are dropped from
            // the lookup but still added to allDefinitions.
            if (!localization.ContainsKey(def.id))
            {
                localization.Add(def.id, def);
            }

            allDefinitions.Add(def);

            pauseCounter++;
            // Localization yields every 100 rows instead of every 50.
            if (pauseCounter % 100 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        Debug.Log("Done Localization after: " + Time.realtimeSinceStartup + " secs!");
        yield return new WaitForEndOfFrame();
        foreach (QRCodeData def in CSVMapper.ReadObjects<QRCodeData>(defs.QRCodeData))
        {
            
            qrCodeData.Add(def.id, def);

            allDefinitions.Add(def);
        }
        // Only reached when every table loaded without an exception, so anything waiting on
        // gdmComplete can rely on the full data set.
        Bootloader.Instance.gdmComplete.Fire();
    }

    void OnLoadVersionDataFailure(string error)
    {
        Debug.LogError("Definition download failed: " + error);
        // Without a cached file the failure is only logged, and the parsing coroutine never
        // starts.
        if (File.Exists(Application.persistentDataPath + "/downloadedResponse"))
        {
            ReadDefinitionResponse("null");
        }
    }
	
	public IEnumerator Load()
	{
		// load the button down sound
		if (globalButtonDownSfx == null)
		{
			globalButtonDownSfx = ResourceManager.Instance.Load("audio/sfx/ui_global_tap", true) as AudioClip;
		}

        string md5 = null;

        if (File.Exists(Application.persistentDataPath + "/downloadedResponse")) {
            // The hash of the cached response is sent with the request; when there is no cache,
            // md5 stays null.
            md5 = Bootloader.Instance.Md5Sum(File.ReadAllText(Application.persistentDataPath + "/downloadedResponse"));

        }


        Debug.Log("Start Downloading Sheets: " + Time.realtimeSinceStartup + " secs!");
        // Success and failure both arrive through the callbacks, and parsing continues in its own
        // coroutine, so this coroutine can finish before the tables are filled.
        yield return StartCoroutine(WebRequestManager.Instance.LoadVersionedData(ConfigurationManager.Instance.ActiveBranch, ConfigurationManager.Instance.ActiveVersion, md5, ReadDefinitionResponse, OnLoadVersionDataFailure));
        Debug.Log("Done Downloading Sheets After: " + Time.realtimeSinceStartup + " secs!");
	}
	
	public InstallableData GetInstallableData(string id)
	{
		// Indexes directly, so an unknown id throws KeyNotFoundException instead of returning
		// null.
		return installables[id];
	}
	
	public WeaponData GetWeaponData(string id)
	{
		return weapons[id];
	}
	
	public DravotixData GetDravotixData(string id)
	{
		return kreons[id];
	}
	
	public EnemyData GetEnemyForGroup(string groupId, string district)
	{
		if (!enemyGroups.ContainsKey(groupId))
		{
			Debug.LogError("EnemyGroups does not contain: " + groupId);

            return null;
		}
		
		// The group picks the member id; the district is passed along to that choice.
		string enemyId = enemyGroups[groupId].GetWeightedGroupMember(district);
		if (!enemies.ContainsKey(enemyId))
		{
			Debug.LogError("Enemies does not contain: " + enemyId);

            return null;
		}
		
		return enemies[enemyId];
	}

    // note tier-1 is the index in the list
    public TierSpec GetTierSpec(int tier, bool forEnemy)
    {
        // Valid tiers run from 1 to speedTiers.Count; tier 0 or a tier above the count throws
        // ArgumentOutOfRangeException.
        return speedTiers[tier-1].GetTierSpec(forEnemy);
    }

    // by id, get a certain number of enemies in this fight (note reg/elite/heavy)
    // limit the max number of unique ids by the maximum number of ids to fight with
    public List<EnemyData> GetEncounter(string encounterId, string district, int count, int maxEnemyIds)
    {
        // the core idea, one is that you can limit the number of possible enemies in the mix, the other is that you can limit the raw enemies
        // so if you pass 6 and 3 then you get 6 enemies with 3 different possible enemies

        int maximumIdsRemaining;
        // With a cap equal to count, the number of distinct ids can never exceed the cap before
        // all slots are filled.
        if (maxEnemyIds <= 0)
        {
            maximumIdsRemaining = count; // no limit basically is the same as 6 in an encounter of 6
        }
        else
        {
            maximumIdsRemaining = maxEnemyIds;
        }

        // Only enemies chosen by the weighted loop below are recorded here; guaranteed picks do
        // not use up the distinct-id quota.
        HashSet<string> idsUsed = new HashSet<string>();

        // for each guarenteed selection now select an enemy in the group
        int spawnCount = 0;

        List<float> weights = new List<float>();
        List<EncounterSpec> encounterSpecs = new List<EncounterSpec>();
        List<EnemyData> enemiesData = new List<EnemyData>();

        // District-specific specs come first, then specs shared across districts under the same
        // id; both feed the same weights and specs lists.
        if (districtEncounters.ContainsKey(district) && districtEncounters[district].ContainsKey(encounterId))
        {
            foreach (EncounterSpec specification in districtEncounters[district][encounterId])
            {
                weights.Add(specification.weight);
                encounterSpecs.Add(specification);

                // Each spec first contributes minCount enemies. These are added even if their
                // total already exceeds count, and nothing trims the result afterwards.
                for (int guaranteedIndex = specification.minCount; guaranteedIndex > 0; guaranteedIndex--)
                {
					EnemyData curEnemyData = GetEnemyForGroup(specification.enemyGroupId, district);
					enemiesData.Add(curEnemyData);

                    spawnCount++;
                }
            }
        }
        if (otherEncounters.ContainsKey(encounterId))
        {
            foreach (EncounterSpec specification in otherEncounters[encounterId])
            {
                weights.Add(specification.weight);
                encounterSpecs.Add(specification);

                for (int guaranteedIndex = specification.minCount; guaranteedIndex > 0; guaranteedIndex--)
                {
					EnemyData curEnemyData = GetEnemyForGroup(specification.enemyGroupId, district);
					enemiesData.Add(curEnemyData);

                    spawnCount++;
                }
            }
        }

        EncounterSpec[] encounterSpecsArray = encounterSpecs.ToArray();
		float[] weightsArray = weights.ToArray();
		// Fills the remaining slots by weighted choice of a spec and then a group member, stopping
		// early once the distinct-id cap reaches zero. For example, with count 6, cap 3 and no
		// guaranteed enemies, picks A, B, A, C end here with 4 enemies.
		for (int i = spawnCount; i<count && maximumIdsRemaining>0; ++i)
		{
			EnemyData enemyData = GetEnemyForGroup(ComplexGuiUtilities.GetWeightedSelection<EncounterSpec>(weightsArray, encounterSpecsArray).enemyGroupId, district);
			
			enemiesData.Add(enemyData);
			spawnCount++;
			
			if (!idsUsed.Contains(enemyData.id))
			{
				maximumIdsRemaining--;	// taking up a slot
				idsUsed.Add(enemyData.id);
			}
		}
		
		// puts a LOT more load onto the garbage collection and *might* be heavy on performance, but should produce the desired results
		if (maximumIdsRemaining <= 0)
		{
			List<float> newWeights = new List<float>();
			List<string> enemyIds = new List<string>();
			foreach (EncounterSpec specification in encounterSpecs)
			{
				EnemyGroup enemyGroup = enemyGroups[specification.enemyGroupId];
				float[] weightedGroupMembers = enemyGroup.GetModifiedWeights(district);

				foreach (float tempWeight in weightedGroupMembers)
				{
					// Each member's district-modified weight is scaled by its spec's weight, so
					// newWeights and enemyIds stay aligned by index across all specs.
					newWeights.Add(tempWeight * specification.weight);
				}
				enemyIds.AddRange(enemyGroup.enemyIds);
			}
			
			// 'shrink' the available list by excluding those ids already used up the quota
			for (int i = 0; i < enemyIds.Count; i++)
			{
				// Ids that were never chosen get weight zero, so the remaining slots repeat
				// enemies already in the mix; in the example only A, B and C stay possible.
				if (!idsUsed.Contains(enemyIds[i]))
				{
					newWeights[i] = 0;
				}
			}
			
			float[] weightedGroupMembersArray = newWeights.ToArray();
			string[] arrayEnemyIds = enemyIds.ToArray();
			for (int i = spawnCount; i<count; ++i)
			{
				// regular algorithm to select a random weighted item
				string curEnemyId = ComplexGuiUtilities.GetWeightedSelection<string>(weightedGroupMembersArray, arrayEnemyIds);
				
				// The last slots index enemies directly, so they never receive null the way
				// GetEnemyForGroup can return.
				enemiesData.Add(enemies[curEnemyId]);
				spawnCount++;
			}
		}
		
		return enemiesData;
    }

    public List<string> GetKreonsUnlockedByEvent(string eventName)
    {
        if(!dravotixUnlockEvents.ContainsKey(eventName)) {
            // Returns null, not an empty list, when no dravotix unlocks on this event.
            return null;
        }

        // Returns the stored list itself rather than a copy, so a caller that changes it also
        // changes the table.
        return dravotixUnlockEvents[eventName];
    }


    // the list given is to allow flexible limiting of the pool of regSwarms that are available (we want a subset of the regSwarms chosen for this group and month)
    public RegSwarmData GetRegSwarmFromSubset(List<RegSwarmData> possibleRegSwarms)
    {
        // Weights are built in list order so that each weight stays paired with the swarm at the
        // same index.
        List<float> weights = new List<float>();
        foreach (RegSwarmData regSwarm in possibleRegSwarms)
        {
            weights.Add(regSwarm.weight);
        }

        RegSwarmData regSwarmData = ComplexGuiUtilities.GetWeightedSelection<RegSwarmData>(weights.ToArray(), possibleRegSwarms.ToArray());
		return regSwarmData;
    }

    public float GetLinearInterpolationForConstant(string name, float atValue)
    {
        // Uses the control points in CSV row order as loaded; an unknown name throws
        // KeyNotFoundException.
        return ComplexGuiUtilities.LinearInterpolateFromControlPoints(atValue, interpolationConstants[name]);
    }
}
