using UnityEngine;

/// <summary>
/// Simple prefab spawner.
/// 
/// Allows specified indexed prefabs to be
/// summoned by an Animation Event, in Unity3d
/// </summary>
public class SimplePrefabSpawner : MonoBehaviour
{
	public GameObject[] spawnablePrefabs;
	public Transform[] mounts;
	
	public float[] ttls;
	
	private void SpawnAPrefab(int index)
	{
		// Only the top bound is checked. mounts and ttls must be at least as long as
		// spawnablePrefabs, or indexing them throws.
		if(index >= spawnablePrefabs.Length)
		{
			Debug.LogError("Animation Event attempted to spawn a prefab by a non-existent index");
			return ;
		}
		
		var spawned = Instantiate (spawnablePrefabs[index], mounts[index].position, mounts[index].rotation) as GameObject;
		
		// A ttl of zero or less keeps the spawned object forever.
		if(ttls[index] > 0)
			Destroy(spawned, ttls[index]);
	}
}
