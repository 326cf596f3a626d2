/*
 * Reuses inactive prefab copies instead of creating new ones. Callers reach it through the static
 * Instance, take a copy by name, which activates it and marks it in use, and later run
 * returnToPool as a coroutine to park it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour {
	
	private int numberOfItems;
	private int listCount;
	
	public static ObjectPool Instance {get; private set;}
	
	List <GameObject> listOfObjects = new List<GameObject>();
	List <GameObject> objectsInUse = new List<GameObject>();
	List <GameObject> genericPool = new List<GameObject>();
	
	void Awake () {
		Instance = this;
	}
	
	void Start () {
		
	}
	
	/// <summary>
	/// Repeated calls add more clones rather than replacing earlier ones.
	/// </summary>
	public void addToPool(GameObject obj, int howMany) {
		
		numberOfItems = howMany;
		for (int i = 0; i < numberOfItems; i++) {
		
			GameObject gameObject = Instantiate (obj) as GameObject;
			listOfObjects.Add (gameObject);
			
			gameObject.SetActive (false);
		
			gameObject.transform.parent = transform;
		}
	}
	
	public void addToGenericPool(GameObject obj) {
		genericPool.Add (obj);
		obj.transform.parent = transform;
	}
	
	public GameObject getObjectfromPool(string objectName) {
		
		// Unity names instantiated copies with this suffix, so a plain prefab name is extended to
		// match.
		if (!objectName.Contains ("(Clone)")) {
			objectName += "(Clone)";
		}
		
		for (int i = 0; i < listOfObjects.Count; i++) {
			
			if (listOfObjects[i] != null && objectName.Equals(listOfObjects[i].name)) {
					
				GameObject obj = listOfObjects.removeAtAndReturn(i);
				
				objectsInUse.Add (obj);
				obj.SetActive (true);
			
				return obj;
			}
		}
		
		return null;
	}
	
	
	public IEnumerator returnToPool(GameObject obj, float timeToWait = 0f) {
		
		yield return new WaitForSeconds (timeToWait);
			
			// After the delay, both paths below deactivate the object and move it back to the free
			// list.
			for (int i = 0; i < listOfObjects.Count; i++) {
				if (listOfObjects[i] != null && obj.name.Equals(listOfObjects[i].name)) {
					obj.SetActive (false);
					listOfObjects.Add (obj);
					objectsInUse.Remove (obj);
					yield break;
				}
			}
		
			obj.SetActive (false);
			listOfObjects.Add (obj);
			objectsInUse.Remove (obj);
	}
	
	public void destroyObjectsInPool() {
		
		StopCoroutine ("returnToPool");
		
		destroyObjectsInList(listOfObjects);
		destroyObjectsInList(objectsInUse);
		destroyObjectsInList(genericPool);
		
		Resources.UnloadUnusedAssets ();
	}
	
	private void destroyObjectsInList(List<GameObject> list) {
		foreach (GameObject obj in list) {
			Destroy (obj);
		}
		
		// Destroy takes effect later in the frame, and the list is emptied here by removing the
		// first entry once per element.
		listCount = list.Count;
		for (int i = 0; i < listCount; i++) {
			list.RemoveAt (0);
		}
	}
	
	
}
