/*
 * Shows counts as rows of pip and tick-box child objects, which Awake finds by name and the
 * SetPips overloads show or hide by index. Each set is scanned as _1_suffix, _2_suffix and so on
 * until a number is missing, so with children _1_grey, _2_grey and _4_grey only two grey pips are
 * kept. The suffixes are the two configurable colour names, grey and tick_box, and an empty colour
 * name falls back to its default.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUITickBar : MonoBehaviour {

	private List<GameObject> greyPips;
	private List<GameObject> tickBoxs;
	private List<GameObject> whitePips;
	private List<GameObject> yellowPips;

	public string firstPipColor = "blue";
	public string secondPipColor = "yellow";

	void Awake() {
		if (string.IsNullOrEmpty(firstPipColor)) {
			firstPipColor = "blue";
		}
		if (string.IsNullOrEmpty(secondPipColor)) {
			secondPipColor = "yellow";
		}
		greyPips = new List<GameObject>();
		tickBoxs = new List<GameObject>();
		whitePips = new List<GameObject>();
		yellowPips = new List<GameObject>();
		
		int i = 1;
		string name = string.Format("_{0}_" + firstPipColor, i);
		Transform child = transform.FindChild(name);
		while (child != null) {
			whitePips.Add(child.gameObject);
			i++;
			name = string.Format("_{0}_" + firstPipColor, i);
			child = transform.FindChild(name);
		}
		
		i = 1;
		name = string.Format("_{0}_" + secondPipColor, i);
		child = transform.FindChild(name);
		while (child != null) {
			yellowPips.Add(child.gameObject);
			i++;
			name = string.Format("_{0}_" + secondPipColor, i);
			child = transform.FindChild(name);
		}
		
		i = 1;
		name = string.Format("_{0}_grey", i);
		child = transform.FindChild(name);
		while (child != null) {
			greyPips.Add(child.gameObject);
			i++;
			name = string.Format("_{0}_grey", i);
			child = transform.FindChild(name);
		}
		
		i = 1;
		name = string.Format("_{0}_tick_box", i);
		child = transform.FindChild(name);
		while (child != null) {
			tickBoxs.Add(child.gameObject);
			i++;
			name = string.Format("_{0}_tick_box", i);
			child = transform.FindChild(name);
		}
	}
	
	/// <summary>
	/// Walks the first-colour pips, showing the first n and hiding the rest, and hides
	/// second-colour pips at those indices; with five pips and n 2, indices 0 and 1 show.
	/// </summary>
	public void SetPips(int n) {
		for (int i = 0; i < whitePips.Count; i++) {
			if (i < yellowPips.Count) {
				yellowPips[i].SetActive(false);
			}
			if (i < n) {
				whitePips[i].SetActive(true);
			} else {
				whitePips[i].SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Walks the second-colour pips: indices below n1 show the first colour and indices from n1 up
	/// to n2 show the second, so with n1 2 and n2 5, indices 0–1 are first colour and 2–4 second.
	/// </summary>
	public void SetPips(int n1, int n2) {
		for (int i = 0; i < yellowPips.Count; i++) {
			if (i < n1 && i < whitePips.Count) {
				whitePips[i].SetActive(true);
			} else if (i < whitePips.Count) {
				whitePips[i].SetActive(false);
			}
			if (i >= n1 && i < n2) {
				yellowPips[i].SetActive(true);
			} else {
				yellowPips[i].SetActive(false);
			}
			// Tick boxes follow the two counts only when the object has no grey pips.
			if (greyPips.Count == 0 && i < tickBoxs.Count) {
				tickBoxs[i].SetActive((i < n1 || i < n2));
			}
		}
	}
	
	public void SetPips(int greyCount, int whiteCount, int yellowCount) {
		for (int i = 0; i < yellowPips.Count; i++) {
			if (i < greyPips.Count) {
				ComplexGuiUtilities.SetActiveIfNotNull(greyPips[i], i < greyCount);
			}
			if (i < tickBoxs.Count) {
				ComplexGuiUtilities.SetActiveIfNotNull(tickBoxs[i], (i < greyCount));
			}

			if (i < whitePips.Count) {
				ComplexGuiUtilities.SetActiveIfNotNull(whitePips[i], i < greyCount && i < whiteCount);
			}
			
			if (i < yellowPips.Count) {
				ComplexGuiUtilities.SetActiveIfNotNull(yellowPips[i], i < greyCount && i < yellowCount && !(i < whiteCount));
			}
		}
	}
}
