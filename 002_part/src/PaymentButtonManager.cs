/*
 * Controls when the icon states object is visible. A hide call turns it off at once, and a show
 * call turns it off and then back on half a second later.
 */
using System.Collections;

using UnityEngine;

public class PaymentButtonManager : MonoBehaviour
{
	public string assignedKey;

	public ParticleSystem coinFX;

	public GameObject coinAdd;
    public TextProcessor coinAddText;
	public GameObject iconStates;

	public Animation coinTabAnim;

	public void StartingHudHide()
	{
		iconStates.SetActive(false);
	}

	public void StartingHudShow()
	{
		// Started by name, so StopCoroutine with the same string can cancel a pending show.
		StartCoroutine("DelayOurDisplaySlightly");
	}

	public IEnumerator DelayOurDisplaySlightly()
	{
		iconStates.SetActive(false);

		yield return new WaitForSeconds(0.5f);

		iconStates.SetActive(true);
	}
}
