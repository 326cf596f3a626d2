/*
 * Tracks a building's health, damage state and timed repair, construction and rubble-clearing
 * jobs, saves that state as JSON, and drives the bars, particles and icons that show it. All
 * persistent state lives in data: Load and Save pass it through ValidateData, and OnChangeState
 * maps normalized health onto a BuildingState using thresholds from GameDataManager. A timed job
 * stores start and end server times. Update revalidates every frame while a job runs, so
 * CompleteBuildingRepairs fires once the end time passes and moves the building on, telling the
 * parent installable. Damage from OnTakeDamage, the fire debuff or AoEExplosion goes through
 * OnChangeState, and changes reach ancestors through the SaveLocationState message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class DamagableBuilding : GameStateSerializable
{

    /// <summary>
    /// Called when the surrounding plot becomes a target. A HEALTHY building is refilled to its
    /// starting health, and an EnemyTarget component is added only if this object lacks one, so
    /// repeated calls never stack components.
    /// </summary>
    protected virtual void BecomeTarget()
    {
        // Only HEALTHY resets health. Damaged, destroyed or busy buildings keep the health they
        // have.
        if (data.currentBuildingState == BuildingState.HEALTHY)
        {
            data.currentHealth = data.startingHealth;
            DataChanged();
        }

        EnemyTarget target = GetComponent<EnemyTarget>();
        if (target == null)
        {
            gameObject.AddComponent<EnemyTarget>();
        }
    }

    /// <summary>
    /// Counterpart of BecomeTarget. It searches this object and its children for the EnemyTarget,
    /// but removes it only when this object has no Wall component, so walls keep theirs.
    /// </summary>
    protected virtual void BecomeNotATarget()
    {
        if (data.currentBuildingState == BuildingState.HEALTHY)
        {
            data.currentHealth = data.startingHealth;
            DataChanged();
        }

        EnemyTarget target = GetComponentInChildren<EnemyTarget>();
        if (target != null && (this.GetComponent<Wall>() == null))
        {
            Destroy(target);
        }
    }

    /// <summary>
    /// Seconds left on the current timed job, measured against server time and clamped at 0 once
    /// fullyRepairedAt has passed. For example, with 90 seconds to go it returns 90, and a moment
    /// after the end time it returns 0.
    /// </summary>
    public double TimeUntilRepaired
    {
        get
        {
            if (WebRequestManager.Instance.ServerTime >= data.fullyRepairedAt)
            {
                return 0;
            }
            else
            {
                return (data.fullyRepairedAt - WebRequestManager.Instance.ServerTime).TotalSeconds;
            }
        }
    }

    /// <summary>
    /// Full length of the current job. When no job is set, both stamps are DateTime.MinValue and
    /// the result is 0.
    /// </summary>
    public double TotalTimeToRepair
    {
        get
        {
            return (data.fullyRepairedAt - data.startedRepairAt).TotalSeconds;
        }
    }

    /// <summary>
    /// True for HEALTHY, DAMAGE_1 and DAMAGE_2, the states that have no timed job and are not
    /// rubble. ValidateData and the destruction branch of OnChangeState depend on this split.
    /// </summary>
    public bool IsWorking
    {
        get
        {
            return data.currentBuildingState == BuildingState.HEALTHY || data.currentBuildingState == BuildingState.DAMAGE_1 || data.currentBuildingState == BuildingState.DAMAGE_2;
        }
    }

    public bool IsDamaged
    {
        get
        {
            return data.currentBuildingState == BuildingState.DAMAGE_1 || data.currentBuildingState == BuildingState.DAMAGE_2;
        }
    }

    /// <summary>
    /// Clamps negative normalized health to 0, so bars and the show/hide checks in Update never see
    /// a negative value.
    /// </summary>
    public float NormalHealth
    {
        get
        {
            return Mathf.Max(data.NormalizedHealth, 0);
        }
    }

    /// <summary>
    /// Job progress from 0 to 1. Example: with a 100 second job and 25 seconds left, 1 - 25/100
    /// gives 0.75. With no job the total is 0, and the guard returns 1 instead of dividing by zero.
    /// </summary>
    public float NormalRepair
    {
        get
        {
            if (TotalTimeToRepair <= 0)
            {
                return 1;
            }
            return ComplexGuiUtilities.ClampNormal(1 - (float)TimeUntilRepaired / (float)TotalTimeToRepair);
        }
    }

    /// <summary>
    /// Snapshots the current data into a separate DamagableBuildingData, together with the server
    /// time of the snapshot, so later edits to data do not alter startingData.
    /// </summary>
    public void saveStartingState()
    {
        DamagableBuildingData starting = new DamagableBuildingData();
        starting.currentHealth = this.data.currentHealth;
        starting.startingHealth = this.data.startingHealth;
        starting.bonusHealth = this.data.bonusHealth;
        starting.currentBuildingState = this.data.currentBuildingState;
        starting.fullyRepairedAt = this.data.fullyRepairedAt;
        starting.startedRepairAt = this.data.startedRepairAt;
        startingData = starting;
        savedAt = WebRequestManager.Instance.ServerTime;
    }

    /// <summary>
    /// Maps a BuildingState to the particle prefab, and optional parent transform, that
    /// UpdateParticle spawns for that state. The first matching entry wins.
    /// </summary>
    public List<DamagableParticle> damagableParticles = new List<DamagableParticle>();

    /// <summary>
    /// All persistent state of this building. It is serialized by Save, replaced by Load and built
    /// by Init.
    /// </summary>
    public DamagableBuildingData data;
    /// <summary>
    /// Set once CompleteClear runs. ValidateData will not complete a job for a building marked
    /// dead.
    /// </summary>
    public bool dead = false;

    /// <summary>
    /// Root object whose Building component supplies the bonus type and data for rubble clearing
    /// and construction. Its position is also used for the on-screen test in Update.
    /// </summary>
    public GameObject root; // the building on top
    public bool doesntNeedHealthbarPrefab = false;
    public GameObject healthbarPrefab;

    public bool doesntNeedRepairBarPrefab = false;
    public GameObject repairbarPrefab;

    /// <summary>
    /// Prefab for the bar shown while CONSTRUCTING. The instance is created in Awake and destroyed
    /// when construction completes.
    /// </summary>
    public GameObject contructionBarPrefab;

    /// <summary>
    /// Prefab for the bar shown while CLEARING_RUBBLE. The instance is destroyed when clearing
    /// reaches FINISHED_CLEARING.
    /// </summary>
    public GameObject clearBarPrefab;

    public GameObject contructionBarInstance;

    public GameObject clearBarInstance;

    /// <summary>
    /// Particle for the current state. UpdateParticle fades it out and replaces it.
    /// </summary>
    public GameObject currentParticle;
    public GameObject healthbarInstance;
    private GameObject repairbarInstance;
    /// <summary>
    /// World offset from this transform at which the bars are anchored and the editor gizmo is
    /// drawn.
    /// </summary>
    public Vector3 translate;
    /// <summary>
    /// Despite its name, this holds the Time.time of the last health change or of coming into view.
    /// Update shows the health bar during shooting for 5 seconds after it.
    /// </summary>
    private float timeSinceLastHealthChange = 0;
    /// <summary>
    /// Last state UpdateParticle acted on, so repeated calls for an unchanged state do nothing.
    /// </summary>
    private BuildingState lastState;

    // damagable object for construct building, rubble for clear rubble
    public GameObject buildingObject;
    public GameObject rubbleObject;

    /// <summary>
    /// Installable location that owns this building. It is assigned in OnInstallableLoaded, and the
    /// state shift calls and analytics read it.
    /// </summary>
    public InstallableLocation ourParentInstallable;
    public InstallableData.InstallableBonusTypes bonusType;

    /// <summary>
    /// Fire effect created by OnFireSet and removed by OnRemoveFireParticle.
    /// </summary>
    private GameObject onFireParticle;

    public GameObject currentIcon;

    /// <summary>
    /// Construction time copied in Start from the parent installable's building data.
    /// </summary>
    public float rTime = 0;

    /// <summary>
    /// Set from outside. ShowTargetedHealthBar uses it to force a full bar on the targeted
    /// building.
    /// </summary>
    public bool isTargeted = false;

    /// <summary>
    /// Ground object hidden during the winter window computed in destroyUnusedAssests.
    /// </summary>
    public GameObject summerGround;

    /// <summary>
    /// Snapshot written by saveStartingState. savedAt records the server time it was taken.
    /// </summary>
    public DamagableBuildingData startingData;
    public DateTime savedAt;


    /// <summary>
    /// Creates the health, construction, clear and repair bar instances as children of this object.
    /// For health and repair bars, a prefab takes precedence over an existing child named "Lifebar"
    /// or "Repairbar". An error is logged only when neither exists and the matching doesntNeed flag
    /// is false. Nothing is created when there is no MapManager.
    /// </summary>
    void Awake()
    {
        if (MapManager.Instance == null)
        {
            return;
        }

        if (healthbarPrefab != null)
        {
            healthbarInstance = ((GameObject)Instantiate(healthbarPrefab));
            healthbarInstance.transform.parent = this.transform;
        }
        else if (transform.Find("Lifebar") != null)
        {
            healthbarInstance = transform.Find("Lifebar").gameObject;
        }
        else if (!doesntNeedHealthbarPrefab)
        {
            Debug.LogError("HealthbarPrefab not defined for DamagableBuilding: " + findParentBuildingName());
        }

        if (contructionBarPrefab != null)
        {
            contructionBarInstance = ((GameObject)Instantiate(contructionBarPrefab));
            contructionBarInstance.transform.parent = this.transform;
        }

        if (clearBarPrefab != null)
        {
            clearBarInstance = ((GameObject)Instantiate(clearBarPrefab));
            clearBarInstance.transform.parent = this.transform;
        }

        if (repairbarPrefab != null)
        {
            repairbarInstance = ((GameObject)Instantiate(repairbarPrefab));
            repairbarInstance.transform.parent = this.transform;
        }
        else if (transform.Find("Repairbar") != null)
        {
            repairbarInstance = transform.Find("Repairbar").gameObject;
        }
        else if (!doesntNeedRepairBarPrefab)
        {
            Debug.LogError("RepairbarPrefab not defined for DamagableBuilding: " + findParentBuildingName());
        }


    }

    /// <summary>
    /// Starts the particle for the loaded state, then derives bonusType from the root building.
    /// Only a SUPPLY_BUILDING passes its effect type; anything else gets NONE.
    /// </summary>
    protected virtual void Start()
    {

        StartCoroutine(UpdateParticle());
        if (root != null)
        {
            Building root_building = root.GetComponentInChildren<Building>();
            if (root_building != null && root_building.ourType == Building.BUILDING_TYPE.SUPPLY_BUILDING)
            {

                bonusType = root_building.ourData.effectType;
            }
            else
            {
                bonusType = InstallableData.InstallableBonusTypes.NONE;
            }
        }
        else
        {
            Debug.LogWarning("there is no building amongst the children of the object: " + ComplexGuiUtilities.GetHierarchyName(this));
            bonusType = InstallableData.InstallableBonusTypes.NONE;
        }
        // On boat maps, the collider is doubled: sphere radius or box size times two.
        if (MapManager.Instance != null && MapManager.Instance.useBoats)
        {

            if (this.collider is SphereCollider)
            {
                (this.collider as SphereCollider).radius *= 2;
            }
            else if (this.collider is BoxCollider)
            {
                (this.collider as BoxCollider).size *= 2;
            }
        }

        // rTime stays 0 when there is no parent installable, no Building under it, or no data on
        // that building.
        Building ourAssociatedBuilding = ourParentInstallable != null ? ourParentInstallable.GetComponentInChildren<Building>() : null;


        if (ourAssociatedBuilding != null)
        {
            if (ourAssociatedBuilding.ourData != null)
            {
                rTime = ourAssociatedBuilding.ourData.constructionTime;
            }
        }
        // Restores the finish-clearing icon for a building saved mid-way through that state. This
        // relies on ourParentInstallable already being assigned.
        if (data.currentBuildingState == BuildingState.FINISHED_CLEARING)
        {
            CreateFinishClearIcon();
        }

        destroyUnusedAssests();

    }

    /// <summary>
    /// Hides summerGround inside a window that spans the turn of the year. In January to March the
    /// window started in the previous November; otherwise it runs from November of this year into
    /// March of next. It then asks Unity to unload unreferenced assets. The check uses local device
    /// time, not server time.
    /// </summary>
    private void destroyUnusedAssests()
    {
        DateTime CurrentTime = System.DateTime.Now;
        DateTime rangeStart;
        DateTime rangeEnd;
        if ((CurrentTime.Month >= 1) && (CurrentTime.Month < 4))
        {
            rangeStart = new System.DateTime(CurrentTime.Year - 1, 11, 15);
            rangeEnd = new System.DateTime(CurrentTime.Year, 3, 15);
        }
        else
        {
            rangeStart = new System.DateTime(CurrentTime.Year, 11, 15);
            rangeEnd = new System.DateTime(CurrentTime.Year + 1, 3, 15);
        }

        if (summerGround != null)
        {
            if (CurrentTime > rangeStart && CurrentTime < rangeEnd)
            {
                summerGround.SetActive(false);
            }
            else
            {
                summerGround.SetActive(true);
            }
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Builds data from installable data and immediately asks ancestors to persist it.
    /// </summary>
    public void Init(InstallableData id)
    {
        data = id.ToDamagableBuildingData();
        UpdateSaveData();
    }

    /// <summary>
    /// Walks up from this transform and returns the name of the first object carrying a Building,
    /// falling back to this object's own name. It is used in error logs and analytics.
    /// </summary>
    private string findParentBuildingName()
    {
        Transform current = transform;
        while (current != null)
        {
            if (current.GetComponent<Building>() != null)
            {
                return current.name;
            }
            current = current.parent;
        }
        return name;
    }

    /// <summary>
    /// Runs when the owning installable finishes loading. It records the owner, has
    /// GameStateManager load saved state into this object, syncs the target status with the nearest
    /// TargetablePlot ancestor, and shows the model or the rubble to match the state.
    /// </summary>
    void OnInstallableLoaded(InstallableLocation loc)
    {
        ourParentInstallable = loc;
        GameStateManager.Instance.loadObjectState(loc.MapName, loc.LocationName, this);
        TargetablePlot targetablePlot = ComplexGuiUtilities.GetComponentInAncestors<TargetablePlot>(this);

        if (targetablePlot != null && targetablePlot.IsTarget)
        {
            BecomeTarget();
        }
        else
        {
            BecomeNotATarget();
        }

        if (data.currentBuildingState == BuildingState.DESTROYED || data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
        {
            ComplexGuiUtilities.SetActiveIfNotNull(buildingObject, false);
            ComplexGuiUtilities.SetActiveIfNotNull(rubbleObject, true);
        }
        else
        {
            ComplexGuiUtilities.SetActiveIfNotNull(buildingObject, true);
            ComplexGuiUtilities.SetActiveIfNotNull(rubbleObject, false);
        }
        // Restore clearing jobs that were in process
        if (data.currentBuildingState == BuildingState.CLEARING_RUBBLE || data.currentBuildingState == BuildingState.FINISHED_CLEARING)
        {
            ourParentInstallable.ShiftToClearing();
        }
        if (data.currentBuildingState == BuildingState.CONSTRUCTING || data.currentBuildingState == BuildingState.FINISHED_CONSTRUCTING)
        {
            ourParentInstallable.ShiftToBuilding();
        }
        if (data.currentBuildingState == BuildingState.REPAIRING)
        {
            ourParentInstallable.ShiftToRepair();
        }
        // A damaged building gets its lifebar tinted red, the same colour OnChangeState uses for
        // DAMAGE_1.
        if (healthbarInstance != null)
        {
            if (data.currentBuildingState == BuildingState.DAMAGE_1 || data.currentBuildingState == BuildingState.DAMAGE_2)
            {
                Debug.Log("Health Bar Blue");
                if (healthbarInstance.gameObject.transform.Find("lifebar") != null)
                {
                    healthbarInstance.gameObject.transform.Find("lifebar").renderer.material.color = Color.red;
                }
            }
        }
        MapManager.Instance.updateBuildingCount();
    }

    /// <summary>
    /// Every data change is re-run through OnChangeState, so health thresholds are re-applied after
    /// any edit.
    /// </summary>
    public void DataChanged()
    {
        OnChangeState();
    }

    /// <summary>
    /// The save key is the runtime type name, so each subclass is stored under its own key.
    /// </summary>
    public override string Key
    {
        get { return this.GetType().ToString(); }
    }

    /// <summary>
    /// A null string skips parsing. A parse error is logged and the previous data kept. In both
    /// cases the data is then validated and its state re-derived from health.
    /// </summary>
    public override void Load(string str)
    {
        if (str != null)
        {
            try
            {
                data = LitJson.JsonMapper.ToObject<DamagableBuildingData>(str);
            }
            catch (Exception e)
            {
                Debug.LogError("Parsing exception " + e);
            }
        }
        ValidateData(true);

        // Force switch to proper state
        OnChangeState();
    }

    /// <summary>
    /// Validates before serializing so that expired timers and zero health are settled in what gets
    /// written.
    /// </summary>
    public override string Save()
    {
        ValidateData(false);
        return LitJson.JsonMapper.ToJson(data);
    }

    /// <summary>
    /// Asks this object and its ancestors to save through SaveLocationState. If no object handles
    /// it, nothing happens and no error is raised.
    /// </summary>
    protected void UpdateSaveData()
    {
        SendMessageUpwards("SaveLocationState", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Makes the state and the timestamps consistent. Working buildings lose any repair timestamps
    /// and become DESTROYED once adjusted health is zero or below. Non-working buildings have
    /// adjusted health forced to 0, then either complete an expired job, are set to REPAIRING (a
    /// DESTROYED building with an end time becomes REPAIRING), or fall back to DESTROYED when no
    /// end time is set. The argument is not read.
    /// </summary>
    void ValidateData(bool replaceTurretIfDead)
    {
        if (this.IsWorking)
        {
            data.startedRepairAt = DateTime.MinValue;
            data.fullyRepairedAt = DateTime.MinValue;

            // For a working state, every listed state check holds, so in practice only the health
            // test decides.
            if (data.CurrentAdjustedHealth <= 0 && data.currentBuildingState != BuildingState.DESTROYED && data.currentBuildingState != BuildingState.CLEARING_RUBBLE
                && data.currentBuildingState != BuildingState.CONSTRUCTING && data.currentBuildingState != BuildingState.FINISHED_CONSTRUCTING && data.currentBuildingState != BuildingState.FINISHED_CLEARING)
            {
                data.currentBuildingState = BuildingState.DESTROYED;
                // currentHealth set to minus bonusHealth makes getCurrentHealth return exactly 0.
                data.currentHealth = -data.bonusHealth;
            }
        }
        else
        {
            //don't allow bonus health on turret
            data.currentHealth = -data.bonusHealth;

            // MinValue means no job is scheduled. That case drops to the DESTROYED branch below,
            // which also applies to a CONSTRUCTING state that lacks an end time.
            if (data.fullyRepairedAt != DateTime.MinValue)
            {
                if (WebRequestManager.Instance.ServerTime >= data.fullyRepairedAt && !dead
                    && (data.currentBuildingState == BuildingState.CLEARING_RUBBLE || data.currentBuildingState == BuildingState.REPAIRING
                    || data.currentBuildingState == BuildingState.CONSTRUCTING))
                {
                    CompleteBuildingRepairs();
                }
                else if (data.currentBuildingState != BuildingState.CLEARING_RUBBLE && data.currentBuildingState != BuildingState.CONSTRUCTING && data.currentBuildingState != BuildingState.FINISHED_CLEARING
                    && data.currentBuildingState != BuildingState.FINISHED_CONSTRUCTING)
                {
                    data.currentBuildingState = BuildingState.REPAIRING;
                    // An existing start time is kept, so NormalRepair measures progress from when
                    // the job really began.
                    if (data.startedRepairAt == DateTime.MinValue)
                    {
                        data.startedRepairAt = WebRequestManager.Instance.ServerTime;
                    }

                }
            }
            else
            {
                data.currentBuildingState = BuildingState.DESTROYED;
                data.startedRepairAt = DateTime.MinValue;
            }

        }
    }

    /// <summary>
    /// Final step of rubble clearing: marks the building dead, has the parent installable sell it,
    /// re-runs state checks and takes the parent out of clearing mode.
    /// </summary>
    public void CompleteClear()
    {
        dead = true;
        ourParentInstallable.sellBuilding();
        DataChanged();
        this.ourParentInstallable.ShiftFromClearing();
    }

    /// <summary>
    /// Finishes whatever timed job is active, branching on the state. CLEARING_RUBBLE becomes
    /// FINISHED_CLEARING with an icon. FINISHED_CONSTRUCTING and REPAIRING become HEALTHY at full
    /// health. CONSTRUCTING becomes HEALTHY. Every path then hides the repair bar, notifies
    /// MapManager, turns the lifebar green and saves. Tutorial objects tied to the rubble or build
    /// tutorials are removed first when the account flags request it.
    /// </summary>
    public void CompleteBuildingRepairs()
    {
        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && AccountManager.Instance.destroyRubbleTutorial)
        {

            GameObject zone = GameObject.Find("rubble_tutorial_21");
            if (zone)
            {
                Destroy(zone);
            }

            if ((HUD.Instance as MapCustomizationHud).tutorialStep7 != null)
            {
                Destroy((HUD.Instance as MapCustomizationHud).tutorialStep7);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL, true);
            }
        }

        else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2) && AccountManager.Instance.destroyBuildTutorial)
        {
            Destroy((HUD.Instance as MapCustomizationHud).tutorialStepBuild);
            TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2, true);
        }

        // Clearing does not remove the building directly. It parks in FINISHED_CLEARING with an
        // icon over the building.
        if (data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
        {
            data.currentBuildingState = BuildingState.FINISHED_CLEARING;
            if (this.ourParentInstallable.currentIcon != null)
            {
                Destroy(this.ourParentInstallable.currentIcon);
            }
            // Instantiated at a fixed world point, then reparented. localPosition is set only
            // after reparenting so the icon sits 180 units above this object.
            this.ourParentInstallable.currentIcon = Instantiate(ResourceManager.Instance.Load("Prefabs/Buttons/btn_finishclearing", true), new Vector3(20, 180, 0), Quaternion.identity) as GameObject;
            // The create function makes the parent+local position wrong
            this.ourParentInstallable.currentIcon.transform.parent = this.gameObject.transform;
            this.ourParentInstallable.currentIcon.transform.localPosition = new Vector3(0, 180, 0);
            this.ourParentInstallable.currentIcon.transform.eulerAngles = new Vector3(40, 180, 0); //level the icon
            if (this.clearBarInstance != null)
            {
                Destroy(this.clearBarInstance);
            }
            if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL))
            {
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL, true);
            }

            // In this tutorial window the clear completes immediately instead of waiting in
            // FINISHED_CLEARING.
            if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_RUBBLE) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
            {
                CompleteClear();
            }
        }

        else if (data.currentBuildingState == BuildingState.FINISHED_CONSTRUCTING)
        {
            if (this.ourParentInstallable.currentIcon != null)
            {
                Destroy(this.ourParentInstallable.currentIcon);
            }
            // Restores full starting health and clears both job stamps, so IsWorking and
            // NormalRepair treat the building as idle.
            data.currentHealth = data.startingHealth;
            data.currentBuildingState = BuildingState.HEALTHY;
            data.startedRepairAt = DateTime.MinValue;
            data.fullyRepairedAt = DateTime.MinValue;
            if (contructionBarInstance != null)
            {
                Destroy(contructionBarInstance);
            }
            if (buildingObject != null && rubbleObject != null)
            {
                buildingObject.SetActive(true);
                rubbleObject.SetActive(false);
            }

            this.ourParentInstallable.ShiftFromBuilding(this.root);
            DataChanged();

            if (currentIcon != null)
            {
                Destroy(currentIcon);
            }
            StartCoroutine(UpdateParticle());
        }

        else if (data.currentBuildingState == BuildingState.CONSTRUCTING)
        {
            // The state is set to HEALTHY before the nested call below. If that call reaches this
            // same component, it takes the final branch instead of this one again.
            data.currentBuildingState = BuildingState.HEALTHY;

            if (this.ourParentInstallable.currentIcon != null)
            {
                Destroy(this.ourParentInstallable.currentIcon);
            }
            else
            {
                // With no icon on the parent, the building component under the parent's current
                // building is completed as well.
                this.ourParentInstallable.currentBuilding.GetComponentInChildren<DamagableBuilding>().CompleteBuildingRepairs();
            }

            if (contructionBarInstance != null)
            {
                Destroy(contructionBarInstance);
            }

            this.ourParentInstallable.ShiftFromBuilding(this.root);
            if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE))
            {
                if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2))
                {
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL, true);
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2, true);
                }
            }
        }

        else if (this.ourParentInstallable != null)
        {
            this.ourParentInstallable.ShiftFromRepair();

            data.currentHealth = data.startingHealth;
            data.currentBuildingState = BuildingState.HEALTHY;
            data.startedRepairAt = DateTime.MinValue;
            data.fullyRepairedAt = DateTime.MinValue;

            if (buildingObject != null && rubbleObject != null)
            {
                buildingObject.SetActive(true);
                rubbleObject.SetActive(false);
            }

            DataChanged();
            StartCoroutine(UpdateParticle());
        }
        if (repairbarInstance != null)
        {
            repairbarInstance.SetActive(false);
        }
        MapManager.Instance.OnBuildingStateChanged();
        if (healthbarInstance != null)
        {
            if (healthbarInstance.gameObject.transform.Find("lifebar") != null)
            {
                healthbarInstance.gameObject.transform.Find("lifebar").renderer.material.color = Color.green;
            }
        }
        UpdateSaveData();
    }


    /// <summary>
    /// Replaces any icon on the parent installable with a new finish-clearing button, placed 180
    /// units above this object and tilted like the icon in CompleteBuildingRepairs.
    /// </summary>
    public void CreateFinishClearIcon()
    {
        if (this.ourParentInstallable.currentIcon != null)
        {
            Destroy(this.ourParentInstallable.currentIcon);
        }
        this.ourParentInstallable.currentIcon = Instantiate(ResourceManager.Instance.Load("Prefabs/Buttons/btn_finishclearing", true), new Vector3(20, 180, 0), Quaternion.identity) as GameObject;
        // The create function makes the parent+local position wrong
        this.ourParentInstallable.currentIcon.transform.parent = this.gameObject.transform;
        this.ourParentInstallable.currentIcon.transform.localPosition = new Vector3(0, 180, 0);
        this.ourParentInstallable.currentIcon.transform.eulerAngles = new Vector3(40, 180, 0); //level the icon
    }

    /// <summary>
    /// True only while clearing and the job's end has not been reached, as judged by
    /// isDoneWithCurentRepairJob on the data.
    /// </summary>
    public bool isClearingRubble()
    {
        return data.currentBuildingState == BuildingState.CLEARING_RUBBLE && !data.isDoneWithCurentRepairJob();
    }

    /// <summary>
    /// Same test as isRepairing's sibling above, but for REPAIRING.
    /// </summary>
    public bool isRepairing()
    {
        return data.currentBuildingState == BuildingState.REPAIRING && !data.isDoneWithCurentRepairJob();
    }

    /// <summary>
    /// Pushes a final save request on quit so the current data is persisted.
    /// </summary>
    void OnApplicationQuit()
    {
        UpdateSaveData();
    }

    /// <summary>
    /// On-screen result from the previous frame. Update compares against it to detect the moment
    /// the building scrolls into view.
    /// </summary>
    private bool lastOnScreen;
    /// <summary>
    /// A viewport point counts as on screen when it lies within 0.4 of the viewport centre. For
    /// example, (0.8, 0.5) is 0.3 away and counts; (0.95, 0.5) is 0.45 away and does not.
    /// </summary>
    private bool OnScreen(Vector3 vp)
    {
        return Vector2.Distance(new Vector2(.5f, .5f), new Vector2(vp.x, vp.y)) <= .4f;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position + translate, 2);
    }

    /// <summary>
    /// Runs every frame. While a timed job runs, it revalidates so expiry triggers completion,
    /// hides the health bar and places the matching job bar with progress and remaining-time text.
    /// Otherwise it decides whether the health bar shows. Bars are projected from the main camera
    /// into the HUD camera and are visible only while the building is on screen.
    /// </summary>
    void Update()
    {
        if (MapManager.Instance == null)
        {
            return;
        }

        bool curOnScreen = OnScreen(MapManager.Instance.mainCamera.camera.WorldToViewportPoint(root.transform.position));
        // Entering view during shooting restarts the 5 second health bar window below.
        if (curOnScreen && !lastOnScreen && MapManager.Shooting)
        {
            timeSinceLastHealthChange = Time.time;
        }

        lastOnScreen = curOnScreen;

        if (data.currentBuildingState == BuildingState.REPAIRING)
        {
            ValidateData(false);
            ComplexGuiUtilities.SetActiveIfNotNull(healthbarInstance, false);
            repairbarInstance.SetActive(curOnScreen);
            // The repair bar is projected at depth 950 on the HUD camera; the other bars use 20.
            repairbarInstance.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(HUD.Instance.hudCamera, 950, MapManager.Instance.mainCamera, transform.position + translate);
            repairbarInstance.transform.forward = HUD.Instance.hudCamera.transform.forward;
            repairbarInstance.BroadcastMessage("updateCompletionStatus", NormalRepair, SendMessageOptions.DontRequireReceiver);

            TextProcessor theText = repairbarInstance.GetComponentInChildren<TextProcessor>();
            if (theText != null)
            {
                theText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(TimeUntilRepaired, 4, 4));
            }
        }
        else if (data.currentBuildingState == BuildingState.CONSTRUCTING)
        {
            ValidateData(false);

            ComplexGuiUtilities.SetActiveIfNotNull(healthbarInstance, false);
            contructionBarInstance.SetActive(curOnScreen);
            contructionBarInstance.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(HUD.Instance.hudCamera, 20, MapManager.Instance.mainCamera, transform.position + translate);
            contructionBarInstance.transform.forward = HUD.Instance.hudCamera.transform.forward;
            contructionBarInstance.BroadcastMessage("updateCompletionStatus", NormalRepair, SendMessageOptions.DontRequireReceiver);

            TextProcessor theText = contructionBarInstance.GetComponentInChildren<TextProcessor>();
            if (theText != null)
            {
                theText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(TimeUntilRepaired, 4, 4));
            }
        }
        else if (data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
        {
            ValidateData(false);

            ComplexGuiUtilities.SetActiveIfNotNull(healthbarInstance, false);
            clearBarInstance.SetActive(curOnScreen);
            clearBarInstance.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(HUD.Instance.hudCamera, 20, MapManager.Instance.mainCamera, transform.position + translate);
            clearBarInstance.transform.forward = HUD.Instance.hudCamera.transform.forward;
            clearBarInstance.BroadcastMessage("updateCompletionStatus", NormalRepair, SendMessageOptions.DontRequireReceiver);

            TextProcessor theText = clearBarInstance.GetComponentInChildren<TextProcessor>();
            if (theText != null)
            {
                theText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(TimeUntilRepaired, 4, 4));
            }
        }
        else if (healthbarInstance != null && HUD.Instance != null)
        {

            // During shooting, the bar shows for a damaged, living building within 5 seconds of
            // its last health change. Outside shooting, it shows whenever health is strictly
            // between 0 and 1. Example: health 0.6, shooting, last change 3 seconds ago, so it
            // shows; 6 seconds ago, it hides.
            bool shouldShow = MapManager.Shooting && NormalHealth < 1 && (Time.time - timeSinceLastHealthChange) < 5 && NormalHealth > 0;
            shouldShow |= !MapManager.Shooting && NormalHealth < 1 && NormalHealth > 0;
            healthbarInstance.SetActive(shouldShow && curOnScreen);
            // Called after SetActive so that a targeted building at full health can force its bar
            // back on.
            ShowTargetedHealthBar();
            if (repairbarInstance != null)
            {
                repairbarInstance.SetActive(false);
            }
            healthbarInstance.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(HUD.Instance.hudCamera, 20, MapManager.Instance.mainCamera, transform.position + translate);
            // The health bar faces opposite to the job bars, which use the HUD camera's forward
            // direction unchanged.
            healthbarInstance.transform.forward = -HUD.Instance.hudCamera.transform.forward;
            healthbarInstance.BroadcastMessage("updateCompletionStatus", NormalHealth, SendMessageOptions.DontRequireReceiver);

        }

    }

    /// <summary>
    /// Swaps the state particle when the state differs from lastState. The old particle gets a
    /// FadeOut component, the new one is spawned under the entry's parent or this transform, and
    /// the old one is destroyed once FadeOut is gone. A DESTROYED entry is used only when
    /// playDestroyParticle is true; DelayedExplode passes true.
    /// </summary>
    IEnumerator UpdateParticle(bool playDestroyParticle = false)
    {
        if (lastState == data.currentBuildingState)
        {
            yield break;
        }

        lastState = data.currentBuildingState;

        FadeOut particleFade = null;
        GameObject newParticle = null;

        // FadeOut is added before the new particle appears, so both overlap while the old one
        // fades.
        if (currentParticle != null)
        {
            particleFade = currentParticle.AddComponent<FadeOut>();
        }

        GameObject particlePrefab = null;
        Transform parent = null;
        foreach (DamagableParticle particle in damagableParticles)
        {
            if (particle.state == data.currentBuildingState)
            {
                if (!(data.currentBuildingState == BuildingState.DESTROYED && !playDestroyParticle))
                {
                    particlePrefab = particle.particlePrefab;
                    parent = particle.parent;
                    break;
                }
            }
        }

        if (particlePrefab != null)
        {
            newParticle = Instantiate(particlePrefab) as GameObject;
            if (parent != null)
            {
                newParticle.transform.parent = parent;
            }
            else
            {
                newParticle.transform.parent = this.transform;
            }
            newParticle.transform.localPosition = Vector3.zero;
        }

        // The destruction effect is detached from the building and destroyed half a second after
        // its particle system duration, so it outlives any change to the building.
        if (data.currentBuildingState == BuildingState.DESTROYED && newParticle != null)
        {
            newParticle.transform.parent = null;
            Destroy(newParticle.gameObject, newParticle.GetComponent<ParticleSystem>().duration + 0.5f);
        }

        // Waits until the FadeOut component compares equal to null, which for a Unity object
        // happens once it is destroyed.
        while (particleFade != null)
        {
            yield return null;
        }

        if (currentParticle != null)
        {
            Destroy(currentParticle);
        }

        currentParticle = newParticle;

    }

    /// <summary>
    /// Re-derives the state from normalized health using three configured thresholds, highest
    /// first. The first band sets DAMAGE_1 and turns the lifebar red. The second sets DAMAGE_2. At
    /// or below the last threshold, a working building becomes DESTROYED, with health zeroed, job
    /// stamps cleared, rubble shown and an explosion scheduled. No branch sets HEALTHY, and health
    /// above the first threshold leaves the state as it was.
    /// </summary>
    protected void OnChangeState()
    {
        var previousState = data.currentBuildingState;
        
        // Bonus health can push normalized health below 0. Resetting currentHealth to minus
        // bonusHealth brings adjusted health back to exactly 0.
        if (data.NormalizedHealth < 0)
        { // Ensure 0 health on building (due to bonus health at times)
            data.currentHealth = -data.bonusHealth;
        }
        if (data.NormalizedHealth <= GameDataManager.Instance.floatConstants["BUILDING_HEALTHY_DAMAGE1_THRESHOLD"] && data.NormalizedHealth > GameDataManager.Instance.floatConstants["BUILDING_DAMAGE1_DAMAGE2_THRESHOLD"])
        {
            data.currentBuildingState = BuildingState.DAMAGE_1;
            StartCoroutine(UpdateParticle());
            if (healthbarInstance != null)
            {
                if (healthbarInstance.gameObject.transform.Find("lifebar") != null)
                {
                    healthbarInstance.gameObject.transform.Find("lifebar").renderer.material.color = Color.red;
                }
            }
        }
        else if (data.NormalizedHealth <= GameDataManager.Instance.floatConstants["BUILDING_DAMAGE1_DAMAGE2_THRESHOLD"] && data.NormalizedHealth > GameDataManager.Instance.floatConstants["BUILDING_DAMAGE2_DESTROYED_THRESHOLD"])
        {
            data.currentBuildingState = BuildingState.DAMAGE_2;
            StartCoroutine(UpdateParticle());
        }
        else if (data.NormalizedHealth <= GameDataManager.Instance.floatConstants["BUILDING_DAMAGE2_DESTROYED_THRESHOLD"] && IsWorking)
        {

            // RegimentRunner is told before the state changes, while IsWorking still holds.
            RegimentRunner.Instance.BuildingDestroyed(this);

            data.currentHealth = -data.bonusHealth;
            data.currentBuildingState = BuildingState.DESTROYED;

            Debug.Log("Destroyed");
            data.fullyRepairedAt = DateTime.MinValue;
            data.startedRepairAt = DateTime.MinValue;
            if (rubbleObject != null)
            { //if the building has a harsh replacement with rubble on destruction
                    ComplexGuiUtilities.SetActiveIfNotNull(buildingObject, false);
                    ComplexGuiUtilities.SetActiveIfNotNull(rubbleObject, true);
            }
            
            // Activate coroutine for explosion on death
            StartCoroutine(DelayedExplode());
        }

        // Applies to any DESTROYED building, including one already destroyed before this call, so
        // the rubble swap is repeated.
        if (data.currentBuildingState == BuildingState.DESTROYED)
        {
            if (buildingObject != null && rubbleObject != null)
            {
                buildingObject.SetActive(false);
                rubbleObject.SetActive(true);
            }

            //if the targeted installable was destroyed while 
            //the player was in a raid
            if (MapManager.Instance.CurrentMapMode == MapMode.Shooting)
            {
                // The area explosion fires only in shooting mode, only when this object is the
                // raid's current target, and only for RAID invasions.
                if (RegimentRunner.Instance.getCurrentTargetedInstallable() == this.gameObject)
                {
                    if (RegimentRunner.Instance.currentInvasion.invasionType == InvasionData.InvasionType.RAID)
                    {
                        AoEExplosion();
                    }
                }
            }
            DelayedExplode();
        }
        // MapManager is notified only when the state actually changed during this call.
        if (previousState != data.currentBuildingState)
        {
            MapManager.Instance.OnBuildingStateChanged();
        }
    }

    /// <summary>
    /// On the shooting HUD, a targeted building at exactly its starting health shows a full, green
    /// health bar, even though Update's rules would hide it.
    /// </summary>
    public void ShowTargetedHealthBar()
    {
        if (HUD.Instance.name == "ShootingHUD(Clone)" && isTargeted)
        {
            if (data.currentHealth == data.startingHealth)
            {
                ComplexGuiUtilities.SetActiveIfNotNull(healthbarInstance, true);
                if (healthbarInstance != null)
                {
                    healthbarInstance.BroadcastMessage("updateCompletionStatus", 1f, SendMessageOptions.DontRequireReceiver);
                    if (healthbarInstance.gameObject.transform.Find("lifebar") != null)
                    {
                        healthbarInstance.gameObject.transform.Find("lifebar").renderer.material.color = Color.green;
                    }
                }
            }
        }
    }

    // Picks, by chance, other buildings within the radius stored in
    // GameDataManager's floatConstants "AOE_EXPLOSION_RADIUS" and damages them
    public void AoEExplosion()
    {
        int buildingsDamaged = 0;
        // Every DamagableBuilding under MapManager is a candidate, including this one.
        IEnumerable<DamagableBuilding> buildings = MapManager.Instance.GetComponentsInChildren<DamagableBuilding>();
        var result =
        from b in buildings
        orderby UnityEngine.Random.Range(0f, 1f) 
        select b;

        Debug.Log("AOE TIME!!!");

        // The player is made invincible before any AOE damage is applied.
        PlayerCharacter.Instance.MakeInvincible();
        List<DamagableBuilding> chosenBuildings = new List<DamagableBuilding>();
        // Skips DamagableBuilding_Special and buildings under repair. Each remaining building
        // within range is picked by a random roll, until the configured maximum count is reached.
        foreach (DamagableBuilding d in buildings)
        {
            if (d is DamagableBuilding_Special)
                continue;

            if (d.data.currentBuildingState == BuildingState.REPAIRING)
            {
                continue;
            }

            // This is the squared distance, and it is compared directly against
            // AOE_EXPLOSION_RADIUS. A distance of 0 excludes this building and any building at the
            // same position.
            float distance = Vector3.SqrMagnitude(gameObject.transform.position - d.gameObject.transform.position);
            Debug.Log("Distance is : " + distance);
            if (distance != 0 && distance < GameDataManager.Instance.floatConstants["AOE_EXPLOSION_RADIUS"] && buildingsDamaged < GameDataManager.Instance.floatConstants["AOE_EXPLOSION_MAX_BUILDINGS_DAMAGED"])
            {
                float thebreaks = UnityEngine.Random.Range(0f, 1);
                Debug.Log("ROlled a : " + thebreaks);
                Debug.Log("Needed to roll a : " + (1.0f - GameDataManager.Instance.floatConstants["AOE_EXPLOSION_DAMAGE_CHANCE"] + GameDataManager.Instance.floatConstants["AOE_EXPLOSION_ADDITIONAL_DECREASED_CHANCE"]));
                // A pick needs a roll above 1 - chance + decrease. Example: chance 0.5 and
                // decrease 0.1 give a threshold of 0.6, so roughly 40% of rolls pick the building.
                if (thebreaks > 1 - GameDataManager.Instance.floatConstants["AOE_EXPLOSION_DAMAGE_CHANCE"] + GameDataManager.Instance.floatConstants["AOE_EXPLOSION_ADDITIONAL_DECREASED_CHANCE"])
                {
                    chosenBuildings.Add(d);
                    buildingsDamaged++;
                    Debug.Log("Damaging a building with AOE");
                    Debug.Log(d.data.currentHealth);
                }
            }
        }
        StartCoroutine(handleAOE(chosenBuildings));
    }

    /// <summary>
    /// Damages each chosen building by a fraction of its own starting health and plays an explosion
    /// sound for each hit. Two seconds later it tells the HUD the invasion failed. Example:
    /// starting health 500 with AOE_EXPLOSION_DAMAGE 0.3 deals 150.
    /// </summary>
    public IEnumerator handleAOE(List<DamagableBuilding> buildings)
    {
        foreach (DamagableBuilding building in buildings)
        {
            building.OnTakeDamage(new DamageEvent(DamageEvent.DamageSourceType.ENEMY_NORMAL, name, building.data.startingHealth * GameDataManager.Instance.floatConstants["AOE_EXPLOSION_DAMAGE"], gameObject, gameObject.transform.position));
            SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/largeexplosive", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
        }
        yield return new WaitForSeconds(2.0f);
        HUD.Instance.SendMessage("InvasionFailedEvent", RegimentRunner.Instance.currentInvasion.id, SendMessageOptions.DontRequireReceiver);

    }

    /// <summary>
    /// Waits 0.3 seconds in Sim mode and 1.1 seconds otherwise, then plays the explosion sound and
    /// starts UpdateParticle with the destroy particle allowed.
    /// </summary>
    public IEnumerator DelayedExplode()
    {

        if (MapManager.Instance.CurrentMapMode == MapMode.Sim)
        {
            yield return new WaitForSeconds(0.3f);
        }
        else if (MapManager.Instance.CurrentMapMode == MapMode.Shooting)
        {
            yield return new WaitForSeconds((1.1f));
        }
        else
        {
            yield return new WaitForSeconds(1.1f);
        }

        SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/largeexplosive", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
        StartCoroutine(UpdateParticle(true));

    }

    // for debugging
    public void BlowUp()
    {

        // Zeroing both values puts adjusted health at 0, so OnChangeState can move a working
        // building to DESTROYED.
        data.currentHealth = 0;
        data.bonusHealth = 0;

        OnChangeState();
        UpdateSaveData();
    }

    /// <summary>
    /// Has the parent installable reinstall its own node data, passing two true flags. Nothing
    /// happens without a parent.
    /// </summary>
    public void DestroyBuilding()
    {
        if (ourParentInstallable != null)
        {
            ourParentInstallable.installBuilding(ourParentInstallable.getOurInstallableNodeInstallableData(), true, true);
            DelayedExplode();
        }
    }

    public void FinishClear()
    {
        CompleteBuildingRepairs();
    }

    /// <summary>
    /// Restarts the fire debuff timer on every hit and creates the fire effect only once. The
    /// coroutine is started by name so that StopCoroutine with the same name can stop it.
    /// </summary>
    private void OnFireSet()
    {
        StopCoroutine("OnFireDebuff");

        if (onFireParticle == null)
        {
            onFireParticle = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Particles/FX_BuildingOnFire", true));
            onFireParticle.transform.position = transform.position;
        }

        StartCoroutine("OnFireDebuff");
    }

    /// <summary>
    /// Stops the repeating fire damage and fades the fire effect out.
    /// </summary>
    protected void OnFirePutOut()
    {
        StopCoroutine("OnFireDebuff");
        StartCoroutine(OnRemoveFireParticle());
    }

    /// <summary>
    /// Loops until stopped by name. Each configured interval it subtracts MOLOTOV_DAMAGE and
    /// re-runs OnChangeState, so fire alone can push the building through the damage states to
    /// DESTROYED. It does not request a save.
    /// </summary>
    private IEnumerator OnFireDebuff()
    {
        while (true)
        {
            yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["MOLOTOV_DAMAGE_INTERVAL"]);
            data.currentHealth -= GameDataManager.Instance.integerConstants["MOLOTOV_DAMAGE"];
            OnChangeState();
        }
    }

    /// <summary>
    /// Waits for the added FadeOut to finish before destroying the effect, then clears the
    /// reference so a later OnFireSet creates a new one.
    /// </summary>
    private IEnumerator OnRemoveFireParticle()
    {
        FadeOut particleFade = null;
        if (onFireParticle != null)
        {
            particleFade = onFireParticle.AddComponent<FadeOut>();
        }

        while (particleFade != null)
        {
            yield return null;
        }

        Destroy(onFireParticle);
        onFireParticle = null;
    }

    /// <summary>
    /// Applies a damage event. Before the tutorial is complete, only a hit effect is spawned and
    /// health is unchanged. After it, the building-damage tutorial may be triggered, a hit effect
    /// is placed at the source's x/z and 20 units above this building, the bar timer restarts,
    /// health drops by the event amount, and the state is re-derived and saved.
    /// </summary>
    private void OnTakeDamage(DamageEvent damageEvent)
    {
        float damageAmount = damageEvent.damageAmount;
        Vector3 sourcePosition = damageEvent.damageSourceGameObject.transform.position;
        Vector3 source = new Vector3(sourcePosition.x, transform.position.y + 20, sourcePosition.z);

        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
        {

            GameObject hurtIndicator = Instantiate(ResourceManager.Instance.Load("Prefabs/Effects/FX_MONSTER_BUILDING_DAMAGE", true)) as GameObject;
            // Hit effects are destroyed after 3 seconds in both branches.
            Destroy(hurtIndicator, 3f);
            hurtIndicator.transform.position = transform.position;
        }
        else
        {
            if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILDING_DAMAGE_TUTORIAL) && HUD.Instance != null)
            {
                HUD.Instance.SendMessage("OnTutorialCameraTarget", sourcePosition, SendMessageOptions.DontRequireReceiver);
                HUD.Instance.SendMessage("OnTutorialTriggered", TutorialManager.TUTORIAL_STEPS.BUILDING_DAMAGE_TUTORIAL, SendMessageOptions.RequireReceiver); // show
            }

            GameObject hurtIndicator = Instantiate(ResourceManager.Instance.Load("Prefabs/Effects/FX_MONSTER_BUILDING_DAMAGE", true)) as GameObject;
            Destroy(hurtIndicator, 3f);
            hurtIndicator.transform.position = source;
            timeSinceLastHealthChange = Time.time;
            data.currentHealth -= damageAmount;

            OnChangeState();
            UpdateSaveData();
        }
    }

    /// <summary>
    /// Completes the job and then asks ancestors to save. CompleteBuildingRepairs also requests a
    /// save, so two requests are sent.
    /// </summary>
    private void OnFinishRepair()
    {
        CompleteBuildingRepairs();
        UpdateSaveData();
    }

    /// <summary>
    /// Coin cost scaled by damage taken. Example: fullRepairCost 1000 with discount 0.2 gives 800;
    /// with damage taken 0.5 and reduceRepairCost 0.1 that is 400 - 40 = 360, rounded up to 360.
    /// </summary>
    public int getCurrentRepairCost()
    {
        Building pb = ComplexGuiUtilities.GetComponentOnMeOrInAncestors<Building>(this);
        InstallableData id = pb.ourData;
        float fullCost = id.fullRepairCost - (id.fullRepairCost * GameDataManager.Instance.floatConstants["BUILDING_NOT_DESTROYED_DISCOUNT"]);
        return Mathf.CeilToInt(((fullCost * data.getNormalizedDamageTaken()) - (fullCost * data.getNormalizedDamageTaken() * MapManager.Instance.reduceRepairCost)));
    }

    /// <summary>
    /// Starts a repair and sets its server-time window. A destroyed building pays full time scaled
    /// by damage taken, minus the map's reduction. A damaged building also gets the not-destroyed
    /// discount. Because the first branch sets REPAIRING, the second cannot also run. A
    /// repair_start analytics event is sent when either branch runs, and the parent always enters
    /// repair mode.
    /// </summary>
    public void OnStartRepair()
    {
        bool trackUAnalyticsEvent = false;
        Building pb = ComplexGuiUtilities.GetComponentOnMeOrInAncestors<Building>(this);
        Debug.Log("pb = " + pb);
        Debug.Log("pb.od = " + pb.ourData);
        InstallableData id = pb.ourData;
        float repairTime = 0;
        ComplexGuiUtilities.SetActiveIfNotNull(healthbarInstance, false);
        if (data.currentBuildingState == BuildingState.DESTROYED)
        {
            // Example: fullRepairTime 600, damage taken 0.5 and reduceRepairTime 0.1 give 300 - 30
            // = 270 seconds.
            repairTime = (id.fullRepairTime * data.getNormalizedDamageTaken()) - (id.fullRepairTime * data.getNormalizedDamageTaken() * MapManager.Instance.reduceRepairTime);
            data.currentBuildingState = BuildingState.REPAIRING;
            data.startedRepairAt = WebRequestManager.Instance.ServerTime;
            Debug.Log("repairTime = " + repairTime);
            data.fullyRepairedAt = data.startedRepairAt.AddSeconds(repairTime);
            trackUAnalyticsEvent = true;
            StartCoroutine(UpdateParticle());
            UpdateSaveData();
            MissionManager.Instance.buildingRepaired(ourParentInstallable.currentBuilding.ourData.GetId(), true);
            // The repair-complete notification is rescheduled for the newly computed remaining
            // time.
            NotificationManager.Instance.RestartNotification(TimeUntilRepaired, NotificationManager.NOTIFICATION_TYPE.REPAIR_COMPLETE);
        }
        if (data.isDamaged() && data.currentBuildingState != BuildingState.REPAIRING)
        {
            // Example: the same 600, 0.5 and 0.1 with a discount of 0.2 give 300 - (30 + 60) = 210
            // seconds.
            repairTime = (id.fullRepairTime * data.getNormalizedDamageTaken()) - ((id.fullRepairTime * data.getNormalizedDamageTaken() * MapManager.Instance.reduceRepairTime) + (id.fullRepairTime * data.getNormalizedDamageTaken() * GameDataManager.Instance.floatConstants["BUILDING_NOT_DESTROYED_DISCOUNT"]));
            data.currentBuildingState = BuildingState.REPAIRING;
            data.startedRepairAt = WebRequestManager.Instance.ServerTime;
            data.fullyRepairedAt = data.startedRepairAt.AddSeconds(repairTime);
            StartCoroutine(UpdateParticle());
            UpdateSaveData();
            MissionManager.Instance.buildingRepaired(ourParentInstallable.currentBuilding.ourData.GetId(), true);
            trackUAnalyticsEvent = true;
            NotificationManager.Instance.RestartNotification(TimeUntilRepaired, NotificationManager.NOTIFICATION_TYPE.REPAIR_COMPLETE);
        }

        if(trackUAnalyticsEvent)
        {
          object[] displayName = { id };
          // The cost is computed after the state change. It does not depend on the state, only on
          // the data's damage taken.
          int repairCost = getCurrentRepairCost();
          string repairTypeText = string.Empty;
          if(id.buildingType == Building.BUILDING_TYPE.TURRET)
          {
            repairTypeText = "turret";
          }
          else
          {
            repairTypeText = "building";
          }
            Dictionary<string, object> analyticsDataDictionary = new Dictionary<string, object> {
                    { "location", ourParentInstallable.LocationName },
                    { "district", ourParentInstallable.MapName },
                    { "coins", -repairCost},
                    { "repair_name", findParentBuildingName() },
                    { "repair_type", repairTypeText}
                };

                UnityAgapPlugin.Instance.SendGeneralEvent("repair_start", displayName, analyticsDataDictionary);
        }


        ourParentInstallable.ShiftToRepair();

    }

    /// <summary>
    /// Starts clearing when the building is DESTROYED or its building type is RUBBLE_START. The
    /// clear always takes the building's full fullRepairTime, unscaled by damage. It also sends a
    /// construction_start analytics event with the brick price, the coin text from the first cost
    /// popup found, and one rubble flag per building on the map.
    /// </summary>
    public void OnStartRubbleClear()
    {
        SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/ui_build_repair", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
        Building pb = root.GetComponentInChildren<Building>();

        if (data.currentBuildingState == BuildingState.DESTROYED || pb.ourData.buildingType == Building.BUILDING_TYPE.RUBBLE_START)
        {
            InstallableData id = pb.ourData;
            data.currentBuildingState = BuildingState.CLEARING_RUBBLE;
            float clearTime = pb.ourData.fullRepairTime;
            data.startedRepairAt = WebRequestManager.Instance.ServerTime;
            data.fullyRepairedAt = data.startedRepairAt.AddSeconds(clearTime);

            PersistantStateDataMapper dataMapper = PlayerStateManager.Instance.GetDataMapper();

            // Build the event arguments.
            object[] displayName = { id, dataMapper };

            Dictionary<string, object> analyticsDataDictionary = new Dictionary<string, object> {
                    { "location", ourParentInstallable.LocationName },
                    { "district", ourParentInstallable.MapName },
                    { "bricks", -id.bricksPrice },
                    { "construction_type", "rubble"},
                };

            // Add the coins difference.
            ClearRubblePopup clearRubblePopup = ClearRubblePopup.Instance;
            // The coin figure is read from the first popup found: ClearRubblePopup, then
            // BuildingContextPopup, then BuildingContextHUD. If none exists, the key is left out.
            if (clearRubblePopup != null)
            {
                analyticsDataDictionary.Add("coins", clearRubblePopup.clearCostText.Text);
            }
            else
            {
                BuildingContextPopup bcPopup = GameObject.FindObjectOfType(typeof(BuildingContextPopup)) as BuildingContextPopup;
                if (bcPopup != null)
                {
                    analyticsDataDictionary.Add("coins", bcPopup.clearCostText.Text);
                }
                else
                {
                    BuildingContextHUD bcHUD = GameObject.FindObjectOfType(typeof(BuildingContextHUD)) as BuildingContextHUD;
                    if (bcHUD != null)
                    {
                        analyticsDataDictionary.Add("coins", bcHUD.clearCostText.Text);
                    }
                }
            }

            List<bool> isRubble = new List<bool>();
            foreach (Building b in MapManager.Instance.GetComponentsInChildren<Building>())
            {
                isRubble.Add(b.isRubble());
            }

            DataChanged();
            // The rubble flags are stored under a key built from the map name, in the order
            // GetComponentsInChildren returns the buildings.
            analyticsDataDictionary.Add(ourParentInstallable.MapName + "_rubble", isRubble);
            
            Debug.Log("building is: " + id.id);
            UnityAgapPlugin.Instance.SendGeneralEvent("construction_start", displayName, analyticsDataDictionary);
            UpdateSaveData();
            StartCoroutine(UpdateParticle());
        }
    }

    /// <summary>
    /// Starts construction unless it is already constructing or finished. The building's
    /// constructionTime is used, with a construction time of 0 falling back to the
    /// DEFAULT_BUILD_TIME constant. The job window, state checks, save and particle refresh follow
    /// the same pattern as the other timed jobs.
    /// </summary>
    public void OnConstructionStart()
    {

        Building pb = root.GetComponentInChildren<Building>();

        if (data.currentBuildingState != BuildingState.CONSTRUCTING && data.currentBuildingState != BuildingState.FINISHED_CONSTRUCTING)
        {
            InstallableData id = pb.ourData;
            data.currentBuildingState = BuildingState.CONSTRUCTING;
            float constructTime;
            if (id.constructionTime != 0f)
            {
                constructTime = id.constructionTime;
            }
            else
            { 
                constructTime = GameDataManager.Instance.floatConstants["DEFAULT_BUILD_TIME"];
            }

            data.startedRepairAt = WebRequestManager.Instance.ServerTime;
            data.fullyRepairedAt = data.startedRepairAt.AddSeconds(constructTime);
            DataChanged();
            UpdateSaveData();
            StartCoroutine(UpdateParticle());
        }
    }

    /// <summary>
    /// Adjusted health including the bonus. Once a building is destroyed, currentHealth equals
    /// minus bonusHealth, so this returns 0.
    /// </summary>
    public float getCurrentHealth()
    {
        return data.currentHealth + data.bonusHealth;
    }


}
