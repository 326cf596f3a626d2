/*
 * Drives the bumper boat's thruster and wake effects from two polling coroutines started in Start.
 * MovementSampler measures how far positionToSample moved each pollingPeriod, tilts the jet
 * rotators from that motion and stores it in lastMovement. Update then turns positionToSample
 * toward that direction. WakeSampler waits until a BoatMotor appears among the ancestors, then
 * each period shows the thrust level matching its speedTier.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Boat animator.
/// 
/// This is scripting that allows for
/// the particle FX of the Bumper Boats to react both
/// to kart speed and kart direction.
/// 
/// Other-wise, it does very little else.
/// </summary>
public class BoatAnimator : MonoBehaviour {

	public Transform positionToSample;
	/// <summary>
	/// Six thrust effect objects per jet, indexed to match BoatMotor.speedTier. In the moving
	/// branch, a tier outside 0 to 5 leaves every level hidden.
	/// </summary>
	GameObject[] wakeLvlsL;
	GameObject[] wakeLvlsR;
	public Transform turretRotator;
	
	public Transform lJetRotator;
	public Transform rJetRotator;
	GameObject idleWake;
	GameObject activeWake;
	
	public float angleScale=0.1f;
	public float maxDeflectionAngle = 180;
	Vector3 lastPos;
	Vector3 lastMovement;
	public float pollingPeriod = 0.1f;
	
	BoatMotor parentMotor;
	
	void Start () {
		// Initialize all of our particle FX.
		wakeLvlsL = new GameObject[6];
		wakeLvlsR = new GameObject[6];
		for(int i =0; i < 6; i++)
		{
			wakeLvlsL[i] = lJetRotator.transform.Find ("FX_BB_THRUST_" + i).gameObject;
		}
		for(int i =0; i < 6; i++)
		{
			wakeLvlsR[i] = rJetRotator.transform.Find ("FX_BB_THRUST_" + i).gameObject;
		}

		idleWake = transform.Find ("FX_BB_IDLE").gameObject;
		activeWake = transform.Find ("FX_BUMPERBOAT_WAKE").gameObject;
		activeWake.SetActive(true);
		
		StartCoroutine(MovementSampler());
		StartCoroutine(WakeSampler());
	}
	
	IEnumerator WakeSampler(){
		parentMotor = ComplexGuiUtilities.GetComponentInAncestors<BoatMotor>(transform);
		
		
		while(parentMotor == null)
		{
			parentMotor = ComplexGuiUtilities.GetComponentInAncestors<BoatMotor>(transform);
			yield return new WaitForSeconds(pollingPeriod);
		}
		
		while(true)
		{
			// Tier 1 with almost no input counts as idle, so the idle wake and level 0 show
			// instead of level 1.
			if(parentMotor.speedTier == 1 && parentMotor.inputMoveDirection.sqrMagnitude < 0.01f)
			{
				idleWake.SetActive(true);
				wakeLvlsL[0].SetActive(true);
				wakeLvlsR[0].SetActive(true);
				
				for(int i =1; i<wakeLvlsL.Length; i++)
				{
					wakeLvlsL[i].SetActive(false);
					wakeLvlsR[i].SetActive(false);
				}
			}
			else
			{
				idleWake.SetActive(false);
				for(int i =0; i<wakeLvlsL.Length; i++)
				{
					if(i == parentMotor.speedTier)
					{
						wakeLvlsL[i].SetActive(true);
						wakeLvlsR[i].SetActive(true);
					}
					else
					{
						wakeLvlsL[i].SetActive(false);
						wakeLvlsR[i].SetActive(false);
					}
				}
			}
			
			yield return new WaitForSeconds(pollingPeriod);
		}
	}
	
	IEnumerator MovementSampler(){
		lastPos = positionToSample.position;
		while(true)
		{
			AnimateForMovement(positionToSample.position - lastPos, pollingPeriod);
			lastPos = positionToSample.position;
			yield return new WaitForSeconds(pollingPeriod);
		}
	}
	
	void AnimateForMovement(Vector3 movement, float deltaTime)
	{
		Vector3 flatMovement = movement;
		flatMovement.y = 0;
		lastMovement = flatMovement;
		
		
		// Only the forward dot uses the flattened vector; the sideways one uses the raw movement,
		// height included.
		float angleFromSideToSide = Vector3.Dot(flatMovement, positionToSample.forward);
		float angleFromForward = Vector3.Dot(movement, positionToSample.right);
		
		//X axis rotation is "deflection angle".
		//arctanget Y relationships out is funny, so these tweaks are designed to limit the travel.
		float rStickAngle = Mathf.Atan(angleScale*(angleFromSideToSide+angleFromForward))*maxDeflectionAngle*2f/Mathf.PI - 90f;
		// Atan keeps each angle within plus or minus maxDeflectionAngle before the 90 degree
		// offset. With the defaults, 10 units forward and none sideways gives Atan(1) = pi/4,
		// which scales to 90, and 90 minus 90 gives 0. No movement gives -90.
		float lStickAngle = Mathf.Atan(angleScale*(angleFromSideToSide-angleFromForward))*maxDeflectionAngle*2f/Mathf.PI - 90f;
		if(lJetRotator != null)
			lJetRotator.localEulerAngles = rStickAngle*Vector3.right;
		if(rJetRotator != null)
			rJetRotator.localEulerAngles = lStickAngle*Vector3.right;
		
		
	}
	
	void Update ()
	{
		// The boat only turns if its movement over one polling period is longer than about 0.32
		// units (0.1 squared).
		if(lastMovement.sqrMagnitude > 0.1f)
		{
			Quaternion desiredRot = Quaternion.LookRotation(lastMovement, Vector3.up);
			
			if(parentMotor != null && parentMotor.inputMoveDirection.sqrMagnitude != 0){
				// Lerp at 0.2 weights the result about 80 percent toward the input direction and
				// 20 percent toward the sampled motion.
				desiredRot = Quaternion.Lerp(Quaternion.LookRotation (parentMotor.inputMoveDirection, Vector3.up), desiredRot,0.2f);
				ComplexGuiUtilities.DebugCheckQuaternionNormal(desiredRot);
			}
			
			// Each frame closes a Time.deltaTime times 3.8 fraction of the remaining gap, so
			// turning eases in rather than snapping.
			Quaternion finalRot = Quaternion.Slerp(positionToSample.rotation, desiredRot, Time.deltaTime*3.8f);
			ComplexGuiUtilities.DebugCheckQuaternionNormal(finalRot);
			positionToSample.rotation = finalRot;
		}
	}
}
