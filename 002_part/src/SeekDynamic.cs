/*
 * Drives an enemy toward a target. It paths with a NavMeshAgent while far away. Inside
 * rushDistance it drops the agent's path and charges straight ahead until within stopDistance.
 * Freeze and resume messages toggle the agent and the orientation. Stall briefly halts chasing.
 * The component shuts itself off when there is no MapManager or on boss maps.
 */
using UnityEngine;
using System.Collections;

public class SeekDynamic : MonoBehaviour 
{
	public Transform target;

	public bool canRushTarget;

	private bool isFrozen;

	public float rushDistance = 60.0f;
	public float rushTurnSpeed = 6.5f;

	public float rushRunSpeed = 30.0f;
	
	private bool isRushing;
	
	private float stopDistance = 10.0f;

	private float stallTime;
	public float maxStallTime = 0.5f;

	private NavMeshAgent myAgent;

	void Start()
	{
		myAgent = GetComponent<NavMeshAgent>();
		if(MapManager.Instance == null || MapManager.Instance.CurrentMapMode == MapMode.BOSS_MAP)
		{
			// Turning off the component makes OnResumeMovement ignore later resumes, so the agent
			// stays off on these maps.
			enabled = false;
			myAgent.enabled = false;
			return;
		}
		StartCoroutine("PeriodicRetarget");
	}

	public void Initialize(EnemyData data)
	{
		// Walk and rush speeds are both scaled by one factor that is read from the player's level.
		float linearInterpScaler = GameDataManager.Instance.GetLinearInterpolationForConstant( "ENEMY_SPEED_FROM_PLAYER_LEVEL", AccountManager.Instance.Level );
		
		rushDistance = data.rushRadius;
		rushRunSpeed = data.rushSpeed * linearInterpScaler;
	
		if(myAgent == null)
		{
			myAgent = GetComponent<NavMeshAgent>();
		}
				
		myAgent.speed = data.walkSpeed * linearInterpScaler;
		
		MotionAnimator anim = GetComponentInChildren<MotionAnimator>();
		if(anim != null)
		{
			// The animator switches between walk and run at the midpoint of the two speeds. For
			// example, walking at 10 and rushing at 30 gives a threshold of 20.
			anim.walkRunSpeedThreshold = (myAgent.speed+rushRunSpeed)/2.0f;
		} 
	}
	
	public void SetSpeeds(float walkSpeed, float rushSpeed)
	{
		// Unlike Initialize, these values are used as given, with no level scaling.
		myAgent.speed = walkSpeed;
		rushRunSpeed = rushSpeed;
	}
	
	public void Stall(float time)
	{
		// Stalls add up but are capped. For example, 0.3 plus 0.4 with a cap of 0.5 gives 0.5.
		stallTime = Mathf.Clamp(stallTime + time, 0.0f, maxStallTime);
	}
	
	
	void OnFreezeMovement()
	{
		myAgent.enabled = false;
		StopCoroutine("PeriodicRetarget");
	}
	
	void OnResumeMovement()
	{
		if(enabled)
		{
			myAgent.enabled = true;
			StartCoroutine("PeriodicRetarget");
		}
	}
	
	void OnFreezeOrientation()
	{
		isFrozen = true;
	}
	
	void OnResumeOrientation()
	{
		isFrozen = false;
	}
	
	private IEnumerator PeriodicRetarget()
	{
		while(true)
		{	
			if(target != null)
			{
				if(!myAgent.enabled)
				{
					myAgent.enabled = true;
				}

				// A new path is set only when there is none or the target has moved more than
				// about 0.71 times rushDistance from the current destination. For 60 that is 1800
				// squared, or about 42.4.
				if(!myAgent.hasPath || (Vector3.SqrMagnitude(target.position - myAgent.destination) > (rushDistance*rushDistance /2.0f) ) )
				{
					// With its height removed, the offset is at most rushDistance / 1.5 (40 for
					// 60), which spreads out enemies chasing the same target.
					Vector3 randomOffset = (rushDistance / 1.5f)*Random.onUnitSphere;
					randomOffset.y = 0;
					myAgent.SetDestination(target.position + randomOffset);
				}
			}

			yield return new WaitForSeconds(0.2f);
		}
	}

	private void OrientToTarget(float deltaTime)
	{		
		transform.forward = Vector3.Lerp(transform.forward, Vector3.Normalize(target.position - transform.position), rushTurnSpeed*deltaTime); 
	}
	
	void LateUpdate()
	{
		// The stall is read before it counts down, so any positive stall affects at least this
		// frame.
		bool isStalled = 0.0f < stallTime;
		
		stallTime = Mathf.Max(stallTime - Time.deltaTime, 0.0f);

		// A disabled agent means movement is frozen. The enemy can still turn to face the target
		// unless its orientation is frozen too.
		if(!myAgent.enabled)
		{
			if(isFrozen)
			{}
			else if(target != null)
			{
				OrientToTarget(Time.deltaTime);
			}
		}
		else
		{				
			if( (target != null) && !isStalled)
			{
				float seekDistance = Vector3.SqrMagnitude(transform.position - target.position);
				if(seekDistance < rushDistance*rushDistance)
				{	
					if(!isRushing)
					{
						isRushing = true;
						// Clearing the path and stopping re-targeting hands movement to the manual
						// charge below.
						myAgent.ResetPath();
						StopCoroutine("PeriodicRetarget");
					}
				}
				else
				{
					if(isRushing)
					{
						StartCoroutine("PeriodicRetarget");
						isRushing = false;
						
					}
				}
				
				// The charge stops within stopDistance (10, or 100 squared) but stays in rush mode
				// while inside rushDistance.
				if(isRushing && seekDistance > stopDistance*stopDistance)
				{
					// Orient towards target
					OrientToTarget(Time.deltaTime);
					transform.position += transform.forward*rushRunSpeed*Time.deltaTime;
				}
			}
			else if(isStalled)
			{
				// This branch also runs when there is no target and no stall has been set.
				myAgent.ResetPath();

				if(rigidbody != null && !rigidbody.isKinematic)
				{
					rigidbody.velocity = Vector3.zero;
				}
			}
		}
	}
	
	void OnDrawGizmosSelected()
	{
		ComplexGuiUtilities.DrawGizmoCylinder(transform.position, rushDistance, 20.0f, 2,  (isRushing == true) ? Color.red : Color.blue);
		ComplexGuiUtilities.DrawGizmoCylinder(transform.position, stopDistance, 20.0f, 2, Color.black);
	}
}
