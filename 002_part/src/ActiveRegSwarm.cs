/*
 * Spawns one encounter's enemies over time around a point. Initialize sets the encounter size,
 * enemy list and post-spawn wait, and may flag minibosses as ranged. The caller then uses
 * OnFeedSpawner to move counts from a shared quota into this swarm's queue, and OnSpawnUpdate each
 * tick to turn queued counts into spawners placed along a Fermat spiral, skipping spots that
 * overlap geometry. Initialize must run before either method.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActiveRegSwarm : MonoBehaviour
{
    public LayerMask layersToCheckForClearance;

    public RegSwarmData regData;

    private float timeSinceSpawn = 0f;

    private int spawnedCount = 0;
    private int readyToSpawnCount = 0;
    private float elapsedTimeAfter = 0;
    private float waitTimeAfter = 0;
    private List<EnemyData> enemiesToSpawn;
    private int iteration = 0;

    public GameObject spawnerPrefab;
    private float minSpawnInterval = 0.1f;
    private float spacing = 23f;

    private int encounterSize;

    private void Awake()
    {
        if(MapManager.Instance != null)
        {
            if(MapManager.Instance.useBoats)
            {
                // With boats, the spiral spacing and clearance radius grow from 23 to 80.5 units.
                spacing *= 3.5f;
            }
        }

        spawnerPrefab = ResourceManager.Instance.Load("Prefabs/SpawnEffect", true) as GameObject;
        //fail safe, make sure we hitting something in the environment
        if (layersToCheckForClearance == 0)
        {
            // The CheckSphere clearance test uses this mask; an empty mask would match nothing, so
            // every spot would pass.
            layersToCheckForClearance = 1 << LayerMask.NameToLayer("Default");
        }
    }

    public void Initialize(RegSwarmData myData)
    {
        this.regData = myData;
        // The spiral index is pre-incremented before use, so the first spawn uses point centerArea
        // + 1.
        this.iteration = this.regData.centerArea;
        this.waitTimeAfter = this.regData.GetATimePeriod();
        this.spawnedCount = 0;
        this.readyToSpawnCount = 0;
        this.elapsedTimeAfter = 0;
        this.timeSinceSpawn = 0;
        this.encounterSize = myData.GetACount();
        // OnSpawnUpdate indexes this list by spawnedCount, so it must hold at least encounterSize
        // entries.
        enemiesToSpawn = GameDataManager.Instance.GetEncounter(regData.encounterId, MapManager.Instance.name, encounterSize, this.regData.maxEnemyIDs);

        // Each miniboss may become ranged only while RegimentRunner's global ranged count is under
        // its maximum and a 0–99 roll beats the percent chance. Each flag bumps that count, so
        // later entries see it.
        if (AccountManager.Instance.Level > GameDataManager.Instance.integerConstants["MIN_LEVEL_MINIBOSS_RANGE"] && MapManager.Instance.currentInvasion.getInvasionData().invasionType != InvasionData.InvasionType.TEMPLAR_FAIRE)
        {
            for (int i = 0; i < enemiesToSpawn.Count; i++)
            {
                if (enemiesToSpawn[i].enemyType.ToLower().Contains("miniboss") && RegimentRunner.Instance.grabCurrentRangedEnemies() < GameDataManager.Instance.integerConstants["MAX_RANGED_ENEMIES"] && Random.Range(0, 100) < GameDataManager.Instance.floatConstants["PERCENT_CHANCE_RANGED_ENEMY"])
                {
                    Debug.LogError(enemiesToSpawn[i].enemyType + " : " + enemiesToSpawn[i]);
                    enemiesToSpawn[i].isRanged = true;
                    RegimentRunner.Instance.updateRangedEnemies(1);
                }
            }
        }
    }

    void Start()
    {
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;
    }

    //Returns true if we're done feeding this active file
    public bool OnFeedSpawner(ref int spawnQuota, int cap)
    {
        //test tool override, if cap is 0, don't spawn anything
        if (cap == 0)
        {
            // Shrinks the encounter to what is already spawned or queued, so nothing more is drawn
            // from the quota and OnSpawnUpdate can finish.
            encounterSize = spawnedCount + readyToSpawnCount;
            return false;
        }
        //how many will this spawner need
        int requiredSpawns = (this.encounterSize - (spawnedCount + readyToSpawnCount) );

        //did we hit our cap
        if (cap < requiredSpawns) 
        {
            requiredSpawns = cap;
        }

        //try to dip into our quota
        if (spawnQuota >= requiredSpawns)
        {
            // Quota is taken all or nothing. Example: encounter 10, 2 spawned, 3 queued needs 5,
            // and cap 4 lowers that to 4. Quota 6 queues 4 and leaves 2, but quota 3 takes nothing
            // this call.
            spawnQuota -= requiredSpawns;
            readyToSpawnCount += requiredSpawns;
        }

        //did we hit our goal
        if (spawnedCount + readyToSpawnCount == encounterSize)
                return true;

        //We did not hit our goal yet, return false to check again next cycle
        return false;
    }

    //returns true while we have things to do
    public bool OnSpawnUpdate(float deltaTime)
    {
        // A blocked spot leaves the timer running and still advances iteration, so the next tick
        // retries at the next spiral point without waiting again.
        this.timeSinceSpawn += deltaTime;
        if (readyToSpawnCount > 0 && this.timeSinceSpawn >= minSpawnInterval)
        {
            this.transform.localPosition = ComplexGuiUtilities.fermatSpiral(++iteration, spacing); 

            //check that we have room
            if (!Physics.CheckSphere(this.transform.position, spacing, layersToCheckForClearance.value))
            {
                GameObject spawner = GameObject.Instantiate(spawnerPrefab, this.transform.position, this.transform.rotation) as GameObject;
                spawner.transform.parent = RegimentRunner.Instance.spawnRoot;

                // Prefabs are cached by id on RegimentRunner, so each is loaded once and shared
                // across swarms.
                if(!RegimentRunner.Instance.enemyPrefabsById.ContainsKey(enemiesToSpawn[spawnedCount].id))
                {
                    RegimentRunner.Instance.enemyPrefabsById[enemiesToSpawn[spawnedCount].id] = ResourceManager.Instance.Load("Prefabs/Characters/" + enemiesToSpawn[spawnedCount].prefabLocation, true) as GameObject;
                }

                spawner.GetComponent<EnemySpawner>().Initialize(RegimentRunner.Instance.enemyPrefabsById[enemiesToSpawn[spawnedCount].id], 1, enemiesToSpawn[spawnedCount], !regData.isRegiment, MapManager.Instance.useBoats);
                ++spawnedCount;
                --readyToSpawnCount;
                this.timeSinceSpawn = 0.0f;
            }
        }
        else if(this.spawnedCount >= encounterSize)
        {
            this.elapsedTimeAfter += deltaTime;
        }
        // Returns true until all are spawned and waitTimeAfter seconds have since accumulated.
        return !((this.spawnedCount >= this.encounterSize) && (this.elapsedTimeAfter >= this.waitTimeAfter));
    }

    protected void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;

        Vector3 dir = transform.forward * 10f;
        Vector3 pos = transform.position;
        for (int i = 0; i < this.encounterSize - spawnedCount; ++i)
        {
            Gizmos.DrawLine(pos, pos + dir);
            pos += transform.right * 5f;
        }


    }
}
