/*
 * Shows disableWhenDamaged only while the building is working, and gives a Player-tagged object
 * entering the trigger an arc that hops it to the far side of the wall, advanced by
 * GetHoppingPosition until IsHopComplete.
 */
using UnityEngine;

public class Wall : MonoBehaviour {
	public GameObject disableWhenDamaged;
	private DamagableBuilding myBuilding;
	
	private Vector3 hoppingInitial;
	private Vector3 hoppingDestination;
	private Vector3 hopFocus;
	private float hoppingProgress;
	
	void Start ()
	{
		myBuilding  = GetComponent<DamagableBuilding>();
	}
	
	void Update ()
	{
		if (myBuilding.IsWorking)
		{
			disableWhenDamaged.SetActive (true);
		}
		else
		{
			disableWhenDamaged.SetActive (false);
		}
	}
	
	void OnTriggerEnter (Collider other)
	{
		if (other.tag == "Player" && myBuilding.IsWorking)
		{
			hoppingInitial = other.transform.position - transform.position;
			hoppingDestination = Quaternion.Inverse (transform.rotation) * hoppingInitial;
			hopFocus = hoppingDestination;
			hopFocus.z = 0;
			hopFocus.y = -1;
			hopFocus = transform.rotation * hopFocus;
			
			// In wall space the destination mirrors the entry offset through the wall plane, 20
			// percent farther out. Both ends are relative to a focus below the player on that
			// plane, so Slerp swings over the top.
			hoppingDestination.z = - hoppingDestination.z * 1.2f;
			hoppingDestination = transform.rotation * hoppingDestination;

			hoppingInitial = hoppingInitial - hopFocus;
			hoppingDestination = hoppingDestination - hopFocus;
			hopFocus = hopFocus + transform.position;
			hoppingProgress = 0;
		}
	}
	
	public Vector3 GetHoppingPosition (Vector3 pos, float deltaTime)
	{
		// Progress rises by 2 per second, so a hop lasts half a second.
		hoppingProgress += 2f* deltaTime;
		return hopFocus + Vector3.Slerp (hoppingInitial, hoppingDestination, hoppingProgress);
	}
	
	public bool IsHopComplete (Vector3 pos)
	{
		return hoppingProgress >= 1;
	}
}
