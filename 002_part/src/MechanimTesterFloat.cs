using UnityEngine;

/// <summary>
/// Debug routine for testing the float version of our mecanim animation setup.
/// </summary>
[RequireComponent(typeof(Animator))]
public class MechanimTesterFloat : MonoBehaviour
{
	//Animator of our attached gameobject
	private Animator ourAnimator;

	//keeps track of the last body direction of the robot
	private int lastBodyDirection = 0;
	//keeps track of the last turret direction of the robot
	private int lastTurretDirection = 0;
	//keeps track of whether or not the robot is moving
	private bool isMoving = false;
	//keeps track of whether or not the robot is attacking
	private bool isAttacking = false;
	//keeps track of whether or not the robot is dying
	private bool isDying = false;

	// Use this for initialization
	public void Start ()
	{
		//set our animator variable
		ourAnimator = GetComponent<Animator> ();
	}
	
	// Update is called once per frame
	public void Update ()
	{
		//get the directional key that is down
		int directionKeyDown = getDirectionBasedOnKeyboard ();
		//directional key found?
		if (directionKeyDown >= 1)
		{
			// Logged only on frames where a numpad direction key was just pressed, not while it is
			// held.
			Debug.Log ("directionKeyDown = " + directionKeyDown);
		}

		//is there a directional key down?
		if (directionKeyDown >= 1)
		{
			//we are rotating the turret only if the alt key was held (left or right)
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
			{
				//set last turret direction
				lastTurretDirection = directionKeyDown;
			} else //rotate the robot body instead
			{
				//set last body direction
				lastBodyDirection = directionKeyDown;
			}
		}

		//attempt moving status
		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			//toggle moving status
			isMoving = !isMoving;

		} else if (Input.GetKeyDown(KeyCode.Alpha2)) //attempting attacking status
		{
			//toggle attacking status
			isAttacking = !isAttacking;

		} else if (Input.GetKeyDown(KeyCode.Alpha3)) //attempting to toggle dying status
		{
			//toggle dying status
			isDying = !isDying;
		}

		//set our float values (these are the ones we use to control the animations)
		ourAnimator.SetFloat ("BodyDirection", (float)lastBodyDirection);
		// The direction fields start at 0, so both floats read 0 until the first numpad press;
		// after that they stay within 1 to 8.
		ourAnimator.SetFloat ("TurretDirection", (float)lastTurretDirection);
		// All five parameters are written every frame, so the Animator controller must define each
		// of these names with a matching float or bool type.
		ourAnimator.SetBool ("IsMoving", isMoving);
		ourAnimator.SetBool ("IsAttacking", isAttacking);
		ourAnimator.SetBool ("IsDying", isDying);
	}

	/// <summary>
	/// Retrieves the current direction the keyboard is being moved in for which direction the robot should be facing.
	/// This has preference for not holding alt (body rotation) and pressed alt (turret rotation).
	/// 
	/// Directions are handled as such: 
	/// 
	/// Numpad 6 = 1 (east right), 
	/// Numpad 9 = 2 (north up east right), 
	/// Numpad 8 = 3 (north up), 
	/// Numpad 7 = 4 (north up west left) 
	/// Numpad 4 = 5 (west left) 
	/// Numpad 1 = 6 (south down west left) 
	/// Numpad 2 = 7 (south down) 
	/// Numpad 3 = 8 (south down east right). 
	/// </summary>
	/// <returns>The direction based on keyboard.</returns>
	private int getDirectionBasedOnKeyboard()
	{
		//see if numpad 6 is down, if it is return east right
		if (Input.GetKeyDown(KeyCode.Keypad6)) { 
			// GetKeyDown is true only on the frame the key goes down, so a held key yields a
			// direction for one frame and 0 after that.
			return 1; 
		} else 
		{ //see if numpad 9 is down, if it is return north up east right
			// Checks run in this order and the first match wins, so if numpad 6 and 9 go down on
			// the same frame the result is 1 and the 9 press is dropped.
			if (Input.GetKeyDown(KeyCode.Keypad9)) { 
				return 2; 
			} else 
			{ //see if numpad 8 is down, if it is return north up
				if (Input.GetKeyDown(KeyCode.Keypad8)) { 
					return 3; 
				} else 
				{ //see if numpad 7 is down, if it is return north up west left
					if (Input.GetKeyDown(KeyCode.Keypad7)) { 
						return 4; 
					} else 
					{ //see if numpad 4 is down, if it is return west left
						if (Input.GetKeyDown(KeyCode.Keypad4)) { 
							return 5; 
						} else 
						{ //see if numpad 1 is down, if it is return south down west left
							if (Input.GetKeyDown(KeyCode.Keypad1)) { 
								return 6; 
							} else 
							{ //see if numpad 2 is down, if it is return south down
								if (Input.GetKeyDown(KeyCode.Keypad2)) { 
									return 7; 
								} else 
								{ //see if numpad 3 is down, if it is return south down east right
									if (Input.GetKeyDown(KeyCode.Keypad3)) { 
										return 8; 
									} else { //no key was down and recognized, return zero for no direction
										// Zero means no new press; Update ignores it, so the last
										// body and turret directions stay as they were.
										return 0; 
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
