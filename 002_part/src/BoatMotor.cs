using UnityEngine;

//NOTE: This behavior does rather little in and of itself - most of its effect comes from how
//it expects to be used (e.g. for PlayerBoats, it expects InputManager to drive its movements,
//while AI do this themselves).

public class MotorParameters
{
	public bool isEnemy = false;
	public float maxSpeed = 200;
	public float mass = 10.0f;
	public float drag = 0.01f;

	public MotorParameters (float m, float sp, float dr, bool enemy)
	{
		mass = m;
		maxSpeed = sp;
		drag = dr;
		isEnemy = enemy;
	}

	private static float timeToReachTopSpeed = 9.0f;

	public float GetForceForMass(float m) {
		// Force that takes mass m from rest to maxSpeed in 9 s without drag, e.g. 10 * 200 / 9 ≈
		// 222.
		return m * maxSpeed / timeToReachTopSpeed;
	}
}

/// <summary>
/// Moves a rigidbody toward inputMoveDirection and steps through speed tiers: a boat moves up a
/// tier after holding speed for tierDuration and drops one when it falls below tierMinSpeed.
/// </summary>
public class BoatMotor : MonoBehaviour
{
	public MotorParameters data;

	public int speedTier { get; private set; }
	public float tierMaxSpeed;
	public float tierMinSpeed;
	public float tierDuration;
	private float timeAtTier;

	private float minSlowedSpeed;

	public float force = 10.0f;
	private float slowingDuration;
	private float slowFactor = 1.0f;
	public GUIStatusBar mySpeedometer;
	public Vector3 inputMoveDirection;


	private float springConstant = 50f;
	private float decayConstant = 1f;
	private float forceScaleConstant = 0.05f;

	public Transform wobbler;
	private float wobbleVelX;
	private float wobbleVelZ;
	private float wobblePosX;
	private float wobblePosZ;

	private void Awake() {
		// Without BOAT_BOUNCINESS the other wobble constants are not read either, and the field
		// defaults stay in place.
		if (!GameDataManager.Instance.floatConstants.ContainsKey("BOAT_BOUNCINESS")) {
			return;
		}
		collider.material.bounciness = GameDataManager.Instance.floatConstants["BOAT_BOUNCINESS"];
		springConstant = GameDataManager.Instance.floatConstants["BOAT_WOBBLE_SPRING_CONSTANT"];
		decayConstant = GameDataManager.Instance.floatConstants["BOAT_WOBBLE_DECAY_RATE"];
		forceScaleConstant = GameDataManager.Instance.floatConstants["BOAT_WOBBLE_FORCE_SCALE"];
	}

	public void Initialize(MotorParameters p) {
		data = p;
		rigidbody.drag = p.drag;

		speedTier = 1;
		ReckonTierState();

		// Based on the tier-1 top speed, which ReckonTierState has just set.
		minSlowedSpeed = GameDataManager.Instance.floatConstants["BOAT_MIN_PERCENT_TIER_1"] * tierMaxSpeed;
	}

	public void DoWobble(Vector3 impactForce) {
		if (wobbler != null) {
			var childRelativeToMe = Quaternion.Inverse(wobbler.rotation);
			ComplexGuiUtilities.DebugCheckQuaternionNormal(childRelativeToMe);
			var shockIntoChild = childRelativeToMe * (forceScaleConstant * impactForce);
			// The clamp keeps the tilt within ±90 degrees so the Euler angles cannot flip.
			wobblePosX = Mathf.Clamp(-shockIntoChild.x, -90, 90);
			wobblePosZ = Mathf.Clamp(-shockIntoChild.z, -90, 90);

			wobbler.localEulerAngles = new Vector3(wobblePosX, 0, wobblePosZ);

			// The velocity is set to +shock while the position is set to -shock, so the boat
			// swings back through upright.
			wobbleVelX = shockIntoChild.x;
			wobbleVelZ = shockIntoChild.z;
		}
	}

	//Manually set the boat's speed tier. Will be overridden by local kinematics and calculated ram ramifications.
	public void OverrideTier(int newTier) {
		speedTier = newTier;
		ReckonTierState();
	}


	public void GrantSlowGracePeriod(float duration) {
		slowFactor = 1.0f;
		// A negative value is a grace period: FixedUpdate counts it up to 0, and SetSpeedFactor
		// does nothing until it gets there.
		slowingDuration = -duration; //have to burn off the debt first
	}

