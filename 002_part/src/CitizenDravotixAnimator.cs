using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/* 
 * This is the MonoBehaviour attached to a child GameObject.
 *
 * It should be responsible for this:
 *    1. Check if it's time to change animation
 *    2. Decide on an appropriate animation and play it.
*/
public class CitizenDravotixAnimator : MonoBehaviour
{
    #region Parameters
    public List<string> walkAnimationNames = new List<string>();
    public List<string> runAnimationNames = new List<string>();
    public List<string> idleAnimationNames = new List<string>();
    public List<string> reactionAnimationNames = new List<string>();

    /// <summary>
    /// Interval in seconds between movement samples; each sample's displacement drives the
    /// animation choice and playback speed.
    /// </summary>
    public float animateCheckInterval = 0.1f; // time between updating speed-dependent animation
    public float unitsPerWalk = 20.0f; // distance traveled to warrant playing one animation of walk
    public float unitsPerRun = 40.0f;
    public float idleThreshold = 0.5f; // dot value below which we call the Dravotix idle

    public bool doOrientation = false;
    #endregion

    #region Members
    private Animation myAnimator;
    private Transform playerTransform;
    private Vector3 lastPos;
    private Vector3 movement;
    private bool isIdle = false;
    private bool isReacting = false; // if true, a reaction is already in progress
    private bool isFleeing = false;
    private bool isFleePending = false;
    private string currentAnimationName;

    #endregion

    private void Awake()
    {
        myAnimator = animation;

        if (playerTransform == null)
        {
            // The parent transform is the moving body; this child only plays the animations and
            // turns.
            playerTransform = this.transform.parent;
        }

        // set each animation's layer
        foreach (string anim in walkAnimationNames)
        {
            // Walk and run use layer 0, idle layer 1 and reactions layer 2, so a higher layer
            // takes priority over the locomotion below it.
            myAnimator[anim].layer = 0;
            myAnimator[anim].wrapMode = WrapMode.Loop;
        }
        foreach (string anim in runAnimationNames)
        {
            myAnimator[anim].layer = 0;
            myAnimator[anim].wrapMode = WrapMode.Loop;
        }
        foreach (string anim in idleAnimationNames)
        {
            myAnimator[anim].layer = 1;
            myAnimator[anim].wrapMode = WrapMode.Loop;
        }
        foreach (string anim in reactionAnimationNames)
        {
            myAnimator[anim].layer = 2;
            myAnimator[anim].wrapMode = WrapMode.Once;
        }
    }

    private void Start()
    {
        StartCoroutine("MovementSampler");
    }
    
    public void SetFlee(bool isToFlee)
    {
        // A flee change is marked pending so the next sample swaps walk and run clips even if the
        // idle state did not change.
        if (isFleeing != isToFlee)
        {
            isFleeing = isToFlee;
            isFleePending = true;
        }
    }

    // sample the parent's location and always calculate permitted animations
    // then try to animate.
    private IEnumerator MovementSampler()
    {
        lastPos = playerTransform.position;
        while (true)
        {
            // Passes the movement since the last sample together with the interval, which
            // AnimateForMovement uses as the elapsed time.
            AnimateForMovement(playerTransform.position - lastPos, animateCheckInterval);
            lastPos = playerTransform.position;
            yield return new WaitForSeconds(animateCheckInterval);
        }
    }

    private void LateUpdate()
    {
        if (doOrientation)
        {
            // Uses the last sampled position, so the heading follows the movement over the current
            // sampling interval.
            Vector3 movement = playerTransform.position - lastPos;
            movement.y = 0.0f;
            // Skips near-zero movement, since LookRotation on a zero vector gives no usable
            // heading.
            if (movement.sqrMagnitude > 0.0001f)
            {
                Quaternion targetOrientation = Quaternion.LookRotation(movement, Vector3.up);
                transform.rotation = Quaternion.Lerp(transform.rotation, targetOrientation, 3 * Time.deltaTime);
            }
        }
    }

