using UnityEngine;

/// <summary>
/// Maps axis input onto the motor in the character's local frame.
/// </summary>
[RequireComponent(typeof(CharacterMotor))]
[AddComponentMenu("Character/FPS Input Controller")]
public class TopDownCharacterControl : MonoBehaviour {

    private CharacterMotor motor;

    private void Awake() {
        motor = GetComponent<CharacterMotor>();
    }

    // Update is called once per frame
    private void Update() {
        // Get the input vector from kayboard or analog stick
        Vector3 directionVector = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        // Skipping zero input avoids dividing by a zero length.
        if (directionVector != Vector3.zero) {
            // Get the length of the directon vector and then normalize it
            // Dividing by the length is cheaper than normalizing when we already have the length anyway
            float directionLength = directionVector.magnitude;
            directionVector = directionVector / directionLength;

            // Make sure the length is no bigger than 1
            directionLength = Mathf.Min(1, directionLength);

            // Make the input vector more sensitive towards the extremes and less sensitive in the middle
            // This makes it easier to control slow speeds when using analog sticks
            directionLength = directionLength * directionLength;

            // Multiply the normalized direction vector by the modified length
            directionVector = directionVector * directionLength;
        }

        // Apply the direction to the CharacterMotor
        motor.inputMoveDirection = transform.rotation * directionVector;
        // Jump is held state, so the motor sees it every frame the button stays down.
        motor.inputJump = Input.GetButton("Jump");
    }
}
