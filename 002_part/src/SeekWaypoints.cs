/*
 * Walks an enemy through a list of waypoints at its invasion speed. When the list is finished it
 * drops to walk speed, switches SeekDynamic on and removes itself. Initialize provides the
 * waypoints and the speeds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeekWaypoints : MonoBehaviour 
{
	public float radiusForSwitch = 40.0f;

	private NavMeshAgent myAgent;

	private List<Vector3> myWaypoints;
	private int waypointIndex;

	private SeekDynamic toReengage;

	private float onSpeed;
	private float offSpeed;
	
	void Start()
	{
		myAgent = GetComponent<NavMeshAgent>();		
		toReengage = GetComponent<SeekDynamic>();	
		// onSpeed is only set by Initialize. If Initialize has not run before Start, the agent
		// speed here is 0.
		SetSpeed(true);	
	}

	public void Initialize(List<Vector3> waypoints, EnemyData data)
	{
		myWaypoints = waypoints;
		waypointIndex = 0;

		onSpeed = data.targetInvasionWalkSpeed;
		offSpeed = data.walkSpeed;
	}

	public void SetSpeed(bool isOn, float multFactor = 1.0f)
	{
		float linearInterpScaler = GameDataManager.Instance.GetLinearInterpolationForConstant( "ENEMY_SPEED_FROM_PLAYER_LEVEL", AccountManager.Instance.Level );
		myAgent.speed = ((isOn)? onSpeed : offSpeed) * linearInterpScaler * multFactor;
	}

	void Update()
	{
		if(myWaypoints != null && myWaypoints.Count > 0)
		{
			if(waypointIndex >= myWaypoints.Count)
			{
				SetSpeed(false);	
				toReengage.enabled = true;
				Destroy(this);
				return;
			}
			else if( Vector3.SqrMagnitude(myWaypoints[waypointIndex] - transform.position) <= radiusForSwitch*radiusForSwitch)
			{
				waypointIndex += 1;
				if(waypointIndex < myWaypoints.Count)
				{
					myAgent.SetDestination(myWaypoints[waypointIndex]);
				}
			}
		}

		// This re-issues the current waypoint whenever the agent has no path, for example on the
		// first frame or after its path was reset.
		if (myAgent != null && myAgent.hasPath == false && myWaypoints != null && waypointIndex < myWaypoints.Count)
		{
			myAgent.SetDestination(myWaypoints[waypointIndex]);
		}
	}
}