    public void FaceAndReact(Transform cameraT)
    {
        // isReacting prevents a second tap from starting a new reaction while one is running.
        if (!isReacting)
        {
            isReacting = true;
            StartCoroutine("FaceCameraAndReact", cameraT);
        }
    }

    // doOrientation should be false to support manipulation in this function
    IEnumerator FaceCameraAndReact(Transform cameraT)
    {
        bool prevDoOrientation = doOrientation;
        doOrientation = false;
        // The double cross product projects the camera forward onto the plane at right angles to
        // up, giving an upright turn; the target faces away from the camera's forward, toward the
        // camera.
        Quaternion targetRotation = Quaternion.LookRotation(Vector3.Cross(Vector3.Cross(cameraT.forward, transform.up), transform.up), transform.up);
        Quaternion startRotation = transform.rotation;
        // Turns over 15 frames; i stops at 14, so the last frame is at 14/15 and the next
        // assignment completes the turn.
        for (int i = 0; i < 15; i++)
        {
            transform.rotation = Quaternion.Lerp(startRotation, targetRotation, i / 15.0f);
            yield return new WaitForEndOfFrame();
        }

        string animToPlay = reactionAnimationNames.getRandomElement();
        myAnimator.Play(animToPlay);
        yield return new WaitForSeconds(myAnimator[animToPlay].length);
        for (int i = 0; i < 15; i++)
        {
            transform.rotation = Quaternion.Lerp(targetRotation, startRotation, i / 15.0f);
            yield return new WaitForEndOfFrame();
        }
        // Orientation is restored only after the turn back, so LateUpdate does not fight the lerp.
        doOrientation = prevDoOrientation;
        isReacting = false;
    }

    void AnimateForMovement(Vector3 movement, float deltaTime)
    {
        movement.y = 0; // we treat the animation as a 2-dimensional quantity
        // Only motion along the facing direction counts; sideways or backward motion below
        // idleThreshold counts as idle.
        float dot = Vector3.Dot(movement, transform.forward); // how much of the player's movement is meaningful? 
        bool previousState = isIdle;
        if (dot < idleThreshold)
        {
            isIdle = true;
            movement = Vector3.zero;
        }
        else
        {
            isIdle = false;
        }

        // transition from idle/non-idle, or change the duration interval
        if (isIdle != previousState || (isFleePending && !isIdle))
        {
            // Clips change only on an idle switch or a pending flee change, so a steady walk keeps
            // its clip between samples.
            if (!isIdle) // play a random walking animation
            {
                string newAnimation = (isFleeing ? runAnimationNames : walkAnimationNames).getRandomElement();
                if (! string.IsNullOrEmpty(currentAnimationName))
                {
                    myAnimator.Blend(currentAnimationName, 0.0f, 0.3f);
                }
                myAnimator.CrossFade(newAnimation);
                currentAnimationName = newAnimation;
                // The pending flag is cleared only when moving, so a flee change made while idle
                // is applied once the citizen starts moving again.
                isFleePending = false;
            }
            else // play a random idle animation
            {
                string newAnimation = idleAnimationNames.getRandomElement();
                if (!string.IsNullOrEmpty(currentAnimationName))
                {
                    myAnimator.Blend(currentAnimationName, 0.0f, 0.3f);
                }
                myAnimator.CrossFade(newAnimation); 
                currentAnimationName = newAnimation;
            }
        }
        
        // adjust animation time scale
        if (!isIdle)
        {
            float unitsPerCycle = isFleeing ? unitsPerRun : unitsPerWalk;
            // Playback speed makes one clip cycle cover unitsPerCycle of ground: a 1 s walk clip
            // with 2 units moved in 0.1 s gives (2*1)/(20*0.1) = 1.
            myAnimator[currentAnimationName].speed = (dot * myAnimator[currentAnimationName].length) / (unitsPerCycle*deltaTime);
        }
        
    }
}
