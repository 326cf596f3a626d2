using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Releases enemies so the count spawned follows the integral of rateCurve over time, and reports
/// OnWaveComplete once all are destroyed.
/// </summary>
public class RateDrivenSpawner : MonoBehaviour 
{
	public string spawnablePrefab;
	public AnimationCurve rateCurve;
	public Transform spawnPointRoot;
	
	public bool beginImmediately = true;
	public float samplingRate = 0.5f;
	
	/// <summary>
	/// Counts planned spawns less destroyed ones, not the enemies alive now.
	/// </summary>
	public int spawnedCap = 30; // upper limit of number of enemies spawned minus number destroyed
	
	private float elapsedSpawnTime;
	private float totalTime;
	private float integralSpawns; // cumulative integral of sampled rate function * sampling rate
	private int spawned;
	private int destroyed;
	
	private void Start()
	{
		foreach(Transform spawnPoint in spawnPointRoot)
		{
			//initialize pads to do collision checks against character and walls/obstacles
			SphereCollider mover = spawnPoint.gameObject.AddComponent<SphereCollider>();
			// The trigger sphere lets ClearanceChecker find whatever is near the pad.
			mover.radius = 50.0f;
			mover.isTrigger = true;
			ClearanceChecker cc = spawnPoint.gameObject.AddComponent<ClearanceChecker>();
			cc.clearThreshold = 1.0f;
		}
		
		//Start the coroutine only if this is an early, self running wave
        if (beginImmediately == true)
        {
            DoWave();
        }

        // The catch-up loop always runs; with no wave started integralSpawns stays 0 and nothing
        // spawns.
        StartCoroutine("SpawnToCatchUp");
	}
	
	public Coroutine DoWave()
	{
		return StartCoroutine("SpawnLoop");
	}
	
	private IEnumerator SpawnLoop()
	{
        // fields need to be reset each time this is called, just in case
		integralSpawns = 0;
		spawned = 0;
		destroyed = 0;
		
		// The curve needs at least one key; its first and last key times bound the wave.
		elapsedSpawnTime = rateCurve[0].time;
		totalTime = rateCurve[rateCurve.length - 1].time;
		
		yield return new WaitForSeconds(rateCurve[0].time);
		
		while(elapsedSpawnTime < totalTime)
		{
			// Cumulatively integrate until cumulative integral exceeds rate of destruction.  
			// Cap based on how many enemies are actually spawned and how many are destroyed rather than just accumulating unbounded, so we don't spam enemies in the last second when the player is already close to death.
			bool canSpawn = (integralSpawns - destroyed < spawnedCap);
			// While capped, time does not advance, so the wave is held back instead of spawning
			// late in a burst.
			if (canSpawn == true)
			{
				// Midpoint sample: with samplingRate 0.5 at time 2, the curve is read at 2.25 and
				// adds rate*0.5 spawns.
				float sample = rateCurve.Evaluate(elapsedSpawnTime + samplingRate / 2);
				
				float clampedSample = Mathf.Clamp(sample, 0.0f, 100.0f);
			
				integralSpawns += clampedSample * samplingRate;
				elapsedSpawnTime += samplingRate;
			}

			yield return new WaitForSeconds(samplingRate);
		}
		
		// don't call wave complete until everything is dead, so wave is cleared
		while(destroyed < spawned || spawned < integralSpawns)
		{
			yield return new WaitForSeconds(samplingRate);
		}
		
		SendMessageUpwards("OnWaveComplete");
	}
	
	private IEnumerator SpawnToCatchUp()
	{
		while (true) 
		{
			// spawn until plot is caught up
			if (spawned < integralSpawns)
			{
				// one at a time
				List<Transform> possibleSpawnPoints = new List<Transform>(spawnPointRoot.childCount);
				foreach(Transform child in spawnPointRoot)
				{
					ClearanceChecker cc = child.GetComponent<ClearanceChecker>();
					if (cc != null && cc.IsClear)
					{
						possibleSpawnPoints.Add(child);
					}
				}
				
				// With no clear pad, the spawn is retried on the next pass, not lost.
				if (possibleSpawnPoints.Count > 0)
				{
					Transform spawnPoint = possibleSpawnPoints[UnityEngine.Random.Range(0, possibleSpawnPoints.Count)];
					GameObject newZombie = Instantiate(ResourceManager.Instance.Load(spawnablePrefab, true), spawnPoint.position, spawnPoint.rotation) as GameObject;
					newZombie.transform.parent = transform;
					newZombie.GetComponent<SeekDynamic>().target = PlayerCharacter.Instance.transform;
					
					++spawned;
				}
			}
			
			// Three frame ends apart means at most one enemy every three frames.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
		}
	}
	
	private void OnSpawnDestroyed()
	{
		// Counts toward both the cap and wave completion.
		++destroyed;
	}
}
