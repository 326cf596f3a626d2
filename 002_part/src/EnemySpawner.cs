/*
 * Spawns its prefab one instance per Spawn call, sets up each one as a Zombie or BossEnemy from
 * the EnemyData given to Initialize, and gives it the spawner's parent. When the count runs out, a
 * call destroys thingToDestroy, or else plays the spawner's animations backwards and destroys the
 * spawner.
 */
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
	public GameObject thingToDestroy;
	private GameObject prefabToSpawn;
	private int spawnsRemaining;
	private EnemyData myEnemyData;
	private bool isSwarm;
	private bool isBoat;
	private bool isSpawnDoomed;
	private float spawnDeathClock;
	private bool isPreview;

	public EnemySpawner()
	{
	}

	public void Initialize(GameObject toSpawn, int numberToSpawn, EnemyData data, bool swarmer, bool boater)
	{
		prefabToSpawn = toSpawn;
		spawnsRemaining = numberToSpawn;
		myEnemyData = data;
		isSwarm = swarmer;
		isBoat = boater;
		// The spawner itself is scaled to the enemy's size.
		transform.localScale = data.scale * Vector3.one;
	}

	public void SetAsPreview()
	{
		isPreview = true;
	}

	public void DestroySpawned(float delay)
	{
		isSpawnDoomed = true;
		spawnDeathClock = delay;
	}


	public void Spawn()
	{
		if (spawnsRemaining > 0)
		{
			// The spawner's own collider is removed on its first spawn.
			if (collider != null)
			{
				Destroy(collider);
			}
			GameObject spawned = Instantiate(prefabToSpawn, transform.position, transform.rotation) as GameObject;
			Zombie zombie = spawned.GetComponent<Zombie>();
			if (zombie != null)
			{
				zombie.Initialize(myEnemyData, isSwarm, isBoat);
			}
			else
			{
				BossEnemy boss = spawned.GetComponent<BossEnemy>();
				if (boss != null)
				{
					boss.Initialize(myEnemyData, 0f, 100f);
				}
			}
			// Preview spawns lose their collider.
			if (isPreview && spawned.collider != null)
			{
				Destroy(spawned.collider);
			}
			spawned.transform.parent = transform.parent;
			spawnsRemaining--;
			if (isSpawnDoomed)
			{
				// Once DestroySpawned has been called, every later spawn is destroyed after the
				// given delay.
				Destroy(spawned, spawnDeathClock);
			}
		}
		else if (thingToDestroy != null)
		{
			Destroy(thingToDestroy);
		}
		else
		{
			// Negating each animation speed plays the animations in reverse before the spawner is
			// destroyed 5 seconds later.
			foreach (AnimationState state in animation)
			{
				state.speed = -state.speed;
			}
			Destroy(gameObject, 5f);
		}
	}

	public void Destruct(float delay)
	{
		Destroy(gameObject, delay);
	}
}
