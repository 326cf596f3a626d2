// Stands in for CharacterMotorMovement of Unity's Standard Assets character controllers: the top speeds and
// accelerations that CharacterMotor moves with, and its current velocity.
using UnityEngine;

[System.Serializable]
public class CharacterMotorMovement
{
	public float maxForwardSpeed = 10f;
	public float maxSidewaysSpeed = 10f;
	public float maxBackwardsSpeed = 10f;
	public float maxGroundAcceleration = 30f;
	public float maxAirAcceleration = 20f;
	public Vector3 velocity;
}
