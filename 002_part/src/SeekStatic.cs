/*
 * Sends the required NavMeshAgent to a fixed destination after a one-second delay. The
 * destination's position is read when the delay ends, not at Start.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(NavMeshAgent))]
public class SeekStatic : MonoBehaviour 
{
	public Transform destination;

	void Start()
	{
		StartCoroutine(Delayed(1.0f, delegate(){
				GetComponent<NavMeshAgent>().SetDestination(destination.position);
			}));
	}

	IEnumerator Delayed(float sec, System.Action action)
	{
		yield return new WaitForSeconds(sec);
		action();
	}
}
