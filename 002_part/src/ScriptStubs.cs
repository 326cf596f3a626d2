/*
 * Each class here is a placeholder component whose Awake attaches a second component to the same
 * GameObject and passes both to StubScriptManager.Instance.ExtractValues. The second component's
 * type is the one the stub's name pairs with. The stubs declare inspector-visible fields, a few
 * computed properties and, in one class, empty overrides. Apart from those properties and one
 * debug log line, that Awake call is their only behaviour. Every Awake reads
 * StubScriptManager.Instance without a null check, so the manager must already be available when
 * any stub wakes.
 */
using UnityEngine;
using System.Collections.Generic;
using AGAP;



/// <summary>
/// Holds the site, animation container and idle GameObject references and two particle systems. Its
/// Awake pairs it with a BuildingStates component.
/// </summary>
public class BuildingStatesStub : MonoBehaviour
{
	public GameObject Construction_Site;
	public GameObject Construction_Site_Anim_Container;
	public GameObject Repair_Site;
	public GameObject Repair_Site_Anim_Container;
	public GameObject Rubble_Site;
	public GameObject Rubble_Site_Anim_Container;
	public GameObject Construction_Site_Idle;
	public GameObject Worker_Idle;
	public ParticleSystem smokeEffect;
	public ParticleSystem stompFX;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<BuildingStates>()); }
}

public class BuildingStub : MonoBehaviour
{
	/// <summary>
	/// Members are numbered from zero in declaration order, so RUBBLE_START is 5. Unity serializes
	/// enums as integers, so inserting a member shifts every later value stored in scenes or
	/// prefabs.
	/// </summary>
	public enum BUILDING_TYPE
	{
		INSTALLABLE_MOUNT = 0,
		TURRET,
		DEFENSE_BUILDING,
		SUPPLY_BUILDING,
		WALL,
		RUBBLE_START,
	}
	public BUILDING_TYPE ourType;
	public InstallableData ourData;
	public BuildingContextHUD contextHUD;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<Building>()); }
}

/// <summary>
/// The fade settings here are only stored. The paired CameraAutoFader is the component added in
/// Awake.
/// </summary>
public class CameraAutoFaderStub : MonoBehaviour
{
	public LayerMask layersToTryToFade;
	public Transform objectToFilterAround;
	public float objectSize;
	public float minimumAlphaToFadeTo;
	public Transform ourTransform;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<CameraAutoFader>()); }
}

/// <summary>
/// Derives from TouchCameraController instead of MonoBehaviour, so the stub carries whatever that
/// base class does. Both finger callbacks are overridden with empty bodies, so touches delivered
/// through those two hooks change nothing in this class.
/// </summary>
public class CityBuildingCameraRigStub : TouchCameraController
{
	public float floorY;
	Vector3 averagePosition;
	float touchDeviation;
	bool fittingTarget = false;
	Transform originalCameraParent;
	public Vector3 startingLocation;
	float lerpSpeed;
	public BuildingContextHUD contextHUD;

	/// <summary>
	/// The setter is private, so only code inside this class can change skipTouchInput.
	/// </summary>
	public bool skipTouchInput { get; private set; }
	protected override void OnFingerChanged(List<Touch> touchesToApply) {}

	protected override void OnFingerTracking(List<Touch> touchesToApply) {}

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<CityBuildingCameraRig>()); }
}

/// <summary>
/// Derives from DamagableBuilding, so the stub carries that base class's members as well as the
/// payout fields below. lastCollected is a System.DateTime, which Unity does not serialize, so it
/// cannot be set in the inspector.
/// </summary>
public class DamagableBuilding_SpecialStub : DamagableBuilding
{
	public System.DateTime lastCollected;
	public float timeSinceLastCollected;
	public string textTimeLastCollected;
	public float cashPerSecond;
	public double lastPayout;
	public double maxPayout;
	public string displayName;
	private GameObject currentSelectionHighlight;
	public GameObject coinIcon;
	public bool updatingIcon;
	public PayoutScriptClickable ClickableArea;
	public ParticleSystem upgradeFx;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<DamagableBuilding_Special>()); }
}

public class InstallableLocationCameraMountPointStub : MonoBehaviour
{
	public CameraMountPointType ourType;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<InstallableLocationCameraMountPoint>()); }
}

