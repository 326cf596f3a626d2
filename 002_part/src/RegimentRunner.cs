/*
 * Runs one enemy invasion at a time. startInvasion sets spawn limits and budgets, adds the first
 * regiments and swarms, and starts coroutines for bombs, the boss, the failure watch and the
 * clock. Regiments and swarms wait in feedingQueue, and FixedUpdate feeds the head of that queue
 * against the shared spawnQuota, which destroyed spawns give back through OnSpawnDestroyed. Spawn
 * positions come from the lines under spawnLinesRoot, cut by GetSegmentsForLine to the parts
 * inside a ring around a target and then sampled by length. Ending runs through StartRetreating
 * and HandleEndingInvasion, with isRetreating, startedEnding and bossInvasionFailed deciding
 * whether success is reported or left to the failure paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AGAP;
using UnityEngine;

public class RegimentRunner : MonoBehaviour
{
    /// <summary>
    /// Regiments and swarms still waiting to create their enemies, first in first out. FixedUpdate
    /// feeds only the head each step and removes it once OnFeedSpawner reports it done.
    /// </summary>
    private List<ActiveRegSwarm> feedingQueue = new List<ActiveRegSwarm>();

    /// <summary>
    /// Each child is one spawn line. Its child "0" is the start, or the line itself when "0" is
    /// missing. Its child "1" is the end, and every line needs one because its position is read
    /// with no null check.
    /// </summary>
    public Transform spawnLinesRoot;
    public Transform target;
    /// <summary>
    /// Distance ring around target for regiment spawn points, set in Start. The ring is measured in
    /// 3D from the target's position.
    /// </summary>
    public float targetRadiusMin;
    public float targetRadiusMax;
    public Transform swarmRoot;
    public Transform spawnPointRoot;
    public Transform spawnRoot;
    public Transform bossSpawn;
    /// <summary>
    /// Where the boss appears. It equals bossSpawn until SetupBossSpawn creates a generated point,
    /// which the next call destroys and replaces.
    /// </summary>
    public Transform bossSpawnOverride;
    public List<ActiveRegSwarm> currentRegiments;
    public List<ActiveRegSwarm> currentSwarms;
    public static RegimentRunner Instance { get; private set; }
    /// <summary>
    /// Cleared when the invasion ends in HandleEndingInvasion.
    /// </summary>
    public Dictionary<string, GameObject> enemyPrefabsById = new Dictionary<string, GameObject>();
    private int districtSpawnLimit;
    /// <summary>
    /// Spawn cap for the current invasion, worked out in startInvasion from districtSpawnLimit.
    /// Non-targeted feeding passes it to OnFeedSpawner.
    /// </summary>
    private int spawnLimit;
    /// <summary>
    /// Single anchor that every regiment is parented under. InitializeSpawnPoints recreates it, and
    /// OnAddRegiment moves it for non-targeted invasions.
    /// </summary>
    private Transform regSpawnPoint;
    /// <summary>
    /// Set through SetTargetedInvasionSpawnpoint before InitializeSpawnPoints runs, because that
    /// method places regSpawnPoint here.
    /// </summary>
    public Vector3 targetInvasionSpawnPoint;
    public int currentSpawns;
    /// <summary>
    /// Free spawn slots. It starts at spawnLimit, goes down by whatever OnFeedSpawner takes through
    /// its ref argument, and goes up by one in OnSpawnDestroyed.
    /// </summary>
    public int spawnQuota;
    /// <summary>
    /// For targeted invasions, how many regiment enemies may still be fed. startInvasion sets it
    /// and each fed enemy lowers it. OnAddRegiment adds nothing once it is zero or below.
    /// </summary>
    public int remainingRegSpawns;
    /// <summary>
    /// Regiment enemies fed so far and not yet destroyed. The HUD shows remainingRegSpawns plus
    /// this value as the spawn count.
    /// </summary>
    private int currentRegSpawns;
    public InvasionData currentInvasion;
    /// <summary>
    /// Set on every lost outcome, not only in boss fights: a lost boss plot, a destroyed supply
    /// building, running out of time or a killed player. HandleEndingInvasion then skips the
    /// success path.
    /// </summary>
    public bool bossInvasionFailed = false;
    public bool isRetreating = false;
    /// <summary>
    /// Set once HandleEndingInvasion gets past its guards. It stops the clock loop and swarm
    /// replacement, and it keeps a second ending from running.
    /// </summary>
    public bool startedEnding = false;

    [AGAPData] private float invasionDuration;
    public int xpGainedDuringInvasion { get; private set; }
    public int coinsGainedDuringInvasion;
    public int tokensGainedDuringInvasion;
    [AGAPData] public int bricksGainedDuringInvasion;
    public int enemiesKilledDuringInvasion;
    public int enemiesKilledDuringInvasionWhileSuperSized;
    public int powerUpsPickedUp;
    public int challengeXPGainedDuringInvasion;
    public Dictionary<string, int> enemiesByTypeKilledInInvasion;
    private DateTime missionStartTime;
    private int lastEnemiesKilled = 0;
    private int grenadesUsed = 0;
    private int firstAidUsed = 0;

    public Action<int> coinsGainedUpdated;

    /// <summary>
    /// The slice lists below gain entries in recordSliceData and are replaced with empty lists by
    /// clearSliceData.
    /// </summary>
    private List<string> powerUpsPickedUpInSlice = new List<string>();
    private List<double> sliceTimes = new List<double>();
    [AGAPData] private List<string> slicePlayerLocations = new List<string>();
    [AGAPData] private List<int> sliceNumEnemies = new List<int>();
    [AGAPData] private List<string> sliceTypes = new List<string>();
    [AGAPData] private List<int> sliceNumNear = new List<int>();
    [AGAPData] private List<string> sliceEnemyID = new List<string>();
    [AGAPData] private List<int> sliceEnemiesKilled = new List<int>();
    private List<float> sliceHealth = new List<float>();
    [AGAPData] private List<int> sliceGrenadesUsed = new List<int>();
    [AGAPData] private List<int> sliceFirstaidUsed = new List<int>();
    private List<string> sliceSecondary = new List<string>();
    private List<string> sliceItemDrops = new List<string>();
    private List<string> sliceItemLocations = new List<string>();
    [AGAPData] private List<string> sliceItemPickups = new List<string>();

    /// <summary>
    /// Building the enemies aim at in a targeted invasion, chosen in startInvasion. It is null for
    /// the other invasion types.
    /// </summary>
    private GameObject currentNonPlayerTarget;
    private GameObject bombPrefab;

    public string breakableString = "BREAK THIS GAME!!!";

    void Awake()
    {
        // Instance and both lists are set in Awake, which Unity runs before any Start, so they
        // exist before the first regiment or swarm is added.
        currentRegiments = new List<ActiveRegSwarm>();
        currentSwarms = new List<ActiveRegSwarm>();
        Instance = this;
    }
    void Start()
    {
        // The district limit and ring are looked up by map name here, so MapManager and
        // GameDataManager must be ready when this object starts.
        districtSpawnLimit = GameDataManager.Instance.districts[MapManager.Instance.name].spawnLimit;
        // Before the tutorial is finished the ring is 350 to 351 units, which puts regiment spawns
        // at almost a fixed distance from the target.
        if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)){
            targetRadiusMin = 350;
            targetRadiusMax = 351;
        }else if(MapManager.Instance.name == "dockDistrict"){
            targetRadiusMin = 200;
            targetRadiusMax = 2000;
        }else{
            targetRadiusMin = GameDataManager.Instance.floatConstants["DISTRICT_SPAWNPOINT_MIN_RANGE"];
            targetRadiusMax = GameDataManager.Instance.floatConstants["DISTRICT_SPAWNPOINT_MAX_RANGE"];
        }
        // Starting equal to bossSpawn means the first SetupBossSpawn call leaves the scene's own
        // boss spawn in place.
        bossSpawnOverride = bossSpawn;
        currentSpawns = 0;
        bombPrefab = ResourceManager.Instance.Load("Prefabs/Characters/mayhem_bomb") as GameObject;

        // Slice times are measured from this moment, not from startInvasion.
        missionStartTime = DateTime.Now;
        breakableMethod(breakableString);
    }

    public void breakableMethod(string str)
    {
        str = "YOU SALL NOT BREAK!!";
        Debug.Log(str);
    }

    int currentRangedEnemies;
    /// <summary>
    /// Adds a positive or negative step to the ranged enemy count and holds the total at zero or
    /// above. For example, a count of 1 with a step of -3 becomes 0. startInvasion resets the
    /// count.
    /// </summary>
    public void updateRangedEnemies(int howMany)
    {
        currentRangedEnemies += howMany;
        if(currentRangedEnemies < 0){
            currentRangedEnemies = 0;
        }
        Debug.LogError("CURRENT! " + currentRangedEnemies);
    }

    public int grabCurrentRangedEnemies()
    {
        return currentRangedEnemies;
    }

    int numTrucks;
    /// <summary>
    /// Unlike the ranged count, this total is not held at zero. startInvasion resets it.
    /// </summary>
    public void updateNumTrucks(int howMany)
    {
        numTrucks += howMany;
    }

    public int grabNumTrucks()
    {
        return numTrucks;
    }

    /// <summary>
    /// Picks a random point on the spawn lines with no ring limit, weighting each line by its
    /// length. Example: lengths 10 and 20 give a total of 30. A draw of 15 passes the first line
    /// (sum 10) and stops on the second (sum 30), so lastDelta is 15 and the point sits 0.75 of the
    /// way from that line's start. With no lines, it logs an error and returns Vector3.zero.
    /// </summary>
    public Vector3 GetUntargetedSpawnPoint()
    {
        float totalLength = 0;
        List<Vector3> starts = new List<Vector3>();
        List<Vector3> ends = new List<Vector3>();
        List<float> lengths = new List<float>();
        foreach (Transform line in spawnLinesRoot)
        {
            Transform lineStart = line.Find("0");
            if (lineStart == null)
                lineStart = line;
            Transform lineEnd = line.Find("1");
            float lineLength = (lineEnd.position - lineStart.position).magnitude;
            totalLength += lineLength;
            starts.Add(lineStart.position);
            ends.Add(lineEnd.position);
            lengths.Add(lineLength);
        }

        float point1d = UnityEngine.Random.Range(0, totalLength);
        int lineIndex = 0;
        float lastSum = 0;
        for (; lineIndex < lengths.Count; lineIndex++)
        {
            lastSum += lengths[lineIndex];
            if (lastSum >= point1d)
                break;
        }
        if (lineIndex >= lengths.Count)
        {
            Debug.LogError("spawn line error: unable to find valid 1d point");
            return Vector3.zero;
        }
        // lastDelta is measured back from the line's end. Because the draw is uniform, the point
        // is still spread evenly along the line.
        float lastDelta = lastSum - point1d;
        return Vector3.Lerp(starts[lineIndex], ends[lineIndex], lastDelta / lengths[lineIndex]);
    }

    /// <summary>
    /// Returns the parts of one line that lie inside the ring between minRadius and maxRadius
    /// around target. It gathers turning points in order along the line: the start if it is in the
    /// ring, then the sphere crossings sorted by distance, then the end if it is in the ring. Each
    /// span between neighbours whose midpoint is in the ring is kept. Example: a line from x=0 to
    /// x=100 with the target at x=50 and radii 10 and 30. Both ends are 50 away and skipped.
    /// Crossings at 20, 40, 60 and 80 give three spans. The middle one has its midpoint on the
    /// target and is dropped, leaving 20–40 and 60–80.
    /// </summary>
    private List<LineSegment> GetSegmentsForLine(Vector3 start, Vector3 end, Vector3 target, float minRadius, float maxRadius)
    {
        List<Vector3> turningPoints = new List<Vector3>();
        Vector3 lineDelta = end - start;
        // The direction is normalized, so a crossing distance t is in world units. That lets it be
        // compared with the line's length and passed to GetPoint.
        Ray searchLine = new Ray(start, lineDelta.normalized);
        if ((start - target).sqrMagnitude >= (minRadius * minRadius))
            if ((start - target).sqrMagnitude <= (maxRadius * maxRadius))
                turningPoints.Add(start);
        float minA, minB, maxA, maxB;
        bool intersectsMin = ComplexGuiUtilities.RaySphereIntersection(target, minRadius, searchLine, out minA, out minB);
        bool intersectsMax = ComplexGuiUtilities.RaySphereIntersection(target, maxRadius, searchLine, out maxA, out maxB);
        List<float> validIntersections = new List<float>();
        if (intersectsMin) //2 intersections (possibly 1 valid)
        {
            validIntersections.Add(minA);
            validIntersections.Add(minB);
        }
        if (intersectsMax)
        {
            validIntersections.Add(maxA);
            validIntersections.Add(maxB);
        }
        validIntersections.Sort();
        // Only crossings ahead of the start and short of the end are kept. Sorting first keeps the
        // turning points in order between the start and the end.
        foreach (float validIntersection in validIntersections)
            if (validIntersection >= 0 && validIntersection * validIntersection < lineDelta.sqrMagnitude)
                turningPoints.Add(searchLine.GetPoint(validIntersection));
        if ((end - target).sqrMagnitude >= (minRadius * minRadius))
            if ((end - target).sqrMagnitude <= (maxRadius * maxRadius))
                turningPoints.Add(end);

        List<LineSegment> segmentsToReturn = new List<LineSegment>();
        // Fewer than two turning points means no span lies in the ring, so an empty list is
        // returned.
        if (turningPoints.Count < 2)
            return segmentsToReturn;
        for (int i = 1; i < turningPoints.Count; i++)
        {
            Vector3 midPoint = turningPoints[i] + turningPoints[i - 1];
            midPoint *= 0.5f;
            if ((midPoint - target).sqrMagnitude >= (minRadius * minRadius))
                if ((midPoint - target).sqrMagnitude <= (maxRadius * maxRadius))
                    segmentsToReturn.Add(new LineSegment(turningPoints[i - 1], turningPoints[i]));
        }
        return segmentsToReturn;
    }

    /// <summary>
    /// Returns up to count points spread over the in-ring spans of all spawn lines, each span
    /// weighted by its length. A point closer than minSeparation to one already chosen is drawn
    /// again. Only five redraws are shared across the whole call, and after that points are
    /// accepted however close they are. With minSeparation zero, no point is ever too close.
    /// </summary>
    public List<Vector3> GetValidSpawnPoints(int count, Vector3 targetPosition, float minRadius, float maxRadius, float minSeparation = 0.0f)
    {
        List<Vector3> toReturn = new List<Vector3>();
        float totalLength = 0;
        List<Vector3> starts = new List<Vector3>();
        List<Vector3> ends = new List<Vector3>();
        List<float> lengths = new List<float>();
        foreach (Transform line in spawnLinesRoot)
        {
            Transform lineStart = line.Find("0");
            if (lineStart == null)
                lineStart = line;
            Transform lineEnd = line.Find("1");
            foreach (LineSegment validSegment in GetSegmentsForLine(lineStart.position, lineEnd.position, targetPosition, minRadius, maxRadius))
            {
                starts.Add(validSegment.start);
                ends.Add(validSegment.end);
                float lineLength = (validSegment.start - validSegment.end).magnitude;
                lengths.Add(lineLength);
                totalLength += lineLength;
            }
        }

        //generate points at random, resetting if any are too close
        int spawnPointReset = 5;
        for (int spawnPointIndex = 0; spawnPointIndex < count; spawnPointIndex++)
        {
            // When no line piece lies in the ring, totalLength is zero and the lengths list is
            // empty, so the points found so far are returned below.
            float point1d = UnityEngine.Random.Range(0, totalLength);
            int lineIndex = 0;
            float lastSum = 0;
            for (; lineIndex < lengths.Count; lineIndex++)
            {
                lastSum += lengths[lineIndex];
                if (lastSum >= point1d)
                    break;
            }
            // If the draw passes the end of every span, the last span is used instead.
            if (lineIndex >= lengths.Count)
            {
                Debug.LogError("spawn line error: unable to find valid 1d point");
                if (lengths.Count == 0)
                    return toReturn;
                lineIndex = lengths.Count - 1;
            }
            float lastDelta = lastSum - point1d;
            Vector3 point = Vector3.Lerp(starts[lineIndex], ends[lineIndex], lastDelta / lengths[lineIndex]);
            // The first draw of each call is compared with an empty list, so it is always
            // accepted. With count 1 the spacing therefore never matters.
            if (!IsPointTooClose(toReturn, point, minSeparation) || spawnPointReset <= 0)
                toReturn.Add(point);
            else if (spawnPointReset > 0)
            {
                spawnPointIndex--;
                spawnPointReset--;
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Works like GetValidSpawnPoints, but prefers points on the side of targetPosition that
    /// direction points to. Each in-ring span goes to the preferred list or the other list
    /// depending on where its ends fall. A span whose ends fall on different sides is split into
    /// one piece for each list. Draws are limited to the preferred pieces whenever they have any
    /// length; otherwise they range over all pieces.
    /// </summary>
    public List<Vector3> GetValidSpawnPointsInDirection(int count, Vector3 targetPosition, float minRadius, float maxRadius, Vector3 direction, float minSeparation = 0.0f)
    {
        List<Vector3> toReturn = new List<Vector3>();
        List<Vector3> starts = new List<Vector3>();
        List<Vector3> ends = new List<Vector3>();
        List<float> lengths = new List<float>();
        float totalLengthInHemisphere = 0;
        float totalLength = 0;

        List<Vector3> hemisphereStarts = new List<Vector3>();
        List<Vector3> oppositeHemisphereStarts = new List<Vector3>();
        List<Vector3> hemisphereEnds = new List<Vector3>();
        List<Vector3> oppositeHemisphereEnds = new List<Vector3>();
        List<float> hemisphereLengths = new List<float>();
        List<float> oppositeHemisphereLengths = new List<float>();
        foreach (Transform line in spawnLinesRoot)
        {
            Transform lineStart = line.Find("0");
            if (lineStart == null)
                lineStart = line;
            Transform lineEnd = line.Find("1");
            foreach (LineSegment validSegment in GetSegmentsForLine(lineStart.position, lineEnd.position, targetPosition, minRadius, maxRadius))
            {
                // The test is a dot product greater than 1, not 0. Points where the dot product
                // lies between 0 and 1 are therefore counted on the other side.
                bool isStartInHemisphere = Vector3.Dot(direction, validSegment.start - targetPosition) > 1;
                bool isEndInHemisphere = Vector3.Dot(direction, validSegment.end - targetPosition) > 1;
                if (isStartInHemisphere == isEndInHemisphere)
                {
                    if (isStartInHemisphere)
                    {
                        hemisphereStarts.Add(validSegment.start);
                        hemisphereEnds.Add(validSegment.end);
                        float lineLength = (validSegment.start - validSegment.end).magnitude;
                        hemisphereLengths.Add(lineLength);
                        totalLengthInHemisphere += lineLength;
                        totalLength += lineLength;
                    }
                    else
                    {
                        oppositeHemisphereStarts.Add(validSegment.start);
                        oppositeHemisphereEnds.Add(validSegment.end);
                        float lineLength = (validSegment.start - validSegment.end).magnitude;
                        oppositeHemisphereLengths.Add(lineLength);
                        totalLength += lineLength;
                    }
                }
                else
                {
                    //find the intersection of the plane and the 'cutting plane' whose normal is the vertical component 1,0,-1 of direction
                    Vector3 cuttingPlaneNormal = new Vector3(direction.z, 0.0f, -direction.x);
                    float squared_denominator = Vector3.SqrMagnitude(Vector3.Cross(validSegment.end - validSegment.start, cuttingPlaneNormal));
                    if (squared_denominator == 0.0f)
                        Debug.LogError("shouldn't be able to get a spawn line straddling direction-line AND parallel");
                    else
                    {
                        // The split point sits at the fraction numer of the way from the span's
                        // start, where numer is the ratio of the two cross-product lengths. The
                        // piece on the start's side goes to whichever list the start belongs to.
                        float numer = Mathf.Sqrt(Vector3.SqrMagnitude(Vector3.Cross(targetPosition - validSegment.start, cuttingPlaneNormal)) / squared_denominator);
                        Vector3 intersection = numer * (validSegment.end - validSegment.start) + validSegment.start;
                        LineSegment inHemisphereSegment = new LineSegment(isStartInHemisphere ? validSegment.start : intersection, isStartInHemisphere ? intersection : validSegment.end);
                        LineSegment outHemisphereSegment = new LineSegment(isStartInHemisphere ? intersection : validSegment.start, isStartInHemisphere ? validSegment.end : intersection);
                        hemisphereStarts.Add(inHemisphereSegment.start);
                        hemisphereEnds.Add(inHemisphereSegment.end);
                        float inLineLength = (inHemisphereSegment.start - inHemisphereSegment.end).magnitude;
                        hemisphereLengths.Add(inLineLength);
                        totalLengthInHemisphere += inLineLength;
                        totalLength += inLineLength;

                        oppositeHemisphereStarts.Add(outHemisphereSegment.start);
                        oppositeHemisphereEnds.Add(outHemisphereSegment.end);
                        float outLineLength = (outHemisphereSegment.start - outHemisphereSegment.end).magnitude;
                        oppositeHemisphereLengths.Add(outLineLength);
                        totalLength += outLineLength;
                    }
                }
            }
        }
        // Preferred pieces go first, so the cumulative lengths from zero up to
        // totalLengthInHemisphere cover exactly those pieces. Example: preferred lengths [30] and
        // other lengths [50]. Draws fall in 0–30 and always pick index 0. With no preferred
        // length, the range is 0–50 over the other pieces.
        starts.AddRange(hemisphereStarts);
        starts.AddRange(oppositeHemisphereStarts);
        ends.AddRange(hemisphereEnds);
        ends.AddRange(oppositeHemisphereEnds);
        lengths.AddRange(hemisphereLengths);
        lengths.AddRange(oppositeHemisphereLengths);

        //generate points at random, resetting if any are too close
        int spawnPointReset = 5;
        for (int spawnPointIndex = 0; spawnPointIndex < count; spawnPointIndex++)
        {
            float point1d = UnityEngine.Random.Range(0, totalLengthInHemisphere > 0 ? totalLengthInHemisphere : totalLength);
            int lineIndex = 0;
            float lastSum = 0;
            for (; lineIndex < lengths.Count; lineIndex++)
            {
                lastSum += lengths[lineIndex];
                if (lastSum >= point1d)
                    break;
            }
            // Unlike GetValidSpawnPoints, a draw that passes every piece ends the call at once and
            // returns the points found so far.
            if (lineIndex >= lengths.Count)
            {
                Debug.LogError("spawn line error: unable to find valid 1d point" + String.Format("lineIndex: {0}  lengths.Count: {1}  point1d: {2}  totalLength: {3}", lineIndex, lengths.Count, point1d, totalLength));
                lineIndex = lengths.Count - 1;
                return toReturn;
            }
            float lastDelta = lastSum - point1d;
            Vector3 point = Vector3.Lerp(starts[lineIndex], ends[lineIndex], lastDelta / lengths[lineIndex]);
            if (!IsPointTooClose(toReturn, point, minSeparation) || spawnPointReset <= 0)
                toReturn.Add(point);
            else if (spawnPointReset > 0)
            {
                spawnPointIndex--;
                spawnPointReset--;
            }
        }
        return toReturn;
    }

    /// <summary>
    /// The comparison is strict: a point exactly minSeparation away is accepted, and a
    /// minSeparation of zero rejects nothing.
    /// </summary>
    private static bool IsPointTooClose(List<Vector3> field, Vector3 point, float minSeparation)
    {
        foreach (Vector3 existingPoint in field)
        {
            Vector3 delta = existingPoint - point;
            if (delta.magnitude < minSeparation)
            {
                Debug.LogWarning("Point too close!");
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// First removes the previously generated boss point, if there is one. With useArbitraryPoint,
    /// a new object is placed at a random spawn-line point under bossSpawn's parent, using
    /// bossSpawn's rotation. Otherwise bossSpawnOverride goes back to bossSpawn. spawnBossEnemy and
    /// spawnBossEnemyPreview read bossSpawnOverride, so only spawns made after this call use the
    /// new choice.
    /// </summary>
    public void SetupBossSpawn(bool useArbitraryPoint = false)
    {
        if (bossSpawnOverride != bossSpawn && bossSpawnOverride != null)
            GameObject.Destroy(bossSpawnOverride.gameObject);
        if (useArbitraryPoint)
        {
            GameObject overrideTransform = new GameObject("altBossSpawn");
            bossSpawnOverride = overrideTransform.transform;
            bossSpawnOverride.parent = bossSpawn.parent;
            bossSpawnOverride.position = GetUntargetedSpawnPoint();
            bossSpawnOverride.rotation = bossSpawn.rotation;
        }
        else
            bossSpawnOverride = bossSpawn;
    }

    /// <summary>
    /// Rebuilds the regiment anchor. It clears spawnPointRoot's children, then creates a new
    /// regSpawnPoint under it at targetInvasionSpawnPoint. The marker prefab is used only for
    /// targeted invasions once the tutorial is complete; otherwise the anchor is a bare object.
    /// </summary>
    public void InitializeSpawnPoints(Transform newTarget, int spawnPointsToMake, InvasionData.InvasionType type)
    {
      target = newTarget;

        foreach (Transform t in this.spawnPointRoot)
            GameObject.Destroy(t.gameObject);

        if (this.regSpawnPoint != null)
            Destroy(this.regSpawnPoint.gameObject);
        
        if ((type == InvasionData.InvasionType.TARGETED) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
        {
            this.regSpawnPoint = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/EnemySpawnPoint").transform;
        }
        else
        {
            GameObject spawnPoint = new GameObject("EnemySpawnpoint");
            regSpawnPoint = spawnPoint.transform;
        }
        this.regSpawnPoint.parent = this.spawnPointRoot;
        this.regSpawnPoint.position = this.targetInvasionSpawnPoint;
    }

    public void SetTargetedInvasionSpawnpoint(Vector3 position)
    {
        targetInvasionSpawnPoint = position;
    }

    public string getLastInvasionId()
    {
        if (currentInvasion != null)
        {
            return currentInvasion.id;
        }

        return null;
    }

    public void startInvasion(InvasionData invasion)
    {
        // Counters and budgets from the previous invasion are reset first, because the regiments
        // and coroutines started below read them.
        currentRangedEnemies = 0;
        numTrucks = 0;
        if(invasion.invasionType == InvasionData.InvasionType.TARGETED){
            spawnLimit = districtSpawnLimit;
        }else{  //do spawn cap mod (if survival!)
            // Survival and boss invasions scale the district limit by a level-based factor and
            // round the result. For example, a limit of 40 and a factor of 1.25 give 50.
            spawnLimit = Mathf.RoundToInt(districtSpawnLimit * GameDataManager.Instance.GetLinearInterpolationForConstant("DISTRICT_SPAWN_CAP_MOD_FROM_PLAYER_LEVEL", AccountManager.Instance.Level));
        }
				// A positive spawnCap replaces either value with the smaller of spawnCap and
				// districtSpawnLimit. Example: with a district limit of 40, a cap of 30 gives 30
				// and a cap of 60 gives 40, even where the level factor had raised the limit to
				// 50.
				if (invasion.spawnCap > 0)
				{
					if (invasion.spawnCap < districtSpawnLimit)
						spawnLimit = invasion.spawnCap;
					else
						spawnLimit = districtSpawnLimit;
				}
				spawnQuota = spawnLimit;
				// Default regiment budget for non-targeted invasions. Targeted invasions replace
				// it below.
				remainingRegSpawns = 10;
				currentRegSpawns = 0;
				currentInvasion = invasion;
				isRetreating = false;
				startedEnding = false;
				currentSpawns = 0;

				//mission data stuff
				xpGainedDuringInvasion = 0;
				coinsGainedDuringInvasion = 0;
				tokensGainedDuringInvasion = 0;
				enemiesKilledDuringInvasion = 0;
				enemiesKilledDuringInvasionWhileSuperSized = 0;
				powerUpsPickedUp = 0;
				challengeXPGainedDuringInvasion = 0;
				enemiesByTypeKilledInInvasion = new Dictionary<string, int>();
				PlayerStateManager.Instance.SaveAlternate();

				if (currentInvasion.invasionType == InvasionData.InvasionType.TARGETED)
				{
					float TARGET_INVASION_COUNT_AVG_BY_PLAYER_LEVEL = GameDataManager.Instance.GetLinearInterpolationForConstant("TARGET_INVASION_COUNT_AVG_BY_PLAYER_LEVEL", AccountManager.Instance.Level);
					float TARGET_INVASION_COUNT_STD_BY_PLAYER_LEVEL = GameDataManager.Instance.GetLinearInterpolationForConstant("TARGET_INVASION_COUNT_STD_BY_PLAYER_LEVEL", AccountManager.Instance.Level);

					// The targeted regiment budget is a normal draw around a level-based average,
					// clamped to 1–180 and rounded to a multiple of
					// TARGET_INVASION_COUNT_ROUND_BY. Example: average 40, deviation 10 and a draw
					// of 0.7 give 47. With a step of 10, 4.7 rounds to 5, so the budget is 50. A
					// value below half a step rounds to zero, and OnAddRegiment then adds nothing.
					float desiredTrucksForMission = Mathf.Clamp(TARGET_INVASION_COUNT_AVG_BY_PLAYER_LEVEL + ComplexGuiUtilities.GetRandomNormal() * TARGET_INVASION_COUNT_STD_BY_PLAYER_LEVEL, 1f, 180f);
					int TARGET_INVASION_COUNT_ROUND_BY = GameDataManager.Instance.integerConstants["TARGET_INVASION_COUNT_ROUND_BY"];
					remainingRegSpawns = Mathf.RoundToInt(desiredTrucksForMission / TARGET_INVASION_COUNT_ROUND_BY) * TARGET_INVASION_COUNT_ROUND_BY;

			if (HUD.Instance is ShootingHUD)
				HUD.Instance.SendMessage("OnUpdateSpawnCount", remainingRegSpawns + currentRegSpawns);
		}
		// Cleared for every invasion type; only the targeted case below sets it again.
		currentNonPlayerTarget = null;


		switch (currentInvasion.invasionType)
		{
			case InvasionData.InvasionType.SURVIVAL:
				if (MapManager.Instance.name != "dockDistrict")
					StartCoroutine("DropBombs");
				break;
			case InvasionData.InvasionType.TARGETED:
				GameObject targetPlot = MapManager.Instance.targetedPlot;
				DamagableBuilding[] buildingsInPlot = targetPlot.GetComponentsInChildren<DamagableBuilding>();
				foreach (DamagableBuilding building in buildingsInPlot)
				{
					// The target is the first special or supply building in the targeted plot that
					// has an EnemyTarget beneath it. If none has one, the target stays null.
					if (building is DamagableBuilding_Special || building.ourParentInstallable.acceptableBuildingType == Building.BUILDING_TYPE.SUPPLY_BUILDING)
					{
						EnemyTarget et = building.GetComponentInChildren<EnemyTarget>() as EnemyTarget;
						if (et != null)
						{
							currentNonPlayerTarget = building.gameObject;
							break;
						}
					}
				}
				break;
			case InvasionData.InvasionType.BOSS:
				if(MapManager.Instance.name != "dockDistrict" && currentInvasion.spawnBombs)  //don't do bombs on the dock!  boat is coming by way of the air!
					StartCoroutine("DropBombs");
				else
					Debug.Log("NOPE! No BOMBS!!");
				break;
		}

		GameObject targetables = GameObject.Find("Targetables");
		if (targetables != null)
			targetables.BroadcastMessage("OnMissionStarted", SendMessageOptions.DontRequireReceiver);

		//initial regiments first!  we don't want base regiments to spawn after swarms have already been created, which results in forcefeed issues.
		//initial regiments
		if (invasion.initialRegiments != null)
		{
			foreach (string regId in invasion.initialRegiments)
			{
				OnAddRegiment(regId, GameDataManager.Instance.GetRegSwarmFromSubset(GameDataManager.Instance.regSwarms[regId]));
			}
		}

		//swarms (map specific atm)
		if (invasion.useSwarms)
			StartCoroutine("DelayedFirstSwarmAdd");

		//start spawning boss
		if (!String.IsNullOrEmpty(invasion.bossEnemy))
		{
			// spawnBossEnemy empties spawnRoot before placing the boss, and the boss counts as one
			// spawn in currentSpawns.
			EnemyData bossData = GameDataManager.Instance.enemies[invasion.bossEnemy];
			GameObject boss = spawnBossEnemy(bossData);

			BossEnemy bossEnemy = boss.GetComponent<BossEnemy>();
			if (bossEnemy != null)
				bossEnemy.Initialize(bossData, invasion.bossNextTargetRadius, invasion.bossTimer);
			else
				boss.SendMessage("Initialize", bossData);

			bossInvasionFailed = false;
			currentSpawns++;
			// The failure watch is started only when the invasion has a boss.
			StartCoroutine("WatchForBossFailure");
		}
		else
		{
			bossInvasionFailed = false;
		}

		// Stopped first so a restarted invasion never runs two clocks; targeted invasions have no
		// clock at all, so FixedUpdate counts their seconds for the score.
		StopCoroutine("CountDownDuration");
		if (currentInvasion.invasionType != InvasionData.InvasionType.TARGETED)
		{

			invasionDuration = invasion.duration;
			StartCoroutine("CountDownDuration");
		}

		// This runs after the initial regiments were added and after the HUD was sent the targeted
		// count, so it affects only regiments added later.
		if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)){
			remainingRegSpawns = 15;
			Debug.Log("REORDER!");
		}
	}

	/// <summary>
	/// Picks a working, non-special supply building or turret under targetablesRoot whose transform
	/// is not in toExclude, so bombs still pending do not share a target. When both kinds are
	/// available, a random draw below CHANCE_TO_TARGET_BUILDING_VS_PLOT_DURING_SURVIVE picks a
	/// supply building, and a turret otherwise. Returns null when neither kind is available.
	/// </summary>
	private Transform PickTarget(List<Transform> toExclude)
	{
		Transform targetablesRoot = MapManager.Instance.targetablesRoot;

		List<DamagableBuilding> allSupplyBuildings = new List<DamagableBuilding>();
		List<DamagableBuilding> allTurrets = new List<DamagableBuilding>();

		//HQ's would be suppliers here!
		DamagableBuilding[] allDamagableBuildings = targetablesRoot.GetComponentsInChildren<DamagableBuilding>();
		foreach (DamagableBuilding db in allDamagableBuildings)
		{
			if (!(db is DamagableBuilding_Special) && db.IsWorking)
			{
				// The type comes from the nearest Building on this object or its ancestors. Types
				// other than supply and turret are ignored.
				Building parentBuilding = db.GetComponentOnMeOrInAncestors<Building>();
				switch (parentBuilding.ourData.buildingType)
				{
					case Building.BUILDING_TYPE.SUPPLY_BUILDING:
						allSupplyBuildings.Add(db);
						break;
					case Building.BUILDING_TYPE.TURRET:
						allTurrets.Add(db);
						break;
				}
			}
		}

		List<DamagableBuilding> availableSupplyBuildings = allSupplyBuildings.Where(x => !toExclude.Contains(x.transform)).ToList();
		List<DamagableBuilding> availableTurrets = allTurrets.Where(x => !toExclude.Contains(x.transform)).ToList();
		bool supply = false;
		bool turret = false;
		if (availableSupplyBuildings.Count > 0 && availableTurrets.Count > 0)
		{
			float chance = UnityEngine.Random.Range(0f, 1f);
			if (chance < GameDataManager.Instance.floatConstants["CHANCE_TO_TARGET_BUILDING_VS_PLOT_DURING_SURVIVE"])
				supply = true;
			else
				turret = true;
		}
		else if (availableSupplyBuildings.Count > 0)
			supply = true;
		else if (availableTurrets.Count > 0)
			turret = true;
		if (supply)
			if (availableSupplyBuildings.Count > 0)
			{
				Debug.Log("Choosing filtered building");
				return availableSupplyBuildings.getRandomElement().transform;
			}
			else
			{
				Debug.Log("Choosing non-filtered building");
				return allSupplyBuildings.getRandomElement().transform;
			}
		if (turret)
			if (availableTurrets.Count > 0)
			{
				Debug.Log("Choosing filtered turret");
				return availableTurrets.getRandomElement().transform;
			}
			else
			{
				Debug.Log("Choosing non-filtered turret");
				return allTurrets.getRandomElement().transform;
			}
		Debug.Log("Choosing nothing");
		return null;
	}

	/// <summary>
	/// Places a bomb near targetPosition, starting from the nearest of up to three spawn-line
	/// points 50 to 300 units away. It moves that point toward the target by 50/d of the offset,
	/// where d is the point's distance, so the point ends about 50 units closer, or on the target
	/// when d is 50 or less. Example: d = 200 gives a factor of 0.25 and a point 150 units out.
	/// Both the point and the shift are flattened to y = 0. Returns null when no point is found.
	/// </summary>
	private GameObject DropBombForTarget(Vector3 targetPosition)
	{
		List<Vector3> candidatePoints = GetValidSpawnPoints(3, targetPosition, 50, 300);
		if (candidatePoints.Count == 0)
			return null;
		float[] pointDistances = candidatePoints.Select(x => (x - targetPosition).magnitude).ToArray();
		Vector3[] candidatePointsArray = candidatePoints.ToArray();
		// Sorts the distances and the points together, so index 0 holds the nearest point.
		Array.Sort(pointDistances, candidatePointsArray);

		float angleFromTarget = Mathf.Clamp01(50 / pointDistances[0]);
		Vector3 adjustedHeading = angleFromTarget * (targetPosition - candidatePointsArray[0]);
		adjustedHeading.y = 0;
		candidatePointsArray[0].y = 0; //for towers and stuff which raise y by 2

		GameObject bomb = Instantiate(bombPrefab, candidatePointsArray[0] + adjustedHeading, Quaternion.identity) as GameObject;
		bomb.transform.parent = spawnRoot;
		return bomb;
	}

	/// <summary>
	/// Drops bombs on picked buildings until maxCount bombs are placed or the time budget runs out.
	/// The budget is the invasion duration minus the bomb lifetime and the first wait. Each drawn
	/// period is subtracted before it is waited. Example: duration 180, lifetime 30 and first wait
	/// 20 leave 130. With 25-second periods, drops happen at budgets 130, 105, 80, 55, 30 and 5,
	/// six in all, if maxCount allows and a target is found each time.
	/// </summary>
	private IEnumerator DropBombs()
	{
		float timeToWait = UnityEngine.Random.Range(GameDataManager.Instance.floatConstants["MIN_TIME_BEFORE_FIRST_SURVIVE_TARGET"], GameDataManager.Instance.floatConstants["MAX_TIME_BEFORE_FIRST_SURVIVE_TARGET"]);
		float timeToStop = currentInvasion.duration - GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_TIME_TO_LIVE"];
		timeToStop -= timeToWait;
		yield return new WaitForSeconds(timeToWait);
		int maxCount;
		if (currentInvasion.invasionType == InvasionData.InvasionType.BOSS)
			maxCount = (int)GameDataManager.Instance.GetLinearInterpolationForConstant("PLAYER_LEVEL_VS_BOMBS_DROPPED", AccountManager.Instance.Level);
		else
			maxCount = GameDataManager.Instance.integerConstants["SURVIVAL_BOMB_DROP_COUNT_MAX"];
		int curCount = 0;
		List<Transform> targets = new List<Transform>();
		// gobombs and targets are parallel lists with one entry per drop, so index i in each
		// refers to the same bomb.
		List<GameObject> gobombs = new List<GameObject>();

		// The one-second tutorial wait is not taken from the time budget.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BOMB_1))
		{
			yield return new WaitForSeconds(1f);
			HUD.Instance.SendMessage("OnTutorialTriggered", TutorialManager.TUTORIAL_STEPS.BOMB_1, SendMessageOptions.DontRequireReceiver);
		}

		while (curCount < maxCount && timeToStop > 0)
		{
			// A destroyed bomb compares equal to null in Unity, as does a null returned by
			// DropBombForTarget. Either is removed along with its target, which frees that
			// building for PickTarget. Walking backwards keeps the remaining indices valid during
			// removal.
			for (int i = gobombs.Count - 1; i >= 0; i--)
			{
				if (gobombs[i] == null)
				{
					gobombs.RemoveAt(i);
					Debug.Log("Bombs DetonateD");
					targets.RemoveAt(i);
				}
			}
			Transform chosenTarget = PickTarget(targets);
			if (chosenTarget != null)
			{
				targets.Add(chosenTarget);
				gobombs.Add(DropBombForTarget(chosenTarget.position));

				// Only successful picks count toward maxCount. A round with no target still uses
				// up a period of the budget.
				curCount++;
			}
			float totalTime = UnityEngine.Random.Range(GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_DROP_PERIOD_MIN"], GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_DROP_PERIOD_MAX"]);
			timeToStop -= totalTime;
			yield return new WaitForSeconds(totalTime);
		}
	}

	/// <summary>
	/// Started by name in startInvasion, so CleanSpawners can stop it by name before the first
	/// swarm appears.
	/// </summary>
	private IEnumerator DelayedFirstSwarmAdd()
	{
		yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["INVASION_TIME_BEFORE_FIRST_SWARM"]);
		AddSwarmForInvasion();
    }

		/// <summary>
		/// Destroys and detaches everything under spawnRoot, then creates the boss from its prefab
		/// at bossSpawnOverride. The HUD is told to set up the boss and to track it.
		/// </summary>
		public GameObject spawnBossEnemy(EnemyData bossEnemyData)
		{
			ComplexGuiUtilities.destoryAllChildren(spawnRoot);
			spawnRoot.DetachChildren();
			GameObject enemy = Instantiate(ResourceManager.Instance.Load("Prefabs/Characters/" + bossEnemyData.prefabLocation)
					, bossSpawnOverride.position, bossSpawnOverride.rotation) as GameObject;

			enemy.transform.parent = spawnRoot;
			HUD.Instance.SendMessage("OnBossSetup", bossEnemyData.id);
			HUD.Instance.SendMessage("OnBossTrackingChanged", enemy.transform);

			return enemy;
		}

		/// <summary>
		/// Shows the boss through a spawn effect at bossSpawnOverride, marked as a preview. Unlike
		/// spawnBossEnemy, it leaves spawnRoot's existing children alone.
		/// </summary>
		public GameObject spawnBossEnemyPreview(EnemyData bossEnemyData)
		{
			EnemySpawner spawner = ComplexGuiUtilities.createGameObjectAndGetComponent<EnemySpawner>("Prefabs/SpawnEffect");
			spawner.transform.position = bossSpawnOverride.position;
			spawner.transform.rotation = bossSpawnOverride.rotation;
			spawner.transform.parent = spawnRoot;
			spawner.Initialize(ResourceManager.Instance.Load("Prefabs/Characters/" + bossEnemyData.prefabLocation) as GameObject,
					1, bossEnemyData, false, MapManager.Instance.useBoats);
			spawner.SetAsPreview();
			return spawner.gameObject;
		}

    /// <summary>
    /// Ticks once a second. Each tick takes one second off, adds it to the score and shows the
    /// floored remainder on a shooting HUD. Example: a duration of 60 gives 60 ticks, the last
    /// showing 0, then StartRetreating. It stops without retreating once startedEnding is set.
    /// Callers stop it by name, which works because it is always started by name.
    /// </summary>
    private IEnumerator CountDownDuration()
    {
        float remaining = invasionDuration;
        float delta = 1.0f;
        while (remaining > 0)
        {
            yield return new WaitForSeconds(delta);
            remaining -= delta;
            ScoreManager.Instance.addSecondsScore(delta);
            if (HUD.Instance is ShootingHUD)
                HUD.Instance.SendMessage("OnUpdateTime", Mathf.FloorToInt(remaining));
            if (startedEnding)
                yield break;
        }
        StartRetreating();
    }

	public void OnBossDestroyed()
	{
		// A retreat follows the boss's death only while the player lives. The clock is stopped
		// first so it cannot call StartRetreating a second time.
		if (PlayerCharacter.Instance != null)
			if (!PlayerCharacter.Instance.isDead)
			{
				StopCoroutine("CountDownDuration");
				StartRetreating();
			}
	}

    /// <summary>
    /// Marks the retreat and removes every queued and active regiment, swarm and spawner. It then
    /// tells what remains under spawnRoot to retreat, and three seconds later QueuedEndingInvasion
    /// starts HandleEndingInvasion.
    /// </summary>
    public void StartRetreating()
    {
			Debug.Log("RETREATING CALLED");
			this.isRetreating = true;
			CleanSpawners();
			spawnRoot.BroadcastMessage("OnRetreat", SendMessageOptions.DontRequireReceiver);

			StartCoroutine("QueuedEndingInvasion");
	}

	#region swarm stuff
	/// <summary>
	/// Pools the RegSwarmData lists of every swarm id in the invasion and hands the pool to
	/// GetRegSwarmFromSubset. Nothing happens when the invasion lists no swarm ids.
	/// </summary>
	private void AddSwarmForInvasion()
	{
		if (currentInvasion.swarmIds != null && currentInvasion.swarmIds.Count > 0)
		{
			//build RegSwarmData of swarm group ids, join it all, and set that info for the spawn!
			List<RegSwarmData> toCut = new List<RegSwarmData>();
			foreach (string swarmId in currentInvasion.swarmIds)
			{
				toCut.AddRange(GameDataManager.Instance.regSwarms[swarmId]);
			}
			OnAddSwarm(GameDataManager.Instance.GetRegSwarmFromSubset(toCut));
		}
	}

    /// <summary>
    /// Builds one swarm once a place for it is found. A swarm that surrounds the player gets a
    /// spawn point that follows the player. Any other swarm polls every 0.2 seconds, with no limit,
    /// for a spawn-line point within its distance ring, preferring the player's move direction
    /// while the player moves.
    /// </summary>
    private IEnumerator DeferredSwarmInitialization(RegSwarmData toSpawn)
    {
        GameObject spawnPoint = new GameObject("SwarmSpawnPoint");
        if (toSpawn.surroundsPlayer)
            spawnPoint.AddComponent<FollowPlayerCharacter>();
        else
        {
            List<Vector3> spawnPoints;
            while (true)
            {
                Vector3 moveDirection = PlayerCharacter.Instance.motor.inputMoveDirection;
                if (moveDirection.sqrMagnitude == 0)
                    spawnPoints = GetValidSpawnPoints(1, PlayerCharacter.Instance.transform.position, toSpawn.minDistance, toSpawn.maxDistance);
                else
                    spawnPoints = GetValidSpawnPointsInDirection(1, PlayerCharacter.Instance.transform.position, toSpawn.minDistance, toSpawn.maxDistance, moveDirection);
                if (spawnPoints.Count > 0)
                    break;
                else
                    yield return new WaitForSeconds(0.2f);
            }

            spawnPoint.transform.position = spawnPoints[0];
        }

        spawnPoint.transform.parent = swarmRoot;
        GameObject objToAdd = new GameObject("ActiveSwarm");
        objToAdd.transform.parent = spawnPoint.transform; //need to not have other swarms affect swarms relative to each other
        // The ActiveSwarm sits one level below its spawn point, and CleanSpawners and
        // OnSwarmFinished destroy swarm.transform.parent. This two-level structure has to stay.
        ActiveRegSwarm added = objToAdd.AddComponent<ActiveRegSwarm>();
        added.Initialize(toSpawn);
        currentSwarms.Add(added);
        feedingQueue.Add(added);
        this.recordSliceData("swarm", toSpawn.encounterId);
    }

	private void OnAddSwarm(RegSwarmData toSpawn)
	{
		if (toSpawn != null)
			StartCoroutine(DeferredSwarmInitialization(toSpawn));
	}
	#endregion

	private void OnAddRegiment(string regimentId, RegSwarmData toSpawn)
	{
		// Adds one regiment under regSpawnPoint while the regiment budget lasts. For non-targeted
		// invasions the anchor is first moved into the targetRadiusMin–targetRadiusMax ring around
		// the player, falling back to the player spawn point. Targeted invasions keep the anchor
		// where InitializeSpawnPoints placed it.
		if (remainingRegSpawns <= 0)
			return;

		GameObject regAnchorPoint = regSpawnPoint.gameObject;
		if (PlayerCharacter.Instance != null)
		{
			// target follows the player whenever a player exists, so later rings and gizmos are
			// centred on the player.
			target = PlayerCharacter.Instance.transform;
		}
		if (currentInvasion.invasionType != InvasionData.InvasionType.TARGETED)
		{
			// Only one point is requested, so MINIMUM_SPAWNPOINT_SPACING has nothing to compare
			// against here.
			List<Vector3> spawnPoints = this.GetValidSpawnPoints(1, target.position, this.targetRadiusMin, this.targetRadiusMax, GameDataManager.Instance.floatConstants["MINIMUM_SPAWNPOINT_SPACING"]);
			if (spawnPoints.Count <= 0)
			{
				Debug.LogError("Couldn't find a regiment spawnpoint");
				regAnchorPoint.transform.position = MapManager.Instance.playerSpawnPoint.transform.position;
			}
			else
			{
				regAnchorPoint.transform.position = spawnPoints[0];
			}
		}

		GameObject regObj = new GameObject("ActiveRegiment");
		ActiveRegSwarm reginst = regObj.AddComponent<ActiveRegSwarm>();

		regObj.transform.parent = regAnchorPoint.transform;
		reginst.Initialize(toSpawn);

		currentRegiments.Add(reginst);
		feedingQueue.Add(reginst);
		this.recordSliceData("regiment", toSpawn.encounterId);
	}

	private void CleanSpawners()
	{
		// Stops the first-swarm delay and removes every queued and active regiment and swarm, plus
		// spawner objects under spawnRoot. Enemies that are not EnemySpawners are left in place.
		StopCoroutine("DelayedFirstSwarmAdd");
		feedingQueue.Clear();
		foreach (ActiveRegSwarm reg in currentRegiments)
		{
			Destroy(reg.gameObject);
		}
		currentRegiments.Clear();
		foreach (ActiveRegSwarm swarm in currentSwarms)
		{
			Destroy(swarm.transform.parent.gameObject);
		}
		currentSwarms.Clear();
		EnemySpawner[] remainingSpawners = spawnRoot.GetComponentsInChildren<EnemySpawner>();
		foreach (EnemySpawner spawner in remainingSpawners)
		{
			Destroy(spawner.gameObject);
		}
	}

	public void Clean()
	{
		// Full teardown. Besides cleaning spawners it stops the clock and the bombs and cleans up
		// pickups, then destroys everything left under spawnRoot except MayhemBomb objects.
		StopCoroutine("CountDownDuration");
		StopCoroutine("DropBombs");
        CleanSpawners();
        CleanUpPickups();
        foreach (Transform item in spawnRoot)
        {
            if(item.GetComponent<MayhemBomb>() == null)
                Destroy(item.gameObject);
        }
    }

    private void OnRegimentFinished(ActiveRegSwarm finished)
    {
        //regiment ended; if our invasion allows for a next regiment, spawn it
        if (!String.IsNullOrEmpty(finished.regData.nextRegimentId))
        {
            OnAddRegiment(finished.regData.nextRegimentId, GameDataManager.Instance.GetRegSwarmFromSubset(GameDataManager.Instance.regSwarms[finished.regData.nextRegimentId]));
        }
        currentRegiments.Remove(finished);
        Destroy(finished.gameObject);
    }
    private void OnSwarmFinished(ActiveRegSwarm finished)
    {
        // A finished swarm is replaced at once unless the invasion is retreating or ending.
        currentSwarms.Remove(finished);
        Destroy(finished.transform.parent.gameObject);
        if (!isRetreating && !startedEnding)
        {
            AddSwarmForInvasion();
        }
    }

    public GameObject getCurrentTargetedInstallable()
    {
        // Returns currentNonPlayerTarget for targeted and boss invasions. startInvasion sets it
        // only for targeted invasions, so boss invasions get null as well.
        if (currentInvasion.invasionType != InvasionData.InvasionType.SURVIVAL)
            return currentNonPlayerTarget;
        else
            return null;
    }

    /// <summary>
    /// Counts a targeted invasion's seconds until it retreats or ends, feeds one queued regiment or
    /// swarm each fixed step, then lets regiments and swarms update and drop out once they finish.
    /// </summary>
    void FixedUpdate()
    {
        // Time.deltaTime inside FixedUpdate is the fixed step, so this adds one score second per
        // second of game time.
        if (currentInvasion != null && currentInvasion.invasionType == InvasionData.InvasionType.TARGETED && !isRetreating && !startedEnding)
            ScoreManager.Instance.addSecondsScore(Time.deltaTime);
        if (feedingQueue.Count > 0)
        {
            // Targeted regiments are fed against remainingRegSpawns instead of spawnLimit.
            // Example: a quota of 20 before and 15 after gives taken 5. currentSpawns and
            // currentRegSpawns each rise by 5, and remainingRegSpawns falls by 5, for example from
            // 8 to 3.
            if (feedingQueue[0].regData.isRegiment && currentInvasion.invasionType == InvasionData.InvasionType.TARGETED)
            {
                int localRegLeft = this.remainingRegSpawns;
                int lastQuota = spawnQuota;
                bool fullyFed = false;
                if (feedingQueue[0].OnFeedSpawner(ref spawnQuota, localRegLeft))
                {
                    feedingQueue.RemoveAt(0);
                    fullyFed = true;
                }
                int taken = lastQuota - spawnQuota;
                currentSpawns += taken;
                remainingRegSpawns -= taken;
                currentRegSpawns += taken;
                if (taken > 0 && HUD.Instance is ShootingHUD)
                    HUD.Instance.SendMessage("OnUpdateSpawnCount", remainingRegSpawns + currentRegSpawns);
                // Once the budget is spent, the head leaves the queue even if it was only partly
                // fed.
                if (remainingRegSpawns <= 0)
                {
                    if (!fullyFed)
                        feedingQueue.RemoveAt(0);
                }
            }
            else
            {
                int localSpawnLimit = this.spawnLimit;
                int lastQuota = spawnQuota;
                if (feedingQueue[0].OnFeedSpawner(ref spawnQuota, localSpawnLimit))
                    feedingQueue.RemoveAt(0);
                currentSpawns += (lastQuota - spawnQuota);
            }
        }
        // Finished entries are gathered first and removed afterwards, because removing from a list
        // inside its own foreach throws.
        List<ActiveRegSwarm> finishedRegiments = new List<ActiveRegSwarm>();
        foreach (ActiveRegSwarm reg in currentRegiments)
            if (!reg.OnSpawnUpdate(Time.deltaTime))
                finishedRegiments.Add(reg);
        foreach (ActiveRegSwarm finished in finishedRegiments)
            OnRegimentFinished(finished);
        List<ActiveRegSwarm> finishedSwarms = new List<ActiveRegSwarm>();
        foreach (ActiveRegSwarm swarm in currentSwarms)
            if (!swarm.OnSpawnUpdate(Time.deltaTime))
                finishedSwarms.Add(swarm);
        foreach (ActiveRegSwarm finished in finishedSwarms)
            OnSwarmFinished(finished);
    }
    #region events
    private void OnSpawnCreated()
    {
        if (HUD.Instance != null)
            HUD.Instance.SendMessage("OnEnemyTrackingChanged", SendMessageOptions.DontRequireReceiver);
    }
    private void OnRegMemberDestroyed()
    {
        // Lowers the live regiment count. The HUD update and the end check run only with a
        // shooting HUD. A targeted invasion retreats when no regiment enemies are alive and the
        // budget is spent.
        currentRegSpawns--;

        if (HUD.Instance == null || !(HUD.Instance is ShootingHUD))
            return;

        if (HUD.Instance is ShootingHUD && currentInvasion != null && currentInvasion.invasionType == InvasionData.InvasionType.TARGETED)
            HUD.Instance.SendMessage("OnUpdateSpawnCount", remainingRegSpawns + currentRegSpawns);
        if (currentRegSpawns <= 0 && remainingRegSpawns <= 0 && currentInvasion != null && currentInvasion.invasionType == InvasionData.InvasionType.TARGETED)
        {
            Debug.Log("ENDING MISSION");
            StartRetreating();
        }
    }
    private void OnSpawnDestroyed()
    {
        // Frees one spawn slot for feeding, then, with a shooting HUD, checks for the end. The end
        // comes with a retreat under way, or with no spawns or regiments left and no failure.
        // Because && binds tighter than ||, isRetreating alone is enough.
        currentSpawns--;
        spawnQuota++;

        if (HUD.Instance == null || !(HUD.Instance is ShootingHUD))
            return;

        HUD.Instance.SendMessage("OnEnemyTrackingChanged", SendMessageOptions.DontRequireReceiver);
        if (currentInvasion != null && !startedEnding)
        {
            bool isEnd;
            if (isRetreating || currentSpawns <= 0 && currentRegiments.Count <= 0 && !bossInvasionFailed)
                isEnd = true;
            else
                isEnd = false;
            if (isEnd)
            {
                if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
                    HUD.Instance.StartCoroutine("finalWait");

                if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2))
                {
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_TURRET, true);
                }

                if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
                {
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE, true);
                }

                if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2))
                {
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_BUILDING, true);
                }

                // Started directly, without the three-second wait of StartRetreating.
                // HandleEndingInvasion stops any queued start, and its startedEnding guard keeps
                // it from running twice.
                StartCoroutine("HandleEndingInvasion");
            }
        }
    }
    private IEnumerator WatchForBossFailure()
    {
		// Fails the invasion when every DamagableBuilding in the targeted plot has stopped working
		// while shooting is on. It waits for shooting to begin and then checks once a second. It
		// exits quietly if the plot has no buildings or shooting stops first. On failure it
		// broadcasts the end, adds a MatrixEffect with factor 0.5 to the first building, and sends
		// the HUD the current story mission.
		Debug.Log("WatchForBossFailure started target = " + target);
        if (MapManager.Instance.targetedPlot == null)
            yield break;
        DamagableBuilding[] buildingsToWatch = MapManager.Instance.targetedPlot.GetComponentsInChildren<DamagableBuilding>();
        Debug.Log("buildingsToWatch.Length = " + buildingsToWatch.Length);
        if (buildingsToWatch.Length <= 0)
            yield break;
        while (!MapManager.Shooting)
            yield return new WaitForSeconds(0.1f);
        while (MapManager.Shooting)
        {
            bool buildingStands = false;
            // The loop stops at the first working building, so buildingStands ends true if any one
            // building still works.
            foreach (DamagableBuilding db in buildingsToWatch)
            {
                buildingStands = db.IsWorking;
                if (buildingStands)
                    break;
                Debug.Log("building: " + db.GetHierarchyName() + ".IsWorking = false");
            }
            if (!buildingStands)
                break;
            yield return new WaitForSeconds(1.0f);
        }
        if (!MapManager.Shooting)
            yield break;
        // the boss's targeted buildings have been destroyed
        bossInvasionFailed = true;
        Debug.LogError("Boss's Targeted Buildings are destroyed!");
        GameObject Targetables = GameObject.Find("Targetables");
        if (Targetables != null)
            Targetables.BroadcastMessage("OnMissionEnded", SendMessageOptions.DontRequireReceiver);
        // LOSING INVASION
        string missionFailed = MissionManager.Instance.getCurrentStoryMission();
				buildingsToWatch[0].gameObject.AddComponent<MatrixEffect>().timeScaleFactor = 0.5f;
        Debug.Log("Failed: " + missionFailed);
        HUD.Instance.SendMessage("LevelFailedEvent", missionFailed, SendMessageOptions.DontRequireReceiver);
    }

	public void BuildingDestroyed(DamagableBuilding destroyedBuilding)
	{
		// Only a targeted invasion without a boss is lost here, and only when the destroyed
		// building is a supply building.
		if (currentInvasion != null)
		{
			if (string.IsNullOrEmpty(currentInvasion.bossEnemy) && currentInvasion.invasionType == InvasionData.InvasionType.TARGETED &&
						destroyedBuilding.ourParentInstallable.acceptableBuildingType == Building.BUILDING_TYPE.SUPPLY_BUILDING )
			{
				Debug.Log("Lost Because Building Destroyed");
				bossInvasionFailed = true;
				GameObject targetablesRoot = MapManager.Instance.targetablesRoot.gameObject;
				if (targetablesRoot != null)
				{
					targetablesRoot.BroadcastMessage("OnMissionEnded", SendMessageOptions.DontRequireReceiver);
				}
				destroyedBuilding.ourParentInstallable.gameObject.AddComponent<MatrixEffect>().timeScaleFactor = 0.5f;
			}
		}
	}

	public void OutOfTime()
	{
		// Marks the invasion lost and reports its id to the HUD. This needs currentInvasion to be
		// set.
		Debug.Log("lost because of OutOfTime");
		bossInvasionFailed = true;
		GameObject Targetables = GameObject.Find("Targetables");
		if (Targetables != null)
			Targetables.BroadcastMessage("OnMissionEnded", SendMessageOptions.DontRequireReceiver);
		HUD.Instance.SendMessage("OnInvasionFailed", currentInvasion.id, SendMessageOptions.DontRequireReceiver);
	}
	#endregion

	public void PlayerKilled()
	{
		StartCoroutine(_PlayerKilled());
	}

	public IEnumerator _PlayerKilled()
	{
		// The failure flag is set and the clock stopped before the death sequence, so any ending
		// that runs meanwhile skips the success path. The loss is reported only after PlayerDeath
		// finishes.
		Debug.Log("Lost because Player Killed");
		StopCoroutine("CountDownDuration");
		bossInvasionFailed = true;
		PlayerCharacter player = FindObjectOfType(typeof(PlayerCharacter)) as PlayerCharacter;
		yield return StartCoroutine(player.PlayerDeath());

		GameObject Targetables = GameObject.Find("Targetables");
		if (Targetables != null)
		{
			Debug.Log("Telling targetables that the mission is over");
			Targetables.BroadcastMessage("OnMissionEnded", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Debug.Log("No one to tell the mission ended");
		}
		HUD.Instance.SendMessage("OnInvasionFailed", currentInvasion.id, SendMessageOptions.DontRequireReceiver);
	}

	private IEnumerator QueuedEndingInvasion()
	{
		yield return new WaitForSeconds(3f);
		StartCoroutine("HandleEndingInvasion");
	}

	private IEnumerator HandleEndingInvasion()
	{
		// AERIAL STRIKE HANDLING
		MayhemBomb[] bombs = MapManager.Instance.GetComponentsInChildren<MayhemBomb>();
		foreach(MayhemBomb bomb in bombs)
		{
			Debug.LogWarning(bomb.name);
		}
		StopCoroutine("DropBombs");
		StopCoroutine("QueuedEndingInvasion");
		if (startedEnding)
			yield break;
		if (MissionManager.Instance.MissionWasQuit)
			yield break;

		startedEnding = true;
		StopCoroutine("CountDownDuration");

		enemyPrefabsById.Clear();

		if (PlayerCharacter.Instance == null || PlayerCharacter.Instance.isDead || this.bossInvasionFailed)
		{
			yield break;
		}
		if (!MissionManager.Instance.MissionWasQuit)
			yield return new WaitForSeconds(GameDataManager.Instance.floatConstants["PAUSE_AFTER_INVASION_COMPLETE"]);

		string completedMission = null;

		GameObject Targetables = GameObject.Find("Targetables");
		if (Targetables != null)
			Targetables.BroadcastMessage("OnMissionEnded", SendMessageOptions.DontRequireReceiver);

		//invasion success / achievement / mission updates
		if (!MissionManager.Instance.MissionWasQuit && !bossInvasionFailed)
		{
			Debug.Log("Current invasion ID: " + currentInvasion.id);
			completedMission = MissionManager.Instance.invasionCompleted(currentInvasion.id);

			InvasionManager.Instance.resetGeneralInvasionForDistrict(MapManager.Instance.name);
		}

		if (completedMission == null)
		{
			completedMission = string.Empty;
		}

		MapManager.Instance.MissionEndedSuccess();
	}

    private void CleanUpPickups()
    {
        // Finds every RewardPickup in the scene, not only those under droppablesRoot, and calls
        // CleanUp on each.
        RewardPickup[] items = FindObjectsOfType(typeof(RewardPickup)) as RewardPickup[];
        foreach (RewardPickup pickup in items)
        {
            pickup.CleanUp();
        }
    }

    void OnDrawGizmos()
    {
        // Draws the spawn lines in magenta. When a target exists, it also draws both ring radii in
        // red as 30-segment circles in the XZ plane. 360 / 30 is integer division, giving 12
        // degrees per step.
        foreach (Transform line in spawnLinesRoot)
        {
            Gizmos.color = Color.magenta;
            Transform lineStart = line.Find("0");
            if (lineStart == null)
                lineStart = line;
            Transform lineEnd = line.Find("1");
            if (lineStart != null && lineEnd != null)
                Gizmos.DrawLine(lineStart.position, lineEnd.position);
        }

        if (target == null)
            return;
        int maxSegments = 30;
        Vector3 startVector = new Vector3(this.targetRadiusMin, 0.0f, 0.0f);
        Vector3 endVector = new Vector3(this.targetRadiusMax, 0.0f, 0.0f);
        Quaternion angleStep = Quaternion.AngleAxis(360 / maxSegments, Vector3.up);
        Gizmos.color = Color.red;
        for (int i = 0; i < maxSegments; i++)
        {
            Vector3 nextVectorStart = angleStep * startVector;
            Vector3 nextVectorEnd = angleStep * endVector;
            Gizmos.DrawLine(target.position + startVector, target.position + nextVectorStart);
            Gizmos.DrawLine(target.position + endVector, target.position + nextVectorEnd);
            startVector = nextVectorStart;
            endVector = nextVectorEnd;
        }
    }

    public void updateXPGainedDuringInvasion(int delta)
    {
        this.xpGainedDuringInvasion += delta;
    }

    public void udpateCoinsGainedDuringInvasion(int delta, bool save = true)
    {
        // Adds to the coin total and passes both the delta and the new total to MissionManager
        // with the save flag. It then invokes coinsGainedUpdated if anything has subscribed.
        this.coinsGainedDuringInvasion += delta;
        MissionManager.Instance.coinsGained(delta, save);
        MissionManager.Instance.totalCoinsDuringInvasion(coinsGainedDuringInvasion, save);
        if (coinsGainedUpdated != null)
        {
            coinsGainedUpdated(coinsGainedDuringInvasion);
        }
    }

    public void updateTokensGainedDuringInvasion(int delta)
    {
        this.tokensGainedDuringInvasion += delta;
    }

	public void updateBricksGainedDuringInvasion(int delta)
	{
		this.bricksGainedDuringInvasion += delta;
	}

    public void updateEnemiesKilledDuringInvasion(List<string> enemyTypes)
    {
        // Counts one kill overall and one for each entry in enemyTypes, so a type listed twice
        // gains two. enemiesByTypeKilledInInvasion is created in startInvasion, so this needs an
        // invasion to have been started.
        this.enemiesKilledDuringInvasion++;
        MissionManager.Instance.enemiesKilledDuringInvasionUpdatedForType("allEnemiesKilled", enemiesKilledDuringInvasion);
        if (PlayerCharacter.Instance != null && PlayerCharacter.Instance.isStarPower)
        {
            MissionManager.Instance.playerKilledEnemyWhileSuperSized();
        }
        foreach (string enemyType in enemyTypes)
        {
            if (enemiesByTypeKilledInInvasion.ContainsKey(enemyType))
            {
                enemiesByTypeKilledInInvasion[enemyType] = enemiesByTypeKilledInInvasion[enemyType] + 1;
            }
            else
            {
                enemiesByTypeKilledInInvasion.Add(enemyType, 1);
            }
            MissionManager.Instance.enemiesKilledDuringInvasionUpdatedForType(enemyType, enemiesByTypeKilledInInvasion[enemyType]);
        }
    }

    public void powerUpPickedUp()
    {
        this.powerUpsPickedUp++;
        MissionManager.Instance.powerUpPickedUp();
        MissionManager.Instance.powerUpInvasionTotalUpdate(powerUpsPickedUp);
    }

    public void recordPowerUp(string item)
    {
        this.powerUpsPickedUpInSlice.Add(item);
    }

    public void recordConsumable(string consumableId)
    {
        // Only grenade and first-aid ids are counted; other ids are ignored. The counts go into
        // the next slice row and are then reset.
        switch (consumableId)
        {
            case "item_grenade":
                grenadesUsed++;
                break;
            case "item_firstAid":
                firstAidUsed++;
                break;
        }
    }

    public void clearSliceData()
    {
        // Empties the slice lists and consumable counters. lastEnemiesKilled and missionStartTime
        // keep their values, so later kill and time figures still count from them.
        powerUpsPickedUpInSlice = new List<string>();
        sliceTimes = new List<double>();
        slicePlayerLocations = new List<string>();
        sliceNumEnemies = new List<int>();
        sliceTypes = new List<string>();
        sliceNumNear = new List<int>();
        sliceEnemyID = new List<string>();
        sliceEnemiesKilled = new List<int>();
        sliceHealth = new List<float>();
        sliceGrenadesUsed = new List<int>();
        sliceFirstaidUsed = new List<int>();
        sliceSecondary = new List<string>();
        sliceItemDrops = new List<string>();
        sliceItemLocations = new List<string>();
        sliceItemPickups = new List<string>();
        grenadesUsed = 0;
        firstAidUsed = 0;
    }
    private void recordSliceData(string type, string id)
    {
        // Appends one slice row when a regiment or swarm is added. Most lists gain one entry per
        // call, with empty or zero values when there is no player, so they stay index-aligned. The
        // item location, drop and pickup lists gain any number of entries and do not line up with
        // the rest.
        this.sliceTimes.Add((DateTime.Now - missionStartTime).TotalSeconds);
        if (PlayerCharacter.Instance)
        {
            this.slicePlayerLocations.Add(PlayerCharacter.Instance.transform.position.ToString());
            this.sliceHealth.Add(PlayerCharacter.Instance.healthPoints);
            this.sliceSecondary.Add(PlayerCharacter.Instance.secondaryWeapon.name);
            this.sliceNumNear.Add(PlayerCharacter.Instance.countNearEnemies());
        }
        else
        {
            this.slicePlayerLocations.Add("");
            this.sliceHealth.Add(0);
            this.sliceSecondary.Add("");
            this.sliceNumNear.Add(0);
        }
        this.sliceNumEnemies.Add(this.countExistingEnemies());
        this.sliceTypes.Add(type);
        this.sliceEnemyID.Add(id);
        // Kills are recorded as the change since the last slice. For example, 12 kills now and 7
        // at the last slice record 5.
        this.sliceEnemiesKilled.Add(this.enemiesKilledDuringInvasion - this.lastEnemiesKilled);
        lastEnemiesKilled = this.enemiesKilledDuringInvasion;
        foreach (Transform t in MapManager.Instance.droppablesRoot)
        {
            this.sliceItemLocations.Add(t.position.ToString());
        }
        RewardPickup[] items = MapManager.Instance.droppablesRoot.GetComponentsInChildren<RewardPickup>();
        foreach (RewardPickup item in items)
        {
            this.sliceItemDrops.Add(item.data.resource);
        }
        this.sliceItemPickups.AddRange(this.powerUpsPickedUpInSlice);
        this.powerUpsPickedUpInSlice = new List<string>();
        this.sliceGrenadesUsed.Add(this.grenadesUsed);
        this.grenadesUsed = 0;
        this.sliceFirstaidUsed.Add(this.firstAidUsed);
        this.firstAidUsed = 0;
    }
    public int countExistingEnemies()
    {
        // GetComponentsInChildren without its flag skips inactive objects, so only active Zombies
        // under spawnRoot are counted.
        Zombie[] zombies = spawnRoot.GetComponentsInChildren<Zombie>();
        return zombies.Count();
    }
}