	public void SetSpeedFactor(float pct) {	
		if (slowingDuration >= 0) {
			// Boats already at or below minSlowedSpeed are not slowed any further.
			if (rigidbody.velocity.magnitude > minSlowedSpeed) {
				slowFactor = pct;
				rigidbody.velocity *= pct;
			}
		}
	}

	private void FixedUpdate()
	{
		var myRigidbody = rigidbody;

		if (slowingDuration > 0f) {
			slowingDuration -= Time.fixedDeltaTime;
		} else {
			// The clamp keeps the grace debt to at most 3 s and stops counting at zero.
			slowingDuration = Mathf.Clamp(slowingDuration + Time.fixedDeltaTime, -3.0f, 0.0f);
			slowFactor = 1.0f;
		}

		var v = myRigidbody.velocity;
		var vm = v.magnitude;
		int nextTier = ReckonTier(vm, timeAtTier);
		if (nextTier != speedTier) {
			speedTier = nextTier;
			ReckonTierState();
		} else {
			// The tier timer only runs while the tier stays the same; ReckonTierState resets it on
			// every change.
			timeAtTier += Time.fixedDeltaTime;
		}

		if ((v + inputMoveDirection).magnitude < tierMaxSpeed * slowFactor) {
			Vector3 appliedForce = force * inputMoveDirection;
			myRigidbody.AddForce(appliedForce, ForceMode.Impulse);
		} else {
			// Over the cap, this pushes against the part of the velocity that does not match the
			// input, which turns the boat without adding speed.
			Vector3 appliedForce = -force * inputMoveDirection.magnitude * (v.normalized - inputMoveDirection.normalized).normalized;
			myRigidbody.AddForce(appliedForce, ForceMode.Impulse);	
		}

		if (mySpeedometer != null) {
			// The speedometer eases toward the new value instead of jumping to it.
			mySpeedometer.updateCompletionStatus(Mathf.Lerp(mySpeedometer.currentAmount, Mathf.Clamp(myRigidbody.velocity.magnitude / data.maxSpeed, 0.0f, 1.0f), 1.5f * Time.fixedDeltaTime));
		}
	}

	void LateUpdate() {

		if (wobbler != null) {
			//the torque force is always pointing toward the origin
			float torqueForceX = -springConstant * wobblePosX;
			float torqueForceZ = -springConstant * wobblePosZ;

			//the opposite player lurches forward 
			wobbleVelX += torqueForceX * Time.deltaTime;
			wobbleVelZ += torqueForceZ * Time.deltaTime;

			//..and is impeded by the friction of its little peg and hole
			wobbleVelX = Mathf.Lerp(wobbleVelX, 0, decayConstant * Time.deltaTime);
			wobbleVelZ = Mathf.Lerp(wobbleVelZ, 0, decayConstant * Time.deltaTime);

			//..and then remembers the tip for next time
			wobblePosX = Mathf.Clamp(wobblePosX + wobbleVelX * Time.deltaTime, -90, 90);
			wobblePosZ = Mathf.Clamp(wobblePosZ + wobbleVelZ * Time.deltaTime, -90, 90);

			wobbler.localEulerAngles = new Vector3(wobblePosX, 0, wobblePosZ);
		}
	}


	/// <summary>
	/// Moves at most one tier per step, and never outside 1..speedTiers.Count.
	/// </summary>
	private int ReckonTier(float currentSpeed, float currentTierDuration) {
		int newTier = speedTier;
		if (currentSpeed < tierMinSpeed ) {
			newTier = speedTier - 1;
		} else if (currentTierDuration > tierDuration) {
			newTier = speedTier + 1;
		}
		if (newTier > GameDataManager.Instance.speedTiers.Count || newTier <= 0) {
			return speedTier;
		} 
		return newTier;
	}

	private void ReckonTierState() {
		var spec = GameDataManager.Instance.GetTierSpec(speedTier, data.isEnemy);
		tierMaxSpeed = spec.percentOfMaxSpeed * data.maxSpeed;
		// WHYYYYYYY does multiplying by 0.6f magically make the boats not bounce like whoa
		tierMinSpeed = speedTier > 1 ? GameDataManager.Instance.GetTierSpec(speedTier - 1, data.isEnemy).percentOfMaxSpeed * data.maxSpeed * 0.6f : 0.0f;
		tierDuration = spec.secondsRequiredToAdvance;

		timeAtTier = 0.0f;

		rigidbody.mass = data.mass * spec.massMultiplier;
		// The drag term adds enough force to hold the tier's top speed against drag.
		force = spec.accelerationMultiplier * data.GetForceForMass(rigidbody.mass) + data.drag * tierMaxSpeed;
	}
}