public class InstallableLocationStub : MonoBehaviour
{
	public enum HIGHLIGHT_TYPE
	{
		NONE = 0,
		MOVE,
		INSTALL,
	}
	public Building.BUILDING_TYPE acceptableBuildingType;
	/// <summary>
	/// Returns the name of the GameObject hosting MapManager.Instance at call time. It throws if no
	/// MapManager instance exists yet.
	/// </summary>
	public string MapName { get { return MapManager.Instance.name; } }
	/// <summary>
	/// Returns this GameObject's name, which is also the GameObject that receives the paired
	/// InstallableLocation.
	/// </summary>
	public string LocationName { get { return this.name; } }
	public InstallableLocation parentInstallableLocationForTurrets;
	public Building currentBuilding;
	public Building currentPreviewBuilding;
	public Transform installableRoot;
	public bool isParent;
	public GameObject emptyNode;
	public BuildingStates stateManager;
	public GameObject rubble;
	public GameObject rubbleClearingPrefab;
	public GameObject inRepairPrefab;
	public GameObject currentIcon;
    public GameObject summerPlot;
    public GameObject winterPlot;

    public GameObject summerConstruction;
    public GameObject winterConstruction;

    public GameObject summerRubble;
    public GameObject winterRubble;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<InstallableLocation>()); }
}

public class InvasionConeStub : MonoBehaviour
{
	public GameObject targetRing;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<InvasionCone>()); }
}

public class KeyboardCameraControllerStub : MonoBehaviour
{
	TouchCameraController myCameraController;
	/// <summary>
	/// Until the inspector changes them, the defaults are a speed of 0.2 with panning and rotation
	/// enabled. myCameraController is private and unserialized, so nothing sets it in this class.
	/// </summary>
	public float keyboardSpeed = 0.2f;
	public bool isPannable = true;
	public bool isRotatable = true;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<KeyboardCameraController>()); }
}

public class MapManagerStub : MonoBehaviour
{
	private const float PLAYER_SPAWN_Z_OFFSET = 250;
	public GameObject summerTime;
	public GameObject winterTime;
	public InvasionState currentInvasion;
	public bool useBoats;
	public GameObject buildHUD;
	public GameObject gameHUD;
	public Camera mainCamera;
	public Camera hudCamera;
	public CityBuildingCameraRig myCameraController;
	Transform cameraRigParent;
	CityBuildingCameraRig ourCameraController;
	public Transform playerSpawnPoint;
	public Transform targetablesRoot;
	public Transform droppablesRoot;
	public Transform escapePointRoot;
	Transform citizensRoot;
	/// <summary>
	/// This static belongs to the stub class and is typed as MapManager. It is a separate member
	/// from MapManager.Instance, which InstallableLocationStub reads.
	/// </summary>
	public static MapManager Instance { get; private set; }
	public GameObject targetedPlot;
	public GameObject[] instantiateOnBuild;
	public GameObject[] enabledOnlyOnBuild;
	public GameObject[] instantiateOnShoot;
	public GameObject[] enabledOnlyOnShoot;
	GameObject currentHUD;

	List<GameObject> instantiatedForCurrentMode;
	/// <summary>
	/// Returns false whenever Instance is null; otherwise it returns true only when that instance's
	/// CurrentMapMode equals MapMode.Shooting, so callers need no null check.
	/// </summary>
	public static bool Shooting { get { return Instance != null && Instance.CurrentMapMode == MapMode.Shooting; } }
	public int NumberOfWalls;
	public MapMode CurrentMapMode { get; private set; }
	public DamagableBuilding mainBuilding;
	public WaypointGraphSystem waypointGraph;
	public WaypointRenderer waypointRenderer;
	public float minDropTime;
	public float maxDropTime;
	/// <summary>
	/// Fields with initializers start from these defaults (7000 for the path distance, zero for the
	/// listed bonuses) until the inspector overrides them. The remaining numeric fields start at
	/// zero.
	/// </summary>
	public float maxWaypointPathDistance = 7000.0f;
	public string bonusString;
	public float bonusTurretHealth = 0;
	public float bonusBuildingHealth = 0;
	public float bonusProjectileSpeed = 0;
	public float bonusSplashRadius = 0;
	public float bonusXp = 0;
	public float reduceRepairTime;
	public float reduceRepairCost;
	public float fasterSupplyDrop;
	public float bonusCoins = 0;
	public float bonusTurretDamage = 0;
	public float bonusTurretFireRate = 0;
	public float bonusInvincibility;
	public float bonusSpeed;
	public float bonusBricks = 0;
	public float bonusWeaponDrop = 0;
	public float bonusEnergyDrop = 0;
	public float bonusHealthDrop = 0;
	public float extraHealth;
    public GameObject TutorialFences;
    public GameObject FenceInstance;
	public float SupplyTime;

