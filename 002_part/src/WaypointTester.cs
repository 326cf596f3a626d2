/*
 * On a GUIButton click, asks the graph for a path of distanceToUse from startPoint, drops its
 * first startAfter units and has the renderer mesh the rest; when selected, marks each untrimmed
 * waypoint with a sphere.
 */
using UnityEngine;
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;

public class WaypointTester : MonoBehaviour
{
	public WaypointGraphSystem waypointGraph;
	public WaypointRenderer waypointRenderer;

	public Transform startPoint;

	List<Vector3> waypointPath;

	public float distanceToUse = 7000;
	public float startAfter = 300;

	void OnGUIButtonClicked (GUIButton b)
	{
		waypointPath = waypointGraph.GetPathOfLength(distanceToUse, startPoint);
		if(waypointPath != null)
			waypointRenderer.SetMeshFromPath(WaypointRenderer.GetPointsAfterStartLength(startAfter, waypointPath));
		else 
			Debug.LogError("Couldn't find path!");
	}

	void OnDrawGizmosSelected()
	{
		if(waypointPath != null)
		{
			Gizmos.color = Color.white;
			foreach(var point in waypointPath)
				Gizmos.DrawWireSphere(point, 30);
		}
	}
}
