/*
 * Walks ComplexGuiUtilities.fermatSpiral points outward from this object, one per frame, and draws
 * a debug arc at each point whose sphere of radius spacing touches nothing on the checked layers.
 */
using UnityEngine;
using System.Collections;

public class FermatSpiralTester : MonoBehaviour {
	public LayerMask layersToCheckForClearance;
	public int count = 50;
	public int startIteration = 1;
	public float spacing = 10.0f;
	
	void Awake()
	{
		// An empty mask falls back to the Default layer alone.
		if(layersToCheckForClearance.value == 0)
		{
			layersToCheckForClearance = 1 << LayerMask.NameToLayer("Default");	
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		StartCoroutine("ContinuousCheck");
	}
	
	IEnumerator ContinuousCheck()
	{
		while(true)
		{
			// Each pass restarts at startIteration, so the same points are checked and redrawn
			// every pass.
			int i = startIteration;
			int countFound = 0;
			Color myColor = Color.Lerp(Color.green, Color.red, (float)countFound/(float)count);
			while(countFound < count)
			{
				Vector3 lpos = ComplexGuiUtilities.fermatSpiral(i, spacing);
				
				if(!Physics.CheckSphere(transform.position + lpos, spacing, layersToCheckForClearance.value))
				{
					ComplexGuiUtilities.DrawDebugArc(transform.position + lpos, Vector3.forward, spacing, 360.0f, 10, myColor);
					++countFound;
					// Colour runs from green to red as hits accumulate, e.g. 25 of 50 found gives
					// the halfway colour.
					myColor = Color.Lerp(Color.green, Color.red, (float)countFound/(float)count);
				}

				++i;

				yield return new WaitForEndOfFrame();
			}
			// With count of zero or less the inner loop never runs, and this yield stops the outer
			// loop spinning within one frame.
			if(count <= 0)
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}
}
