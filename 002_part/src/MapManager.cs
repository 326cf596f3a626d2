using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One per district scene. It owns the switch between building and shooting modes. Awake publishes
/// it as Instance, so a second MapManager replaces the first.
/// </summary>
public class MapManager : MonoBehaviour {
	public GameObject summerTime;
	public GameObject winterTime;
	public float maxWaypointPathDistance = 7000f;
	public static MapManager Instance {get; private set;}
	private const float PLAYER_SPAWN_Z_OFFSET = 250f;
	
	/// <summary>
	/// The style of game play that is active currently. Use this to determine what type of actions are appropriate
	/// </summary>
	public MapMode CurrentMapMode {get; private set;}
	
	/// <summary>
	/// Just a shortcut for testing if the <see cref="MapManager"/> is in shooting mode.
	/// Also provides null reference checks for the instance to save futher checks upon query.
	/// </summary>
	public static bool Shooting
	{
		get
		{
			// Safe to query before any MapManager exists; it reads false until Awake has run.
			return Instance != null && Instance.CurrentMapMode == MapMode.Shooting;
		}
	}
	
	public InvasionState currentInvasion;
	public bool useBoats;
	public GameObject buildHUD;
	public GameObject gameHUD;
	public Camera mainCamera;
	public Camera hudCamera;
	
	/// <summary>
	/// Reference to the script that controls how the camera moves around the scene
	/// </summary>
	public CityBuildingCameraRig myCameraController;
	
	/// <summary>
	/// The parent transform for the camera when in shooting mode. This is used for reattaching the camera after parenting it
	/// </summary>
	private Transform cameraRigParent;
	
	/// <summary>
	/// The script that controls how the camera moves around the scene while in shooting mode
	/// </summary>
	private CityBuildingCameraRig ourCameraController;
	
	/// <summary>
	/// Where the player will be spawns in as during shooting mode (if the player is spawned)
	/// </summary>
	public Transform playerSpawnPoint;
	
	/// <summary>
	/// Each object in this tree will become a TargetablePlot if determined to be an ideal candidate.
	/// </summary>
	public Transform targetablesRoot;
	
	/// <summary>
	/// Each child of this object will be deleted when the game transitions from shooting to building
	/// </summary>
	public Transform droppablesRoot;
	public Transform escapePointRoot;
	
	/// <summary>
	/// Each child of this object will be updated when the game transitions from building to shooting
	/// </summary>
	private Transform citizensRoot;
	
	/// <summary>
	/// The plot the enemies are targeting for shooting mode
	/// </summary>
	public GameObject targetedPlot;
	
	/// <summary>
	/// These prefabs are instantiated inside both build and shoot modes
	/// </summary>
	public GameObject[] instantiateOnBuild;
	public GameObject[] enabledOnlyOnBuild;
	
	/// <summary>
	/// These prefabs are instantiated inside both build and shoot modes
	/// </summary>
	public GameObject[] instantiateOnShoot;
	public GameObject[] enabledOnlyOnShoot;
	
	/// <summary>
	/// What is presently on screen and is interactable by the player's finger. This
	/// does not include some things like complex objects in the game world which have their
	/// own native scripts
	/// </summary>
	private GameObject currentHUD;
	
	/// <summary>
	/// This list holds the objects that were instantiated to come online and are applicable
	/// to the current mode. When the mode changes to the next mode, first all these will be
	/// destroyed and then the new gameobjects will be instantiated. The list should reflect
	/// which ever set of items were previously instantiatedbased on the mode. For example, if
	/// the current mode is shooting, then when switching to building mode, first the previously
	/// instantiated set for building mode will be destroyed. Then the s et for shooting mode will
	/// be instantiated anew.
	/// </summary>
	private List<GameObject> instantiatedForCurrentMode;

	public int NumberOfWalls;
	#region Bonuses
	public DamagableBuilding mainBuilding;
	public WaypointGraphSystem waypointGraph;
	public WaypointRenderer waypointRenderer;
	public string bonusString;
	public float bonusTurretHealth;
	public float bonusBuildingHealth;
	public float bonusProjectileSpeed;
	public float bonusSplashRadius;
	public float bonusXp;
	public float reduceRepairTime;
	public float reduceRepairCost;
	public float fasterSupplyDrop;
	public float bonusCoins;
	public float bonusTurretDamage;
	public float bonusTurretFireRate;
	public float bonusInvincibility;
	public float bonusSpeed;
	public float bonusBricks;
	public float bonusWeaponDrop;
	public float bonusEnergyDrop;
	public float bonusHealthDrop;
	public float minDropTime;
	public float maxDropTime;
	private float secondsToDrop = 5;
	public float extraHealth;
	#endregion Bonuses
	
	#region Boss Tutorial Arrows
	public GameObject TutorialFences;
	public GameObject FenceInstance;
	private Dictionary<string, Vector3> BossSpawnPoints;
	#endregion Boss Tutorial Arrows
	
	public float SupplyTime;
	public Building[] buildings;
	public DamagableBuilding[] dBuildings;
	
	public List<InstallableLocation> empyPlots;
	
	public DamagableBuilding_Special specialBuilding;
	
	#region Dropable Fields
	private List<float> dropableWeight = new List<float>();
	private List<DroppableData> dropables = new List<DroppableData>();
	#endregion Dropable Fields
	
	#region MapCustomizationFields
	/// <summary>
	/// We disable watching building state events while we are transitioning into building mode. When we receive a building state while in
	/// transition, our delegate method doesn't detect it, and we'd have to update
	/// again when transitioned, otherwise no Kreons will unlock.
	/// </summary>
	private bool isReceptiveToBuildingStateEvents;
	#endregion MapCustomizationFields	
	
	#region Mission Data
	public bool isDoingStoryMission;
	private int totalCrates;
	private string storyMissionId;
	#endregion Mission Data
	
	public int buildingCount;
	public bool startingTutorial;
	
	#region Unity Methodss
	private void Awake() 
	{
		Instance = this;
		
		// Instantiate this list once on init
		instantiatedForCurrentMode = new List<GameObject>();
		
		#region Citizens
		//citizensRoot should maintain the transform if the citizen gameobjects are deleted
		citizensRoot = new GameObject("citizensRoot").transform;
		// It is parented under this manager so the citizens go away with the map. Citizens are
		// tracked through this root, so BroadcastMessage reaches all of them with one call.
		citizensRoot.parent = transform;
		#endregion Citizens
	}
	
	private void Start()
	{
		// With a Bootloader present, the scene camera is turned off at start.
		if (Bootloader.Instance != null) {
			mainCamera.gameObject.SetActive(false);
		}
		
		waypointGraph = GetComponentInChildren<WaypointGraphSystem>();
		
		waypointRenderer = GetComponentInChildren<WaypointRenderer>();
		
		myCameraController = GetComponentInChildren<CityBuildingCameraRig>();
		
		specialBuilding = GetComponentInChildren<DamagableBuilding_Special>();
		
		// Every map starts in building mode. The true flag keeps the HUD's start-animation delay,
		// which is otherwise zeroed.
		StartCoroutine(InitializeNewMode(MapMode.Building, true));
		
		// Boat maps never spawn citizens.
		if (!useBoats) {
			StartCoroutine("InitializeCitizens");
		}

		// These are the first drop interval bounds. SupplyDrop overwrites them with each dropped
		// item's own bounds.
		minDropTime = 5;
		maxDropTime = 30;
		
		// Repair the buildings that start out damaged
		DamagableBuilding[] dBuilding = gameObject.GetComponentsInChildren<DamagableBuilding>();
		foreach (DamagableBuilding dBild in dBuilding)
		{
			if (!(dBild is DamagableBuilding_Special))
			{
				// Unlike repairBuildings, this also repairs buildings that are only below their
				// starting health without being in a damage state.
				if (dBild.data.currentBuildingState == BuildingState.DAMAGE_1
					|| dBild.data.currentBuildingState == BuildingState.DAMAGE_2
					|| dBild.data.currentBuildingState == BuildingState.DESTROYED
					|| dBild.data.currentHealth < dBild.data.startingHealth)
				{
					// Plots that begin as rubble are never auto-repaired.
					if ((ComplexGuiUtilities.GetComponentOnMeOrInAncestors<Building>(dBild)).ourData.buildingType
						!= Building.BUILDING_TYPE.RUBBLE_START)
					{
						Debug.Log("Repairing on plot : "+dBild.ourParentInstallable.name);
						dBild.OnStartRepair();
					}
				}
			}
		}
		
		#region Column drops
		//set the drops which will come from the sky
		if (name.Contains("mansion"))
		{
			Debug.Log("using mansion drops");
			dropables = GameDataManager.Instance.droppables["globalDropsMansion"];
		}
		else 
		if (!useBoats)
		{
			dropables = GameDataManager.Instance.droppables["globalDrops"];
		}
		else 
		{
			Debug.Log("Boat Drops");
			dropables = GameDataManager.Instance.droppables["globalDropsBoat"];
		}
		
		//create possible set of dropable choices with their weights
		dropableWeight = new List<float>();
		// The weight list stays index-aligned with dropables, one entry per droppable, so both can
		// go to the same weighted selection.
		for (int i = 0; i < dropables.Count; i++) {
			if (useBoats) {
				if (dropables[i].supplyType == SUPPLY_TYPE.ITEM || dropables[i].supplyType == SUPPLY_TYPE.BASIC)
				{
					// On boat maps ITEM and BASIC supplies get weight 0. They are never picked,
					// yet still hold their slot so the indices stay aligned.
					dropableWeight.Add(0);
					continue;
				}
			}
			dropableWeight.Add(dropables[i].weight);
		}
		#endregion Column drops
		
		(HUD.Instance as MapCustomizationHud).SetDistrictMusic();
		HUD.Instance.gameObject.SetActive(false);
		
		buildings = gameObject.GetComponentsInChildren<Building>();
		dBuildings = gameObject.GetComponentsInChildren<DamagableBuilding>();
		updateBuildingCount();
		
		NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForDistrict(name, true);
		
		// District tutorials and the unlock popup are only checked when no TunnelAnimator is in
		// the scene.
		if (FindObjectOfType(typeof(TunnelAnimator)) == null)
		{
			Debug.LogWarning("Checking for tutorials");
			CheckForTutorials();
		}
		
		specialBuilding.StartUp();
		
		// These are keyed by enemy displayName, because handleStartInvasionSequence looks them up
		// by that name.
		BossSpawnPoints = new Dictionary<string, Vector3>() {
			{"Golem Max Wheels", new Vector3(-561f, 31f, 419f)},
			{"Golem Chief Zito", new Vector3(553f, 31f, -633f)},
			{"Golem Sulfur", new Vector3(553f, 31f, 427f)},
			{"Golem Zape", new Vector3(-530f, 31f, -594f)},
			{"Golem Baron Batcakes", new Vector3(121f, 31f, 133f)}
		};
		
		FogOff();
		destroyUnusedAssests();
	}
	
