/*
 * Drives a citizen on a NavMeshAgent. Awake reads its walk and flee speeds and its wander and idle
 * time ranges from the float constants table, then Start begins an endless wander loop.
 * OnRunForCover stops that loop, speeds up, tells the child animator to flee, heads for the
 * nearest escape point and shrinks out of sight there. OnReturnToStreets shows it again, regrows
 * it and restarts wandering. The wander coroutine is started and stopped by its string name, which
 * StopCoroutine needs in order to find it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/* 
 * This is the MonoBehaviour attached to the CitizenDravotix prefab instance
 */
public class CitizenDravotix : MonoBehaviour
{
    public float distanceThreshold = 40f;

    private float wanderMinTime;
    private float wanderMaxTime;
    private float idleMinTime;
    private float idleMaxTime;
    /// <summary>
    /// Both speed defaults are overwritten in Awake from the constants table.
    /// </summary>
    private float fleeSpeed = 150f;
    private float wanderingSpeed = 30f;

    private PlayerConfig myConfig;
    private NavMeshAgent myAgent;
    private CitizenDravotixAnimator myCKA;

    private string myName;

    private void Awake()
    {
        myConfig = GetComponent<PlayerConfig>();
        myAgent = GetComponent<NavMeshAgent>();
        myCKA = GetComponentInChildren<CitizenDravotixAnimator>();

        // GameData.kreons is not set at this point :(
        wanderingSpeed = GameDataManager.Instance.floatConstants[ "CITIZEN_DRAVOTIX_WALK_SPEED" ];
        fleeSpeed = GameDataManager.Instance.floatConstants[ "CITIZEN_DRAVOTIX_FLEE_SPEED" ];
        wanderMinTime = GameDataManager.Instance.floatConstants[ "CITIZEN_DRAVOTIX_WANDERING_TIME_MIN" ];
        wanderMaxTime = GameDataManager.Instance.floatConstants[ "CITIZEN_DRAVOTIX_WANDERING_TIME_MAX" ];
        idleMinTime = GameDataManager.Instance.floatConstants[ "CITIZEN_DRAVOTIX_IDLE_TIME_MIN" ];
        idleMaxTime = GameDataManager.Instance.floatConstants[ "CITIZEN_DRAVOTIX_IDLE_TIME_MAX" ];
    }

    private void Initialize(string chosenId)
    {
        DravotixBuild build = new DravotixBuild(chosenId);
        myConfig.ConfigureDravotix(build);
        // myName stays null until this runs, so the name button would show nothing before it.
        myName = GameDataManager.Instance.kreons[build.character_id].displayName;
    }

    private void Start()
    {
        SetSpeeds(wanderingSpeed);
        StartCoroutine("DoWandering");
    }

    private void OnRunForCover()
    {
        StopCoroutine("DoWandering");
        SetSpeeds(fleeSpeed);
        myCKA.SetFlee(true);
        // If escapePointRoot is null or has no children, closest stays Vector3.zero and the agent
        // heads for the world origin.
        float minDist = float.MaxValue;
        Vector3 closest = Vector3.zero;

        // O(N), where N = |MapManager.Instance.escapePointRoot|
        if (MapManager.Instance.escapePointRoot != null)
        {
            foreach (Transform t in MapManager.Instance.escapePointRoot)
            {
                // Straight-line distance picks the escape point, not path length over the navmesh.
                float dist = (t.position - transform.position).magnitude;
                if (dist < minDist)
                {
                    closest = t.position;
                    minDist = dist;
                }
            }
        }
        myAgent.SetDestination(closest);
        // Runs alongside the agent's travel and waits for arrival within distanceThreshold before
        // shrinking.
        StartCoroutine(ShrinkAtDestination(closest));
    }

    private void OnReturnToStreets()
    {
        SetSpeeds(wanderingSpeed);
        StartCoroutine("GrowAndGo");
    }

    private void SetSpeeds(float baseSpeed)
    {
        float acceleration_time = 0.5f;
        myAgent.speed = baseSpeed;
        // Reaches full speed in half a second, e.g. a base speed of 30 gives an acceleration of
        // 60.
        myAgent.acceleration = baseSpeed / acceleration_time;
    }

    // try to roam aimlessly
    private IEnumerator DoWandering()
    {        
        while (true)
        {
            myAgent.SetDestination(RegimentRunner.Instance.GetUntargetedSpawnPoint());
            // Walks toward the chosen point for a random time, whether or not it arrives, then
            // stops and idles.
            yield return new WaitForSeconds(Random.Range(wanderMinTime, wanderMaxTime));
            myAgent.Stop();
            yield return new WaitForSeconds(Random.Range(idleMinTime, idleMaxTime));
        }
    }

    // shrink to a point until disappear
    private IEnumerator ShrinkAtDestination(Vector3 destination)
    {        
        // Compares squared values to skip a square root, e.g. a threshold of 40 tests against
        // 1600.
        while ( (destination - transform.position).sqrMagnitude > distanceThreshold*distanceThreshold )
        {
            yield return new WaitForEndOfFrame();
        }
        
        int stepLimit = 30;
        for (int step = 0; step < stepLimit; step++)
        {
            // Scale goes from 30/30 down to 1/30 and never reaches zero, so the renderers are
            // disabled afterwards to hide it.
            float factor = (float)(stepLimit-step) / (float)stepLimit; // use to lerp to 0 over time
            transform.localScale = factor*Vector3.one;
            yield return new WaitForEndOfFrame();
        }
        foreach (Renderer ren in GetComponentsInChildren<Renderer>())
        {
            ren.enabled = false;
        }
    }
    
    // reappear by growing back to full size, then wander again
    private IEnumerator GrowAndGo()
    {        
        foreach (Renderer ren in GetComponentsInChildren<Renderer>())
        {
            ren.enabled = true;
        }
        int stepLimit = 30;
        for (int step = 1; step <= stepLimit; step++)
        {
            // Counting from 1 to 30 makes the last frame land exactly on full scale, 30/30 = 1.
            float factor = (float)(step) / (float)stepLimit; // use to lerp to 1 over time
            transform.localScale = factor*Vector3.one;
            yield return new WaitForEndOfFrame();
        }
        myCKA.SetFlee(false);
        StartCoroutine("DoWandering");
    }

    private void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_nameShow":
                // Only a MapCustomizationHud can show the name, but the reaction and the stop
                // below run on any HUD.
                if (HUD.Instance != null && HUD.Instance is MapCustomizationHud)
                {
                    (HUD.Instance as MapCustomizationHud).ShowDravotixName(myName, transform);
                }
                // The animator ignores this while a reaction is already playing.
                myCKA.FaceAndReact(Camera.mainCamera.transform);
                myAgent.Stop();
                Debug.Log("Touching Kreons");
                break;
            default: // do nothing
                break;
        }
    }
}
