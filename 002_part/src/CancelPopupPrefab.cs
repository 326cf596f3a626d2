/*
 * A cancel popup created from a prefab. makeNewCancelPopup instantiates it, and Awake stores each
 * new copy as the static instance, so only the most recent copy is tracked. Pressing btn_cancel
 * runs the cancelButtonPressed callback, then closeCancelPopupPrefab clears it and destroys that
 * tracked instance.
 */
using System;
using UnityEngine;

public class CancelPopupPrefab : MonoBehaviour 
{
	private static CancelPopupPrefab instance;
    public static CancelPopupPrefab Instance
	{
		get
		{
			return instance;
		}
	}
	
	public Action cancelButtonPressed;
	
	private void Awake()
	{
		instance = this;
	}
	
	public void OnGUIButtonClicked(GUIButton b) 
	{
		switch (b.name)
		{
		case "btn_cancel":
			if (this.cancelButtonPressed != null)
			{
				this.cancelButtonPressed();
			}
			closeCancelPopupPrefab();
			break;
		}
	}
	
	public static CancelPopupPrefab makeNewCancelPopup() 
	{
		// Loads the prefab by resource path and returns its CancelPopupPrefab component.
		GameObject newCancelPopupPrefab = Instantiate(ResourceManager.Instance.Load("Prefabs/Menus/CancelPopupPrefab", true)) as GameObject;
        return newCancelPopupPrefab.GetComponent<CancelPopupPrefab>();
    }

    public static void closeCancelPopupPrefab()
    {
        if (instance != null)
        {
			// Dropping the callback before destroying keeps a later close from running it.
			instance.cancelButtonPressed = null;
            Destroy(instance.gameObject);
        }
        else
            Debug.LogError("trying to close a cancel popup prefab when there isn't one... derp?");
    }
}
