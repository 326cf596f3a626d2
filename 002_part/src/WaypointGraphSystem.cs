/*
 * Holds an undirected waypoint graph built in Start from consecutive pairs in edgesByPairs, and
 * produces random walks of a given length over it. GetPathOfLength runs a randomized depth-first
 * search that never reuses an edge along the current path and backtracks on dead ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WaypointGraphSystem : MonoBehaviour
{
	/// <summary>
	/// Even numbers are start points -> odd numbers are edge ending points (not starting).
	/// </summary>
	public List<Transform> edgesByPairs;
	private Dictionary<Transform, List<Transform>> adjacencyLists = new Dictionary<Transform, List<Transform>>();
	
	private void Start ()
	{
		// Pairs are (0,1), (2,3) and so on. An odd trailing entry is ignored, self-links are
		// logged and skipped, and repeated pairs add duplicate neighbours.
		for (int i = 0; i + 1 < edgesByPairs.Count; i += 2)
		{
			if (edgesByPairs[i] == edgesByPairs[i+1]) {
				Debug.LogError(string.Format("A node is linked to itself! {0}-{0}", edgesByPairs[i].name));
				continue;
			}
			if (!adjacencyLists.ContainsKey (edgesByPairs[i]))
				adjacencyLists[edgesByPairs[i]] = new List<Transform>();
			adjacencyLists[edgesByPairs[i]].Add(edgesByPairs[i+1]);
			if (!adjacencyLists.ContainsKey (edgesByPairs[i+1]))
				adjacencyLists[edgesByPairs[i+1]] = new List<Transform>();
			adjacencyLists[edgesByPairs[i+1]].Add(edgesByPairs[i]);
		}
	}

	public Transform GetNode(string nodeName)
	{
		Transform t;
		t = transform.Find(nodeName);
		if (t != null)
			return t;
		
		// Falls back to the first child whose name contains nodeName, ignoring case.
		foreach (Transform tr in transform)
		{
			if (tr.name.ToUpper().Contains(nodeName.ToUpper()))
			{
				return tr;
			}
		}
		
		return null;
	}
	
	public List<Transform> GetAdjacentNodes(Transform fromHere)
	{
		if (!adjacencyLists.ContainsKey (fromHere))
		{
			Debug.LogError ("Got a query for a way-point node that is not on the graph");
			// Callers get null for nodes not in the graph; GetSubpathOfLength checks for it.
			return null;
		}
		return adjacencyLists[fromHere];
	}

	public List<Vector3> GetPathOfLength(float length, Transform startNode)
	{
		List<Edge> forbidden = new List<Edge>();
		return GetSubpathOfLength (length, forbidden, startNode);
	}

	struct Edge
	{
		public Transform a;
		public Transform b;
	}

	/// <summary>
	/// If no possible path is available, it returns null.
	/// </summary>
	/// <returns>The sub path of length.</returns>
	private List<Vector3> GetSubpathOfLength(float length, List<Edge> forbidden, Transform startNode)
	{
		// Once length is used up an empty list is returned, and each caller appends to it on the
		// way back, so the path runs from its end point back to startNode. Example: with edges A-B
		// and B-C each 10 long and a length of 15, the B-C step goes to -5, so the caller adds the
		// point halfway along B-C, then B, then A.
		if (length <= 0)
			return new List<Vector3>();

		List<Transform> adjacent = GetAdjacentNodes (startNode);
		if (adjacent == null)
			return null;
		foreach (Transform adj in adjacent.OrderBy (x => Random.Range (0f, 1f)))
		{
			if (forbidden.Any(x => (x.a == adj && x.b == startNode) || (x.b == adj && x.a == startNode)))
				continue;

			Edge e;
			e.a = startNode;
			e.b = adj;

			float magnitude = (adj.position - startNode.position).magnitude;

			List<Vector3> retval = GetSubpathOfLength (length - magnitude, forbidden.immutableAdd (e), adj);
			if (retval != null)
			{
				// The empty list marks the last edge, where length / magnitude is the fraction of
				// it still to walk.
				if (retval.Count == 0)
					retval.Add(Vector3.Lerp(startNode.position, adj.position, length / magnitude));
				retval.Add (startNode.position);
				return retval;
			}
		}

		return null;
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		
		for (int i = 0; i + 1 < edgesByPairs.Count; i += 2)
		{
			Gizmos.DrawLine(edgesByPairs[i].position, edgesByPairs[i + 1].position);
		}
		
		// Children that appear in no edge are drawn larger and in red.
		foreach (Transform node in transform) {
			if (edgesByPairs.Contains(node)) {
				Gizmos.color = Color.blue;
				Gizmos.DrawSphere(node.position, 10);
			} else {
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(node.position, 15);
			}
		}
	}
}
