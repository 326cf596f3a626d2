/*
 * Base for store item cards: Refresh is an empty hook for subclasses, and UnlockFX plays the
 * unlock effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreItem : MonoBehaviour {
	public List<Animation> UnlockAni;
	public ParticleSystem UnlockPart;
	public Renderer mysteryIcon;

	protected virtual void Refresh()
	{
	}
	
	/// <summary>
	/// Plays only animations on active objects, starts the particles after 0.4 seconds, then hides
	/// the mystery icon a second later.
	/// </summary>
	System.Collections.IEnumerator UnlockFX()
	{
		if (null != UnlockAni)
		{
			foreach (Animation anim in UnlockAni)
			{
				if (anim.gameObject.activeInHierarchy)
				{
					anim.Play();
				}
			}
		}
		
		yield return new WaitForSeconds(0.4f);
		
		if (UnlockPart != null)
			UnlockPart.Play();
		
		yield return new WaitForSeconds(1);
		
		mysteryIcon.gameObject.SetActive(false);
	}
}
