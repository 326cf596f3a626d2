/*
 * Turns the object toward the nearest tracked Zombie or BossEnemy inside its trigger while aiming.
 * Otherwise it turns toward the input movement direction. Trigger events add and remove targets. A
 * coroutine re-evaluates the list every half second, dropping destroyed targets and switching to a
 * clearly closer one. isAimed tells callers whether the facing has reached the target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RotateToTargetOrMovement : MonoBehaviour
{
	public float rotateSpeed = 6.0f;

	/// <summary>
	/// This is the margin a challenger must beat: it has to be about 10% closer than the current
	/// target to take over.
	/// </summary>
	private float margin = 1.1f;	
	private float targetLockDistance = 10.0f;		// distance from object we want to aim for

	List<Collider> trackedTargets;
	Collider currentTarget;

	public Transform aim;
	public float minMovement = 1.0f;

	public bool isAiming;
	public bool isAimed;
	public float aimThreshold = 0.1f;
	public Vector3 inputMoveDirection;

	public bool TargetStatusChanged
	{
		get
		{
			// XOR with the stored state, then storing the new one, makes each read return true
			// only once per change between having targets and having none.
			bool stateChange = targetLost ^ IsTargetLost;
			targetLost = IsTargetLost;
			return stateChange;
		}
	}

	public bool IsTargetLost
	{
		get
		{
			return trackedTargets.Count == 0;
		}
	}

	bool targetLost;

	void Awake()
	{
		trackedTargets = new List<Collider>();
	}

	void Start()
	{
		StartCoroutine("PeriodicRetargeting");
	}

	private void ReckonTarget()
	{
		// Indices go onto a stack so they are removed from highest to lowest, which keeps the
		// lower indices valid. For example, nulls at 1 and 3 are removed as 3, then 1.
		Stack<int> invalidTargets = new Stack<int>();
		// iterate list
		for(int i = 0; i < trackedTargets.Count; i++)
		{
			if(trackedTargets[i] != null)
			{
				// target still exists, just run it through the entire process as though a new target
				OnTryTarget(trackedTargets[i]);
			}
			else
			{
				// target is invalid, remove it
				invalidTargets.Push(i);
			}
		}
		// clean list
		while(invalidTargets.Count > 0)
		{
			trackedTargets.RemoveAt(invalidTargets.Pop());
		}
	}

	private IEnumerator PeriodicRetargeting()
	{
		while(true)
		{
			ReckonTarget();
			yield return new WaitForSeconds(0.5f);
		}
	}

	void Update ()
	{
		bool targeted = false;

		// When the current target was destroyed but others remain, the list is rechecked at once
		// rather than waiting for the next half-second pass.
		if(currentTarget == null && trackedTargets.Count > 0)
		{
			ReckonTarget();
		}

		if(currentTarget != null && isAiming && !targeted)
		{
			// rotate to aim vector
			Vector3 targetDirection;

			if(aim != null)
			{
				// This projects the object onto the aim transform's forward line and measures
				// toward the target from that point, so the aim direction, not the body's center,
				// lines up with the target.
				Vector3 lineTargetPosition = aim.forward*Vector3.Dot(transform.forward, transform.position - aim.position)+aim.position;
				targetDirection = currentTarget.transform.position - lineTargetPosition;
				// 'level' vector
				targetDirection.y = 0;

				Debug.DrawRay(lineTargetPosition, targetDirection, Color.cyan);
			}
			else
			{
				// With no aim transform, the direction is taken from a point targetLockDistance
				// behind the object, which makes the turning less sharp at close range.
				targetDirection = currentTarget.transform.position - (transform.position - transform.forward*targetLockDistance);
				targetDirection.y = 0;
				
				Debug.DrawRay(transform.position, targetDirection, Color.blue);
			}

			targetDirection.Normalize();

			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(targetDirection, Vector3.up), rotateSpeed * Time.deltaTime);

			// Both vectors are unit length here, so a threshold of 0.1 allows only a few degrees
			// of difference.
			isAimed = (Vector3.Magnitude(transform.forward - targetDirection) < aimThreshold);
		}
		else
		{
			Vector3 movement = inputMoveDirection;
			movement.y = 0;

			// A squared length of 0.01 means any input below 0.1 in magnitude leaves the rotation
			// unchanged. isAimed is still true either way.
			if(movement.sqrMagnitude > 0.01f)
			{
				// Turning to face the movement direction happens twice as fast as turning to a
				// target.
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(movement.normalized, Vector3.up), 2 * rotateSpeed * Time.deltaTime);
			}
			isAimed = true;
			Debug.DrawRay(transform.position, movement.normalized*100, Color.green);
		}

		Debug.DrawRay(transform.position, transform.forward*100, Color.black);
	}

	private void OnTryTarget(Collider potentialTarget)
	{
		if(currentTarget == null)
		{
			currentTarget = potentialTarget;
		}
		else
		{
			// potentially quite intense & inefficient
			float currentDistance = Vector3.Magnitude(currentTarget.transform.position-transform.position);
			float potentialDistance = Vector3.Magnitude(potentialTarget.transform.position-transform.position);

			// For example, with the current target at 20, a challenger at 18 wins (19.8 < 20) but
			// one at 18.5 does not (20.35).
			if(potentialDistance*margin < currentDistance)
			{
				currentTarget = potentialTarget;	
			}
		}
	}

	void OnTriggerEnter(Collider col)
	{
		Zombie z = col.gameObject.GetComponent<Zombie>();
		BossEnemy b = col.gameObject.GetComponent<BossEnemy>();

		if (z != null || b != null)
		{
			trackedTargets.Add(col);					
		
			// The first target to enter becomes current immediately. Later ones only win through
			// OnTryTarget.
			if(trackedTargets.Count == 1)
			{
				currentTarget = col;
			}
		}
	}

	void OnTriggerExit( Collider col )
	{
		trackedTargets.Remove( col );
		// The current target is cleared only when the list is empty. Otherwise it stays until a
		// recheck replaces it.
		if(trackedTargets.Count == 0)
		{
			currentTarget = null;
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		int divisions = 10;
		
		Vector3 origin = new Vector3(targetLockDistance, 0, 0);
		// With 10 divisions each step is 36 degrees, drawing two rings of radius
		// targetLockDistance: one at the base and one raised by a quarter of that distance.
		Quaternion divStep = Quaternion.AngleAxis( 360/divisions, Vector3.up );
		
		// height indicator
		Vector3 h = new Vector3(0, targetLockDistance/4.0f, 0);
		for(int i = 0; i<divisions; i++)
		{	
			Vector3 next = divStep*origin;
			
			Gizmos.DrawLine(transform.position+origin, transform.position+next);
			Gizmos.DrawLine(transform.position+origin+h, transform.position+next+h);
			
			origin = next;
		}
	}

}
