using System.Collections;

using UnityEngine;

/// <summary>
/// Automatically plays a locomotion animation based on the speed the object is moving at.
/// </summary>
public class MotionAnimator : MonoBehaviour
{
	/// <summary>
	/// Seconds between movement samples. It is also the deltaTime used for speed, so speed is
	/// distance per sample divided by this interval.
	/// </summary>
	public float animateCheckInterval = 0.1f;

	/// <summary>
	/// The unit distance the plays one play of the walk animation cycle at normal speed.
	/// </summary>
	/// These are speeds in an arbitrary unit system. The prime allocation system means that they'll
	/// never align in practice, so just pick a reasonable ratio, using the distance covered per play 
	/// of that animation on flat ground as the basis for the value. The distance for a given frame's
	/// velocity will be the magnitude of the velocity multiplied by the actual time of the frame, not
	/// animateCheckInterval.
	public float unitsPerWalk = 20.0f;
	/// <summary>
	/// The unit distance the plays one play of the run animation cycle at normal speed.
	/// </summary>
	public float unitsPerRun = 40.0f;
	/// <summary>
	/// The speed in the arbitrary speed unit system that is the cutoff between walk and run cycles.
	/// </summary>
	/// Make sure it's not a systematic multiple or factor of the unitsPerWalk/unitsPerRun speeds,
	/// as the cutoffs will result in different walk vs. run durations at different object speeds.
	public float walkRunSpeedThreshold = 30.0f;

	/// <summary>
	/// Horizontal distance per sample below which the character counts as idle. With the defaults
	/// that is 0.5 units per 0.1 s.
	/// </summary>
	public float idleThreshold = 0.5f;

	public bool usesDirections = true;

	public string prefix = "player";

	private Animation animator;
	public Transform playerTransform;
	public bool isDisabled = false;
	public bool hasSplitIdle = false;

	private Vector3 lastPos;

    public bool isValidInBuildingMode = false;

	private bool isIdle;

	/// <summary>
	/// Every name built here must exist as a clip on the Animation, e.g. prefix "player" gives
	/// "player_walk_forward_legs". Legs on layer 1 sit above torso on layer 0. A single idle clip
	/// sits on layer 2, above both.
	/// </summary>
	void Awake()
	{
		// Create utility variables.
		animator = this.animation;

		if (playerTransform == null)
		{
			playerTransform = this.transform.parent;
		}

		// Setup animation mixing.
		foreach (string speed in new[] { "walk", "run" })
		{
			// Different animations for each direction.
			if (usesDirections)
			{
				foreach (string direction in new[] { "forward", "right", "backward", "left" })
				{
					string legs = string.Join("_", new[] { prefix, speed, direction, "legs" });
					string torso = string.Join("_", new[] { prefix, speed, direction, "torso" });

					animator[legs].layer = 1;
					animator[legs].wrapMode = WrapMode.Loop;

					animator[torso].layer = 0;
					animator[torso].wrapMode = WrapMode.Loop;
				}
			}
			else
			{
				string legs = string.Join("_", new[] { prefix, speed, "legs" });
				string torso = string.Join("_", new[] { prefix, speed, "torso" });

				if (animator != null)
				{
					animator[legs].layer = 1;
					animator[legs].wrapMode = WrapMode.Loop;

					animator[torso].layer = 0;
					animator[torso].wrapMode = WrapMode.Loop;
				}
			}
		}

		// "Idle" is the same either way.
		idleAnimationName = string.Join("_", new[] { prefix, "idle" });
		if (hasSplitIdle)
		{
			string legs = idleAnimationName + "_legs";
			string torso = idleAnimationName + "_torso";

			animator[legs].layer = 1;
			animator[legs].wrapMode = WrapMode.Loop;

			animator[torso].layer = 0;
			animator[torso].wrapMode = WrapMode.Loop;
		}
		else
		{
			animator[idleAnimationName].layer = 2;
			animator[idleAnimationName].wrapMode = WrapMode.Loop;
		}
		
		// Set a multiplier factor for the walk and run cycle speeds.
		ScaleWalkRunCycles(1.0f);
	}

	public void Start()
	{
        // With no map, or in building mode unless isValidInBuildingMode is set, this shows the
        // menu idle instead of sampling movement.
        if(MapManager.Instance == null || (!isValidInBuildingMode && MapManager.Instance.CurrentMapMode == MapMode.Building))
            setCurrentAnimation("player_menu_idle" , false);
        else
		    StartCoroutine(MovementSampler());
	}

	private string idleAnimationName = string.Empty;

	/// <summary>
	/// With playMenuOpenedAnimation set, the shop-open clip plays first. Otherwise it falls back in
	/// order: the requested clip, then enemy_menu_idle, then the enemy idle legs and torso.
	/// </summary>
	public void setCurrentAnimation(string animationName , bool playMenuOpenedAnimation)
	{
		if(playMenuOpenedAnimation)
        {
            StartCoroutine(playMenuOpenAnimation(animationName));
            return;
        }
			
		if(animator[animationName] != null)
			animator.CrossFade(animationName);
		else if(animator["enemy_menu_idle"] != null)
			animator.Play("enemy_menu_idle");
		else
		{
			
			if(animator["enemy_idle_legs"] != null)
				animator.Play("enemy_idle_legs");
		
			if(animator["enemy_idle_torso"] != null)
				animator.Play("enemy_idle_torso");
		}
	}
    
