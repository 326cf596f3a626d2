/*
 * Keeps a list of touch ids and reports whether any are being tracked.
 */
using UnityEngine;
using System.Collections.Generic;

public class RotateToFaceTap : MonoBehaviour
{
	private List<int> touchIds;

	void Awake()
	{
		touchIds = new List<int>{};
	}

	public bool IsTrackingTouches()
	{
		return touchIds.Count > 0;
	}
}