	/// <summary>
	/// Keeps the winter scenery between November 15 and March 15 and the summer scenery otherwise,
	/// destroying the one that is not used.
	/// </summary>
	private void destroyUnusedAssests()
	{
		Debug.Log("DEESTROYING " + summerTime.name);
		DateTime now = DateTime.Now;
		DateTime winterStart;
		DateTime winterEnd;
		// From January to March, the winter window began the previous year. A call in February
		// compares against the previous November 15 through this March 15. A call in May or
		// December uses this November through next March.
		if (now.Month >= 1 && now.Month < 4)
		{
			winterStart = new DateTime(now.Year - 1, 11, 15);
			winterEnd = new DateTime(now.Year, 3, 15);
		}
		else
		{
			winterStart = new DateTime(now.Year, 11, 15);
			winterEnd = new DateTime(now.Year + 1, 3, 15);
		}
		
		// The comparisons are strict, so the exact starting instant of either bound counts as
		// summer.
		if (now > winterStart && now < winterEnd)
		{
			winterTime.SetActive(true);
			Destroy(summerTime);
		}
		else
		{
			summerTime.SetActive(true);
			Destroy(winterTime);
		}
		// This frees the destroyed season's assets from memory.
		Resources.UnloadUnusedAssets();
	}
	
	public void CheckForTutorials()
	{
		startingTutorial = false;
		// The tutorial is chosen by the GameObject name, so renaming a district object silently
		// skips its tutorial.
		switch (name)
		{
		case "policeDistrict":
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.OPEN_POLICE_DISTRICT))
			{
				StartCoroutine(DelayedTutorialStart("district_open_police", TutorialManager.TUTORIAL_STEPS.OPEN_POLICE_DISTRICT));
				startingTutorial = true;
			}
			break;
		case "fireDistrict":
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.OPEN_FIRE_DISTRICT))
			{
				StartCoroutine(DelayedTutorialStart("district_open_fire", TutorialManager.TUTORIAL_STEPS.OPEN_FIRE_DISTRICT));
				startingTutorial = true;
			}
			break;
		case "dockDistrict":
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.OPEN_DOCK_DISTRICT))
			{
				StartCoroutine(DelayedTutorialStart("district_open_dock", TutorialManager.TUTORIAL_STEPS.OPEN_DOCK_DISTRICT));
				startingTutorial = true;
			}
			break;
		case "towerDistrict":
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.OPEN_TOWER_DISTRICT))
			{
				StartCoroutine(DelayedTutorialStart("district_open_tower", TutorialManager.TUTORIAL_STEPS.OPEN_TOWER_DISTRICT));
				startingTutorial = true;
			}
			break;
		case "mansionDistrict":
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.OPEN_MANSION_DISTRICT))
			{
				StartCoroutine(DelayedTutorialStart("district_open_mansion", TutorialManager.TUTORIAL_STEPS.OPEN_MANSION_DISTRICT));
				startingTutorial = true;
			}
			break;
		}
		
		// Without a tutorial, unlocks show after one second. With one, DelayedTutorialStart shows
		// them after the tutorial ends.
		if (!startingTutorial)
		{
			StartCoroutine(DelayedUnlockDisplay());
		}
	}
	
	private IEnumerator DelayedUnlockDisplay()
	{
		yield return new WaitForSeconds(1f);
		AccountManager.Instance.TryBringUpUnlocks();
	}
	
	private IEnumerator DelayedTutorialStart(string tutorialName, TutorialManager.TUTORIAL_STEPS stateToSet)
	{
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(TutorialManager.Instance.handleShowTutorialSequence(tutorialName, "IndependantPopup"));
		// The tutorial is marked seen only after the sequence finishes, so quitting midway shows
		// it again next time.
		TutorialManager.Instance.setSeenTutorial(stateToSet, true);
		StartCoroutine(DelayedUnlockDisplay());
	}
	
	private IEnumerator InitializeCitizens() 
	{
		yield return new WaitForEndOfFrame();
		// We ignore some Kreons (they'll appear in groups)
		List<string> doNotInclude = new List<string>() {
			"topHat",
			"peteHat",
			"wheelsHat",
			"mayhemHat",
			"skeletakerHat",
			"wavecrawlerHat",
			"chumHat",
			"zapeHat",
			"sulphurHat"
		};
		
		UnityEngine.Object citizenPrefab = ResourceManager.Instance.Load("Prefabs/Characters/CitizenDravotix", true);
		
		DistrictData myData = getOurDistrictData();
		int numberOfBuildings = GetPotentialTargedPlots().Count;
		
		// The spawn count scales with how many plots are currently valid targets.
		float mulFact = GameDataManager.Instance.GetLinearInterpolationForConstant("BUILDINGS_VS_KREONS_SPAWNED_IN_DISTRICT", numberOfBuildings);
		// Example: mulFact 1.5 and a roll of 6 from citizensMin 4 to citizensMax 8 gives 9. The
		// clamp below then cuts it to 8.
		int numToSpawn = Mathf.RoundToInt(mulFact*UnityEngine.Random.Range((float)myData.citizensMin, (float)myData.citizensMax));

		numToSpawn = Mathf.Clamp(numToSpawn, 0, myData.citizensMax);
		
		// This uses the visibilityWeight property so that the best ones are more likely to appear
		List<float> weights = new List<float>();
		List<string> charIds = new List<string>();
		foreach (KeyValuePair<string, DravotixData> kvp in GameDataManager.Instance.kreons) {
			charIds.Add(kvp.Key); weights.Add(kvp.Value.visibilityWeight);
		}
		
		for (int i = 0; i < numToSpawn; i++) {
			yield return new WaitForEndOfFrame();
			// This puts the NPC's somewhere around the player and logs them to the Regiment script
			Vector3 spawnpoint = RegimentRunner.Instance.GetUntargetedSpawnPoint();
			
			GameObject go = Instantiate(citizenPrefab, spawnpoint, Quaternion.identity) as GameObject;
			go.transform.parent = citizensRoot;
			
			// Determine the model from a random list of the kreons, initialize and update sprites for them
			string chosenId = ComplexGuiUtilities.GetWeightedSelection(weights, charIds);
			// Excluded ids are rerolled until a permitted one comes up. This needs at least one
			// permitted id with nonzero weight left, or the loop never ends.
			while (doNotInclude.Any(x => chosenId.Contains(x))) {
				chosenId = ComplexGuiUtilities.GetWeightedSelection(weights, charIds);
			}
			go.SendMessage("Initialize", chosenId);
			
			// Once there's been one instance, don't allow a repeat dravotix
			int ix = charIds.IndexOf(chosenId);
			if (ix >= 0) {
				// Zeroing the weight of a spawned id keeps it from being picked again in this
				// district.
				weights[ix] = 0;
			}
		}
	}
	
	//check whether every plot is done building up
	private bool checkForEmptyPlots()
	{
		InstallableLocation[] plots = GetComponentsInChildren<InstallableLocation>();
		//count the plots that are empty
		int emptyCount = 0;
		
		//for each
		foreach(InstallableLocation plot in plots)
		{
			// Turret plots never count as empty.
			if (plot.acceptableBuildingType == Building.BUILDING_TYPE.TURRET)
				continue;
			
			if (plot.currentBuilding == null)//if there is no building here
			{
				// A plot counts as empty when it has no building, holds rubble or NULL, or is
				// still being constructed.
				emptyCount++;
			}
			else 
			if (plot.currentBuilding.ourType == Building.BUILDING_TYPE.RUBBLE_START
				||
				plot.currentBuilding.ourType == Building.BUILDING_TYPE.NULL)
			{
				emptyCount++;
			}
			else if (plot.currentBuilding.GetComponentInChildren<DamagableBuilding>()!=null 
				&& plot.currentBuilding.GetComponentInChildren<DamagableBuilding>().data.currentBuildingState == BuildingState.CONSTRUCTING)
			{
					emptyCount++;
			}
		}
		
		//if we don't have any plots waiting for upgrade
		if (emptyCount==0)
		{
			//return true
			return true;
		}
		else //otherwise
		{
			return false;		//we have an empty plot and return false
		}
	}
	
	public void OnBuildingStateChanged() 
	{
		bool debugPlots = true;
		// Dravotix build-unlocks for this district fire only once every non-turret plot is finished.
		debugPlots = checkForEmptyPlots();
		if(debugPlots)
		{
			List<string> newDravotixUnlocks = GameDataManager.Instance.GetKreonsUnlockedByEvent("build:"+this.name);
			if(newDravotixUnlocks != null)
			{
				bool newDravotixEncountered = false;
				foreach(string newDravotixId in newDravotixUnlocks)
				{
					if(!DravotixManager.Instance.IsUnlocked(newDravotixId))
					{
						// The id is queued for the unlock popup before unlocking. Save runs once
						// after the loop rather than once per dravotix.
						AccountManager.Instance.enqueuedDravotixUnlocks.Add(newDravotixId);
						DravotixManager.Instance.Unlock(StoreType.Dravotix, newDravotixId, false);
						newDravotixEncountered = true;
						List<string> kreonsUnlocked = PlayerStateManager.Instance.GetDataMapper().kreons_unlocked();
						Dictionary<string, object> dravotixUnlockedParams = new Dictionary<string, object>() {
							{"unlock_method", "build:"+this.name},
							{"coins", 0},
							{"kreons_unlocked", kreonsUnlocked},
							{"dravotix_name", newDravotixId}
						};
						UnityAgapPlugin.Instance.SendGeneralEvent("dravotix_unlocked", dravotixUnlockedParams);
					}
				}
				
				if(newDravotixEncountered)
					DravotixManager.Instance.Save();
			}
		}
		
		// For determining if a Dravotix encountered should be unlocked
		if (CurrentMapMode == MapMode.Building && isReceptiveToBuildingStateEvents) {
			Debug.Log("SHOULD NOT BE TRYING TO UNLOCK");
			AccountManager.Instance.TryBringUpUnlocks();
		}
		
		updateBuildingCount();
	}
	
	private void Update() {
		for (int i = 0; i < buildings.Length; i++)
		{
			if (buildings[i] != null)
			{
				if (buildings[i].name == "Convenience_Defense")
				{
					bonusString = "Convenience";
				}
				else if (buildings[i].name == "Museum_Defense")
				{
					bonusString = "Museum";
				}
			}
		}
		
		float camSoftness = 2f;
		
		if(PopupManager.Instance.isPaused())
			mainCamera.transform.localPosition = ComplexGuiUtilities.ExpApproach( mainCamera.transform.localPosition, Vector3.zero, 4 , Time.deltaTime/Time.timeScale );
		else
			mainCamera.transform.localPosition = ComplexGuiUtilities.ExpApproach( mainCamera.transform.localPosition, Vector3.zero, camSoftness , Time.deltaTime/Time.timeScale );
		
		mainCamera.transform.localRotation = Quaternion.Lerp( mainCamera.transform.localRotation, Quaternion.identity, camSoftness*Time.deltaTime/Time.timeScale );
		
		//Radar pointer show when in map customization
		if (HUD.Instance is MapCustomizationHud
			&& waypointRenderer!=null
			&& waypointRenderer.renderer.enabled==false)
		{
			waypointRenderer.renderer.enabled = true;
		}
	}
	#endregion Unity Methodss
	
	public void updateBuildingCount()
	{
		int count = 0;
		Building[] buildingsList = gameObject.GetComponentsInChildren<Building>();
		foreach (Building currentBuilding in buildingsList)
		{
			
			// Rubble, turrets and NULL types are never counted.
			if (currentBuilding.ourType != Building.BUILDING_TYPE.RUBBLE_START
				&& currentBuilding.ourType != Building.BUILDING_TYPE.TURRET
				&& currentBuilding.ourType != Building.BUILDING_TYPE.NULL)
			{
				DamagableBuilding damagable = currentBuilding.gameObject.GetComponentInChildren<DamagableBuilding>();
				// Only working, non-special damagable buildings count toward buildingCount.
				if (damagable!=null && !(damagable is DamagableBuilding_Special) && damagable.IsWorking==true) 
				{
					count++;
				}
			}
		}
		buildingCount = count;
	}
	
	public DistrictData getOurDistrictData()
	{
		// This throws if the district name is missing from the district table.
		return GameDataManager.Instance.districts[name];
	}
	
	/// <summary>
	/// Interlock the mode from outside. This will not do anything if we are already in the mode.
	/// </summary>
	public void OnSwitchMode(MapMode nextMode)
	{
		// The two shooting coroutines are started by name so they can be stopped by name here.
		// They are cancelled on any switch call that leaves shooting, even before the mode check.
		if (CurrentMapMode == MapMode.Shooting)
		{
			StopCoroutine("waitThenSpawnPlayer");
			StopCoroutine("spawnSecondaryWeaponNearCharacter");
		}
		
		// Switching to the current mode does nothing, so the HUD is not told to leave.
		if (CurrentMapMode != nextMode)
		{
			if (currentHUD != null)
			{
				currentHUD.SendMessage("OnHUDOut");
			}
			StartCoroutine(InitializeNewMode(nextMode, false));
		}
		
	}
	
	public void updateBuldingsList()
	{
		buildings = gameObject.GetComponentsInChildren<Building>();
		dBuildings = gameObject.GetComponentsInChildren<DamagableBuilding>();
	}
	
	public void AddInstallableArrows()
	{
		// Temporarily suspending this, I don't think we should be doing this in a negative access
		// context but in a positive access one. We'll add the arrows when they are actually needed.
	}
	
	public void RemoveInstallableArrows()
	{
		// Temporarily suspending this, I don't think we should be doing this in a positive access
		// context but in a negative access one. We'll remove the arrows when we know for sure we
		// don't need them.
	}
	
	private IEnumerator Delayed(float time, System.Action action) {
		yield return new WaitForSeconds(time);
		action();
	}
	
	/// <summary>
	/// This code is intended to do all the standard things when switching modes. It will get rid of the previous set of
	/// elements from the scene that are now applicable and initialize the set of new items. 
	/// </summary>
	private IEnumerator InitializeNewMode(MapMode nextMode, bool onComingFromMainMenu)
	{
		// Destroy the previous life! But we are much nicer than they were. :D
		foreach(GameObject instantiated in instantiatedForCurrentMode)
		{
			Destroy(instantiated);
		}
		instantiatedForCurrentMode.Clear();
		
		// Set the next mode properly and now start instantiating new life!
		CurrentMapMode = nextMode;
		
		switch ( nextMode )
		{
		case MapMode.Building:
			// For determining if a Dravotix encountered should be unlocked
			
			citizensRoot.BroadcastMessage("OnReturnToStreets", SendMessageOptions.DontRequireReceiver);

			// State events are ignored for 2.5 seconds after entering building mode. The flag is
			// reopened only if the map is still in building mode by then.
			this.isReceptiveToBuildingStateEvents = false;
			StartCoroutine(Delayed(2.5f, ()=>{
				if (CurrentMapMode == MapMode.Building  ) {
					this.isReceptiveToBuildingStateEvents= true;
				}
			}));
				
			// This stops the shooting-mode supply timer. It was started by name, so the name must
			// match.
			StopCoroutine("dropTimer");
			
			RegimentRunner.Instance.Clean();
			if (playerSpawnPoint.GetChildCount() > 0) 
			{
				Destroy(playerSpawnPoint.GetChild(0).gameObject);
			}
			
			foreach(Transform child in droppablesRoot) {
				Destroy(child.gameObject);
			}
			
			targetablesRoot.BroadcastMessage("OnFirePutOut");
			targetablesRoot.BroadcastMessage("OnPlotIndicatorsChanged", string.Empty);
			targetablesRoot.BroadcastMessage("BecomeNotATarget", SendMessageOptions.DontRequireReceiver);
			
			// The new HUD is created only after the old one is gone. Meanwhile the camera is
			// re-parented every frame to the rig.
			while(HUD.Instance != null)
			{
				Debug.Log("Waiting for HUD removal");
				returnCameraToRigParent();
				yield return new WaitForEndOfFrame();
			}
			
			currentHUD = Instantiate(buildHUD) as GameObject;
			
			// instantiate everything fresh
			foreach(GameObject go in instantiateOnBuild) {
				instantiatedForCurrentMode.Add( ComplexGuiUtilities.InstantiateSameName(go) );
			}
			foreach(GameObject go in enabledOnlyOnBuild) {
				Debug.Log("Setting "+go+" to TRUE!!");
				go.SetActive(true);
			}
			foreach(GameObject go in enabledOnlyOnShoot) {
				go.SetActive(false);
			}
			SupplyBuilding[] sBuildings = GetComponentsInChildren<SupplyBuilding>();
			foreach (SupplyBuilding building in sBuildings) {
				building.Stop();
			}
			
			//need to delay the repair so the buildings can startup
			//and activate properly
			StartCoroutine(Delayed(0.3f, () =>
			{
				repairBuildings();
			}));
			
			// Returning from combat skips the HUD's start-animation delay. Only the first load
			// from the main menu keeps it.
			if (!onComingFromMainMenu && currentHUD.GetComponent<StartAnimationsOnAwakeAfterTime>())
			{
				currentHUD.GetComponent<StartAnimationsOnAwakeAfterTime>().animationStartDelay = 0f;
			}
			
			// Invasion setup is pushed to the end of the frame so the buildings finish
			// initializing before targets are chosen.
			StartCoroutine( waitAFrameThenSetupInvasion() );
			
			StartCoroutine(Delayed(0.3f, ()=>{
				MayhemBomb[] MBombs = GetComponentsInChildren<MayhemBomb>();
				foreach (MayhemBomb aBomb in MBombs) {
					Destroy(aBomb.gameObject);
				}
			}));
			
			//objective icons
			if (MissionManager.Instance.MissionWasQuit && name.Contains("mansion") && isDoingStoryMission)
			{
				StatueController.Instance.statueOnOff(currentInvasion.getInvasionData().bossEnemy, true);
			}
			
			break;
		case MapMode.Shooting:
			citizensRoot.BroadcastMessage("OnRunForCover", SendMessageOptions.DontRequireReceiver);
			// During the tutorial, spawning is not awaited so the tutorial popups can run
			// alongside. Otherwise the drop timer and supply buildings start only after the player
			// is in place.
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
			{
				StartCoroutine("waitThenSpawnPlayer");//to get to shooting mode w/o cinematic available		
			}
			else
			{
				yield return StartCoroutine("waitThenSpawnPlayer");
			}
			
			StartCoroutine("dropTimer");
			// The first building supply time is rolled between two data constants.
			SupplyTime = UnityEngine.Random.Range(GameDataManager.Instance.floatConstants["MIN_BLDG_INIT_DROP_TIME"], GameDataManager.Instance.floatConstants["MAX_BLDG_INIT_DROP_TIME"]);
			
			SupplyBuilding[] SBuildings = GetComponentsInChildren<SupplyBuilding>();
			foreach (SupplyBuilding building in SBuildings) {
				building.StartUpDroppables();
			}
			
			specialBuilding.Stop();
			
			// It may be unintuitive but in order to get it to act like we want, it must use
			// our currentInvasion reference. This may not be desired and can be undone by
			// always looking up new data. This just helps optimize performance a bit.
			RegimentRunner.Instance.startInvasion( currentInvasion.getInvasionData() );
			
			// This clears the quit flag so the mansion statue check in building mode only reacts
			// to a later quit.
			MissionManager.Instance.MissionWasQuit = false;
			break;
		}
		
		// When a HUD exists, its camera becomes the one the rig treats as interfering. The rig's
		// list is reset every switch.
		if( currentHUD != null )
			hudCamera = currentHUD.GetComponentInChildren<Camera>();
		
		myCameraController.ClearInterferringCamera();
		myCameraController.AddInterferringCamera(hudCamera);
	}
	
	public void repairBuildings() {
		DamagableBuilding[] dBuildings = GetComponentsInChildren<DamagableBuilding>();
		foreach (DamagableBuilding dBild in dBuildings)
		{
			if (!(dBild is DamagableBuilding_Special))
			{
				// Only buildings in a damage or destroyed state are repaired. Health loss alone is
				// not enough here.
				if (dBild.data.currentBuildingState == BuildingState.DAMAGE_1 || dBild.data.currentBuildingState == BuildingState.DAMAGE_2 || dBild.data.currentBuildingState == BuildingState.DESTROYED)
				{
					if ((ComplexGuiUtilities.GetComponentOnMeOrInAncestors<Building>(dBild)).ourData.buildingType != Building.BUILDING_TYPE.RUBBLE_START)
					{
						Debug.Log("Started as : "+dBild.startingData.currentBuildingState.ToString());
						Debug.Log("Ended as : "+dBild.data.currentBuildingState.ToString());
						dBild.OnStartRepair();
					}
				}
			}
		}
	}
	
	public void ResetBuildingStates()
	{
		DamagableBuilding[] dBuildings = GetComponentsInChildren<DamagableBuilding>();
		foreach (DamagableBuilding dBild in dBuildings)
		{
			if (!(dBild is DamagableBuilding_Special))
			{
				// Each building reverts to its starting data. Operational ones get their visuals
				// and state refreshed.
				dBild.data = dBild.startingData;
				
				if (dBild.data.currentBuildingState == BuildingState.HEALTHY)
				{
					ComplexGuiUtilities.SetActiveIfNotNull(dBild.buildingObject, true);
					ComplexGuiUtilities.SetActiveIfNotNull(dBild.rubbleObject, false);
					dBild.ourParentInstallable.stateManager.ShiftFromRepair();
					dBild.DataChanged();
					dBild.SendMessage("UpdateParticle", false);
				}
				else 
				{
					// Non-operational buildings keep repairing for the server time that passed
					// since the save. Saved at 1000, now 1600 and repaired at 1200 gives a new
					// repaired time of 1800.
					dBild.data.fullyRepairedAt += WebRequestManager.Instance.ServerTime - dBild.savedAt;
				}
			}
		}
		
		PlayerStateManager.Instance.Save();
	}
	
	/// <summary>
	/// Is here to wait a frame before setting up invasion so all initalization occurrs before targeting system
	/// </summary>
	private IEnumerator waitAFrameThenSetupInvasion()
	{
		yield return new WaitForEndOfFrame();
		
		updateCurrentInvasion(false);
	}
	
	public void SupplyDrop() {
		// No supplies drop until the tutorial is complete.
		if (!TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			return;
		}

		DroppableData dropData = null;
		if(MissionManager.Instance.isSuperSizedKillMissionInProgress()){ //only if SSKilling
			
			// A copy is used so the boost does not stick to the shared weights. Only the first
			// StarPower entry is boosted.
			List<float> tempWeightBaggerArray = Tokenizer.ShallowCopy(dropableWeight);
			for (int i = 0; i < dropables.Count; i++)//boosting star power's chances
			{
				if (dropables[i].resource == "StarPower") {
					tempWeightBaggerArray[i] = tempWeightBaggerArray[i]*GameDataManager.Instance.floatConstants["STAR_POWER_MISSION_BONUS_CHANCE"];
					break;
				}
			}
			dropData = ComplexGuiUtilities.GetWeightedSelection(tempWeightBaggerArray, dropables);	
		}
		else
		{
			dropData = ComplexGuiUtilities.GetWeightedSelection(dropableWeight, dropables);
		}
	
		// The prefab is loaded by the droppable's resource name under Prefabs/Supplies.
		GameObject go = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Supplies/"+dropData.resource);

		go.SendMessage("Initialize", dropData, SendMessageOptions.DontRequireReceiver);
		go.transform.parent = droppablesRoot;
		go.transform.localPosition = Vector3.zero;

		switch ( dropData.supplyType )
		{
		case SUPPLY_TYPE.FIRST_AID:
			go.GetComponent<RewardHealth>().healthToGive = dropData.bonusValue;
			break;
		case SUPPLY_TYPE.ENERGY:
			// bonusValue is a percentage. 25 becomes 0.25.
			go.GetComponent<RewardEnergy>().energyPercentToGive = dropData.bonusValue/100f;
			break;
		case SUPPLY_TYPE.WEAPONS:
			string weaponId = null;
			switch(dropData.specification.ToUpper()) 
			{
			case "MELEE":
				weaponId = DravotixManager.Instance.GetRandomUnlockedWeaponOfType(true);
				break;
			case "RANGED":
				weaponId = DravotixManager.Instance.GetRandomUnlockedWeaponOfType(false);
				break;
			case "ANY":
				weaponId = DravotixManager.Instance.GetRandomUnlockedWeapon();
				break;
			}
			// With no unlocked weapon of the wanted kind, the item is destroyed and nothing drops
			// this time.
			if (string.IsNullOrEmpty(weaponId))
			{
				Debug.Log("Couldn't find a legal weapon of type: "+dropData.specification);
				Destroy(go);
				return;
			}
			WeaponData rData = GameDataManager.Instance.weapons[weaponId];
			RewardWeapon reward = go.GetComponent<RewardWeapon>();
			reward.weaponId = rData.id;
			reward.energyRemaining = rData.energy;
			break;
		}
		
		// The next wait in dropTimer uses the bounds of the item just dropped.
		minDropTime = dropData.minDropTime;
		maxDropTime = dropData.maxDropTime;
		
		// Artificial spawn range for the supplies
		float minSpawnDistance = GameDataManager.Instance.floatConstants["MIN_INIT_SUPPLY_SPAWN_DISTANCE"];
		float maxSpawnDistance = GameDataManager.Instance.floatConstants["MAX_INIT_SUPPLY_SPAWN_DISTANCE"];
		
		//world position relative to character for reinforcement supply drops
		var playerPos = PlayerCharacter.Instance.transform.position;
		// This asks for two points so that a bonus drop can use the second one.
		List<Vector3> results = RegimentRunner.Instance.GetValidSpawnPoints(2, playerPos, minSpawnDistance, maxSpawnDistance, 0);
		// Without any valid spawn point, no pod is created.
		if (go != null && results.Count > 0)
		{
			GameObject dropPod = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), results[0], Quaternion.identity) as GameObject;
			dropPod.transform.parent = droppablesRoot;
			dropPod.GetComponentInChildren<SupplyCrate>().contains = go;
			dropPod.GetComponentInChildren<SupplyCrate>().Drop();
			dropPod.transform.position= results[0];
			// Pods are destroyed 50 seconds after creation.
			Destroy(dropPod, 50);
			
			// Another supply drop for the extra resource.
			if(dropData.supplyType == SUPPLY_TYPE.ENERGY && bonusEnergyDrop>0 && results.Count>1)
			{
				// Give the player the extra energy drop. The only way should pass here is if they own the MOAR ENERGY DROP.
				int randNumber = UnityEngine.Random.Range(0,100);
				if(randNumber>GameDataManager.Instance.integerConstants["EXTRA_ENERGY_DROP_THRESHOLD"])
				{
					GameObject go2 = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Supplies/"+dropData.resource);
					go2.SendMessage("Initialize", dropData, SendMessageOptions.DontRequireReceiver);
					go2.transform.parent = droppablesRoot;
					go2.transform.localPosition = Vector3.zero;
					
					GameObject dropPod2 = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), results[0], Quaternion.identity) as GameObject;
					dropPod2.transform.parent = droppablesRoot;
					dropPod2.GetComponentInChildren<SupplyCrate>().contains = go2;
					dropPod2.GetComponentInChildren<SupplyCrate>().Drop();
					dropPod2.transform.position = results[1];
					Destroy(dropPod, 50);
				}
			}
			if(dropData.resource == "WeaponDrop" && bonusWeaponDrop>0 && results.Count>1)
			{
				int randNumber = UnityEngine.Random.Range(0,100);
				if(randNumber>
					GameDataManager.Instance.integerConstants["EXTRA_WEAPON_DROP_THRESHOLD"])
				{
					string weaponId = DravotixManager.Instance.GetRandomUnlockedWeapon();
					if (!string.IsNullOrEmpty(weaponId))
					{
						WeaponData rData = GameDataManager.Instance.weapons[weaponId];

						// The weapon is created far off at 500,500,500 until the crate holds it.
						GameObject go2 = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/WeaponDrop", true), new Vector3(500,500,500), Quaternion.identity) as GameObject;
						RewardWeapon reward = go2.GetComponent<RewardWeapon>();
						reward.weaponId = rData.id;
						reward.energyRemaining = rData.energy;
						reward.canBePulled = false;
						
						GameObject dropPod2 = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), results[0], Quaternion.identity) as GameObject;
						dropPod2.GetComponentInChildren<SupplyCrate>().contains = go2;
						dropPod2.GetComponentInChildren<SupplyCrate>().Drop();
						dropPod2.transform.position = results[1];
					}
				}
			}
			if(dropData.resource == "HealthDrop" && bonusHealthDrop>0 && results.Count>1)
			{
				// Give the player the extra HEALTH drop. The only way should pass here is if they own the MOAR HEALTH DROP.
				int randNumber = UnityEngine.Random.Range(0,100);
				if(randNumber>GameDataManager.Instance.integerConstants["EXTRA_HEALTH_DROP_THRESHOLD"])
				{
					Debug.Log("Dropping number 2");
					GameObject go2 = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Supplies/"+dropData.resource);
					go2.SendMessage("Initialize", dropData, SendMessageOptions.DontRequireReceiver);
					go2.transform.parent = droppablesRoot;
					go2.transform.localPosition = Vector3.zero;
					
					GameObject dropPod2 = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), results[0], Quaternion.identity) as GameObject;
					dropPod2.transform.parent = droppablesRoot;
					dropPod2.GetComponentInChildren<SupplyCrate>().contains = go2;
					dropPod2.GetComponentInChildren<SupplyCrate>().Drop();
					dropPod2.transform.position = results[0];
					Destroy(dropPod, 50);
				}
			}
		}
	}
	
	// Drop Timer is the timer used during shootmode that spawns the drops as requested
	private IEnumerator dropTimer() {
		List<float> weights = new List<float>();
		List<int> selection = new List<int>();
		// The constant is a comma list of "count;weight" pairs. For example, "1;70,2;30" drops one
		// supply 70% of the time and two 30% of the time.
		string[] stringWeights = GameDataManager.Instance.stringConstants["SUPPLIES_DROPPED"].Split(',');
		foreach (string stringWeight in stringWeights) {
			string[] selectionAndWeight = stringWeight.Split(';');
			selection.Add( int.Parse(selectionAndWeight[0]) );
			weights.Add( float.Parse(selectionAndWeight[1]) );
		}
		
		int suppliesToDrop = 0;
		while (true)
		{
			// Each interval is rerolled between the bounds set by the last drop. The loop runs
			// until the coroutine is stopped by name.
			secondsToDrop = UnityEngine.Random.Range(minDropTime, maxDropTime);
			yield return new WaitForSeconds(secondsToDrop);
			// On boats(later missions), for now only allowing a drop of one thing
			suppliesToDrop =  useBoats ? 1 : ComplexGuiUtilities.GetWeightedSelection(weights, selection);
			
			for (int i=0; i < suppliesToDrop ; i++) {
				SupplyDrop();
			}
		}
	}
	
	public IEnumerator waitThenSpawnPlayer() {
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			HUD.Instance.disableCameraControls();
			yield return new WaitForSeconds(2.3f);
			// This shows tutorial_story_17, then tutorial_story_18, each waiting until the
			// tutorial reports done.
			for (int i = 17; i<=18; i++)
			{
				TutorialManager.Instance.showTutorialSequence("tutorial_story_"+i, "IndependantPopup");
				//show other tuts
				while (!TutorialManager.Instance.tutorialDone)
				{
					yield return 0;
				}
			}
			yield return new WaitForSeconds(5f);
		}
		
		Debug.Log("Is game hud null?");
		currentHUD = Instantiate(gameHUD) as GameObject;
		Debug.Log("Creatied game hud");
		GameObject playerCharacter;
		if (useBoats) {
			playerCharacter = ComplexGuiUtilities.createMountedGameObjectFromResources("Prefabs/Vehicles/Player_Boat", playerSpawnPoint);
		} else {
			playerCharacter = ComplexGuiUtilities.createMountedGameObjectFromResources("Prefabs/Characters/PlayerCharacter", playerSpawnPoint);
		}
		Debug.Log("Spawning player");
		
		//make sure tutorial is done
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			// Placement: the targeted plot's spawn point comes first, then an untargeted point
			// when it is not a boss invasion, then a point near the boss spawn.
			bool isBossInvasion = !string.IsNullOrEmpty(currentInvasion.getInvasionData().bossEnemy);
			
			if (targetedPlot != null)
			{
				//Go under targeted plot
				TargetablePlot curTargetablePlot = targetedPlot.GetComponent<TargetablePlot>();
				if(curTargetablePlot != null && curTargetablePlot.playerSpawnPoint != null)
				{
					playerCharacter.transform.position = curTargetablePlot.playerSpawnPoint.position;
				}
			}
			else
			if (targetedPlot == null && !isBossInvasion)
			{
				//We need to defend the town
				playerCharacter.transform.position = RegimentRunner.Instance.GetUntargetedSpawnPoint();//directional
			}
			else
			if (isBossInvasion)
			{
				List<Vector3> results = RegimentRunner.Instance.GetValidSpawnPoints(3, RegimentRunner.Instance.bossSpawnOverride.position, RegimentRunner.Instance.targetRadiusMin, RegimentRunner.Instance.targetRadiusMax, 0);
				if (results.Count > 0)
				{
					// Starting at positive infinity on z, this keeps the candidate with the
					// smallest z.
					Vector3 northernMost = Single.PositiveInfinity*Vector3.forward;
					foreach (Vector3 pos in results)
					{
						if (pos.z < northernMost.z)
						{
							northernMost = pos;
						}
					}
					playerCharacter.transform.position = northernMost;
				}
			}
		}
		// The mansion district always overrides the placement above with the fixed spawn point.
		if (this.name == "mansionDistrict")
		{
			playerCharacter.transform.position = playerSpawnPoint.transform.position;
		}
		
		// Reinforcements spawn before the shoot-mode set is instantiated. Both end up in
		// instantiatedForCurrentMode.
		SpawnReinforcement();
		
		// instantiate everything fresh
		foreach(GameObject go in instantiateOnShoot) {
			instantiatedForCurrentMode.Add( ComplexGuiUtilities.InstantiateSameName(go) );
		}
		
		foreach(GameObject go in enabledOnlyOnBuild) {
			go.SetActive(false);
		}
		foreach(GameObject go in enabledOnlyOnShoot) {
			go.SetActive(true);
		}
	
		if(!useBoats)
		{
			Animation playerAnimation = playerCharacter.GetComponentInChildren<Animation> ();
			// The first parachute frame is sampled before the one-second wait, so the player does
			// not show a default pose meanwhile.
			playerAnimation.gameObject.SampleAnimation(playerAnimation["player_parachute"].clip,0f);
			PlayerCharacter playerScript = playerCharacter.GetComponent<PlayerCharacter> ();
			playerScript.playerCanMove = false;
			yield return new WaitForSeconds(1f);
			playerAnimation.Play("player_parachute");
			playerScript.SpawnParachute ();
			StartCoroutine ("spawnSecondaryWeaponNearCharacter", playerCharacter);
			yield return new WaitForSeconds (playerAnimation ["player_parachute"].length);
			// Movement is locked for the full parachute clip length.
			playerScript.playerCanMove = true;
			playerCharacter.GetComponentInChildren<MotionAnimator> ().enabled = true;
		}
		
		if (isDoingStoryMission)
		{
			// Star scores are set before the scores are reset.
			ScoreManager.Instance.setStarScores(MissionManager.Instance.getCurrentStoryMission());
			
			ScoreManager.Instance.resetScores();
		}
	}
	
	public IEnumerator spawnSecondaryWeaponNearCharacter (GameObject playerCharacter) {		
		// No starting secondary weapon is given during the tutorial.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			yield break;
		}
		
		yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["TIME_BEFORE_INITIAL_SECONDARY_WEAPON_SPAWNS"]);
		
		string chosenWeaponId = DravotixManager.Instance.GetRandomUnlockedWeapon();
		if (string.IsNullOrEmpty(chosenWeaponId))
		{
			yield break;
		}
		
		float minSpawnDistance = GameDataManager.Instance.floatConstants["MIN_INIT_SECONDARY_WEAPON_SPAWN_DISTANCE"];
		float maxSpawnDistance = GameDataManager.Instance.floatConstants["MAX_INIT_SECONDARY_WEAPON_SPAWN_DISTANCE"];
		List<Vector3> rewardWeaponSpawnPositions = RegimentRunner.Instance.GetValidSpawnPoints(1, playerCharacter.transform.position, minSpawnDistance, maxSpawnDistance, 0);
		
		WeaponData weaponData = GameDataManager.Instance.weapons[chosenWeaponId];

		GameObject newRewardWeapon = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/WeaponDrop", true), new Vector3(500f,500f,500f), Quaternion.identity) as GameObject;
		RewardWeapon rewardWeapon = newRewardWeapon.GetComponent<RewardWeapon>();
		rewardWeapon.weaponId = weaponData.id;
		rewardWeapon.energyRemaining = weaponData.energy;
		rewardWeapon.canBePulled = false;
		
		// This needs at least one valid spawn point, since index 0 is read without a check.
		GameObject Crate = Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), rewardWeaponSpawnPositions[0], Quaternion.identity) as GameObject;
		Crate.GetComponentInChildren<SupplyCrate>().contains = newRewardWeapon;
		Crate.GetComponentInChildren<SupplyCrate>().Drop();
		//Set the SupplyCrate world coordinate, chosen above
 		Crate.transform.position = rewardWeaponSpawnPositions[0];
	}
	
	#region CalculateBonus
	public void CalculateBonus() {
		float turretHPBonus = 0;
		float buildingHPBonus = 0;
		float projectileSpeedBonus = 0;
		float splashRadiusBonus = 0;
		float xpBonus = 0;
		float repairTimeBonus = 0;
		float repairCostBonus = 0;
		float supplyDropBonus = 0;
		float coinsBonus = 0;
		float turretDamageBonus = 0;
		float turretFireRateBonus = 0;
		float invincibilityBonus = 0;
		float speedBonus = 0;
		float bricksBonus = 0;
		float weaponDropBonus = 0;
		float energyDropBonus = 0;
		float healthDropBonus = 0;
		float moreHealthBonus = 0;
		Building[] buildingsOwned = gameObject.GetComponentsInChildren<Building>();
		DamagableBuilding[] dbuildings = gameObject.GetComponentsInChildren<DamagableBuilding>();
		Turret[] turrets = gameObject.GetComponentsInChildren<Turret>();
		LightningTurret[] lightningTurrets = GetComponentsInChildren<LightningTurret> ();
		
		for (int i = 0; i < buildingsOwned.Length; i++)
		{
			Building currentBuilding = buildingsOwned[i];
			// Only operational buildings add bonuses. Buildings without a damagable part always
			// count.
			if (currentBuilding.GetComponentInChildren<DamagableBuilding>()!=null
				    && (currentBuilding.GetComponentInChildren<DamagableBuilding>().data.currentBuildingState
					!= BuildingState.HEALTHY))
			{
				continue;
			}
			
			// Each bonus is the sum of effectValue over all contributing buildings of that effect.
			// Two buildings at 0.1 give 0.2.
			switch (currentBuilding.ourData.effectType)
			{
			case InstallableData.InstallableBonusTypes.BONUS_TURRET_HEALTH:
				turretHPBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.BONUS_BUILDING_HEALTH:
				buildingHPBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.BONUS_XP:
				xpBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.REDUCE_REPAIR_COST:
				repairCostBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.REDUCE_REPAIR_TIME:
				repairTimeBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.FASTER_SUPPLY_DROP:
				supplyDropBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.BONUS_COINS:
				coinsBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.BONUS_TURRET_DAMAGE:
				turretDamageBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.BONUS_TURRET_FIRERATE:
				turretFireRateBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.MORE_INVINCIBILITY:
				invincibilityBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.MORE_SPEED:
				speedBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.MORE_BRICKS:
				bricksBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.EXTRA_ENERGY_DROP:
				energyDropBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.EXTRA_HEALTH_DROP:
				healthDropBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.EXTRA_WEAPON_DROP:
				weaponDropBonus += currentBuilding.ourData.effectValue;
				break;
			case InstallableData.InstallableBonusTypes.MORE_HEALTH:
				moreHealthBonus += currentBuilding.ourData.effectValue;
				break;
			}
		}
		
		bonusProjectileSpeed = projectileSpeedBonus;
		bonusSplashRadius = splashRadiusBonus;
		bonusXp = xpBonus;
		reduceRepairTime = repairTimeBonus;
		reduceRepairCost = repairCostBonus;
		fasterSupplyDrop = supplyDropBonus;
		bonusCoins = coinsBonus;
		bonusTurretHealth = turretHPBonus;
		bonusBuildingHealth = buildingHPBonus;
		bonusTurretDamage = turretDamageBonus;
		bonusTurretFireRate = turretFireRateBonus;
		bonusInvincibility = invincibilityBonus;
		bonusSpeed = speedBonus;
		bonusBricks = bricksBonus;
		bonusWeaponDrop = weaponDropBonus;
		bonusEnergyDrop = energyDropBonus;
		bonusHealthDrop = healthDropBonus;
		extraHealth = moreHealthBonus;

		foreach (DamagableBuilding d in dbuildings) {
			// Turrets take the turret health bonus and everything else the building health bonus.
			if (d.root.GetComponentInChildren<Building>() != null) {
				if (d.root.GetComponentInChildren<Building>().ourType == Building.BUILDING_TYPE.TURRET) {
					d.data.bonusHealth = bonusTurretHealth;
				} else {
					d.data.bonusHealth = bonusBuildingHealth;
				}
			}
		}
		
		// Lightning turrets are a separate type, so they get the same two bonuses in their own
		// loop.
		foreach (Turret t in turrets) {
			t.bonusDamage = bonusTurretDamage;
			t.bonusFiringRate = bonusTurretFireRate;
			
			t.ApplyBonus();
		}
		foreach (LightningTurret t in lightningTurrets) {
			t.bonusDamage = bonusTurretDamage;
			t.bonusFiringRate = bonusTurretFireRate;
			
			t.ApplyBonus();
		}
	}
	#endregion CalculateBonus
	
	/* This function is used to parent the camera to a new transform. Every ancestor of the
	 * new parent is set to active should it not be already.
	 */
	public void parentCameraTo(Transform newCameraParent)
	{
		// Parent the camera to the appropriate location
		mainCamera.transform.parent = newCameraParent;
		
		// Retain the ancestry of the camera by activating its parents. In most circumstances this statement breaks early.
		while( newCameraParent != null ) 
		{
			newCameraParent.gameObject.SetActive(true);
			newCameraParent = newCameraParent.parent;
		}
	}
	
	/* 
	 * This function is here to reattach the camera to the position it was previously parented to
	 */
	public void returnCameraToRigParent()
	{
		// This uses the parent last stored by setCameraRigParent. It is null until that has been
		// called.
		parentCameraTo(cameraRigParent);
	}
	
	/* 
	 * This function will attach the camera to the supplied transform as it's parent. It will also
	 * backup both transform and script. This is useful for performing special reatachment of the
	 * camera.
	 */
	public void setCameraRigParent(Transform newCameraRigParent, CityBuildingCameraRig ourCameraController)
	{
		cameraRigParent = newCameraRigParent;
		this.ourCameraController = ourCameraController;
		parentCameraTo(newCameraRigParent);
	}
	
	public void StartStoryInvasion ()
	{
		//Clicked on the story mission
		//let's disable the arrow out the gate
		InvasionCone ourCone = GetComponentInChildren<InvasionCone>();
		
		if (ourCone!=null) {
			ourCone.gameObject.SetActive(false);
		}
		
		// It is started by name, so it cannot be stopped by reference.
		StartCoroutine("handleStartInvasionSequence", true);
	}
	
	public void StartGenericInvasion()
	{
		StartCoroutine("handleStartInvasionSequence", false);
	}
	
	private IEnumerator handleStartInvasionSequence(bool storyMission)
	{
		KeyboardCameraController keyboardCamera = GetComponentInChildren<KeyboardCameraController>();
		// Panning stays off until the sequence ends.
		keyboardCamera.isPannable = false;
		
		HUD.Instance.lockOutHUDReturning();
		HUD.Instance.disableHudElementsForMenu(null);
		
		// Get the invasion data
		InvasionState currentInvasionState;
		if (storyMission) {
			currentInvasionState = InvasionManager.Instance.getInvasionStateForCurrentStoryMission();
		} else {
			currentInvasionState = InvasionManager.Instance.getCurrentInvasionForDistrict(name);
		}
		
		// Set the invasion and get it back in case one was not defined (i.e. there is no story mission, etc.)
		updateCurrentInvasion(storyMission);
		// The data comes from the refreshed currentInvasion field set by updateCurrentInvasion.
		InvasionData currentInvasion = this.currentInvasion.getInvasionData();
		
		// Optionally move the camera to the invasion
		if (string.IsNullOrEmpty(currentInvasion.bossEnemy) ) {
			if (targetedPlot != null) {
				//Start Flying to the area on the map and alert the user what is about to happen
				ourCameraController.startAnimatingToPosition( targetedPlot.transform.position, new Vector3(0.0f, 0.0f, 120.0f), 5.0f );
				// This polls every 0.3 seconds until the camera flight ends.
				while(ourCameraController.skipTouchInput)
				{
					yield return new WaitForSeconds(.3f);
				}
				
				if (RegimentRunner.Instance.target != null && !storyMission)
				{
					targetedPlot.SendMessage("displayPlotIndicatorsNow");
				}
				
				yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["TIME_TO_WAIT_AFTER_FOCUSING_ON_PLOT"]);
			}
		} else {//BOSS FIGHT !!!ON MAP!!!
			
			Debug.Log("STARTING MISSION!");
			
			EnemyData bossEnemyData = GameDataManager.Instance.enemies[currentInvasion.bossEnemy];
			
			//on the mansion district the boss plays its animation, except for the last boss
			if (name == "mansionDistrict" && 
				!bossEnemyData.enemyType.Contains("MINIBOSS_STORY")
				&& (!bossEnemyData.displayName.ToLower().Contains("baron")
					|| MissionManager.Instance.getCurrentStoryMission() != "story_06_boss"))
			{
				// This throws if the boss displayName has no entry in BossSpawnPoints.
				RegimentRunner.Instance.bossSpawn.position = BossSpawnPoints[GameDataManager.Instance.enemies[currentInvasion.bossEnemy].displayName];
				RegimentRunner.Instance.SetupBossSpawn(currentInvasion.usesArbitrarySpawnPoint);
				
				Debug.Log("NAME "+bossEnemyData.GetName());
				// The boss object must already exist in the scene under the enemy's name. It needs
				// a "_edit" clip and a "_cameraMount" child.
				GameObject bossEnemy = GameObject.Find(bossEnemyData.GetName());
				
				bossEnemy.animation.Play(bossEnemy.name+"_edit");
				parentCameraTo(bossEnemy.transform.FindChild(bossEnemy.name+"_cameraMount"));
				
				//wait till the boss has transformed before showing HUD enemy infoboxes, so that way player knows the enemy infoboxes belong to him.
				yield return new WaitForSeconds(
					ComplexGuiUtilities.GetAnimationClipLength(bossEnemy.animation, bossEnemy.name+"_edit"));
			}
			else 
			{
				RegimentRunner.Instance.SetupBossSpawn(currentInvasion.usesArbitrarySpawnPoint);
				//Setup the preview unit for the user so they know what is coming at them
				GameObject bossEnemyPreview = RegimentRunner.Instance.spawnBossEnemyPreview(bossEnemyData);
				ourCameraController.startAnimatingToPosition(bossEnemyPreview.transform.position, new Vector3(0.0f, 0.0f, 120.0f), 5.0f );
				
				// Optionally delay for a sec, pan back to initial state and explain the situation
				yield return new WaitForSeconds(2.0f);
			}
			
			if (!string.IsNullOrEmpty(currentInvasion.bossEnemyStoryBits))
			{
				yield return StartCoroutine(TutorialManager.Instance.handleShowTutorialSequence(currentInvasion.bossEnemyStoryBits, "IndependantPopup"));
				HUD.Instance.disableCameraControls();
			}
			
			yield return new WaitForSeconds(1.0f);
			
			//begin mission zoom to plot
			if (targetedPlot != null) 
			{
				//zoom to location
				ourCameraController.startAnimatingToPosition( targetedPlot.transform.position, new Vector3(0.0f, 0.0f, 120.0f), 5.0f );
				while(ourCameraController.skipTouchInput)
				{
					yield return new WaitForSeconds(.3f);
				}
				
				if (RegimentRunner.Instance.target != null && !storyMission) 
				{
					targetedPlot.SendMessage("displayPlotIndicatorsNow");
				}
			}
			else
			{
				// With no targeted plot, the camera flies to the first special building.
				foreach (DamagableBuilding building in dBuildings) {
					if (building is DamagableBuilding_Special) {
						ourCameraController.startAnimatingToPosition( building.transform.position, new Vector3(0.0f, 0.0f, 120.0f), 5.0f );
						break;
					}
				}
				
				while(ourCameraController.skipTouchInput)
				{
					yield return new WaitForSeconds(.3f);
				}
			}
			
			// Delay for floating camera on GUI to show and interlock this whole animation
			yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["TIME_TO_WAIT_AFTER_FOCUSING_ON_PLOT"]);
		}
		
		if (storyMission) {
			MissionData curStoryMission = MissionManager.Instance.getCurrentStoryMissionData();
			storyMissionId = curStoryMission.id;
			if (!String.IsNullOrEmpty(curStoryMission.preMissionStory))
			{
				yield return StartCoroutine(TutorialManager.Instance.handleShowTutorialSequence(curStoryMission.preMissionStory, "IndependantPopup"));
			}
		}
		else 
		{
			storyMissionId = null;
		}

		// The pre-battle popup appears only after the tutorial is complete.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			HUD.Instance.disableHudElementsForMenu(null);
			
			PreBattlePopup preBattlePopup = (PreBattlePopup) ComplexGuiUtilities.createGameObjectAndGetComponent<PreBattlePopup>("Prefabs/Popups/popup_preBattle");
		
			preBattlePopup.showStoryMission = storyMission;
		}
		
		// Bonuses are recalculated right before battle so they reflect the current operational
		// buildings.
		CalculateBonus();
				
		HideTheWorkers();
		
		yield return new WaitForSeconds(0.3f);
		
		HUD.Instance.unlockHUDReturning();
		keyboardCamera.isPannable = true;
		
		// The story flag is set only at the end, so an interrupted sequence keeps the previous
		// value.
		isDoingStoryMission = storyMission;
	}
	
	#region Hide The Workers
	public void HideTheWorkers()
	{
		InstallableLocation[] installs = GetComponentsInChildren<InstallableLocation>();
		foreach (InstallableLocation plotLocation in installs)
		{
			if (plotLocation.stateManager!= null 
				&& plotLocation.currentBuilding != null 
				&& plotLocation.currentBuilding.gameObject.GetComponentInChildren<DamagableBuilding>()!=null 
				&& plotLocation.currentBuilding.ourData.buildingType==Building.BUILDING_TYPE.TURRET)
			{
				if (plotLocation.currentBuilding.gameObject.GetComponentInChildren<DamagableBuilding>().data.currentBuildingState == BuildingState.REPAIRING && plotLocation.stateManager.Repair_Site != null)
				{
					plotLocation.stateManager.Repair_Site.SetActive(false);
				}
				if (plotLocation.currentBuilding.gameObject.GetComponentInChildren<DamagableBuilding>().data.currentBuildingState == BuildingState.CONSTRUCTING && plotLocation.stateManager.Construction_Site != null)
				{
					plotLocation.stateManager.Construction_Site.SetActive(false);
				}
			}
		}
	}

	public void ShowTheWorkers()
	{
		InstallableLocation[] installs = GetComponentsInChildren<InstallableLocation>();
		foreach (InstallableLocation plotLocation in installs)
		{
			if (plotLocation.stateManager!= null 
				&& plotLocation.currentBuilding != null 
				&& plotLocation.currentBuilding.gameObject.GetComponentInChildren<DamagableBuilding>()!=null 
				&& plotLocation.currentBuilding.ourData.buildingType==Building.BUILDING_TYPE.TURRET)
			{
				if (plotLocation.currentBuilding.gameObject.GetComponentInChildren<DamagableBuilding>().data.currentBuildingState == BuildingState.REPAIRING && plotLocation.stateManager.Repair_Site != null)
				{
					plotLocation.stateManager.Repair_Site.SetActive(true);
				}
				if (plotLocation.currentBuilding.gameObject.GetComponentInChildren<DamagableBuilding>().data.currentBuildingState == BuildingState.CONSTRUCTING && plotLocation.stateManager.Construction_Site != null)
				{
					plotLocation.stateManager.Construction_Site.SetActive(true);
				}
			}
		}
	}
	#endregion Hide The Workers
	
	public void MissionEndedSuccess() {
		StartCoroutine("handleInvasionEndedSuccessSequence");
	}
	
	private IEnumerator handleInvasionEndedSuccessSequence()
	{
		//Disable the waypoint rendering for the result screen
		if (waypointRenderer != null) {
			waypointRenderer.renderer.enabled = false;
		}

		/*
		 * The invasion ended with successfully defeating every enemy.
		 * We should go back to building mode at this point.
		 */ 
		 
		if (PlayerCharacter.Instance != null) {
			// The escape sequence finishes before any story text or the victory popup.
			yield return PlayerCharacter.Instance.StartCoroutine( PlayerCharacter.Instance.StartEscapeSequence() );
		}
		
		if( !String.IsNullOrEmpty(storyMissionId) ) {
			MissionData missionData = GameDataManager.Instance.missions[storyMissionId];
			if( !string.IsNullOrEmpty(missionData.postMissionStory)) {
				yield return StartCoroutine(TutorialManager.Instance.handleShowTutorialSequence(missionData.postMissionStory, "IndependantPopup"));
			}
			
			HUD.Instance.disableHudElementsForMenu(null);
		}
		
		// Display the invasion victory experience screen
		ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Popups/popup_victory");
		
		// Returning to building mode also clears the drops, the player and this mode's set.
		OnSwitchMode(MapMode.Building);
	}
	
	public void startInvasionCanceled() {
		//Invoked when the mission is selected but then canceled before taking off
		targetablesRoot.BroadcastMessage("hidePlotIndicatorsNow");
	}
	
	/// <summary>
	/// Applies the next invasion in order and selects the plot it targets.
	/// </summary>
	public void updateCurrentInvasion(bool storyMission) {
		// This falls back to the district's invasion when no story invasion exists.
		currentInvasion = null;
		
		// Get a list of plots that are not temporarily eligible for retargeting and use
		// those to select a new plot.
		List<string> potentialPlots = GetPotentialTargedPlots();
		
		// First determined what invasion state to use based on the storyMission flag.
		if (storyMission) {
			currentInvasion = InvasionManager.Instance.getInvasionStateForCurrentStoryMission();
		} 
		if (currentInvasion == null) {
			currentInvasion = InvasionManager.Instance.getCurrentInvasionForDistrict(name);
		}
		
		InvasionData currentInvasionData = currentInvasion.getInvasionData();
		
		string selectedPlotName = currentInvasion.getSelectedPlot(potentialPlots);
		
		// Clear the prescribed plot so we are forced to select a new one. I put this here
		// just for functional and readability reasons. This shouldn't actually harm the
		// functionality of selecting a new plot randomly.
		targetedPlot = null;
		
		// Null becomes empty so the broadcast always carries a string.
		if (selectedPlotName == null) {
			selectedPlotName = string.Empty;
		}
		
		targetablesRoot.BroadcastMessage("OnPlotIndicatorsChanged", selectedPlotName);
		
		if (targetedPlot != null && !storyMission) {
			TargetablePlot targetableTest = targetedPlot.GetComponentInChildren<TargetablePlot>();
			
			if(!targetableTest.isValidTarget()) {
				Debug.Log("**********");
				Debug.Log("Saved Mission Target is now invalid!");
				Debug.Log("**********");
				// This resets the district's invasion and retries. The recursion ends only once a
				// valid target or no target results.
				InvasionManager.Instance.resetGeneralInvasionForDistrict(name, true);
				updateCurrentInvasion(storyMission);
				return;
			}
		}
		
		if (targetedPlot != null) {
			
			if(!useBoats && currentInvasionData.invasionType == InvasionData.InvasionType.RANDOM && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
			{
				// A stored path is reused. A new one is built only for a random, non-boat invasion
				// after the tutorial, with a named plot whose node exists.
				List<Vector3> waypointPath = currentInvasion.GetWaypointPath();
				
				if(!string.IsNullOrEmpty(selectedPlotName) && waypointPath == null)
				{
					Transform plotNode = waypointGraph.GetNode(selectedPlotName);
					if(plotNode != null)
					{
						float distance = GetDistanceForWaypointPath();
						
						waypointPath = waypointGraph.GetPathOfLength(distance, plotNode);
						
						currentInvasion.SetWaypointPath(waypointPath);
					}
				}
				
				// At least three points are required. The first point becomes the invasion spawn.
				if(waypointPath != null && waypointPath.Count > 2) {
					
					RegimentRunner.Instance.SetTargetedInvasionSpawnpoint(waypointPath[0]);
					// The drawn line starts 50 units along the path.
					List<Vector3> RParray =  WaypointRenderer.GetPointsAfterStartLength(50, waypointPath);
					
					Vector3 temp = targetedPlot.transform.position;
					temp.y = RParray[0].y;
					
					// The line ends 40% of the way from the path's end toward the plot, at the
					// path's height. With the end at x 0 and the plot at x 100, it ends at x 40.
					temp = Vector3.Lerp(RParray[RParray.Count-1], temp, 0.4f);
					
					RParray.Add(temp);
					
					waypointRenderer.SetMeshFromPath(RParray);
				} else {
					waypointRenderer.Clear();
				}
			}else{
				waypointRenderer.Clear();
			}
			
			// If the invasionData has no initial regiments then we should use all additionally defined spawnpoints given their type and bounds.
			if(ComplexGuiUtilities.IsNullOrEmpty(currentInvasionData.initialRegiments)) 
			{
				// With no initial regiments, mode 0 spreads enemies over all defined spawn points.
				RegimentRunner.Instance.InitializeSpawnPoints( targetedPlot.transform, 0, currentInvasionData.invasionType );
			} 
			else 
			{
				if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
				{
					//To enforce the tutorial, this is set here so that it always spawns in at the plot
					RegimentRunner.Instance.InitializeSpawnPoints( targetedPlot.transform, 1, currentInvasionData.invasionType);
				}
				else{
					RegimentRunner.Instance.InitializeSpawnPoints( targetedPlot.transform, 2, currentInvasionData.invasionType);
				}
				
				//Show the plot indicators if there is an effective target and we are not in story mode
				if (RegimentRunner.Instance.target != null && !storyMission) 
				{ 
					targetedPlot.SendMessage("displayPlotIndicatorsNow");
				}
			}
		} else {
			// With no target, spawn points are built around the player spawn.
			RegimentRunner.Instance.InitializeSpawnPoints( playerSpawnPoint, 2, currentInvasionData.invasionType);
			if (waypointRenderer != null) {
				waypointRenderer.Clear();
			}
		}
	}
	
	private float GetDistanceForWaypointPath() {
		float averageDistance = GameDataManager.Instance.GetLinearInterpolationForConstant(
			"WAYPOINT_PATH_AVG_DISTANCE_BY_PLAYER_LEVEL", AccountManager.Instance.Level);
		float stdDistance = GameDataManager.Instance.GetLinearInterpolationForConstant(
			"WAYPOINT_PATH_STD_DISTANCE_BY_PLAYER_LEVEL", AccountManager.Instance.Level);
		// Example: an average of 3000 and a std of 500 with a normal draw of -1.2 gives 2400. That
		// is clamped between the data minimum and maxWaypointPathDistance.
		float normal = ComplexGuiUtilities.GetRandomNormal() * stdDistance;
		
		float minDistance = GameDataManager.Instance.floatConstants["MINIMUM_WAYPOINT_PATH_DISTANCE"];
		return Mathf.Clamp(averageDistance+normal, minDistance, maxWaypointPathDistance);
	}
	
	public List<string> GetPotentialTargedPlots() {
		List<string> results = new List<string>();
		// This grabs all the targetable plots to display to the user so they can choose a mission
		TargetablePlot[] buildings = GetComponentsInChildren<TargetablePlot>();
		
		foreach(TargetablePlot building in buildings)
		{
			// Only plots that are currently valid targets are listed.
			if(building.isValidTarget())
				results.Add( building.name );
		}
		return results;
	}
	
	#region Spawn Reinforcement
	void SpawnReinforcement(){
		if (AccountManager.Instance.IsReinforcementIncoming) 
		{
			GameObject newFriendlyDravotix = Instantiate(ResourceManager.Instance.Load("Prefabs/Characters/FriendDravotix", true)
				, playerSpawnPoint.position + playerSpawnPoint.right*60
				, playerSpawnPoint.rotation) as GameObject;
			newFriendlyDravotix.GetComponent<FollowerCharacter>().currentWeapon =
				GameDataManager.Instance.weapons["kr_dartGun"].ToWeaponStats();
			
			// Each queued reinforcement is used by a single battle.
			AccountManager.Instance.IsReinforcementIncoming = false;
			
			instantiatedForCurrentMode.Add(newFriendlyDravotix);
		}
	}
	#endregion Spawn Reinforcement
	
	public void StartInvasion() {
		Instance.OnSwitchMode(MapMode.Shooting);
		Instance.RemoveInstallableArrows();
		totalCrates = 0;
		
		//log mission start event
		PersistantStateDataMapper mapper = PlayerStateManager.Instance.GetDataMapper();
		
		int grenadeCount = AccountManager.Instance.GetCurrentCount("item_grenade");
		int firstAidCount = AccountManager.Instance.GetCurrentCount("item_firstAid");
		
		List<float> buildingHealths = new List<float>();
		List<float> turretHealths = new List<float>();
		
		List<TargetablePlot> targetablePlots = new List<TargetablePlot>(targetablesRoot.GetComponentsInChildren<TargetablePlot>());
		// Sorting by name keeps the health lists in the same order in every event.
		targetablePlots.Sort((p1,p2)=>p1.name.CompareTo(p2.name));//Always use the same ordering
		foreach(TargetablePlot targetablePlot in targetablePlots) {
			DamagableBuilding damagableBuilding = targetablePlot.GetComponentInChildren<DamagableBuilding>();
			if (damagableBuilding != null) {
				buildingHealths.Add(damagableBuilding.getCurrentHealth());
			}
			else {
				buildingHealths.Add(0);
			}
		}
		
		List<InstallableLocation> installableLocations = new List<InstallableLocation>(targetablesRoot.GetComponentsInChildren<InstallableLocation>());
		installableLocations.Sort((l1,l2)=>l1.name.CompareTo(l2.name));//Always use the same ordering
		
		foreach(InstallableLocation installableLocation in installableLocations) {
			// Turret plots are recognised by "Turret" in the object name.
			if (installableLocation.gameObject.name.Contains("Turret")) {
				DamagableBuilding damagableBuilding = installableLocation.GetComponentInChildren<DamagableBuilding>();
				if (damagableBuilding != null) {
					
					turretHealths.Add(damagableBuilding.getCurrentHealth());
				}
				else {
					turretHealths.Add(0);
				}
			}
		}
		
		Dictionary<string, object> missionStartedParams = new Dictionary<string, object>() {
			{"district", name},
			{"defence_target", targetedPlot},
			{"grenades", grenadeCount},
			{"firstaid", firstAidCount},
			{"building_health", buildingHealths},
			{"turret_health", turretHealths}
		};
		
		if (isDoingStoryMission && MissionManager.Instance.getCurrentStoryMissionData() != null)
		{
			missionStartedParams.Add("defence_type", "story");
			missionStartedParams.Add("story_mission", MissionManager.Instance.getCurrentStoryMissionData().id);
		}
		else
		{
			missionStartedParams.Add("defence_type", "invasion");
		}
		
		// The build is compared before it is stored below, so the next battle compares against
		// this one.
		bool dravotixChanged = !mapper.lastDravotixBuild().Equals(DravotixManager.Instance.GetCurrentDravotixBuild());
		missionStartedParams.Add("dravotix_changed", dravotixChanged);
		
		UnityAgapPlugin.Instance.SendGeneralEvent("defence_started", 
			new object[] { mapper }, missionStartedParams);
		
		PlayerStateManager.Instance.Data.lastDravotixBuild = DravotixManager.Instance.GetCurrentDravotixBuild();
	}
	
	private void OnCrateCollected() {
		totalCrates++;
		HUD.Instance.SendMessage("OnCratesCollected", totalCrates, SendMessageOptions.DontRequireReceiver);
		
		// With >=, the retreat call repeats for every crate past the threshold.
		if (totalCrates >= GameDataManager.Instance.integerConstants["CRATES_FOR_SURVIVAL_MISSION"]) {
			RegimentRunner.Instance.StartRetreating();
		}
	}
	
	#region Camera Lock To Mons, Shake and Fog
	private void FogOff() {
		List<iPhoneGeneration> excludes = new List<iPhoneGeneration> { 
			iPhoneGeneration.iPodTouch4Gen, 
			iPhoneGeneration.iPhone4
		};
	}
	#endregion Camera Lock To Mons, Shake and Fog
	
	void OnDrawGizmos()
	{
		if (playerSpawnPoint != null)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(playerSpawnPoint.transform.position, 2f);
		}
		
		if (targetedPlot != null)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(targetedPlot.transform.position, 2f);
			Gizmos.color = Color.red;
			Vector3 testPoint = targetedPlot.transform.position;
			// The red sphere marks the plot offset along z by PLAYER_SPAWN_Z_OFFSET.
			testPoint.z += PLAYER_SPAWN_Z_OFFSET;
			Gizmos.DrawWireSphere(testPoint, 2f);
		}
	}
	
}//MapManager end