    /// <summary>
    /// Waits 0.3 s, plays the shop-open clip, then waits the rest of its length, so the total wait
    /// equals the clip length.
    /// </summary>
    private IEnumerator playMenuOpenAnimation(string animationNameToPlayAfterMenuOpen)
    {
        if(ComplexGuiUtilities.hasAnimationClip(animator , "player_shop_open"))
        {
            yield return new WaitForSeconds(0.3f);
            setCurrentAnimation("player_shop_open" , false);
            yield return new WaitForSeconds(animator["player_shop_open"].length - 0.3f);
        }
        setCurrentAnimation(animationNameToPlayAfterMenuOpen , false);
    }

	/// <summary>
	/// Sets a multiplier of how much faster the walk and run cycles are in normal operation.
	/// </summary>
	/// <remarks>
	/// since the walk and run cycles are specified in terms of unit distance covered during one play (that is,
	/// one cycle at normal timescale), these factors can be thought of as speed multipliers while retaining
	/// the inter-speed prime ratios for all purposes.
	///
	/// So if you really don't want to do something special when the character gets hasted, but just want the
	/// walk and runs to look faster, use something like (1 / (1 - yourhastefactor)), clipped to the maximum
	/// Prime Allocation Limit, as the multiplier here.
	/// </remarks>
	public void ScaleWalkRunCycles(float factor)
	{
		// Both the walk and run distances are scaled and stored. Leg speed uses the one matching
		// the selected cycle.
		primeUnitsPerWalk = unitsPerWalk * factor;
		primeUnitsPerRun = unitsPerRun * factor;
	}

	private float primeUnitsPerWalk;
	private float primeUnitsPerRun;

	public void OnReset()
	{
		// Stops the running sampler before restarting it so two loops never run at once. Unlike
		// Start, this ignores isValidInBuildingMode.
		this.StopAllCoroutines();
        
		if(MapManager.Instance == null || MapManager.Instance.CurrentMapMode == MapMode.Building)
			animator.Play("player_menu_idle");
		else
			StartCoroutine(MovementSampler());
	}

	private IEnumerator MovementSampler()
	{
		lastPos = playerTransform.position;

		// lastPos updates even while disabled, so re-enabling does not treat movement made in the
		// meantime as one jump.
		while (true)
		{
			if(!isDisabled)
				AnimateForMovement(playerTransform.position - lastPos , animateCheckInterval);

			lastPos = playerTransform.position;
			yield return new WaitForSeconds(animateCheckInterval);
		}
	}

	private void AnimateForMovement(Vector3 movement , float deltaTime)
	{
		// We don't care about animating for som directions - only forward/back and strafing.
		movement.y = 0.0f;

		// If it's for facing-only biped movement, project everything onto the direction the character is facing.
		if (!usesDirections)
		{
			// Projects the motion onto the facing direction, so sideways motion drops out.
			movement = Vector3.Dot(movement, this.transform.forward) * this.transform.forward;
		}

		// The magnitude of this vector is the magnitude of our movement. <3 Trig!
		float distance = movement.magnitude;

		// Automatic idle
		if (distance < idleThreshold)
		{
			isIdle = true;
			movement = Vector3.zero;
		}
		else
		{
			isIdle = false;
		}

		if (!isIdle)
		{
			string speed = "walk";
            
			// Example: 4 units in 0.1 s is 40 per second, above the 30 threshold, so run. Leg
			// speed is distance * clip length / (primeUnitsPerWalk or primeUnitsPerRun * deltaTime); 2 units with a 1
			// s clip, 20 and 0.1 gives 1.0. Torso speed is left unchanged.
			if (distance / deltaTime > walkRunSpeedThreshold)
				speed = "run";

			// Calculate the animation names we're using.
			string legs = string.Empty;
			string torso = string.Empty;

			if (usesDirections)
			{				
				float forwardAngle = Vector3.Angle(movement, playerTransform.forward);

				string direction = string.Empty;

				// Within 45° of forward counts as forward and beyond 135° as backward. Anything
				// else picks a side by its angle to the right vector.
				if (forwardAngle < 45.0f)
					direction = "forward";
				else if (forwardAngle > 135.0f)
					direction = "backward";
				else
				{
					float rightAngle = Vector3.Angle(movement, playerTransform.right);

					if (rightAngle < 90.0f)
						direction = "right";
					else
						direction = "left";
				}

				legs = string.Join("_", new[] { prefix, speed, direction, "legs" });
				torso = string.Join("_", new[] { prefix, speed, direction, "torso" });
			}
			else
			{
				legs = string.Join("_", new[] { prefix, speed, "legs" });
				torso = string.Join("_", new[] { prefix, speed, "torso" });
			}

			// Now that we have the animation names selected, control their speeds and choose between them.
			// Set animations to the correct speeds.
			animator[legs].speed = distance * animator[legs].length / ((speed == "run" ? primeUnitsPerRun : primeUnitsPerWalk) * deltaTime);

			// Mix in idle but select our animations.
			
			if (hasSplitIdle)
			{
				string idleLegs = idleAnimationName + "_legs";
				string idleTorso = idleAnimationName + "_torso";
				// Fades idle to weight 0 over 0.3 s while the movement clips cross-fade in.
				animator.Blend(idleLegs, 0.0f, 0.3f);
				animator.Blend(idleTorso , 0.0f, 0.3f);
			}
			else
			{
				animator.Blend(idleAnimationName, 0.0f, 0.3f);
			}
			
			animator.CrossFade(legs);
			animator.CrossFade(torso);
		}
		
		else
		{
			// The idle animation is on a different layer, so no need to disable the others.

			if (hasSplitIdle)
			{
				string legs = idleAnimationName + "_legs";
				string torso = idleAnimationName + "_torso";

				animator.CrossFade(legs);
				animator.CrossFade(torso);
			}
			else
			{
				animator.CrossFade(idleAnimationName);
			}
		}
	}
}