	public Building[] buildings;
	public DamagableBuilding[] dBuildings;
	public List<InstallableLocation> empyPlots;
	public DamagableBuilding_Special specialBuilding;
    public bool isDoingStoryMission = false;
    public int buildingCount;
    public bool startingTutorial = false;
	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<MapManager>()); }
}

/// <summary>
/// Follows the same pattern, but Awake writes a debug log line each time the component wakes,
/// before ExtractValues runs.
/// </summary>
public class PaymentButtonManagerStub : MonoBehaviour {
	public string assignedKey;
	public ParticleSystem coinFX;
	public GameObject coinAdd;
	public TextProcessor coinAddText;
	public GameObject iconStates;
	public Animation coinTabAnim;

	void Awake() { 
		Debug.Log ("pAYMENT BUTTOn managER!!");
		StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<PaymentButtonManager>());	 
	}
}

public class PayoutScriptClickableStub : MonoBehaviour
{
	public DamagableBuilding_Special building;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<PayoutScriptClickable>()); }
}

public class RegimentRunnerStub : MonoBehaviour
{
	public Transform spawnLinesRoot;
	public Transform target;
	public float targetRadiusMin;
	public float targetRadiusMax;
	public Transform swarmRoot;
	public Transform spawnPointRoot;
	public Transform spawnRoot;
	public Transform bossSpawn;
	public Transform bossSpawnOverride;
	public List<ActiveRegSwarm> currentRegiments;
	public List<ActiveRegSwarm> currentSwarms;
	public Vector3 targetInvasionSpawnPoint;
	/// <summary>
	/// enemyPrefabsById starts as an empty dictionary, while enemiesByTypeKilledInInvasion has no
	/// initializer and stays null until assigned. Unity does not serialize Dictionary, so neither
	/// can be set in the inspector.
	/// </summary>
	public Dictionary<string, GameObject> enemyPrefabsById = new Dictionary<string, GameObject>();
	public int currentSpawns;
	public int spawnQuota;
	public int remainingRegSpawns;
	public InvasionData currentInvasion;
	public bool bossInvasionFailed;
	public bool isRetreating;
	public bool startedEnding;

	public int coinsGainedDuringInvasion;
	/// <summary>
	/// The AGAPData attribute marks only bricksGainedDuringInvasion among these invasion counters.
	/// </summary>
	[AGAPData]
	public int bricksGainedDuringInvasion;
	public int enemiesKilledDuringInvasion;
	public int enemiesKilledDuringInvasionWhileSuperSized;
	public int powerUpsPickedUp;
	public int challengeXPGainedDuringInvasion;
	public Dictionary<string, int> enemiesByTypeKilledInInvasion;
	/// <summary>
	/// The setter is private, so only this class can change the XP total.
	/// </summary>
	public int xpGainedDuringInvasion { get; private set; }
	
	/// <summary>
	/// The delegate is null until a handler subscribes, so invoking it without a null check throws.
	/// </summary>
	public System.Action<int> coinsGainedUpdated;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<RegimentRunner>()); }
}

public class SetRenderQueueStub : MonoBehaviour
{
	public bool sharedRenderQueue;
	/// <summary>
	/// SerializeField makes Unity serialize and show the protected m_queues array, whose default
	/// holds a single entry, 5000.
	/// </summary>
	[SerializeField]
	protected int[] m_queues = new int[] { 5000 };

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<SetRenderQueue>()); }
}

public class SoundDataManagerStub : MonoBehaviour
{
	/// <summary>
	/// Both music lists start empty rather than null.
	/// </summary>
	public List<AudioClip> districtMusic = new List<AudioClip>();
	public List<AudioClip> battleMusic = new List<AudioClip>();

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<SoundDataManager>()); }
}

public class StatueControllerStub : MonoBehaviour
{
	public List<GameObject> statues;
	public static StatueController Instance { get; private set; }

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<StatueController>()); }
}

/// <summary>
/// Declares no fields, so its Awake only attaches a SupplyCrateReturn and passes the pair to
/// ExtractValues.
/// </summary>
public class SupplyCrateReturnStub : MonoBehaviour
{
	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<SupplyCrateReturn>()); }
}

public class TargetablePlotStub : MonoBehaviour
{
	public Transform playerSpawnPoint;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<TargetablePlot>()); }
}

public class WaypointGraphSystemStub : MonoBehaviour
{
	public List<Transform> edgesByPairs;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<WaypointGraphSystem>()); }
}

public class WaypointRendererStub : MonoBehaviour
{
	public float halfWidth;
	public float distancePerUnitU;
	public int roundingFactor;
	public float tailEndLength;

	void Awake() { StubScriptManager.Instance.ExtractValues(this, gameObject.AddComponent<WaypointRenderer>()); }
}
