/*
 * Popup that stores a target building and destroys itself when any of its four named buttons is
 * clicked.
 */
using UnityEngine;

public class buildPopupManager : MonoBehaviour 
{
	protected Building targetBuilding;

	public void setTargetBuilding(Building newTargetBuilding)
	{
		targetBuilding = newTargetBuilding;
	}

	public void OnGUIButtonClicked(GUIButton b)
	{
		// Button names other than these four are ignored, and the popup stays open.
		switch(b.name)
		{
		case "CloseButton":
			Destroy(this.gameObject);
			break;

		case "ButtonTopLeft":
			Destroy(this.gameObject);
			break;

		case "ButtonTopMiddle":
			Destroy(this.gameObject);
			break;

		case "ButtonTopRight":
			Destroy(this.gameObject);
			break;
		}
	}
}
