/*
 * Shows one super item's icon and a countdown of its remaining active time. setDisplayItemId loads
 * the icon and, if the object is active, starts a coroutine that refreshes the countdown every 0.3
 * seconds. When the time reaches zero, the coroutine sends UpdateSuperItemDisplay up the
 * hierarchy. getBoundsAroundUs returns one box around the icon and the text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityHUDSuperItemDisplay : MonoBehaviour 
{
	public TextProcessor timeDisplay;
	public Renderer iconRenderer;
	
	private SuperItem ourSuperItem;
	
	public void setDisplayItemId(string superItemId)
	{
		ourSuperItem = GameDataManager.Instance.superItems[superItemId];
		
		// Loads the icon variant with "64" appended whenever the mount's GameObject is not null.
		if(HUD.Instance.superItemsMount.gameObject != null)
		{
			iconRenderer.material.mainTexture = ResourceManager.Instance.Load("Icons/SuperItems/" + ourSuperItem.iconIdentifier + "64", true) as Texture2D;
		}
		else
		{
			iconRenderer.material.mainTexture = ResourceManager.Instance.Load("Icons/SuperItems/" + ourSuperItem.iconIdentifier, true) as Texture2D;
		}
		
		// Unity cannot start a coroutine on an inactive object, so the countdown starts only when
		// this object is active.
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine("handleSuperConsumableUpdate");
		}
	}
	
	private IEnumerator handleSuperConsumableUpdate()
	{
		double secondsRemaining = AccountManager.Instance.superConsumableTimeRemaining(ourSuperItem.id);
		while(secondsRemaining > 0)
		{
			timeDisplay.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(secondsRemaining, 1, 4));
			yield return new WaitForSeconds(0.3f);
			secondsRemaining = AccountManager.Instance.superConsumableTimeRemaining(ourSuperItem.id);
		}
		
		yield return null;
		SendMessageUpwards("UpdateSuperItemDisplay");
	}
	
	public Bounds getBoundsAroundUs()
	{
		Bounds bounds = iconRenderer.bounds;
		bounds.Encapsulate(timeDisplay.renderer.bounds);
		return bounds;
	}
}
