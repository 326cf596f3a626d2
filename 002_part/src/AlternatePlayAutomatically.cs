/*
 * On an OnUseAlternate(true) message, restarts this object's Animation with the clip named
 * alternateClipName; false does nothing.
 */
using UnityEngine;

public class AlternatePlayAutomatically : MonoBehaviour 
{
	public string alternateClipName;
	
	void OnUseAlternate(bool useAlternate)
	{
		if(useAlternate)
		{
			animation.Stop();
			animation.clip = animation.GetClip(alternateClipName);
			animation.Play();
		}
	}
}
