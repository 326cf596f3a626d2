// Stands in for CharacterMotor of Unity's Standard Assets character controllers: each Update it moves its object along
// inputMoveDirection, at the top speed of movement for that way (forward, sideways, backwards, in the object's own
// frame), its velocity changing by at most maxGroundAcceleration a second. There is no physics: it always stands on
// the ground, and inputJump is only kept.
using UnityEngine;

public class CharacterMotor : MonoBehaviour
{
	public Vector3 inputMoveDirection = Vector3.zero;
	public bool inputJump = false;
	public CharacterMotorMovement movement = new CharacterMotorMovement();

	void Update()
	{
		Vector3 local = Quaternion.Inverse(transform.rotation) * inputMoveDirection;
		local.y = 0f;
		if (local.magnitude > 1f)
		{
			local = local.normalized;
		}
		local.x *= movement.maxSidewaysSpeed;
		local.z *= local.z > 0f ? movement.maxForwardSpeed : movement.maxBackwardsSpeed;
		Vector3 desired = transform.rotation * local;

		Vector3 change = desired - movement.velocity;
		float maxChange = movement.maxGroundAcceleration * Time.deltaTime;
		if (change.magnitude > maxChange)
		{
			change = change.normalized * maxChange;
		}
		movement.velocity += change;
		transform.position += movement.velocity * Time.deltaTime;
	}
}
