/*
 * Drops left and right paw print prefabs at the foot mount points each time the object moves past
 * printDistance from the last print. This only happens while the system clock falls in a winter
 * window. The component can also remove itself after terminationDelay seconds.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This script prints left and right paw prints
/// at the foot mount points on winter days.
/// </summary>
public class PawPrinter : MonoBehaviour
{
	List<GameObject> printedPaws;
	public Vector3 lastPrintSpot;
	public GameObject lastPaw;
	public float printDistance;
	public GameObject printerPrefab;
	public GameObject leftPrinterPrefab;
	public GameObject rightPrinterPrefab;
	public bool objectRemovesItsSelf;
	public GameObject printParent;

	public bool terminateSelf;
	public float terminationDelay;
	private float timeStarted;
	private float endTime;

	/// <summary>
	/// Printing happens only while this is false.
	/// </summary>
	public bool useDistance;

	public Transform leftFootMountPoint;
	public Transform rightFootMountPoint;

	// Use this for initialization
	void Start ()
	{
		printedPaws = new List<GameObject>();
		lastPrintSpot = transform.position;
		// Real time since startup ignores Time.timeScale, so pausing does not delay termination.
		timeStarted = Time.realtimeSinceStartup;
		endTime = timeStarted + terminationDelay;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Vector3.Distance(lastPrintSpot, transform.position) > printDistance && !useDistance)
		{
			PrintAPaw ("left");
			PrintAPaw ("right");
		}
		if(terminateSelf && Time.realtimeSinceStartup >= endTime)
		{
			Debug.Log ("TERMINATED SELF");
			printedPaws.Clear ();
			// Destroy(this) removes only this component. Prints already spawned stay in the scene;
			// clearing the list just drops the references.
			Destroy (this);
		}
	}
	
	private void PrintAPaw(string footName)
	{
		if(inWinter())
		{
			if(footName == "left")
			{
					lastPaw = Instantiate (leftPrinterPrefab, leftFootMountPoint.position , transform.rotation) as GameObject;
					printedPaws.Add (lastPaw);
					lastPrintSpot = lastPaw.transform.position;
					if(printParent != null)
					{
				    	lastPaw.transform.parent = printParent.transform;
					}
			}
			if(footName =="right")
			{
					lastPaw = Instantiate (rightPrinterPrefab, rightFootMountPoint.position, transform.rotation) as GameObject;
					printedPaws.Add (lastPaw);
					// The right print is spawned second, so the next print's distance is measured
					// from the right foot's mount point.
					lastPrintSpot = lastPaw.transform.position;
					if(printParent != null)
					{
				    	lastPaw.transform.parent = printParent.transform;
					}
			}
		}
	}
	
	private bool inWinter()
	{
		System.DateTime now = System.DateTime.Now;
		
		System.DateTime startWinter;
		System.DateTime endWinter;
		
		// January to March belong to the window that began the previous year; other months use the
		// window that starts this year.
		if(now.Month >= 1 && now.Month < 4)
		{
			startWinter = new System.DateTime(now.Year-1, 11, 15);
			endWinter = new System.DateTime(now.Year, 3, 15);
		}
		else
		{
			startWinter = new System.DateTime(now.Year, 11, 15);
			endWinter = new System.DateTime(now.Year+1, 3, 15);
		}
		
		// Both ends are exclusive, so the exact boundary instants count as outside winter.
		if(now > startWinter && now < endWinter)
		{
			return true;
		}
		
		return false;
	}
}
