/*
 * Moves an object between a ground pad and an anchor found under the pad's parent, using a
 * six-step state cycle and the player's distance. Update lerps position and rotation in the two
 * jumping states and advances when within nearTargetDistance of the destination. On the ground it
 * jumps up once the player is beyond playerTriggerDistance, and on the anchor it jumps down once
 * the player comes within it. Update never advances the two start states; they move on only when
 * OnAdvanceState arrives. Other components are told through SendMessage to override, interrupt and
 * later restore attack animation and motion.
 */
using UnityEngine;

public enum JumperState {
	OnGround,
	StartJumpUp,
	OnAnchor,
	JumpingUp,
	StartJumpDown,
	JumpingDown
}

public class BuildingJumper : MonoBehaviour {
	public Animation animator;
	public string jumpUpAnimation;
	public string jumpDownAnimation;
	public string onBuildingAttackAnimation;
	
	private Transform myPad;
	private Transform myAnchor;
	
	public float nearTargetDistance = 15f;
	public float playerTriggerDistance = 250f;
	public float transitTime = 1.5f;
	
	private JumperState state;
	private float jumpProgress;
	
	/// <summary>
	/// Null for the two start states and for OnAnchor. OnGround returns the pad so Update can check
	/// the object's distance to it.
	/// </summary>
	Transform curDest {
		get {
			switch(state) {
			case JumperState.JumpingUp:
				return myAnchor;
			case JumperState.JumpingDown:
			case JumperState.OnGround:
				return myPad;
			default:
				return null;
			}
		}
	}
	
	/// <summary>
	/// Gives the opposite end of the current trip, so jumping up starts from the pad and jumping
	/// down starts from the anchor.
	/// </summary>
	Transform curSource {
		get {
			if (curDest == myAnchor) {
				return myPad;
			} else if(curDest == myPad) {
				return myAnchor;
			}
			return null;
		}
	}

	public JumperState CurState {
		get {
			return state;
		}
	}
	
	void Awake () {
		animator[jumpUpAnimation].layer = 3;
		animator[jumpDownAnimation].layer = 3;
		animator[onBuildingAttackAnimation].wrapMode = WrapMode.Once;
	}
	
	void OnTargetingJumpPad(Transform pad) {
		myPad = pad;
		// The anchor must be a child named zape_anchor of the pad's parent.
		myAnchor = pad.parent.Find("zape_anchor");
	}
	
	
	void OnAdvanceState () {
		AdvanceState();
	}
	
	
	void AdvanceState () {
		switch(state) {
		case JumperState.OnGround:
			state = JumperState.StartJumpUp;
			animator.Play(jumpUpAnimation);
			SendMessage("OnAttackAnimationOverride", onBuildingAttackAnimation, SendMessageOptions.DontRequireReceiver);
			SendMessage("OnMotionOverride", SendMessageOptions.DontRequireReceiver);
			
			break;
		case JumperState.StartJumpUp:
			state = JumperState.JumpingUp;
			jumpProgress = 0f;
			break;
		case JumperState.JumpingUp:
			state = JumperState.OnAnchor;
			break;
		case JumperState.OnAnchor:
			state = JumperState.StartJumpDown;

			SendMessage("OnInterruptAttack", SendMessageOptions.DontRequireReceiver);

			animator.Play(jumpDownAnimation);			
			break;
		case JumperState.StartJumpDown:
			jumpProgress = 0f;
			state = JumperState.JumpingDown;
			break;
		case JumperState.JumpingDown:
			state = JumperState.OnGround;
			SendMessage("OnAttackAnimationReset", SendMessageOptions.DontRequireReceiver);
			SendMessage("OnMotionAuto", SendMessageOptions.DontRequireReceiver);
			break;
		}
	}
	
	void Update () {
		Vector3 toTarget;
		Vector3 toPlayer = PlayerCharacter.Instance != null ? PlayerCharacter.Instance.transform.position - transform.position : Vector3.zero;
		switch (state) {
		case JumperState.JumpingUp:
		case JumperState.JumpingDown:
			if (curDest != null) {
				toTarget = curDest.position - transform.position;
				if (toTarget.sqrMagnitude < nearTargetDistance * nearTargetDistance) {
					AdvanceState();
				} else {
					jumpProgress += Time.deltaTime;
					// The fraction passes 1 after transitTime seconds, and both Lerp calls clamp
					// there to the destination. The near-distance check then advances the state on
					// a later frame.
					transform.position = Vector3.Lerp(curSource.position, curDest.position, jumpProgress / transitTime);
					transform.rotation = Quaternion.Lerp(curSource.rotation, curDest.rotation, jumpProgress / transitTime);
				}
			}
			break;
		case JumperState.OnGround:
			if (curDest != null) {
				toTarget = curDest.position - transform.position;
				// Squared lengths avoid a square root; for example, the default trigger distance
				// of 250 is compared as 62500.
				if (toPlayer.sqrMagnitude > playerTriggerDistance * playerTriggerDistance && toTarget.sqrMagnitude < nearTargetDistance * nearTargetDistance) {
					AdvanceState();
				}
			}
			break;
		case JumperState.OnAnchor:
			if (toPlayer.sqrMagnitude < playerTriggerDistance * playerTriggerDistance) {
				AdvanceState();
			}
			break;
		}
	}
	
	void OnDrawGizmosSelected () {
		switch(state) {
		case JumperState.OnGround: 
			Gizmos.color = Color.blue; 
			break;
		case JumperState.OnAnchor: 
			Gizmos.color = Color.white; 
			break;
		default: 
			Gizmos.color = Color.green;
			break;
		}

		if (myPad != null) {
			Gizmos.DrawSphere(myPad.position, nearTargetDistance);
		}
		
		if (myAnchor != null) {
			Gizmos.DrawSphere(myAnchor.position, nearTargetDistance);
		}
			
			
		Gizmos.DrawWireSphere(transform.position, playerTriggerDistance);
	}
}
