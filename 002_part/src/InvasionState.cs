/*
 * Holds the saved state of one invasion: its id, its chosen target plot, and a waypoint path kept
 * as a flat JSON list of floats. The path is cached in memory as vectors and rebuilt lazily from
 * the serialized form. Changes are saved through InvasionManager.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class InvasionState : JsonDictionary<InvasionState> {
	public string invasionId;
	public string serializedWaypointPath;
	public string selectedPlot = null;
	
	/// <summary>
	/// An in-memory cache only; serializedWaypointPath is the form that persists.
	/// </summary>
	private List<Vector3> waypointPath = null;

	public InvasionState() {}
	public InvasionState(string newInvasionId) {
		this.invasionId = newInvasionId;
		this.selectedPlot = null;
	}

	/// <summary>
	/// Updates both the cache and its serialized form before saving, so the two stay in step.
	/// </summary>
	public void SetWaypointPath(List<Vector3> waypoints) {
		this.waypointPath = waypoints;
		this.serializedWaypointPath = JsonMapper.ToJson( InvasionState.PathToIntermediatePath(this.waypointPath) );
		InvasionManager.Instance.Save();
	}
	
	/// <summary>
	/// Decodes the saved string on first use and caches it; it returns null when no path was ever
	/// set.
	/// </summary>
	public List<Vector3> GetWaypointPath()
	{
		if (this.waypointPath == null && !string.IsNullOrEmpty(serializedWaypointPath)) {
			List<float> intermediaryWaypointPath = JsonMapper.ToObject<List<float>>(serializedWaypointPath);
			if (intermediaryWaypointPath != null) {
				this.waypointPath = InvasionState.IntermediatePathToPath(intermediaryWaypointPath);
			}

		}
		return waypointPath;
	}

	/// <summary>
	/// Flattens each vector into three floats in x, y, z order, so (1,2,3),(4,5,6) becomes
	/// [1,2,3,4,5,6].
	/// </summary>
	static private List<float> PathToIntermediatePath(List<Vector3> path) {
		List<float> ipath = new List<float>(path.Count * 3);
		foreach(Vector3 wp in path) {
			ipath.Add(wp.x);
			ipath.Add(wp.y);
			ipath.Add(wp.z);
		}
		return ipath;
	}

	/// <summary>
	/// Reads three floats per vector; it expects a count that is a multiple of three, as
	/// PathToIntermediatePath produces.
	/// </summary>
	static private List<Vector3> IntermediatePathToPath(List<float> ipath) {
		List<Vector3> path = new List<Vector3>(ipath.Count/3);
		for (int i = 0; i < ipath.Count; )
		{
			Vector3 wp = Vector3.zero;
			wp.x = ipath[i++];
			wp.y = ipath[i++];
			wp.z = ipath[i++];
			path.Add(wp);
		}
		return path;
	}
	
	/// <summary>
	/// Returns the saved plot if one exists. Otherwise "ANY" picks a random potential plot, or
	/// PLAYER when there are none; a comma list such as "a,b" picks one entry at random; any other
	/// value is used as a single plot id. Each new choice is saved, so later calls return the same
	/// plot.
	/// </summary>
	public string getSelectedPlot(List<string> potentialPlots) {
		if (!string.IsNullOrEmpty (this.selectedPlot)) {
			return this.selectedPlot;
		}

		InvasionData data = this.getInvasionData();
		
		if (string.IsNullOrEmpty (data.targetPlots)) {
			Debug.Log ("Oh, empty targetedPlots type");
			return null;
		}
		
		if (data.targetPlots == "ANY") {	

			if (potentialPlots.Count <= 0) {
				this.selectedPlot = InvasionManager.PLAYER;
			} else {
				this.selectedPlot = potentialPlots[Random.Range(0, potentialPlots.Count)];
			}

			InvasionManager.Instance.Save();
			return this.selectedPlot;
		}

		
		if (data.targetPlots.Contains(",")) {
			string[] options = data.targetPlots.Split( new char[] {','});
			
			if (options.Length <= 0) {
				return null;
			}
			
			this.selectedPlot = options[Random.Range (0, options.Length)];
			InvasionManager.Instance.Save();
			return this.selectedPlot;
		}
		
		if (string.IsNullOrEmpty (data.targetPlots)) {
			this.selectedPlot = InvasionManager.PLAYER;
			InvasionManager.Instance.Save();
			return this.selectedPlot;
		}
		
		this.selectedPlot = data.targetPlots;
		InvasionManager.Instance.Save();
		return this.selectedPlot;
	}
	
	public InvasionData getInvasionData() {
		return GameDataManager.Instance.invasions[this.invasionId];
	}

	public override string ToString()
	{
		return "{invasionId: " + this.invasionId + ", selectedPlot = " + this.selectedPlot + "}";
	}
}
