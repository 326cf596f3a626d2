/*
 * Shows a retry prompt whose price depends on a shared flag: the first time Start runs with
 * AccountManager's isRetry unset, the cost display is hidden and the flag is set, so later popups
 * show the brick cost from game data and swap in a warning material when the account cannot afford
 * it. Both factories load the same prefab and differ only in which setUp variant fills in the
 * texts.
 */
using UnityEngine;

public class RetryPopup : YesNoPopupMenuScript 
{
	public TextProcessor retryAmount;
	public Material cantAffordMaterial;
	public GameObject brickIcon;
	
	protected override void Start()
	{
		base.Start();
		
		if(!AccountManager.Instance.isRetry)
		{
			brickIcon.SetActive(false);
			retryAmount.gameObject.SetActive(false);
			// Setting the flag here means the next retry popup takes the priced branch.
			AccountManager.Instance.isRetry = true;
			
			// With the cost hidden, the yes label moves to local y 6.7, keeping its x and z.
			yesButtonTextMesh.transform.localPosition = new Vector3(yesButtonTextMesh.transform.localPosition.x,6.7f,yesButtonTextMesh.transform.localPosition.z);
		}
		else
		{
			retryAmount.OnSetTextNoLocalizing(GameDataManager.Instance.integerConstants["RETRY_BRICKS_COST"].ToString());
			
			if(!AccountManager.Instance.CanAffordBricksCost(GameDataManager.Instance.integerConstants["RETRY_BRICKS_COST"]))
			{
				// Only the cost text's material changes.
				retryAmount.renderer.material = cantAffordMaterial;
			}
		}
	}
	
	public static RetryPopup makeNewPopup(string title, string message, string yesButtonName, string noButtonName)
	{
		GameObject retryPopupObject = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/RetryPopup");
		
		RetryPopup retryPopup = retryPopupObject.GetComponent<RetryPopup>();
		
		retryPopup.setUp(title, message, yesButtonName, noButtonName);
		
		return retryPopup;
	}
	
	public static RetryPopup makeNewPopupNoLocalizing(string title, string message, string yesButtonName, string noButtonName)
	{
		GameObject retryPopupObject = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/RetryPopup");
		
		RetryPopup retryPopup = retryPopupObject.GetComponent<RetryPopup>();
		
		retryPopup.setUpNoLocalizing(title, message, yesButtonName, noButtonName);
		
		return retryPopup;
	}
}
