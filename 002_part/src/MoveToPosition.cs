/*
 * Eases the object toward destination each frame by a 3×deltaTime share of the gap, and removes
 * this component once within proximityLimit.
 */
using UnityEngine;

public class MoveToPosition : MonoBehaviour 
{
	public Vector3 destination;
	public float proximityLimit;
	
	void Update()
	{
		transform.position = Vector3.Lerp(transform.position, destination,  3.0f * Time.deltaTime);
		if((transform.position - destination).magnitude <= proximityLimit)
		{
			Destroy(this);
		}
	}
}
