/*
 * Periodically drops supply crates near the building it is attached to. Start caches nearby spawn
 * points, loads the building's droppable list and weights, and sets a fixed drop interval from the
 * map's supply time. StartUpDroppables starts the dropTimer coroutine only while the child
 * DamagableBuilding is working. The coroutine waits a random interval and then calls SupplyDrop if
 * CanDrop is true, clearing the flag first. CanDrop is the shared gate: SupplyDrop sets it back to
 * true on each early exit, and ItemPickedUp sets it when a pickup that holds a reference to this
 * component is collected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SupplyBuilding : MonoBehaviour {

    private InstallableData installableData;

    /// <summary>
    /// Lower bound in seconds of the wait between drops. Start sets it, and each drop then
    /// overwrites it with the value of the droppable that was chosen.
    /// </summary>
    public float minDropTime;
    public float maxDropTime;

    /// <summary>
    /// Only OnDrawGizmos reads this list, because DropWeapon and SupplyDrop each declare a local
    /// spawnPoints list that hides it.
    /// </summary>
    private List<Vector3> spawnPoints = new List<Vector3>();

    private float secondsToDrop = 5;

    /// <summary>
    /// Gate read by dropTimer: a drop is attempted only while this is true, and the timer clears it
    /// before calling SupplyDrop.
    /// </summary>
    public bool CanDrop;

    /// <summary>
    /// Kept parallel to dropables, so index i in this list holds the weight of dropables[i].
    /// </summary>
    private List<float> dropableWeight = new List<float>();
    private List<DroppableData> dropables = new List<DroppableData>();

    // Use this for initialization
    private void Start () {

        // Asks for five points between 250 and 300 units from the building, which are then only
        // drawn as gizmos.
        spawnPoints = RegimentRunner.Instance.GetValidSpawnPoints(5, transform.position, 250.0f, 300.0f, 0.0f);

        Building buildingComponent = GetComponent<Building>();

        // This is set before the null checks below, so the gate stays open even when setup fails.
        CanDrop = true;

        if (buildingComponent == null) {
            Debug.LogError("SupplyBuilding on prefab: " + name + " doesn't have a building script attached.");
            return;
        }

        installableData = buildingComponent.ourData;
        if (installableData == null) {
            Debug.LogError("SupplyBuilding on prefab: " + name + "doesn't installable data");
            return;
        }

        // The droppables table is indexed by the building data's dropResource, and the weight list
        // is rebuilt to match it one-to-one.
        dropables = GameDataManager.Instance.droppables[GetComponent<Building>().ourData.dropResource];
        dropableWeight = new List<float>();
        for (int i = 0; i < dropables.Count; i++) {
            dropableWeight.Add(dropables[i].weight);
        }

        // Both bounds are set to the same value, so the first interval is fixed until a drop
        // supplies its own bounds.
        minDropTime = MapManager.Instance.SupplyTime;
        maxDropTime = MapManager.Instance.SupplyTime;
	}

    /// <summary>
    /// Each call made while the building works starts another dropTimer coroutine. Stop ends every
    /// coroutine on this component.
    /// </summary>
    public void StartUpDroppables() {

        DamagableBuilding dmgBuilding = GetComponentInChildren<DamagableBuilding>();
        if (dmgBuilding.IsWorking == true) {
            CanDrop = true;
            minDropTime = MapManager.Instance.SupplyTime;
            maxDropTime = MapManager.Instance.SupplyTime;
            StartCoroutine("dropTimer");
        }
    }

    public void OnMissionStarted() {
    }

    public void OnMissionEnded() {
    }

    public void Stop() {
        this.StopAllCoroutines();
    }

    /// <summary>
    /// Each loop waits a random interval and then tries one drop. It runs until Stop or
    /// StopAllCoroutines ends it.
    /// </summary>
    private IEnumerator dropTimer() {

        List<float> weights = new List<float>();
        List<int> selection = new List<int>();

        // SUPPLIES_DROPPED is read as comma-separated "int;float" pairs, for example
        // "1;0.5,2;0.5". A malformed pair makes int.Parse or float.Parse throw, which ends the
        // coroutine before the loop starts.
        string[] stringWeights = GameDataManager.Instance.stringConstants["SUPPLIES_DROPPED"].Split(new[]{ ',' });

        foreach(string stringWeight in  stringWeights) {
            string[] selectionAndWeight = stringWeight.Split( new[]{ ';' });
            selection.Add(int.Parse(selectionAndWeight[0]));
            weights.Add(float.Parse(selectionAndWeight[1]));
        }
        
        while (true) {
            // Both bounds are cut by the same fraction. For example, with min and max at 30 and
            // fasterSupplyDrop at 0.2, the wait is 30 - 6 = 24 s. When min equals max, the wait is
            // fixed.
            secondsToDrop = UnityEngine.Random.Range(minDropTime - (minDropTime * MapManager.Instance.fasterSupplyDrop), maxDropTime - (maxDropTime * MapManager.Instance.fasterSupplyDrop));

            yield return new WaitForSeconds(secondsToDrop);
            // While a drop is outstanding, CanDrop stays false, so the tick is skipped and the
            // loop simply waits again.
            if (CanDrop) {
                CanDrop = false;
                SupplyDrop();
            }
        }
    }

    private void OnDrawGizmos() {
        // Draws a red X, 20 units across on x and z, at each cached spawn point.
        foreach (Vector3 point in spawnPoints) {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(new Vector3(point.x - 10, point.y, point.z - 10), new Vector3(point.x + 10, point.y, point.z + 10));
            Gizmos.DrawLine(new Vector3(point.x - 10, point.y, point.z + 10), new Vector3(point.x + 10, point.y, point.z - 10));
        }
    }

    /// <summary>
    /// Puts one random unlocked weapon in a crate at the first of two valid points, then takes the
    /// next drop interval from the droppable whose id equals the building's dropResource. Nothing
    /// happens if no weapon is unlocked.
    /// </summary>
    public void DropWeapon() {
        string weaponID = DravotixManager.Instance.GetRandomUnlockedWeapon();
        if (!string.IsNullOrEmpty(weaponID)) {
            float minDistance = GameDataManager.Instance.floatConstants["MIN_INIT_SUPPLY_SPAWN_DISTANCE"];
            float maxDistance = GameDataManager.Instance.floatConstants["MAX_INIT_SUPPLY_SPAWN_DISTANCE"];
            List<Vector3> spawnPoints = RegimentRunner.Instance.GetValidSpawnPoints(2, transform.position, minDistance, maxDistance, 0.0f);
            WeaponData weaponData = GameDataManager.Instance.weapons[weaponID];
            // The weapon object is created at (500,500,500), away from play. SupplyCrate moves it
            // to the crate two seconds after Drop.
            GameObject weaponTracker = (GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/WeaponDrop", true), new Vector3(500, 500, 500), Quaternion.identity);
            RewardWeapon reward = weaponTracker.GetComponent<RewardWeapon>();
            reward.weaponId = weaponData.id;
            reward.energyRemaining = weaponData.energy; // Set original energy in case player doesn't pick up
            reward.canBePulled = false;

            GameObject supplyCrate = (GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), spawnPoints[0], Quaternion.identity);
            supplyCrate.GetComponentInChildren<SupplyCrate>().contains = weaponTracker;
            supplyCrate.GetComponentInChildren<SupplyCrate>().Drop();
            // The position is set again after Drop, but Drop's coroutine reads the crate position
            // only after its wait, so the payload lands at spawnPoints[0].
            supplyCrate.transform.position = spawnPoints[0];

            DroppableData policyDrop = null;
            for (int i = 0; i < dropables.Count; i++) {
                if (dropables[i].id == GetComponent<Building>().ourData.dropResource) {
                    policyDrop = dropables[i];
                }
            }

            minDropTime = policyDrop.minDropTime;
            maxDropTime = policyDrop.maxDropTime;
        }
    }

    /// <summary>
    /// Every early return that sets CanDrop back to true lets the next timer tick try again; the
    /// truck return does so too.
    /// </summary>
    public void SupplyDrop() {

        // Drops are held back until the tutorial is complete. Reopening the gate lets the next
        // tick try again.
        if (!TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)) {
            CanDrop = true;
            return;
        }

        DroppableData info = null;
        
        // The list and weights are rebuilt on every drop, so the selection uses the current data
        // for this building's dropResource.
        dropables = GameDataManager.Instance.droppables[GetComponent<Building>().ourData.dropResource];
        dropableWeight = new List<float>();
        for (int i = 0; i < dropables.Count; i++) {
            dropableWeight.Add(dropables[i].weight);
        }

        // The weighted pick uses the parallel lists. Heavier weights are chosen more often.
        info = ComplexGuiUtilities.GetWeightedSelection(dropableWeight, dropables);

        // The next interval comes from the chosen item even when it is NOTHING, so an empty roll
        // still costs a full wait.
        minDropTime = info.minDropTime;
        maxDropTime = info.maxDropTime;

        if (info.supplyType == SUPPLY_TYPE.NOTHING) {
            CanDrop = true;
            return;
        }

        // The prefab path is built from the droppable's resource name. Initialize receives the
        // DroppableData, and a missing receiver is allowed.
        GameObject newDroppable = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Supplies/" + info.resource);
        newDroppable.SendMessage("Initialize", info, SendMessageOptions.DontRequireReceiver);
        newDroppable.transform.parent = MapManager.Instance.droppablesRoot;
        newDroppable.transform.localPosition = Vector3.zero;

        switch (info.supplyType) {
            case SUPPLY_TYPE.FIRST_AID:
                newDroppable.GetComponent<RewardHealth>().healthToGive = info.bonusValue;
                break;
            case SUPPLY_TYPE.ENERGY:
                // bonusValue is a percentage and is stored as a fraction. For example, 25 becomes
                // 0.25.
                newDroppable.GetComponent<RewardEnergy>().energyPercentToGive = info.bonusValue / 100.0f;
                break;
            case SUPPLY_TYPE.WEAPONS:
                string weaponID = null;
                // The specification is compared in upper case. A value other than MELEE, RANGED or
                // ANY leaves weaponID null, which takes the abort path below.
                switch (info.specification.ToUpper()) {
                    case "MELEE":
                        weaponID = DravotixManager.Instance.GetRandomUnlockedWeaponOfType(true);
                        break;
                    case "RANGED":
                        weaponID = DravotixManager.Instance.GetRandomUnlockedWeaponOfType(false);
                        break;
                    case "ANY":
                        weaponID = DravotixManager.Instance.GetRandomUnlockedWeapon();
                        break;
                }
                // When no matching weapon is unlocked, the created object is destroyed and the
                // gate is reopened.
                if (string.IsNullOrEmpty(weaponID)) {
                    Destroy(newDroppable);
                    CanDrop = true;
                    return;
                }
                WeaponData weaponData = GameDataManager.Instance.weapons[weaponID];
                RewardWeapon reward = newDroppable.GetComponent<RewardWeapon>();
                reward.weaponId = weaponData.id;
                reward.energyRemaining = weaponData.energy; // Set original energy in case player doesn't pick up
                break;
        }

        float minDistance = GameDataManager.Instance.floatConstants["MIN_INIT_SUPPLY_SPAWN_DISTANCE"];
        float maxDistance = GameDataManager.Instance.floatConstants["MAX_INIT_SUPPLY_SPAWN_DISTANCE"];
        List<Vector3> spawnPoints = RegimentRunner.Instance.GetValidSpawnPoints(2, transform.position, minDistance, maxDistance, 0.0f);

        // The truck count is raised first and then checked. If it is now above one, the increment
        // is undone and the drop aborts, so a second truck is not spawned while one is counted. A
        // truck always appears at a fixed offset of (45, 20, 240) from the building.
        if (info.resource.Contains("Truck")) {
            RegimentRunner.Instance.updateNumTrucks(1);
            spawnPoints[0] = new Vector3(this.transform.position.x + 45f, this.transform.position.y + 20f, this.transform.position.z + 240f);
            if (RegimentRunner.Instance.grabNumTrucks() > 1) {
                RegimentRunner.Instance.updateNumTrucks(-1);
                Destroy(newDroppable);
                CanDrop = true;
                return;
            }
        }
        // The crate is spawned at the first point. The payload waits at droppablesRoot's origin
        // until the crate moves it.
        if (newDroppable != null && spawnPoints.Count > 0) {
            GameObject supplyCrate = (GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), spawnPoints[0], Quaternion.identity);
            supplyCrate.transform.parent = MapManager.Instance.droppablesRoot;
            supplyCrate.GetComponentInChildren<SupplyCrate>().contains = newDroppable;
            supplyCrate.GetComponentInChildren<SupplyCrate>().Drop();
            supplyCrate.transform.position = spawnPoints[0];
            // The holder is removed after 50 s. SupplyCrate also destroys its root 4.5 s after
            // delivering the payload.
            Destroy(supplyCrate, 50f);
            // The back-reference lets the pickup call ItemPickedUp, which reopens the drop gate.
            if (newDroppable.GetComponentInChildren<RewardPickup>()) {
                newDroppable.GetComponentInChildren<RewardPickup>().sBuilding = this;
            }


            //DOUBLE DROPS
            if (info.supplyType == SUPPLY_TYPE.ENERGY && MapManager.Instance.bonusEnergyDrop > 0 && spawnPoints.Count > 1) {
                // Range(0, 100) yields 0 to 99. With a threshold of 70, rolls 71 to 99 pass, which
                // is a 29% chance.
                int doubleDrop = UnityEngine.Random.Range(0, 100);
                if (doubleDrop > GameDataManager.Instance.integerConstants["EXTRA_ENERGY_DROP_THRESHOLD"]) {
                    Debug.Log("Dropping number 2");
                    GameObject newDroppable2 = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Supplies/" + info.resource);
                    newDroppable2.SendMessage("Initialize", info, SendMessageOptions.DontRequireReceiver);
                    newDroppable2.transform.parent = MapManager.Instance.droppablesRoot;
                    newDroppable2.transform.localPosition = Vector3.zero;


                    GameObject supplyCrate2 = (GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), spawnPoints[0], Quaternion.identity);
                    supplyCrate2.transform.parent = MapManager.Instance.droppablesRoot;
                    supplyCrate2.GetComponentInChildren<SupplyCrate>().contains = newDroppable2;
                    supplyCrate2.GetComponentInChildren<SupplyCrate>().Drop();
                    // The second crate is moved to the second spawn point.
                    supplyCrate2.transform.position = spawnPoints[1];
                    Destroy(supplyCrate2, 50f);
                } else {
                    Debug.LogWarning("We failed the roll");
                }
            }
            // The extra weapon is any unlocked weapon, whatever the specification of the first
            // drop.
            if (info.resource == "WeaponDrop" && MapManager.Instance.bonusWeaponDrop > 0 && spawnPoints.Count > 1) {
                Debug.Log("Dropping an extra wepon");
                int doubleDrop = UnityEngine.Random.Range(0, 100);
                if (doubleDrop > GameDataManager.Instance.integerConstants["EXTRA_WEAPON_DROP_THRESHOLD"]) {
                    string weaponID = DravotixManager.Instance.GetRandomUnlockedWeapon();
                    if (!string.IsNullOrEmpty(weaponID)) {
                        WeaponData weaponData = GameDataManager.Instance.weapons[weaponID];
                        GameObject weaponTracker = (GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/WeaponDrop", true), new Vector3(500, 500, 500), Quaternion.identity);
                        RewardWeapon reward = weaponTracker.GetComponent<RewardWeapon>();
                        reward.weaponId = weaponData.id;
                        reward.energyRemaining = weaponData.energy; // Set original energy in case player doesn't pick up
                        reward.canBePulled = false;

                        GameObject supplyCrate2 = (GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), spawnPoints[0], Quaternion.identity);
                        supplyCrate2.GetComponentInChildren<SupplyCrate>().contains = weaponTracker;
                        supplyCrate2.GetComponentInChildren<SupplyCrate>().Drop();
                        supplyCrate2.transform.position = spawnPoints[1];
                    }
                }
            }
            // The extra health drop reuses the same DroppableData and has its own threshold roll.
            if (info.resource == "HealthDrop" && MapManager.Instance.bonusHealthDrop > 0 && spawnPoints.Count > 1) {
                int doubleDrop = UnityEngine.Random.Range(0, 100);
                if (doubleDrop > GameDataManager.Instance.integerConstants["EXTRA_HEALTH_DROP_THRESHOLD"]) {
                    Debug.Log("Dropping number 2");
                    GameObject newDroppable2 = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Supplies/" + info.resource);
                    newDroppable2.SendMessage("Initialize", info, SendMessageOptions.DontRequireReceiver);
                    newDroppable2.transform.parent = MapManager.Instance.droppablesRoot;
                    newDroppable2.transform.localPosition = Vector3.zero;

                    GameObject supplyCrate2 = (GameObject)Instantiate(ResourceManager.Instance.Load("Prefabs/Supplies/supply_drop_holder", true), spawnPoints[0], Quaternion.identity);
                    supplyCrate2.transform.parent = MapManager.Instance.droppablesRoot;
                    supplyCrate2.GetComponentInChildren<SupplyCrate>().contains = newDroppable2;
                    supplyCrate2.GetComponentInChildren<SupplyCrate>().Drop();
                    supplyCrate2.transform.position = spawnPoints[0];
                    Destroy(supplyCrate2, 50f);

                }
            }
        }
    }

    /// <summary>
    /// Reopens the gate, so the next timer tick can drop again.
    /// </summary>
    public void ItemPickedUp() {
        Debug.Log("Picked up the supply Item");
        CanDrop = true;
    }
}
