/*
 * Moves an object back to its parent's origin and runs a pose animation around that move. Start
 * poses the object at the clip's first frame and disables the component, so Update does nothing
 * until startUp enables it. From then on, Update eases the local position toward zero and snaps it
 * there when close, then plays the clip forwards. AmbientBeams separately shows or hides the child
 * laser meshes.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class PlotInvasion : MonoBehaviour
{
    Transform ourTransform;

    public Animation animationToPlay;

    public Animation ambientLazerFade;
    public GameObject lazerParts;

    public float lerpSpeed = 3.0f;

	void Start ()
	{
		ourTransform = transform;

        // Applies frame 0 of the clip so the object shows its starting pose before anything plays.
        if(animationToPlay != null) animationToPlay.gameObject.SampleAnimation(animationToPlay.clip, 0);

        enabled = false;
	}

	public bool isNearTaretPoint()
	{
		// If we're getting this close, just set us at our target - we don't need to lerp that much more, because you can't tell.
		return ourTransform.localPosition.sqrMagnitude < (5 * 5);
	}

	void Update ()
    {
		if( isNearTaretPoint() )
		{
			ourTransform.localPosition = Vector3.zero;
			enabled = false;
            if(animationToPlay != null) ComplexGuiUtilities.PlayAnimationForwards(animationToPlay);
		}
		else
			ourTransform.localPosition = Vector3.Lerp(ourTransform.localPosition, Vector3.zero, Time.deltaTime * lerpSpeed);
	}

    public void startUp(bool playStartupAnimation)
    {
        // Cancels any pickup sequence still waiting, so repeated calls don't enable the component
        // twice.
        StopCoroutine("startPickupProcess");

        if(playStartupAnimation)
            StartCoroutine("startPickupProcess");
        else
            enabled = true;
    }

    private IEnumerator startPickupProcess()
    {
        if(animationToPlay != null)
        {
            // The clip plays in reverse first, and movement starts only after its full length has
            // passed.
            ComplexGuiUtilities.PlayAnimationBackwards(animationToPlay);
            yield return new WaitForSeconds(animationToPlay.clip.length);
        }

        enabled = true;
    }

    public void AmbientBeams(bool isLazerFinished)
    {
        if(lazerParts != null)
        {
            MeshRenderer[] lazerMeshes = lazerParts.GetComponentsInChildren<MeshRenderer>();

            foreach(MeshRenderer mesh in lazerMeshes)
            {
                if(!isLazerFinished)
                {	
                    mesh.renderer.enabled = false;
                }
                else
                {
                    mesh.renderer.enabled = true;

                    ambientLazerFade.Play();
                    StartCoroutine("WaitForAnimation");
                }
            }
        }
    }

    private IEnumerator WaitForAnimation()
    {
        yield return new WaitForSeconds(ambientLazerFade.clip.length);
    }
}
